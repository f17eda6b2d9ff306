// Stand-in for Unity's networking (UNET): NetworkBehaviour (sync vars, commands, RPCs), NetworkIdentity and NetworkTransform.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking;

[RequireComponent(typeof(NetworkIdentity))]
public class NetworkBehaviour : MonoBehaviour
{
    public delegate void CmdDelegate(NetworkBehaviour obj, NetworkReader reader);

    static readonly Dictionary<int, (Type cls, CmdDelegate fn)> s_Cmds = new();
    static readonly Dictionary<int, (Type cls, CmdDelegate fn)> s_Rpcs = new();
    uint m_DirtyBits;
    bool m_HookGuard;

    NetworkIdentity view => GetComponent<NetworkIdentity>();
    public bool isServer { get { var v = view; return v != null && v.isServer; } }
    public bool isClient { get { var v = view; return v != null && v.isClient; } }
    public bool isLocalPlayer { get { var v = view; return v != null && v.isLocalPlayer; } }
    public bool hasAuthority { get { var v = view; return v != null && v.hasAuthority; } }
    public NetworkInstanceId netId { get { var v = view; return v != null ? v.netId : default; } }

    protected internal uint syncVarDirtyBits => m_DirtyBits;
    protected bool syncVarHookGuard { get => m_HookGuard; set => m_HookGuard = value; }
    public void SetDirtyBit(uint dirtyBit) => m_DirtyBits |= dirtyBit;
    public void ClearAllDirtyBits() => m_DirtyBits = 0;

    protected void SetSyncVar<T>(T value, ref T fieldValue, uint dirtyBit)
    {
        if (!EqualityComparer<T>.Default.Equals(value, fieldValue)) { m_DirtyBits |= dirtyBit; fieldValue = value; }
    }

    public virtual bool OnSerialize(NetworkWriter writer, bool initialState) => false;
    public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }

    // Registrations come from static constructors, so they survive Engine.Reset.
    protected static void RegisterCommandDelegate(Type invokeClass, int cmdHash, CmdDelegate func) => s_Cmds[cmdHash] = (invokeClass, func);
    protected static void RegisterRpcDelegate(Type invokeClass, int rpcHash, CmdDelegate func) => s_Rpcs[rpcHash] = (invokeClass, func);

    // The writer holds what CallCmdX wrote: short 0, short 5, packed hash, netId, arguments.
    protected void SendCommandInternal(NetworkWriter writer, int channelId, string cmdName)
    {
        if (!isLocalPlayer && !hasAuthority) { Debug.LogWarning("Trying to send command for object without authority."); return; }
        ClientScene.readyConnection?.Send(Msg.Command, writer.ToArray());
    }

    // Same header with type 2; delivered at the network step to the host's local client, which
    // shares the server's objects, and to every ready remote client, after the state they lack.
    protected void SendRPCInternal(NetworkWriter writer, int channelId, string rpcName)
    {
        if (!isServer) { Debug.LogWarning("ClientRpc call on un-spawned object " + rpcName); return; }
        NetworkServer.Update();
        NetworkServer.localClient?.Post(Msg.Rpc, writer.ToArray());
        NetworkServer.SendToReady(Msg.Rpc, writer.ToArray());
    }

    // A command (from: the connection it came from) runs only for an object that connection owns.
    internal static void Dispatch(bool rpc, byte[] message, NetworkConnection from = null)
    {
        var reader = new NetworkReader(message);
        reader.ReadInt16();
        reader.ReadInt16();
        int hash = (int)reader.ReadPackedUInt32();
        var id = rpc ? ClientScene.Find(reader.ReadNetworkId()) : NetworkServer.Find(reader.ReadNetworkId());
        if (id == null || !(rpc ? s_Rpcs : s_Cmds).TryGetValue(hash, out var entry)) return;
        if (!rpc && id.clientAuthorityOwner != from) { Debug.LogWarning("Command for object without authority [netId=" + id.netId + "]"); return; }
        foreach (var b in id.GetComponents<NetworkBehaviour>())
            if (entry.cls.IsInstanceOfType(b)) { entry.fn(b, reader); return; }
    }
}

public sealed class NetworkIdentity : MonoBehaviour
{
    bool m_IsServer;
    [SerializeField] internal string assetId; // the registered prefab's name, copied to its instances
    internal uint sceneId; // place among the networked objects of the scene that built it
    public NetworkInstanceId netId { get; internal set; }
    public bool isServer { get => m_IsServer && NetworkServer.active; internal set => m_IsServer = value; }
    public bool isClient => isServer && NetworkServer.localClientActive;
    public bool hasAuthority { get; internal set; }
    public bool isLocalPlayer { get; internal set; }
    public NetworkConnection clientAuthorityOwner { get; internal set; }

    public bool AssignClientAuthority(NetworkConnection conn)
    {
        if (!isServer || conn == null || (clientAuthorityOwner != null && clientAuthorityOwner != conn))
        {
            Debug.LogError("AssignClientAuthority for " + gameObject + ": not spawned, no connection or already owned");
            return false;
        }
        clientAuthorityOwner = conn;
        hasAuthority = conn == NetworkServer.localConnection;
        NetworkServer.SendOwner(this, conn, -1);
        return true;
    }

    public bool RemoveClientAuthority(NetworkConnection conn)
    {
        if (!isServer || conn == null || clientAuthorityOwner != conn)
        {
            Debug.LogError("RemoveClientAuthority for " + gameObject + ": not spawned or not owned by that connection");
            return false;
        }
        clientAuthorityOwner = null;
        hasAuthority = false;
        NetworkServer.SendOwner(this, conn, -1);
        return true;
    }

    // The connection whose own player this is.
    internal NetworkConnection playerConnection => clientAuthorityOwner != null && clientAuthorityOwner.playerControllers.Exists(p => p.gameObject == gameObject) ? clientAuthorityOwner : null;

    void Awake()
    {
        if (Engine.buildingScene) sceneId = ++Engine.sceneObjects;
    }

    void OnDestroy() => NetworkServer.Unregister(this);
}

// Local position and rotation go, each frame, from the side with authority (the owning client for
// its own player, else the server) to the others.
public class NetworkTransform : NetworkBehaviour
{
    void Update()
    {
        var w = new NetworkWriter();
        w.Write(netId);
        w.Write(transform.localPosition);
        w.Write(transform.localEulerAngles);
        if (isServer) NetworkServer.SendToReady(Msg.Transform, w.ToArray(), GetComponent<NetworkIdentity>().playerConnection);
        else if (isLocalPlayer) ClientScene.readyConnection?.Send(Msg.Transform, w.ToArray());
    }

    // from: the remote connection that sent it to the server; null on a client.
    internal static void Receive(NetworkReader reader, NetworkConnection from)
    {
        var id = from == null ? ClientScene.Find(reader.ReadNetworkId()) : NetworkServer.Find(reader.ReadNetworkId());
        if (id == null || (from == null ? id.isLocalPlayer : id.playerConnection != from)) return;
        id.transform.localPosition = reader.ReadVector3();
        id.transform.localEulerAngles = reader.ReadVector3();
    }
}
