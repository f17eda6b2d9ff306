// Stand-in for Unity's networking (UNET): NetworkServer, NetworkClient and ClientScene.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine.Networking.NetworkSystem;

namespace UnityEngine.Networking;

public sealed class NetworkServer
{
    static readonly List<NetworkConnection> s_Conns = new();
    static readonly Dictionary<short, NetworkMessageDelegate> s_Handlers = new();
    static readonly Dictionary<uint, NetworkIdentity> s_Objects = new();
    static uint s_NextId = 1;
    static int s_NextConn = 1;
    static TcpListener s_Listener;
    internal static NetworkManager manager;
    internal static NetworkConnection localConnection;
    internal static NetworkClient localClient;

    public static bool active { get; private set; }
    public static bool localClientActive => localClient != null;
    /// <summary>
    /// Entries are removed when a client drops, and the host's own connection sits at index 0, so a
    /// list index need not equal a connectionId. Unity keeps each connection at the index of its
    /// connectionId, with null slots left by dropped ones.
    /// </summary>
    public static ReadOnlyCollection<NetworkConnection> connections => s_Conns.AsReadOnly();

    // Single play (maxConnections 1: only the host) does not listen at all.
    internal static bool Listen(NetworkManager m)
    {
        if (active) { Debug.LogError("NetworkServer is already active"); return false; }
        active = true;
        manager = m;
        if (m.maxConnections > 1)
        {
            try { s_Listener = Transport.Listen(m.networkPort, OnAccept); }
            catch (Exception e) { Debug.LogError("NetworkServer cannot listen on port " + m.networkPort + ": " + e.Message); }
        }
        return true;
    }

    internal static void SetLocalClient(NetworkClient client)
    {
        localClient = client;
        localConnection = new NetworkConnection { connectionId = 0, address = "localClient" };
        localConnection.sender = (t, d) => { client.Post(t, d); return true; };
        s_Conns.Insert(0, localConnection);
    }

    internal static void RemoveLocalClient() { s_Conns.Remove(localConnection); localConnection = null; localClient = null; }

    internal static void Shutdown()
    {
        s_Listener?.Stop();
        s_Listener = null;
        foreach (var c in s_Conns) c.link?.Close();
        s_Conns.Clear();
        s_Handlers.Clear();
        s_Objects.Clear();
        localConnection = null;
        localClient = null;
        manager = null;
        active = false;
    }

    internal static void Reset() { Shutdown(); s_NextId = 1; s_NextConn = 1; }

    internal static int remoteCount => s_Conns.Count - (localConnection != null ? 1 : 0);

    // Socket threads: everything is handed to the main thread.
    static void OnAccept(TcpClient tcp)
    {
        var link = new Link(tcp);
        var conn = new NetworkConnection { address = ((IPEndPoint)tcp.Client.RemoteEndPoint).Address.ToString(), link = link, sender = link.Send };
        NetHub.Post(() => Accept(conn));
        link.Start((t, d) => NetHub.Post(() => Handle(conn, t, d)), () => NetHub.Post(() => Dropped(conn)));
    }

    static void Accept(NetworkConnection conn)
    {
        if (!active || s_Conns.Count >= manager.maxConnections) { conn.link.Close(); return; }
        conn.connectionId = s_NextConn++;
        s_Conns.Add(conn);
        conn.Send(Msg.Connect, new byte[0]);
        manager.OnServerConnect(conn);
    }

    static void Dropped(NetworkConnection conn) { if (s_Conns.Remove(conn)) manager.OnServerDisconnect(conn); }

    internal static void Handle(NetworkConnection conn, short msgType, byte[] data)
    {
        if (!active || !s_Conns.Contains(conn)) return;
        var reader = new NetworkReader(data);
        if (msgType == Msg.AddPlayer)
        {
            var m = new AddPlayerMessage();
            m.Deserialize(reader);
            manager.OnServerAddPlayer(conn, m.playerControllerId, new NetworkReader(m.msgData));
        }
        else if (msgType == Msg.Ready) manager.OnServerReady(conn);
        else if (msgType == Msg.Command) NetworkBehaviour.Dispatch(false, data, conn);
        else if (msgType == Msg.Transform) NetworkTransform.Receive(reader, conn);
        else if (s_Handlers.TryGetValue(msgType, out var h)) h(new NetworkMessage { msgType = msgType, conn = conn, reader = reader });
        else Debug.LogError("Unknown message ID " + msgType + " connId:" + conn.connectionId);
    }

    public static void RegisterHandler(short msgType, NetworkMessageDelegate handler) => s_Handlers[msgType] = handler;

