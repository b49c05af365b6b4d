// Stand-in for the game's own code (not the real game): plain behaviour, only what Skald and the example call.
//
// servers.txt in the game folder stands in for the network: the servers that answer. The host writes it;
// Refresh reads it again. One server a line, fields split by '|' ('#' lines and short lines are skipped):
//   list|backend|name|host:port|players|limit|version|password|online|timestampUtc
//   list: friends or community.  backend: A or B, the matchmaking backend listing a community server (one
//   server may be listed by both, with different timestamps); anything (say "-") for friends.
//   version: like 0.217.46, empty when unknown.  password, online: yes or no.
//   timestampUtc: ISO 8601 like 2024-05-01T12:00:00Z, may be empty.
//   e.g. community|A|Ironhold|203.0.113.5:2456|4|10|0.217.46|no|yes|2024-05-01T12:00:00Z
// Favourites and recent servers: favorite_servers.txt and recent_servers.txt in the game folder, one
// host:port a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

public enum ServerJoinDataType { Dedicated }

public class ServerJoinDataDedicated
{
    public const ushort DefaultPort = 2456;
    public string m_host;
    public ushort m_port;

    public ServerJoinDataDedicated(string host, ushort port) { m_host = host; m_port = port; }

    // "host:port", or "host" for the default port.
    public ServerJoinDataDedicated(string address)
    {
        int colon = address.LastIndexOf(':');
        bool hasPort = colon >= 0 && ushort.TryParse(address.Substring(colon + 1), out m_port);
        m_host = hasPort ? address.Substring(0, colon) : address;
        if (!hasPort) m_port = DefaultPort;
    }

    public override string ToString() => m_host + ":" + m_port;
}

// Where to join; equal when the type and address are (hosts ignoring case).
public class ServerJoinData : IEquatable<ServerJoinData>
{
    public ServerJoinDataType m_type = ServerJoinDataType.Dedicated;
    public ServerJoinDataDedicated Dedicated { get; }

    public ServerJoinData(ServerJoinDataDedicated dedicated) { Dedicated = dedicated; }

    public bool IsValid => !string.IsNullOrEmpty(Dedicated?.m_host) && Dedicated.m_port > 0;
    public override string ToString() => Dedicated?.ToString() ?? "";
    public bool Equals(ServerJoinData other) => other is object && m_type == other.m_type && string.Equals(ToString(), other.ToString(), StringComparison.OrdinalIgnoreCase);
    public override bool Equals(object obj) => Equals(obj as ServerJoinData);
    public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(ToString());
    public static bool operator ==(ServerJoinData a, ServerJoinData b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(ServerJoinData a, ServerJoinData b) => !(a == b);
}

public struct GameVersion
{
    public int m_major, m_minor, m_patch;

    public GameVersion(int major, int minor, int patch) { m_major = major; m_minor = minor; m_patch = patch; }

    public bool IsValid() => m_major > 0 || m_minor > 0 || m_patch > 0;

    internal static GameVersion Parse(string text)
    {
        var p = text.Split('.');
        return p.Length == 3 && int.TryParse(p[0], out int a) && int.TryParse(p[1], out int b) && int.TryParse(p[2], out int c) ? new GameVersion(a, b, c) : default;
    }

    public static bool operator ==(GameVersion a, GameVersion b) => a.m_major == b.m_major && a.m_minor == b.m_minor && a.m_patch == b.m_patch;
    public static bool operator !=(GameVersion a, GameVersion b) => !(a == b);
    public override bool Equals(object obj) => obj is GameVersion v && v == this;
    public override int GetHashCode() => (m_major * 1000 + m_minor) * 1000 + m_patch;
    public override string ToString() => m_major + "." + m_minor + "." + m_patch;
}

public static class Version
{
    /// <summary>
    /// A fixed version in this stub; the game reports the version of the build that is running.
    /// </summary>
    public static readonly GameVersion CurrentVersion = new GameVersion(0, 217, 46);
}

public struct ServerMatchmakingData
{
    public DateTime m_timestampUtc;
}

public class ServerData
{
    public ServerJoinData m_joinData;
    public string m_serverName;
    public int m_playerCount, m_playerLimit;
    public GameVersion m_gameVersion;
    public bool m_passwordProtected, m_online;
    public ServerMatchmakingData m_matchmakingData;
}

public class ServerListEntryData
{
    public ServerJoinData m_joinData;
    public string m_serverName;
    public int m_playerCount, m_playerLimit;
    public GameVersion m_gameVersion;
    public DateTime m_timeStampUtc;
    readonly ServerData m_data;

