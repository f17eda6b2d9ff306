/*
 * Runs a two-team match on top of NetworkManager, keeping per-team slot tables of player netIds
 * and syncing them to clients with custom TeamInfo and GameInfo messages. Hosting builds the teams
 * and loads the map, and every scene load on the server spawns bots into slots no human holds. A
 * connecting client receives each team and then the map name, which triggers LoadBattle. Once its
 * level loads, the client readies, and SpawnPlayer sends a SpawnMessage that lets the server claim
 * a free human slot, replace the bot there and rebroadcast that team. Discovery broadcasting stops
 * when a team fills and restarts when a human leaves.
 */
using System;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;
using UnityEngine.SceneManagement;

public class NetServer : NetworkManager
{
    /// <summary>
    /// Custom message ids used by both sides: server and client register SetTeam and SetGame under
    /// these values, and every send casts them to short.
    /// </summary>
    public enum MsgType : short
    {
        TeamInfo = 2000,
        GameInfo = 2001
    };  

    public static NetServer instance;
    public NetworkDiscovery disc;
    /// <summary>
    /// Has two entries once a server or client starts, and is null before that; on clients each
    /// entry is overwritten from a TeamInfo message.
    /// </summary>
    public Team[] teams = null;
    public string nickname;
    public int team_size;
    public string map;
    public AsyncOperation loading = null;
    public NetworkConnection my_conn = null;
    public int my_num = -1;

    #region Server

    /// <summary>
    /// Parallel arrays indexed by slot: players holds the netId now occupying each slot, human or
    /// bot, and humans marks slots taken by a connected player; humans_num counts those flags and
    /// max_humans equals the slot count.
    /// </summary>
    [Serializable]
    public struct Team
    {
        public NetworkInstanceId[] players;
        public bool[] humans;
        public int max_humans;
        public int humans_num;

        public Team(int plrnum)
        {
            players = new NetworkInstanceId[plrnum];
            humans = new bool[plrnum];
            max_humans = plrnum;
            humans_num = 0;
        }
    }

    [Serializable]
    public class TeamInfo : MessageBase
    {
        public int num;
        public Team team;

        public TeamInfo(int _num, Team _team)
        {
            num = _num;
            team = _team;
        }

        /// <summary>
        /// Field order must match Deserialize: packed num first, then the team via
        /// _WriteTeam_NetServer and _ReadTeam_NetServer.
        /// </summary>
        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32((uint)num);
            Unity.GeneratedNetworkCode._WriteTeam_NetServer(writer, team);
        }