    public static bool SendToClient(int connectionId, short msgType, MessageBase msg)
    {
        var conn = s_Conns.Find(c => c.connectionId == connectionId);
        if (conn == null) { Debug.LogError("Failed to send message to connection ID " + connectionId); return false; }
        var w = new NetworkWriter();
        msg.Serialize(w);
        return conn.Send(msgType, w.ToArray());
    }

    internal static void SendToReady(short msgType, byte[] data, NetworkConnection except = null)
    {
        foreach (var c in s_Conns.ToArray())
            if (c != localConnection && c != except && c.isReady) c.Send(msgType, data);
    }

    // Each frame, and before an RPC: the dirty state of every object goes to the remote clients.
    internal static void Update()
    {
        if (!active) return;
        foreach (var id in s_Objects.Values.ToArray())
        {
            if (id == null) continue;
            var bs = id.GetComponents<NetworkBehaviour>();
            for (int i = 0; i < bs.Length; i++)
            {
                if (bs[i].syncVarDirtyBits == 0) continue;
                var w = new NetworkWriter();
                w.Write(id.netId);
                w.WritePackedUInt32((uint)i);
                bs[i].OnSerialize(w, false);
                bs[i].ClearAllDirtyBits();
                SendToReady(Msg.UpdateVars, w.ToArray());
            }
        }
    }

    // Prefab (or scene place), netId, pose, then each NetworkBehaviour's initial state.
    static byte[] SpawnData(NetworkIdentity id)
    {
        var w = new NetworkWriter();
        w.Write(id.netId);
        w.Write(id.assetId);
        w.WritePackedUInt32(id.sceneId);
        w.Write(id.transform.position);
        w.Write(id.transform.eulerAngles);
        foreach (var b in id.GetComponents<NetworkBehaviour>()) b.OnSerialize(w, true);
        return w.ToArray();
    }

    // Authority (and, for playerControllerId >= 0, the local player) for a remote connection.
    internal static void SendOwner(NetworkIdentity id, NetworkConnection conn, short playerControllerId)
    {
        if (conn == localConnection) return;
        var w = new NetworkWriter();
        w.Write(id.netId);
        w.Write(id.clientAuthorityOwner == conn);
        w.Write(playerControllerId);
        conn.Send(Msg.Owner, w.ToArray());
    }

    internal static NetworkIdentity Find(NetworkInstanceId netId) => s_Objects.TryGetValue(netId.Value, out var id) && id != null ? id : null;

    public static GameObject FindLocalObject(NetworkInstanceId netId)
    {
        var id = Find(netId);
        return id != null ? id.gameObject : null;
    }

    internal static void Unregister(NetworkIdentity id)
    {
        if (s_Objects.TryGetValue(id.netId.Value, out var x) && ReferenceEquals(x, id)) s_Objects.Remove(id.netId.Value);
    }

    public static void Spawn(GameObject obj)
    {
        var id = obj == null ? null : obj.GetComponent<NetworkIdentity>();
        if (!active || id == null) { Debug.LogError("SpawnObject for " + obj + ": no active server or no NetworkIdentity"); return; }
        if (Find(id.netId) == id) return;
        id.netId = new NetworkInstanceId(s_NextId++);
        id.isServer = true;
        s_Objects[id.netId.Value] = id;
        SendToReady(Msg.Spawn, SpawnData(id));
    }

    public static bool SpawnObjects()
    {
        if (!active) return false;
        foreach (var id in Object.FindObjectsOfType<NetworkIdentity>())
            if (Find(id.netId) != id) Spawn(id.gameObject);
        return true;
    }

    public static void Destroy(GameObject obj)
    {
        if (obj == null) return;
        var id = obj.GetComponent<NetworkIdentity>();
        if (id != null)
        {
            var w = new NetworkWriter();
            w.Write(id.netId);
            SendToReady(Msg.Destroy, w.ToArray());
            Unregister(id);
        }
        Object.Destroy(obj);
    }

    public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
    {
        var id = player == null ? null : player.GetComponent<NetworkIdentity>();
        if (conn == null || id == null) { Debug.LogError("AddPlayer: no connection, or no NetworkIdentity on " + player); return false; }
        var pcs = conn.playerControllers;
        while (pcs.Count <= playerControllerId) pcs.Add(new PlayerController());
        if (pcs[playerControllerId].gameObject != null) { Debug.LogError("AddPlayer: playerControllerId of " + playerControllerId + " already in use."); return false; }
        pcs[playerControllerId] = new PlayerController { playerControllerId = playerControllerId, unetView = id, gameObject = player };
        id.clientAuthorityOwner = conn;
        id.isLocalPlayer = id.hasAuthority = conn == localConnection;
        if (conn == localConnection) ClientScene.localPlayers[playerControllerId] = player;
        Spawn(player);
        SendOwner(id, conn, playerControllerId);
        return true;
    }