    // Skald passes null as the second argument; the stand-in ignores it.
    public ServerListEntryData(ServerData data, object status)
    {
        m_data = data;
        (m_joinData, m_serverName, m_playerCount, m_playerLimit) = (data.m_joinData, data.m_serverName, data.m_playerCount, data.m_playerLimit);
        (m_gameVersion, m_timeStampUtc) = (data.m_gameVersion, data.m_matchmakingData.m_timestampUtc);
    }

    public bool IsPasswordProtected => m_data.m_passwordProtected;
    public bool IsOnline => m_data.m_online;
    public bool IsUnjoinable => m_joinData == null || !m_joinData.IsValid;
}

// Reads servers.txt (format at the top of this file).
internal static class ServerFile
{
    internal struct Row { public string List, Backend; public ServerData Data; }

    internal static List<Row> Read()
    {
        string path = Path.Combine(TitleScreen.Folder, "servers.txt");
        var rows = new List<Row>();
        foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
        {
            var f = line.Split('|').Select(s => s.Trim()).ToArray();
            if (line.TrimStart().StartsWith("#") || f.Length < 10) continue;
            var data = new ServerData
            {
                m_serverName = f[2], m_joinData = new ServerJoinData(new ServerJoinDataDedicated(f[3])),
                m_playerCount = int.Parse(f[4]), m_playerLimit = int.Parse(f[5]), m_gameVersion = GameVersion.Parse(f[6]),
                m_passwordProtected = f[7].ToLowerInvariant() == "yes", m_online = f[8].ToLowerInvariant() == "yes",
            };
            if (f[9].Length > 0)
                data.m_matchmakingData.m_timestampUtc = DateTime.Parse(f[9], CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
            rows.Add(new Row { List = f[0].ToLowerInvariant(), Backend = f[1], Data = data });
        }
        return rows;
    }

    internal static List<ServerData> Filter(IEnumerable<ServerData> servers, string filter) =>
        servers.Where(s => string.IsNullOrEmpty(filter) || (s.m_serverName ?? "").IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
}

public interface IServerList
{
    string DisplayName { get; }
    uint TotalServers { get; }
    bool CanRefresh { get; }
    void OnOpen();
    void OnClose();
    void SetFilter(string filter, bool isTyping);
    void Refresh();
    void Tick();
    void GetFilteredList(List<ServerListEntryData> output);
}

// Favourites or recent servers: a text file, one address a line.
public class LocalServerList : IServerList
{
    readonly string m_path;
    readonly List<ServerJoinData> m_entries = new List<ServerJoinData>();
    string m_filter = "";

    public LocalServerList(string displayName, string path) { DisplayName = displayName; m_path = path; Refresh(); }

    public string DisplayName { get; }
    public uint TotalServers => (uint)m_entries.Count;
    public bool CanRefresh => true;
    public int Count => m_entries.Count;
    public ServerJoinData this[int index] => m_entries[index];
    public void Add(ServerJoinData join) { m_entries.Add(join); Save("added " + join + " to"); }
    public void Remove(ServerJoinData join) { m_entries.Remove(join); Save("removed " + join + " from"); }

    void Save(string what)
    {
        File.WriteAllLines(m_path, m_entries.Select(j => j.ToString()));
        Console.WriteLine("[game] " + what + " " + Path.GetFileName(m_path));
    }

    public void Refresh()
    {
        m_entries.Clear();
        if (File.Exists(m_path))
            m_entries.AddRange(File.ReadAllLines(m_path).Select(l => l.Trim()).Where(l => l.Length > 0).Select(l => new ServerJoinData(new ServerJoinDataDedicated(l))));
    }

    public void OnOpen() { } public void OnClose() { } public void Tick() { }
    public void SetFilter(string filter, bool isTyping) => m_filter = filter;

    public void GetFilteredList(List<ServerListEntryData> output)
    {
        var servers = m_entries.Select(j => new ServerData { m_joinData = j, m_serverName = j.ToString() });
        output.Clear();
        output.AddRange(ServerFile.Filter(servers, m_filter).Select(s => new ServerListEntryData(s, null)));
    }
}

public class FriendsServerList : IServerList
{
    List<ServerData> m_servers;
    string m_filter = "";

    public FriendsServerList(string displayName) { DisplayName = displayName; Refresh(); }

    public string DisplayName { get; }
    public uint TotalServers => (uint)m_servers.Count;
    public bool CanRefresh => true;
    public void OnOpen() { } public void OnClose() { } public void Tick() { }
    public void SetFilter(string filter, bool isTyping) => m_filter = filter;
    public void Refresh() => m_servers = ServerFile.Read().Where(r => r.List == "friends").Select(r => r.Data).ToList();

    public void GetFilteredList(List<ServerListEntryData> output)
    {
        output.Clear();
        output.AddRange(ServerFile.Filter(m_servers, m_filter).Select(s => new ServerListEntryData(s, null)));
    }
}

// The community servers, as the matchmaking backends list them.
public class CommunityServerList : IServerList
{
    public CommunityServerList(string displayName) { DisplayName = displayName; }

    static IEnumerable<FileBackend> Backends => MultiBackendMatchmaking.Instance.Backends.OfType<FileBackend>();

    public string DisplayName { get; }
    public uint TotalServers => (uint)Backends.SelectMany(b => b.m_all).Select(s => s.m_joinData).Distinct().Count();
    public bool CanRefresh => true;
    public void OnOpen() { } public void OnClose() { } public void Tick() { }
    public void SetFilter(string filter, bool isTyping) { foreach (var b in Backends) b.SetFilter(filter); }
    public void Refresh() => MultiBackendMatchmaking.Instance.Refresh();

    // Every backend's list one after the other, duplicates and all.
    public void GetFilteredList(List<ServerListEntryData> output)
    {
        output.Clear();
        foreach (var b in Backends) output.AddRange(b.FilteredPublicServerList.Select(s => new ServerListEntryData(s, null)));
    }
}

public interface IMatchmakingBackend
{
    List<ServerData> FilteredPublicServerList { get; }
}

// Two backends, "A" and "B", each listing the community lines of servers.txt marked with its name.
public class MultiBackendMatchmaking
{
    static MultiBackendMatchmaking s_instance;
    public static MultiBackendMatchmaking Instance => s_instance ?? (s_instance = new MultiBackendMatchmaking());

    public List<IMatchmakingBackend> Backends { get; } = new List<IMatchmakingBackend> { new FileBackend("A"), new FileBackend("B") };

    MultiBackendMatchmaking() { Refresh(); }

    internal void Refresh()
    {
        var rows = ServerFile.Read();
        foreach (FileBackend b in Backends) b.Load(rows);
    }
}

internal class FileBackend : IMatchmakingBackend
{
    readonly string m_name;
    internal List<ServerData> m_all = new List<ServerData>();
    string m_filter = "";

    internal FileBackend(string name) { m_name = name; }

    public List<ServerData> FilteredPublicServerList { get; private set; } = new List<ServerData>();

    internal void Load(List<ServerFile.Row> rows)
    {
        m_all = rows.Where(r => r.List == "community" && r.Backend.Equals(m_name, StringComparison.OrdinalIgnoreCase)).Select(r => r.Data).ToList();
        SetFilter(m_filter);
    }

    internal void SetFilter(string filter) => FilteredPublicServerList = ServerFile.Filter(m_all, m_filter = filter);
}

public class ServerListGui : MonoBehaviour
{
#pragma warning disable 0414
    // The game's own lists: left empty here, so Skald builds its own.
    private List<IServerList> m_serverLists = new List<IServerList>();
#pragma warning restore 0414

    // Where a local list ("favorite", "recent") is kept: NAME_servers.txt in the game folder.
    public static string GetServerListLocations(string name) => Path.Combine(TitleScreen.Folder, name + "_servers.txt");

    public static void AddToRecentServersList(ServerJoinData join)
    {
        string path = GetServerListLocations("recent");
        var lines = (File.Exists(path) ? File.ReadAllLines(path) : new string[0]).Select(l => l.Trim())
            .Where(l => l.Length > 0 && new ServerJoinData(new ServerJoinDataDedicated(l)) != join).ToList();
        lines.Insert(0, join.ToString());
        File.WriteAllLines(path, lines);
        Console.WriteLine("[game] added " + join + " to the recent servers");
    }
}