        public override void Deserialize(NetworkReader reader)
        {
            num = (int)reader.ReadPackedUInt32();
            team = Unity.GeneratedNetworkCode._ReadTeam_NetServer(reader);
        }
    }

    [Serializable]
    public class GameInfo : MessageBase
    {
        public string map_name;

        public GameInfo(string _map)
        {
            map_name = _map;
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(map_name);
        }

        public override void Deserialize(NetworkReader reader)
        {
            map_name = reader.ReadString();
        }
    }

    #region CONNECTION

    /// <summary>
    /// Teams go before the GameInfo so the client already holds team data when SetGame starts
    /// loading; all of these messages go only to the new connection.
    /// </summary>
    public override void OnServerConnect(NetworkConnection conn)
    {
        for(int i = 0; i < teams.Length; i++)
        {
            NetworkServer.SendToClient(conn.connectionId, (short)(MsgType.TeamInfo),
                new TeamInfo(i, teams[i]));
        }
        NetworkServer.SendToClient(conn.connectionId, (short)(MsgType.GameInfo),
            new GameInfo(map));
        Debug.Log("Sended gameinfo");
    }

    public override void OnServerDisconnect(NetworkConnection conn)
    {
        // A connection that never added a player holds no slot.
        if (conn.playerControllers.Count == 0) return;
        PlayerLogics pl = conn.playerControllers[0].gameObject.GetComponent<PlayerLogics>();
        teams[pl.team].humans_num--;
        teams[pl.team].humans[pl.num_in_team] = false;
        Logger.Log(Logger.Nickname(pl.GetComponent<PlayerControl>().name, pl.team) + " leaved game");
        // The slot's old netId stays in players, and no bot is put back into the slot here.
        NetworkServer.DestroyPlayersForConnection(conn);
        foreach (NetworkConnection nc in NetworkServer.connections)
        {
            if (nc != conn)
                NetworkServer.SendToClient(nc.connectionId, (short)(MsgType.TeamInfo), new TeamInfo(pl.team, teams[pl.team]));
        }
        if (teams[pl.team].humans_num < teams[pl.team].max_humans)
        {
            instance.disc.StartAsServer();
        }
    }

    public override void OnServerReady(NetworkConnection conn)
    {
        NetworkServer.SetClientReady(conn);
    }

    /// <summary>
    /// Extra payload of the client's AddPlayer call (see SpawnPlayer), read in OnServerAddPlayer;
    /// every int travels as a packed uint32, in the order Serialize writes them.
    /// </summary>
    public class SpawnMessage : MessageBase
    {
        public int SkinNum;
        public string nickname;
        public int team;
        public int spawnpos;

        public SpawnMessage(int _SkinNum, string _nickname, int _team, int _spawnpos)
        {
            SkinNum = _SkinNum;
            nickname = _nickname;
            team = _team;
            spawnpos = _spawnpos;
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32((uint)SkinNum);
            writer.Write(nickname);
            writer.WritePackedUInt32((uint)team);
            writer.WritePackedUInt32((uint)spawnpos);
        }

        public override void Deserialize(NetworkReader reader)
        {
            SkinNum = (int)reader.ReadPackedUInt32();
            nickname = reader.ReadString();
            team = (int)reader.ReadPackedUInt32();
            spawnpos = (int)reader.ReadPackedUInt32();
        }
    }

    public override void OnServerAddPlayer(NetworkConnection conn, short playerControllerId, NetworkReader msg)
    {
        SpawnMessage extraMessage = new SpawnMessage(0, string.Empty, 0, 0);
        extraMessage.Deserialize(msg);
        // A bad team index here, or a full team below, means no player is created and nothing is
        // sent back.
        if (extraMessage.team < 0 || extraMessage.team >= teams.Length)
        {
            return;
        }
        // Claims the first free human slot. Example: humans [true, false, false] gives slot 1 and
        // raises humans_num to 2.
        int slot = -1;
        for (int i = 0; i < teams[extraMessage.team].humans.Length; i++)
        {
            if (!teams[extraMessage.team].humans[i])
            {
                teams[extraMessage.team].humans[i] = true;
                slot = i;
                teams[extraMessage.team].humans_num++;
                break;
            }
        }
        if (slot < 0)
        {
            return;
        }
        my_num = slot;
        // Whatever object held that slot, such as a bot from SpawnBots, is destroyed so the human
        // takes its place.
        GameObject old_obj = NetworkServer.FindLocalObject(teams[extraMessage.team].players[my_num]);
        if(old_obj != null)
        {
            NetworkServer.Destroy(old_obj);
        }
        // Last slot taken: advertising stops, but only if discovery is running as server.
        if (teams[extraMessage.team].humans_num >= teams[extraMessage.team].max_humans)
        {
            if(instance.disc.isServer)instance.disc.StopBroadcast();
        }
        GameObject player = (GameObject)Instantiate(playerPrefab, Spawns.GetTeamSpawnPos(extraMessage.team), Quaternion.identity);
        PlayerControl pctrl = player.GetComponent<PlayerControl>();
        NetworkServer.AddPlayerForConnection(conn, player, playerControllerId);
        // Sent after AddPlayerForConnection, which spawns the object, so clients already have it
        // when the RPC arrives.
        pctrl.CallRpcSetPosition(Spawns.GetTeamSpawnPos(extraMessage.team));
        teams[extraMessage.team].players[my_num] = pctrl.netId;
        pctrl.name = extraMessage.nickname;
        PlayerLogics pl = player.GetComponent<PlayerLogics>();
        pl.Networkteam = extraMessage.team;
        pl.Networknum_in_team = my_num;
        pl.Networkskin = extraMessage.SkinNum;
        player.GetComponent<NetworkIdentity>().AssignClientAuthority(conn);
        pctrl.AddDefWpn();
        pctrl.CallRpcSetupPlayer();
        foreach (NetworkConnection nc in NetworkServer.connections) NetworkServer.SendToClient(nc.connectionId, (short)(MsgType.TeamInfo), new TeamInfo(extraMessage.team, teams[extraMessage.team]));
    }
    #endregion

    #region GAME
    public override void OnStartServer()
    {
        disc.broadcastVersion = 0;
        disc.broadcastSubVersion = 1;

        teams = new Team[2];
        for (int i = 0; i < 2; i++)
        {
            teams[i] = new Team(instance.team_size);
        }
        // Handlers exist on the server too, but SetTeam and SetGame drop messages from server-side
        // connections.
        NetworkServer.RegisterHandler((short)(MsgType.TeamInfo), SetTeam);
        NetworkServer.RegisterHandler((short)(MsgType.GameInfo), SetGame);
        SceneManager.LoadScene(map);
    }

    /// <summary>
    /// Bots go into every slot without a human. Example: team_size 4 with a human in slot 1 gives
    /// Bot 0, Bot 2 and Bot 3, each placed j units along world forward from the team spawn so they
    /// do not overlap.
    /// </summary>
    public void SpawnBots()
    {
        for (int i = 0; i < 2; i++)
        {
            for (int j = 0; j < teams[i].players.Length; j++)
            {
                if (!teams[i].humans[j])
                {
                    GameObject player = (GameObject)Instantiate(playerPrefab, Spawns.GetTeamSpawnPos(i) + Vector3.forward * j, Quaternion.identity);
                    PlayerControl pctrl = player.GetComponent<PlayerControl>();
                    pctrl.name = "Bot " + j.ToString();
                    PlayerLogics pl = player.GetComponent<PlayerLogics>();
                    pl.Networkteam = i;
                    pl.Networknum_in_team = j;
                    // Spawned without a connection, so no client owns a bot; netId is read only
                    // after spawning assigns it.
                    NetworkServer.Spawn(player);
                    teams[i].players[j] = pctrl.netId;
                    Weapon wpn = Instantiate(PrefabManager.GetWeapon(UnityEngine.Random.Range(0, PrefabManager.GetWeaponCount()))).GetComponent<Weapon>();
                    NetworkServer.Spawn(wpn.gameObject);
                    pctrl.CallRpcAddWeapon(wpn.netId);
                    pctrl.cur_wpn = wpn.slot;
                    pctrl.CallRpcSetupBot();
                }
            }
        }
    }
    public void OnServerRemovePlayer(NetworkConnection conn, short playerControllerId)
    {
        PlayerController player = conn.playerControllers[playerControllerId];
        if (player.unetView != null && player.unetView.gameObject != null)
        {
            NetworkServer.Destroy(player.unetView.gameObject);
        }
    }

    public override void OnServerError(NetworkConnection conn, int errorCode)
    {
        Debug.Log("Server error " + errorCode);
    }

    /// <summary>
    /// Base behaviour is not called; readying and adding the player happen later, in
    /// OnLevelWasLoaded and SpawnPlayer.
    /// </summary>
    public override void OnClientConnect(NetworkConnection conn)
    {
        my_conn = conn;
    }

    public override void OnClientDisconnect(NetworkConnection conn)
    {
        Debug.Log(conn.address + " disconnected");
        SceneManager.LoadScene("Menu");
        StopClient();
    }

    public override void OnClientError(NetworkConnection conn, int errorCode)
    {
        Debug.Log("Error on " + conn.address + ", number " + errorCode);
    }

    public override void OnClientNotReady(NetworkConnection conn)
    {
        Debug.Log(conn.address + " not ready");
    }

    public override void OnStartClient(NetworkClient client)
    {
        client.RegisterHandler((short)(MsgType.TeamInfo), SetTeam);
        client.RegisterHandler((short)(MsgType.GameInfo), SetGame);
        teams = new Team[2];
    }

    public override void OnClientSceneChanged(NetworkConnection conn)
    {

    }

    #endregion

    #region Internet

    /// <summary>
    /// On success the token is stored for the network id and hosting starts on that match; a failed
    /// create does nothing.
    /// </summary>
    public override void OnMatchCreate(CreateMatchResponse matchInfo)
    {
        if (matchInfo.success)
        {
            Utility.SetAccessTokenForNetwork(matchInfo.networkId, new NetworkAccessToken(matchInfo.accessTokenString));
            StartHost(new MatchInfo(matchInfo));
        }
    }

    public override void OnMatchList(ListMatchResponse matchList)
    {
        Debug.Log("heard about " + matchList.matches.Count.ToString() + " matches");
    }

    /// <summary>
    /// Not an override. On success the client connects to the match's address and port; on failure
    /// panel 6 is shown.
    /// </summary>
    public void OnMatchJoined(JoinMatchResponse matchInfo)
    {
        Debug.Log("Joined match on " + matchInfo.address);
        if (matchInfo.success)
        {
            Utility.SetAccessTokenForNetwork(matchInfo.networkId, new NetworkAccessToken(matchInfo.accessTokenString));
            networkAddress = matchInfo.address;
            networkPort = matchInfo.port;
            this.StartClient(new MatchInfo(matchInfo));
        }
        else
        {
            Debug.Log("Join failure");
            MainMenu.instance.EnableSinglePanel(6);
        }
    }
    #endregion
    #endregion

    #region Client

    /// <summary>
    /// The newest instance always wins: an older instance's whole GameObject is destroyed. disc
    /// must be on the same GameObject.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(instance.gameObject);
            instance = this;
        }
        disc = GetComponent<NetworkDiscovery>();
    }

    private void SetTeam(NetworkMessage message)
    {
        // Messages on a server-side connection are ignored, so only the client side applies team
        // and map updates.
        if (NetworkServer.connections.Contains(message.conn)) return;
        TeamInfo ti = new TeamInfo(0, teams[0]);
        ti.Deserialize(message.reader);
        teams[ti.num] = ti.team;
        if (InputCanvas.instance != null) InputCanvas.instance.UpdateTeamInfos(ti.num);
    }

    private void SetGame(NetworkMessage message)
    {
        if (NetworkServer.connections.Contains(message.conn)) return;
        GameInfo gi = new GameInfo(map);
        gi.Deserialize(message.reader);
        map = gi.map_name;
        Debug.Log("Map is " + map);
        LoadBattle();
    }

    /// <summary>
    /// Runs after every scene load. The server spawns scene network objects, then bots; a connected
    /// client adds the action UI and readies once, skipping build index 0.
    /// </summary>
    void OnLevelWasLoaded(int num)
    {
        if (NetworkServer.active)
        {
            NetworkServer.SpawnObjects();
            SpawnBots();
        }
        if (NetworkClient.active && my_conn != null)
        {
            if (num != 0)
            {
                Instantiate(PrefabManager.instance.ActionUI);
                if (!ClientScene.ready)
                {
                    ClientScene.Ready(my_conn);
                }
            }
        }
    }
    public void SpawnPlayer(int _team)
    {
        // The SpawnMessage becomes the AddPlayer extra message read by OnServerAddPlayer, which
        // ignores spawnpos.
        ClientScene.AddPlayer(my_conn, 0, new SpawnMessage(Shop.instance.Skins.equipped, nickname, _team, 0));
    }
    private void LoadBattle()
    {
        MainMenu.instance.EnableSinglePanel(4);
        MainMenu.instance.StartLoading();
    }
    #endregion
}