    // A remote client that becomes ready gets every object: those not held in a hand first.
    public static void SetClientReady(NetworkConnection conn)
    {
        conn.isReady = true;
        if (conn == localConnection) return;
        foreach (var id in s_Objects.Values.Where(i => i != null).OrderBy(i => i.transform.parent != null).ThenBy(i => i.netId.Value).ToList())
            conn.Send(Msg.Spawn, SpawnData(id));
    }

    public static void DestroyPlayersForConnection(NetworkConnection conn)
    {
        foreach (var pc in conn.playerControllers)
            if (pc.gameObject != null) Destroy(pc.gameObject);
        conn.playerControllers.Clear();
    }
}

public class NetworkClient
{
    static readonly List<NetworkClient> s_Clients = new();
    readonly Dictionary<short, NetworkMessageDelegate> m_Handlers = new();
    readonly NetworkManager m_Manager;
    volatile Link m_Link;
    volatile bool m_Stopped;

    public static bool active => s_Clients.Count > 0;
    public NetworkConnection connection { get; private set; }

    NetworkClient(NetworkManager manager) { m_Manager = manager; s_Clients.Add(this); }

    // Host mode: what the client sends is handled by the server at once.
    internal static NetworkClient Local(NetworkManager manager)
    {
        var c = new NetworkClient(manager);
        c.connection = new NetworkConnection { connectionId = 0, address = "localServer" };
        c.connection.sender = (t, d) => { NetworkServer.Handle(NetworkServer.localConnection, t, d); return true; };
        NetworkServer.SetLocalClient(c);
        c.Post(Msg.Connect, new byte[0]);
        return c;
    }

    // OnClientConnect comes with the server's Connect message, so a refused client only disconnects.
    internal static NetworkClient Remote(NetworkManager manager, string address, int port)
    {
        var c = new NetworkClient(manager);
        c.connection = new NetworkConnection { connectionId = 1, address = address };
        c.connection.sender = (t, d) => { var l = c.m_Link; return l != null && l.Send(t, d); };
        Transport.Connect(address, port, link =>
        {
            if (link == null) { c.Post(Msg.Disconnect, null); return; }
            c.m_Link = c.connection.link = link;
            if (c.m_Stopped) link.Close();
            link.Start((t, d) => c.Post(t, d), () => c.Post(Msg.Disconnect, null));
        });
        return c;
    }

    public void RegisterHandler(short msgType, NetworkMessageDelegate handler) => m_Handlers[msgType] = handler;

    internal void Post(short msgType, byte[] data) => NetHub.Post(() => Handle(msgType, data));

    void Handle(short msgType, byte[] data)
    {
        if (m_Stopped) return;
        if (msgType == Msg.Connect) m_Manager.OnClientConnect(connection);
        else if (msgType == Msg.Disconnect)
        {
            m_Stopped = true;
            m_Link?.Close();
            if (ClientScene.readyConnection == connection) ClientScene.Reset();
            m_Manager.OnClientDisconnect(connection);
        }
        else if (msgType == Msg.Rpc) NetworkBehaviour.Dispatch(true, data);
        else if (msgType == Msg.Transform) NetworkTransform.Receive(new NetworkReader(data), null);
        else if (ClientScene.Handle(msgType, new NetworkReader(data))) { }
        else if (m_Handlers.TryGetValue(msgType, out var h)) h(new NetworkMessage { msgType = msgType, conn = connection, reader = new NetworkReader(data) });
        else Debug.LogError("Unknown message ID " + msgType + " connId:" + connection.connectionId);
    }

    internal void Shutdown()
    {
        m_Stopped = true;
        s_Clients.Remove(this);
        m_Link?.Close();
        if (NetworkServer.localClient == this) NetworkServer.RemoveLocalClient();
    }

    internal static void Reset() { foreach (var c in s_Clients.ToArray()) c.Shutdown(); }
}

public class ClientScene
{
    static readonly HashSet<GameObject> s_Prefabs = new();
    static readonly Dictionary<uint, NetworkIdentity> s_Objects = new();
    internal static readonly Dictionary<short, GameObject> localPlayers = new();
    public static bool ready { get; private set; }
    public static NetworkConnection readyConnection { get; private set; }

