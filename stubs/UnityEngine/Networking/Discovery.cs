// Stand-in for Unity's networking (UNET): NetworkDiscovery, LAN broadcasts by UDP on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace UnityEngine.Networking;

public struct NetworkBroadcastResult
{
    public string serverAddress;
    public byte[] broadcastData;
}

// Loopback has no broadcast: a listener takes the first free port of broadcastPort ..
// broadcastPort+7 and a server sends each packet (int key, UTF-16 data) to all eight.
public class NetworkDiscovery : MonoBehaviour
{
    const int kPorts = 8;
    static readonly List<NetworkDiscovery> s_Running = new();
    UdpClient m_Udp;
    Timer m_Timer;

    public int broadcastPort { get; set; } = 47777;
    public int broadcastKey { get; set; } = 2222;
    public int broadcastVersion { get; set; } = 1;
    public int broadcastSubVersion { get; set; } = 1;
    public int broadcastInterval { get; set; } = 1000;
    public string broadcastData { get; set; } = "HELLO";
    public bool running { get; private set; }
    public bool isServer { get; private set; }
    public Dictionary<string, NetworkBroadcastResult> broadcastsReceived { get; private set; }

    /// <summary>
    /// This always succeeds. Unity's Initialize also sets up the transport and returns false when
    /// broadcastData is too long.
    /// </summary>
    public bool Initialize() { broadcastsReceived = new(); return true; }

    public bool StartAsServer()
    {
        if (running) { Debug.LogWarning("NetworkDiscovery StartAsServer already started"); return false; }
        var data = Encoding.Unicode.GetBytes(broadcastData ?? "");
        var packet = new byte[4 + data.Length];
        BitConverter.TryWriteBytes(new Span<byte>(packet, 0, 4), broadcastKey);
        Buffer.BlockCopy(data, 0, packet, 4, data.Length);
        var udp = m_Udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        int port = broadcastPort;
        m_Timer = new Timer(_ =>
        {
            for (int i = 0; i < kPorts; i++)
            {
                try { udp.Send(packet, packet.Length, new IPEndPoint(IPAddress.Loopback, port + i)); }
                catch (Exception) { }
            }
        }, null, 0, Math.Max(10, broadcastInterval));
        return Started(true);
    }

    public bool StartAsClient()
    {
        if (running || broadcastsReceived == null) { Debug.LogWarning("NetworkDiscovery StartAsClient: already started or not initialized"); return false; }
        UdpClient udp = null;
        for (int i = 0; i < kPorts && udp == null; i++)
        {
            try { udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, broadcastPort + i)); }
            catch (SocketException) { }
        }
        if (udp == null) { Debug.LogError("NetworkDiscovery StartAsClient: no free port from " + broadcastPort); return false; }
        m_Udp = udp;
        int key = broadcastKey;
        Transport.Run(() =>
        {
            try
            {
                while (true)
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    var p = udp.Receive(ref from);
                    // Only the key is matched; broadcastVersion and broadcastSubVersion are never
                    // checked. Unity ignores broadcasts whose version or subversion differ from
                    // its own.
                    if (p.Length < 4 || BitConverter.ToInt32(p, 0) != key) continue;
                    var r = new NetworkBroadcastResult { serverAddress = from.Address.ToString(), broadcastData = p[4..] };
                    NetHub.Post(() => { if (m_Udp == udp) broadcastsReceived[r.serverAddress] = r; });
                }
            }
            catch (Exception) { }
        });
        return Started(false);
    }

    bool Started(bool server)
    {
        running = true;
        isServer = server;
        s_Running.Add(this);
        return true;
    }

    public void StopBroadcast()
    {
        if (running) Stop();
        else Debug.LogWarning("NetworkDiscovery StopBroadcast not started");
    }

    void Stop()
    {
        m_Timer?.Dispose();
        m_Udp?.Close();
        m_Timer = null;
        m_Udp = null;
        running = isServer = false;
        broadcastsReceived?.Clear();
        s_Running.Remove(this);
    }

    void OnDestroy() { if (running) Stop(); }
    internal static void StopAll() { foreach (var d in s_Running.ToArray()) d.Stop(); }
}
