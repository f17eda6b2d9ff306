/*
 * Exercises hosting, LAN discovery, online matchmaking and joining through the scripted UI driver
 * (Do, Until) inherited from Play. The remote end is played by TcpListener and TcpClient sockets
 * on loopback or, in one test, by a second process launched from the assembly that holds Program
 * and driven over its standard input. Helpers pick free ports, accept one connection with a time
 * limit, and write length-prefixed typed messages so that a raw socket can pose as a server or a
 * client. Each test then reads the outcome from NetServer.instance, its discovery component, the
 * active scene and on-screen Text labels.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// Hosting and joining; peers are raw sockets on 127.0.0.1 or a second example process.
public class NetworkTests : Play
{
    /// <summary>
    /// Reads the port the listener is really bound to, which is needed whenever it was started on
    /// port 0 and the system chose the number.
    /// </summary>
    static int Port(TcpListener l) => ((IPEndPoint)l.LocalEndpoint).Port;

    static int FreePort()
    {
        // Port 0 asks the system for an unused port, and stopping the listener frees that number
        // again so the game's own server can bind it.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int p = Port(l);
        l.Stop();
        return p;
    }

    static TcpClient Accept(TcpListener l)
    {
        Task<TcpClient> t = l.AcceptTcpClientAsync();
        // Waits at most 5000 ms for the game to connect; on timeout the assertion fails the test
        // instead of blocking, and Result is read only after a successful wait.
        Assert.True(t.Wait(5000));
        return t.Result;
    }

    // One message as the stand-in's transport frames it: int length, short type, bytes.
    static void Send(TcpClient c, short type, MessageBase m)
    {
        var w = new NetworkWriter();
        // A null message leaves the body empty, so the frame is just a zero length followed by the
        // type.
        m?.Serialize(w);
        byte[] d = w.ToArray();
        var bw = new BinaryWriter(c.GetStream());
        // BinaryWriter writes little-endian, so the header is four length bytes and then two type
        // bytes, and the length counts only the body; Flush pushes it all onto the socket.
        bw.Write(d.Length);
        bw.Write(type);
        bw.Write(d);
        bw.Flush();
    }

    static byte[] Spawn(string nick, int team)
    {
        var w = new NetworkWriter();
        // The bytes of a SpawnMessage for this nickname and team, with the other two fields zero,
        // are what an add-player request carries as its payload.
        new NetServer.SpawnMessage(0, nick, team, 0).Serialize(w);
        return w.ToArray();
    }

    /// <summary>
    /// Collects the texts of every Text under the named transform in hierarchy order, which is how
    /// the match list buttons are compared.
    /// </summary>
    static string[] Labels(string list) => Get<Transform>(list).GetComponentsInChildren<Text>().Select(t => t.text).ToArray();

    [Fact]
    public void HostLan_BroadcastsAndStopsWhenTeamFull()
    {
        NetServer ns = NetServer.instance;
        ns.networkPort = FreePort();
        // With a team size of 1, the broadcast carries the default nickname followed by "1 in
        // team", and the server allows two connections.
        Do("set TeamSizeSlider 1", "click HostButton", "wait 5");
        Assert.Equal("Noob 1 in team", ns.disc.broadcastData);
        Assert.True(ns.disc.running && ns.disc.isServer);
        Assert.Equal(2, ns.maxConnections);
        Assert.Equal("Arena", Scene);
        Assert.Equal(2, All.Length);
        // Once the host takes a slot in team 0, discovery must stop broadcasting.
        Do("click Team0Button", "wait 2");
        Assert.False(ns.disc.running);
    }

    [Fact]
    public void FindLanGame_JoinsHostProcessAndPlaysItsBattle()
    {
        // The process id in the nickname makes the host's list label unique to this run, and a
        // fresh temporary file is passed as the child's prefs path and deleted at the end.
        string nick = "Host" + Environment.ProcessId, label = nick + " 2 in team", prefs = Path.GetTempFileName();
        var psi = new ProcessStartInfo("dotnet", $"\"{typeof(Program).Assembly.Location}\" --fast --prefs \"{prefs}\"")
        { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
        using Process host = Process.Start(psi);
        var mapUp = new System.Threading.ManualResetEventSlim();
        // mapUp is set by the first output line that starts with "--- screen", which the queued
        // show command prints once the host's ten-frame wait is over.
        host.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.StartsWith("--- screen")) mapUp.Set(); };
        host.BeginOutputReadLine();
        // Passed to each Until as its per-poll action, so the host advances one frame every time
        // this process checks again.
        Action pump = () => host.StandardInput.WriteLine("wait 1");
        try
        {
            // The commands are queued in order: the host's settings come before HostButton, and
            // show comes after the wait.
            foreach (string l in new[] { "type NickField " + nick, "set TeamSizeSlider 2", "set MapSlider 1", "click HostButton", "wait 10", "show" })
                host.StandardInput.WriteLine(l);
            Do("click LanButton");
            Until(() => Object.FindObjectsOfType<Text>().Any(t => t.text == label), pump, 1000);
            // After these clicks, this side's discovery must no longer be running before it joins.
            Do("click UpdateToggle", "click StopButton");
            Assert.False(NetServer.instance.disc.running);
            Assert.True(mapUp.Wait(30000)); // the host's map is up (in host mode it loads twice) before anyone joins
            // Joining must land this client in Depot with team 1 showing 0/2 before it picks a
            // team.
            Do("click " + label);
            Until(() => Scene == "Depot" && GameObject.Find("Team1Count") != null && TextOf("Team1Count") == "0/2", pump);
            Do("click Team1Button");
            Until(() => TextOf("Team1Count") == "1/2", pump);
            // The host's objects reach this client: its own player with the HUD, the others moving.
            Until(() => All.Length == 4 && GameObject.Find("AmmoText") != null && TextOf("AmmoText") == "12/12", pump);
            Do("hold Fire"); // a command to the host, whose weapon state comes back
            Until(() => TextOf("AmmoText") != "12/12", pump);
            Do("release Fire");
            // The first player without authority is driven by the host, so a change in its
            // position shows movement state arriving from the host.
            PlayerControl other = All.First(p => !p.hasAuthority);
            Vector3 was = other.transform.position;
            Until(() => other.transform.position != was, pump);
        }
        finally
        {
            // Closing stdin ends the host's script; if it has not exited within five seconds it is
            // killed, and the prefs file is removed in every case.
            host.StandardInput.Close();
            if (!host.WaitForExit(5000)) host.Kill();
            File.Delete(prefs);
        }
    }

    [Fact]
    public void InternetMatches_ListJoinFailAndCreate()
    {
        var srv = new TcpListener(IPAddress.Loopback, 0);
        srv.Start();
        // A separate NetworkManager pointing at the loopback listener creates the four-slot Cup
        // match, so joining Cup can be observed as a TCP connect.
        NetworkManager rival = new GameObject("Rival").AddComponent<NetworkManager>();
        rival.networkAddress = "127.0.0.1";
        rival.networkPort = Port(srv);
        rival.gameObject.AddComponent<NetworkMatch>().CreateMatch("Cup", 4, true, "", null);
        Do("match Gone 6", "click OnlineButton", "wait 1");
        Assert.Equal(new[] { "Cup 1/4", "Gone 1/6" }, Labels("MatchList"));
        // Once Gone is removed, clicking its stale entry must fail and show FailPanel.
        Do("nomatch Gone", "click Gone 1/6", "wait 1");
        Assert.NotNull(GameObject.Find("FailPanel"));
        Do("click Back6", "click OnlineButton", "wait 1", "click Cup 1/4");
        using TcpClient peer = Accept(srv);
        srv.Stop();
        NetServer ns = NetServer.instance;
        // Passing OnMatchCreate as the callback makes this instance host its own two-slot match,
        // which starts a server and loads Arena.
        ns.matchMaker.CreateMatch("Mine", 2, true, "", ns.OnMatchCreate);
        Do("wait 5");
        Assert.True(NetworkServer.active);
        Assert.Equal("Arena", Scene);
        Do("click MenuButton", "wait 2", "click OnlineButton", "wait 1"); // the host's match goes with it
        Assert.Equal(new[] { "Cup 1/4" }, Labels("MatchList"));
    }

    // This client joins a raw server on 127.0.0.1, which tells it the map.
    static TcpClient JoinRawServer(string map)
    {
        var srv = new TcpListener(IPAddress.Loopback, 0);
        srv.Start();
        NetServer.instance.networkAddress = "127.0.0.1";
        NetServer.instance.networkPort = Port(srv);
        // The listener is stopped after its single accept, but the accepted socket stays open and
        // is returned, so the caller decides when the server drops.
        NetServer.instance.StartClient();
        TcpClient server = Accept(srv);
        srv.Stop();
        Send(server, 32, null); // connected
        Send(server, (short)NetServer.MsgType.GameInfo, new NetServer.GameInfo(map));
        return server;
    }

    [Fact]
    public void LoadingScreen_FollowsProgress()
    {
        using TcpClient server = JoinRawServer("Depot");
        // On the first frame after GameInfo, the loading screen already shows 25% and a
        // quarter-filled bar.
        Until(() => GameObject.Find("LoadingText")?.GetComponent<Text>().text == "25%");
        Assert.Equal(0.25f, Get<Image>("LoadingBar").fillAmount);
        Do("wait 1"); // a quarter a frame; the frame that reaches 1 loads the map
        Assert.Equal(("50%", 0.5f), (TextOf("LoadingText"), Get<Image>("LoadingBar").fillAmount));
        Do("wait 1");
        Assert.Equal("Depot", Scene);
    }

    [Fact]
    public void ToMenu_StopsClientServerMatchmakerDiscovery()
    {
        NetServer ns = NetServer.instance;
        ns.networkPort = FreePort();
        Do("click HostButton", "wait 5");
        // The matchmaker is started by hand so that server, client, discovery and matchmaker are
        // all up before the menu button has to shut them down.
        ns.StartMatchMaker();
        Assert.True(NetworkServer.active && NetworkClient.active && ns.disc.running);
        Do("click MenuButton");
        Assert.Equal("Menu", Scene);
        Assert.False(NetworkServer.active || NetworkClient.active || ns.disc.running);
        Assert.Null(ns.matchMaker);
    }

    [Fact]
    public void Leaving_DroppedClientGoesToMenuLeaverFreesSlot()
    {
        // Disposing the raw server's socket drops the connection, and the client must then return
        // to the menu by itself.
        using (TcpClient server = JoinRawServer("Arena"))
            Until(() => Scene == "Arena");
        Until(() => Scene == "Menu");

        NetServer ns = NetServer.instance;
        ns.networkPort = FreePort();
        Do("wait 1", "set TeamSizeSlider 1", "click HostButton", "wait 5");
        string log = MenuTests.Output(() =>
        {
            using (var c = new TcpClient()) // leaves before adding a player; what it tells the server is not taken
            {
                c.Connect(IPAddress.Loopback, ns.networkPort);
                // Count reaches 2 once the raw socket is registered beside the host's own
                // connection.
                Until(() => NetworkServer.connections.Count == 2);
                Send(c, (short)NetServer.MsgType.TeamInfo, new NetServer.TeamInfo(0, new NetServer.Team(5)));
                Send(c, (short)NetServer.MsgType.GameInfo, new NetServer.GameInfo("Depot"));
            }
            Until(() => NetworkServer.connections.Count == 1);
        });
        Assert.DoesNotContain("Exception", log);
        // The TeamInfo and GameInfo sent by the departing client change neither team 0's size nor
        // the map.
        Assert.Equal((1, "Arena", "Arena"), (ns.teams[0].max_humans, ns.map, Scene));
        using (var c = new TcpClient())
        {
            c.Connect(IPAddress.Loopback, ns.networkPort);
            Until(() => NetworkServer.connections.Count == 2);
            // Adding a player for team 0 takes its only human slot, so discovery stops while the
            // team is full.
            Send(c, 37, new AddPlayerMessage { playerControllerId = 0, msgData = Spawn("Raw", 0) });
            Until(() => ns.teams[0].humans_num == 1);
            Assert.False(ns.disc.running);
            // Overwriting the count label lets the test see it redrawn after the client leaves.
            Get<Text>("Team0Count").text = "?";
        }
        // Closing the socket must free the slot again: 0/1 shown, humans flag false, discovery
        // back on and no player named Raw left.
        Until(() => TextOf("Team0Count") == "0/1");
        Assert.False(ns.teams[0].humans[0]);
        Assert.True(ns.disc.running);
        Assert.DoesNotContain(All, p => p.name == "Raw");
    }

    [Fact]
    public void Rules_TeamSlots_FirstFreeReplacesBotFullOrBadTeamRefused()
    {
        Single(2);
        NetServer ns = NetServer.instance;
        // Team 1 has two slots, so the third request for it is refused, and team 2 and -1 are out
        // of range, which leaves exactly two humans.
        foreach (int team in new[] { 1, 1, 1, 2, -1 })
        {
            ns.OnServerAddPlayer(new NetworkConnection(), 0, new NetworkReader(Spawn("P", team)));
            Do("wait 1");
            // After the first join, only slot 0 is human and it holds the new player's netId,
            // showing that the first free slot is the one replaced.
            if (ns.teams[1].humans_num == 1)
            {
                Assert.Equal(new[] { true, false }, ns.teams[1].humans);
                Assert.Equal(ns.teams[1].players[0], All.Single(p => p.name == "P").netId);
            }
        }
        Assert.Equal(2, ns.teams[1].humans_num);
        Assert.Equal(new[] { "P", "P" }, All.Where(p => Logic(p).team == 1).Select(p => p.name));
        // Team 0 keeps exactly two players, so the refused requests spawned nobody there.
        Assert.Equal(2, All.Count(p => Logic(p).team == 0));
    }
}
