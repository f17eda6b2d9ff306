// Stand-in for Unity's networking (UNET): the matchmaking service, kept in the process.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking.Match;

public abstract class Response
{
    public bool success;
}

public class BasicResponse : Response { }

public class CreateMatchResponse : BasicResponse
{
    public string address, accessTokenString;
    public int port;
    public NetworkID networkId;
}

public class JoinMatchResponse : BasicResponse
{
    public string address, accessTokenString;
    public int port;
    public NetworkID networkId;
}

public class ListMatchResponse : BasicResponse
{
    public List<MatchDesc> matches = new();
}

public class MatchDesc
{
    public NetworkID networkId;
    public string name;
    public int currentSize, maxSize;
}

public class MatchInfo
{
    public string address;
    public int port;
    public NetworkID networkId;

    /// <summary>
    /// The access token string is dropped here. Unity's MatchInfo keeps it as a NetworkAccessToken.
    /// </summary>
    public MatchInfo(CreateMatchResponse matchResponse) : this(matchResponse.address, matchResponse.port, matchResponse.networkId) { }
    public MatchInfo(JoinMatchResponse matchResponse) : this(matchResponse.address, matchResponse.port, matchResponse.networkId) { }
    MatchInfo(string a, int p, NetworkID id) { address = a; port = p; networkId = id; }
}

// Replies come at the next network step, as the web service's would come later.
public class NetworkMatch : MonoBehaviour
{
    public delegate void ResponseDelegate<T>(T response);

    class Entry
    {
        public NetworkID id;
        public string name, password, token, address;
        public int port, size;
        public bool advertise;
        public NetworkManager host;

        // The host and the remote clients of the manager that made it, while it serves.
        public int current => 1 + (host != null && NetworkServer.active && NetworkServer.manager == host ? NetworkServer.remoteCount : 0);
    }

    static readonly List<Entry> s_Matches = new();
    static ulong s_NextId = 1;

    internal static void Reset() { s_Matches.Clear(); s_NextId = 1; }

    public Coroutine CreateMatch(string matchName, uint matchSize, bool matchAdvertise, string matchPassword, ResponseDelegate<CreateMatchResponse> callback)
    {
        var m = GetComponent<NetworkManager>();
        var e = new Entry
        {
            id = (NetworkID)s_NextId++, name = matchName ?? "", size = (int)matchSize, advertise = matchAdvertise,
            password = matchPassword ?? "", token = Guid.NewGuid().ToString("N"), host = m,
            address = m != null ? m.networkAddress : "127.0.0.1", port = m != null ? m.networkPort : 7777
        };
        s_Matches.Add(e);
        return Reply(callback, new CreateMatchResponse { success = true, address = e.address, port = e.port, networkId = e.id, accessTokenString = e.token });
    }

    public Coroutine ListMatches(int startPageNumber, int resultPageSize, string matchNameFilter, ResponseDelegate<ListMatchResponse> callback)
    {
        var found = s_Matches.Where(e => e.advertise && (string.IsNullOrEmpty(matchNameFilter) || e.name.Contains(matchNameFilter)))
            .Skip(startPageNumber * resultPageSize).Take(resultPageSize)
            .Select(e => new MatchDesc { networkId = e.id, name = e.name, currentSize = e.current, maxSize = e.size });
        return Reply(callback, new ListMatchResponse { success = true, matches = found.ToList() });
    }

    public Coroutine JoinMatch(NetworkID netId, string matchPassword, ResponseDelegate<JoinMatchResponse> callback)
    {
        var e = s_Matches.Find(x => x.id == netId && x.password == (matchPassword ?? ""));
        return Reply(callback, e == null
            ? new JoinMatchResponse { success = false }
            : new JoinMatchResponse { success = true, address = e.address, port = e.port, networkId = e.id, accessTokenString = e.token });
    }

    public Coroutine DestroyMatch(NetworkID netId, ResponseDelegate<BasicResponse> callback)
    {
        bool found = s_Matches.RemoveAll(x => x.id == netId) > 0;
        return Reply(callback, new BasicResponse { success = found });
    }

    Coroutine Reply<T>(ResponseDelegate<T> callback, T response)
    {
        if (callback != null) NetHub.Post(() => { if (this != null) callback(response); });
        // The returned Coroutine runs nothing and is not tied to the reply. In Unity the request
        // runs as a coroutine that ends when the service answers.
        return new Coroutine();
    }
}
