// Stand-in for Unity's networking (UNET): main-thread delivery and the TCP message layer on 127.0.0.1.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine.Networking;

// UNET's internal message types.
internal static class Msg
{
    public const short Destroy = 1, Rpc = 2, Spawn = 3, Owner = 4, Command = 5, Transform = 6, UpdateVars = 8;
    public const short Connect = 32, Disconnect = 33, Ready = 35, AddPlayer = 37;
}

// Everything a peer receives (local queue, sockets, matchmaker replies) runs here, on the main
// thread, at Engine.NetworkStep.
internal static class NetHub
{
    static readonly ConcurrentQueue<Action> s_Queue = new();

#pragma warning disable CA2255 // hooks the engine once, when the assembly loads
    [ModuleInitializer]
    internal static void Init() { Engine.NetworkStep += Step; Engine.Resetting += Reset; }
#pragma warning restore CA2255

    internal static void Post(Action a) => s_Queue.Enqueue(a);

    static void Step()
    {
        while (s_Queue.TryDequeue(out var a))
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }
        NetworkServer.Update();
    }

    static void Reset()
    {
        s_Queue.Clear();
        NetworkClient.Reset();
        NetworkServer.Reset();
        ClientScene.Clear();
        NetworkDiscovery.StopAll();
        Match.NetworkMatch.Reset();
        NetworkManager.singleton = null;
    }
}

internal static class Transport
{
    internal static TcpListener Listen(int port, Action<TcpClient> onAccept)
    {
        // Binds only the loopback address, so only peers on this machine can join; Unity's server
        // listens on all interfaces by default.
        var l = new TcpListener(IPAddress.Loopback, port);
        l.Start();
        Run(() =>
        {
            try { while (true) onAccept(l.AcceptTcpClient()); }
            catch (Exception) { }
        });
        return l;
    }

    // done gets null when the address is not on this machine or nobody listens.
    internal static void Connect(string address, int port, Action<Link> done)
    {
        Run(() =>
        {
            Link link = null;
            try
            {
                IPAddress ip = address == "localhost" ? IPAddress.Loopback : IPAddress.TryParse(address, out var a) ? a : null;
                if (ip != null && ip.IsIPv4MappedToIPv6) ip = ip.MapToIPv4();
                if (ip != null && IPAddress.IsLoopback(ip))
                {
                    var tcp = new TcpClient(ip.AddressFamily);
                    tcp.Connect(ip, port);
                    link = new Link(tcp);
                }
            }
            catch (Exception) { }
            done(link);
        });
    }

    internal static void Run(ThreadStart f) => new Thread(f) { IsBackground = true }.Start();
}

// One TCP connection: frames of int length, short msgType, bytes.
internal sealed class Link
{
    readonly TcpClient m_Tcp;

    internal Link(TcpClient tcp) { m_Tcp = tcp; tcp.NoDelay = true; }

    internal void Start(Action<short, byte[]> onMessage, Action onClosed) => Transport.Run(() =>
    {
        try
        {
            var r = new BinaryReader(m_Tcp.GetStream());
            for (int len; (len = r.ReadInt32()) >= 0;)
            {
                short msgType = r.ReadInt16();
                var data = r.ReadBytes(len);
                if (data.Length < len) break;
                onMessage(msgType, data);
            }
        }
        catch (Exception) { }
        Close();
        onClosed();
    });

    internal bool Send(short msgType, byte[] data)
    {
        var m = new MemoryStream();
        var w = new BinaryWriter(m);
        w.Write(data.Length);
        w.Write(msgType);
        w.Write(data);
        try
        {
            lock (this) m_Tcp.GetStream().Write(m.GetBuffer(), 0, (int)m.Length);
            return true;
        }
        catch (Exception) { Close(); return false; }
    }

    internal void Close()
    {
        try { m_Tcp.Close(); }
        catch (Exception) { }
    }
}