    internal static void Reset() { ready = false; readyConnection = null; s_Objects.Clear(); localPlayers.Clear(); }
    internal static void Clear() { Reset(); s_Prefabs.Clear(); }

    public static bool Ready(NetworkConnection conn)
    {
        if (ready || conn == null) { Debug.LogError("Ready(): a connection is already ready, or conn is null"); return false; }
        ready = true;
        readyConnection = conn;
        conn.isReady = true;
        conn.Send(Msg.Ready, new byte[0]);
        return true;
    }

    public static bool AddPlayer(NetworkConnection readyConn, short playerControllerId, MessageBase extraMessage)
    {
        if (readyConn != null) { ready = true; readyConnection = readyConn; }
        if (readyConnection == null) { Debug.LogError("Must call AddPlayer() with a connection the first time to become ready."); return false; }
        if (localPlayers.TryGetValue(playerControllerId, out var p) && p != null) { Debug.LogError("AddPlayer: playerControllerId of " + playerControllerId + " already in use."); return false; }
        var extra = new NetworkWriter();
        extraMessage?.Serialize(extra);
        var w = new NetworkWriter();
        new AddPlayerMessage { playerControllerId = playerControllerId, msgData = extra.ToArray() }.Serialize(w);
        return readyConnection.Send(Msg.AddPlayer, w.ToArray());
    }

    // In host mode the client shares the server's objects.
    internal static NetworkIdentity Find(NetworkInstanceId netId)
    {
        if (NetworkServer.active) return NetworkServer.Find(netId);
        return s_Objects.TryGetValue(netId.Value, out var id) && id != null ? id : null;
    }

    public static GameObject FindLocalObject(NetworkInstanceId netId)
    {
        var id = Find(netId);
        return id != null ? id.gameObject : null;
    }

    public static void RegisterPrefab(GameObject prefab)
    {
        // The stub sets the identity's assetId to the prefab's name, and ClientScene.Spawn looks
        // prefabs up by that name. So of two registered prefabs sharing a name, whichever the set
        // yields first is instantiated. Unity keeps the asset id already stored on the
        // NetworkIdentity.
        if (prefab == null || prefab.GetComponent<NetworkIdentity>() == null) Debug.LogError("Could not register '" + prefab + "': no NetworkIdentity");
        else { s_Prefabs.Add(prefab); prefab.GetComponent<NetworkIdentity>().assetId = prefab.name; }
    }

    // What the server replicates to a remote client; false for other messages.
    internal static bool Handle(short msgType, NetworkReader r)
    {
        if (msgType == Msg.Spawn) { Spawn(r); return true; }
        if (msgType != Msg.Destroy && msgType != Msg.Owner && msgType != Msg.UpdateVars) return false;
        var id = Find(r.ReadNetworkId());
        if (id == null) return true;
        if (msgType == Msg.Destroy) Object.Destroy(id.gameObject);
        else if (msgType == Msg.UpdateVars) id.GetComponents<NetworkBehaviour>()[r.ReadPackedUInt32()].OnDeserialize(r, false);
        else
        {
            id.hasAuthority = r.ReadBoolean();
            short playerControllerId = r.ReadInt16();
            if (playerControllerId < 0) return true;
            id.isLocalPlayer = true;
            localPlayers[playerControllerId] = id.gameObject;
        }
        return true;
    }

    // A registered prefab's instance, or the object at the same place of this client's scene.
    static void Spawn(NetworkReader r)
    {
        var netId = r.ReadNetworkId();
        string assetId = r.ReadString();
        uint sceneId = r.ReadPackedUInt32();
        Vector3 pos = r.ReadVector3();
        Quaternion rot = Quaternion.Euler(r.ReadVector3());
        NetworkIdentity id = null;
        if (sceneId != 0) id = Object.FindObjectsOfType<NetworkIdentity>().FirstOrDefault(i => i.sceneId == sceneId);
        else
        {
            var prefab = s_Prefabs.FirstOrDefault(p => p.name == assetId);
            if (prefab != null) id = ((GameObject)Object.Instantiate(prefab, pos, rot)).GetComponent<NetworkIdentity>();
        }
        if (id == null) { Debug.LogError("Failed to spawn " + netId + ": no registered prefab '" + assetId + "' nor scene object " + sceneId); return; }
        id.netId = netId;
        id.transform.position = pos;
        id.transform.rotation = rot;
        s_Objects[netId.Value] = id;
        foreach (var b in id.GetComponents<NetworkBehaviour>()) b.OnDeserialize(r, true);
    }
}
