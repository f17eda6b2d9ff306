// Stand-in for Unity's networking (UNET): NetworkBehaviour (sync vars, commands, RPCs) and NetworkIdentity.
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

    protected uint syncVarDirtyBits => m_DirtyBits;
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
        if (NetworkServer.active) Dispatch(false, writer.ToArray());
    }

    // Same header with type 2; delivered at the network step to the clients holding the object:
    // in this process the host's local client, which shares the server's objects.
    protected void SendRPCInternal(NetworkWriter writer, int channelId, string rpcName)
    {
        if (!isServer) { Debug.LogWarning("ClientRpc call on un-spawned object " + rpcName); return; }
        NetworkServer.localClient?.Post(Msg.Rpc, writer.ToArray());
    }

    internal static void Dispatch(bool rpc, byte[] message)
    {
        var reader = new NetworkReader(message);
        reader.ReadInt16();
        reader.ReadInt16();
        int hash = (int)reader.ReadPackedUInt32();
        var id = NetworkServer.Find(reader.ReadNetworkId());
        if (id == null || !(rpc ? s_Rpcs : s_Cmds).TryGetValue(hash, out var entry)) return;
        foreach (var b in id.GetComponents<NetworkBehaviour>())
            if (entry.cls.IsInstanceOfType(b)) { entry.fn(b, reader); return; }
    }
}

public sealed class NetworkIdentity : MonoBehaviour
{
    bool m_IsServer;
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
        return true;
    }

    void OnDestroy() => NetworkServer.Unregister(this);
}
