// Stand-in for Unity's networking (UNET): NetworkManager and Utility.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking;

public class NetworkManager : MonoBehaviour
{
    public static NetworkManager singleton;
    public string networkAddress = "localhost";
    public int networkPort = 7777;
    public int maxConnections = 4;
    public GameObject playerPrefab;
    public List<GameObject> spawnPrefabs = new();
    public NetworkMatch matchMaker;
    public MatchInfo matchInfo;
    public NetworkClient client { get; private set; }

    void Begin(MatchInfo info)
    {
        matchInfo = info;
        singleton = this;
        foreach (var p in spawnPrefabs.Append(playerPrefab)) if (p != null) ClientScene.RegisterPrefab(p);
        DontDestroyOnLoad(gameObject);
        if (client != null) StopClient();
    }

    public NetworkClient StartHost() => StartHost(null);

    // Server first (OnStartServer), then the local client: OnServerConnect, OnStartClient; its
    // OnClientConnect and every message to it wait for the next network step.
    public NetworkClient StartHost(MatchInfo info)
    {
        Begin(info);
        if (!NetworkServer.Listen(this)) return null;
        OnStartServer();
        client = NetworkClient.Local(this);
        OnServerConnect(NetworkServer.localConnection);
        OnStartClient(client);
        return client;
    }

    public NetworkClient StartClient() => StartClient(null);

    public NetworkClient StartClient(MatchInfo info)
    {
        Begin(info);
        client = NetworkClient.Remote(this, info?.address ?? networkAddress, info?.port ?? networkPort);
        OnStartClient(client);
        return client;
    }

    public void StopClient()
    {
        client?.Shutdown();
        client = null;
        ClientScene.Reset();
    }

    public void StopServer()
    {
        if (!NetworkServer.active || NetworkServer.manager != this) return;
        NetworkServer.Shutdown();
    }

    public static void Shutdown()
    {
        if (singleton == null) return;
        singleton.StopClient();
        singleton.StopServer();
        singleton = null;
    }

    public void StartMatchMaker() => matchMaker = gameObject.AddComponent<NetworkMatch>();

    public void StopMatchMaker()
    {
        if (matchMaker != null) Destroy(matchMaker);
        matchMaker = null;
        matchInfo = null;
    }

    public virtual void OnStartServer() { }
    public virtual void OnStartClient(NetworkClient client) { }
    public virtual void OnServerConnect(NetworkConnection conn) { }
    /// <summary>
    /// Empty in this stub; Unity's default destroys the connection's players through
    /// NetworkServer.DestroyPlayersForConnection.
    /// </summary>
    public virtual void OnServerDisconnect(NetworkConnection conn) { }
    public virtual void OnServerReady(NetworkConnection conn) { NetworkServer.SetClientReady(conn); }
    /// <summary>
    /// Empty in this stub, so no player appears unless a subclass spawns one; Unity's default
    /// instantiates playerPrefab and passes it to NetworkServer.AddPlayerForConnection.
    /// </summary>
    public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId, NetworkReader extraMessageReader) { }
    public virtual void OnServerError(NetworkConnection conn, int errorCode) { }
    /// <summary>
    /// Empty in this stub; Unity's default makes the connection ready and, with autoCreatePlayer
    /// set, adds player 0 through ClientScene.
    /// </summary>
    public virtual void OnClientConnect(NetworkConnection conn) { }
    public virtual void OnClientDisconnect(NetworkConnection conn) { }
    public virtual void OnClientError(NetworkConnection conn, int errorCode) { }
    public virtual void OnClientNotReady(NetworkConnection conn) { }
    public virtual void OnClientSceneChanged(NetworkConnection conn) { }
    public virtual void OnMatchCreate(CreateMatchResponse matchInfo) { }
    public virtual void OnMatchList(ListMatchResponse matchList) { }
}

public class Utility
{
    public static void SetAccessTokenForNetwork(NetworkID netId, NetworkAccessToken accessToken) { }
}
