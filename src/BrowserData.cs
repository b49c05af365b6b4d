/*
 * Builds and sorts the rows shown by Skald's server browser from the game's server lists. Resolve
 * finds the game's ServerListGui on first use and reads its private list collection by reflection.
 * When that collection is missing or empty, Resolve builds and owns its own set of lists instead.
 * A failure sets a flag that keeps the browser off until Invalidate resets all state. The UI calls
 * Opened, Closed, Tab, SetFilter, Refresh and Sort, then Tick, which updates every list, gathers
 * the current tab's entries into Scratch, joins each with its saved Servers entry into Rows, and
 * sorts Rows with Compare.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace BRATAVIK.Skald
{
    /// <summary>
    /// All state is static and shared by every caller, so there is one browser state per session
    /// until Invalidate clears it.
    /// </summary>
    internal static class BrowserData
    {
        /// <summary>
        /// Name is the only column that sorts ascending when first chosen; every other column
        /// starts descending.
        /// </summary>
        internal enum Column { Name, Players, Version, Password, Online }
        /// <summary>
        /// One display row: the list entry joined with any saved record for the same server.
        /// </summary>
        internal struct Row
        {
            public ServerListEntryData Entry;
            /// <summary>
            /// Null when Servers has no record for Key.
            /// </summary>
            public Servers.Entry Saved;
            public string Key;
            /// <summary>
            /// The saved nickname when one is set, otherwise the server's own name; Compare uses it
            /// for name order and for breaking ties.
            /// </summary>
            public string Display;
            /// <summary>
            /// True only when the entry reports a valid game version that differs from the running
            /// one.
            /// </summary>
            public bool VersionMismatch;
        }

        /// <summary>
        /// Cached on the first Resolve that finds a driver, so the field lookup runs once.
        /// </summary>
        private static FieldInfo _serverListsField;
        private static List<IServerList> _lists;
        /// <summary>
        /// Once set, Resolve returns false on every call until Invalidate clears it.
        /// </summary>
        private static bool _broken;
        /// <summary>
        /// True only when Build created the lists, so Invalidate disposes only lists this class
        /// made.
        /// </summary>
        private static bool _owned;
        private static int _tab;
        /// <summary>
        /// Kept separately so the filter survives tab switches and can be set before the lists
        /// resolve.
        /// </summary>
        private static string _filter = "";

        /// <summary>
        /// Reused on each Tick and cleared before it is filled again.
        /// </summary>
        private static readonly List<ServerListEntryData> Scratch = new List<ServerListEntryData>();
        private static readonly List<Row> Rows = new List<Row>();

        /// <summary>
        /// Favourites must stay at index 0, because the Favourites property reads the first list.
        /// Returns null on any error.
        /// </summary>
        private static List<IServerList> Build()
        {
            try
            {
                return new List<IServerList>
                {
                    new LocalServerList("$menu_favorite", ServerListGui.GetServerListLocations("favorite")),
                    new LocalServerList("$menu_recent", ServerListGui.GetServerListLocations("recent")),
                    new FriendsServerList("$menu_friends"),
                    new CommunityServerList("$menu_community"),
                };
            }
            catch (Exception e)
            {
                Safety.Failed("BrowserData.Build", e);
                return null;
            }
        }

        internal static bool Unavailable => _broken;
        internal static List<Row> Current => Rows;

        /// <summary>
        /// Zero until Resolve succeeds.
        /// </summary>
        internal static int TabCount => _lists?.Count ?? 0;

        internal static string TabName(int index)
        {
            if (_lists == null || index < 0 || index >= _lists.Count) return "";
            try
            {
                string name = _lists[index].DisplayName;
                // Falls back to the raw token when localization is not ready yet.
                return Localization.instance != null ? Localization.instance.Localize(name) : name;
            }
            catch (Exception e)
            {
                Safety.Failed("BrowserData.TabName", e);
                return "";
            }
        }

        internal static int TabTotal(int index)
        {
            if (_lists == null || index < 0 || index >= _lists.Count) return 0;
            // The current tab reports the size of the built Rows; other tabs report the list's own
            // total.
            try { return index == _tab ? Rows.Count : (int)_lists[index].TotalServers; }
            catch (Exception e) { Safety.Failed("BrowserData.TabTotal", e); return 0; }
        }

        internal static int Tab
        {
            get { return _tab; }
            set
            {
                // Ignores out-of-range values and the current tab, so OnClose and OnOpen run only
                // on a real change.
                if (_lists == null || value == _tab || value < 0 || value >= _lists.Count) return;
                try { _lists[_tab].OnClose(); }
                catch (Exception e) { Safety.Failed("BrowserData.TabClose", e); }
                _tab = value;
                // The stored filter is applied to the new list before OnOpen, so the new tab opens
                // already filtered.
                try { _lists[_tab].SetFilter(_filter, false); _lists[_tab].OnOpen(); }
                catch (Exception e) { Safety.Failed("BrowserData.TabOpen", e); }
            }
        }

        private static bool Resolve()
        {
            if (_broken) return false;
            // The lists are resolved once and then reused until Invalidate.
            if (_lists != null) return true;

            try
            {
                ServerListGui driver = UnityEngine.Object.FindFirstObjectByType<ServerListGui>(
                    FindObjectsInactive.Include);
                if (driver == null) return false;

                if (_serverListsField == null)
                    _serverListsField = typeof(ServerListGui).GetField("m_serverLists",
                        BindingFlags.Instance | BindingFlags.NonPublic);
                var own = _serverListsField?.GetValue(driver) as List<IServerList>;

                // An empty or unreadable game collection falls back to lists this class builds and
                // owns.
                if (own == null || own.Count == 0)
                {
                    _lists = Build();
                    _owned = _lists != null;
                    if (!_owned)
                    {
                        Fail("the server lists could not be read or built");
                        return false;
                    }
                    // Keeps a tab index from before Invalidate inside the new range; for example,
                    // tab 5 with 4 lists becomes 3.
                    _tab = Mathf.Clamp(_tab, 0, _lists.Count - 1);
                    return true;
                }

                _owned = false;
                _lists = own;
                _tab = Mathf.Clamp(_tab, 0, _lists.Count - 1);
                return true;
            }
            catch (Exception e)
            {
                Safety.Failed("BrowserData.Resolve", e);
                _broken = true;
                return false;
            }
        }

        private static void Fail(string what)
        {
            _broken = true;
            Safety.Warn("BrowserData.Unavailable", $"{what}, so Skald's server browser is unavailable this session. Valheim's own browser on the Join Game screen is unaffected. This is a bug in Skald, most likely because a game update moved something; please report it.");
        }

        private static LocalServerList Favourites
        {
            get
            {
                // Uses the first list, and returns null if it is not a LocalServerList.
                if (!Resolve() || _lists.Count == 0) return null;
                return _lists[0] as LocalServerList;
            }
        }

        internal static bool IsFavourite(ServerJoinData join)
        {
            try
            {
                LocalServerList favourites = Favourites;
                if (favourites == null) return false;
                for (int i = 0; i < favourites.Count; i++)
                    if (favourites[i] == join) return true;
                return false;
            }
            catch (Exception e) { Safety.Failed("BrowserData.IsFavourite", e); return false; }
        }

        internal static void ToggleFavourite(ServerJoinData join)
        {
            try
            {
                LocalServerList favourites = Favourites;
                if (favourites == null) return;
                if (IsFavourite(join)) favourites.Remove(join);
                else favourites.Add(join);
                // Rebuilds Rows so the change shows at once.
                Tick();
            }
            catch (Exception e) { Safety.Failed("BrowserData.ToggleFavourite", e); }
        }

        /// <summary>
        /// Only a local list on the current tab supports removal.
        /// </summary>
        internal static bool CanRemoveFromList => Resolve() && _lists[_tab] is LocalServerList;

        internal static void RemoveFromList(ServerJoinData join)
        {
            try
            {
                if (!CanRemoveFromList) return;
                (_lists[_tab] as LocalServerList)?.Remove(join);
                Tick();
            }
            catch (Exception e) { Safety.Failed("BrowserData.RemoveFromList", e); }
        }

        internal static bool AddByAddress(string address)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(address)) return false;
                LocalServerList favourites = Favourites;
                if (favourites == null) return false;

                // The address is trimmed first; the entry is added only if it parses to valid join
                // data.
                var data = new ServerJoinDataDedicated(address.Trim());
                var join = new ServerJoinData(data);
                if (!join.IsValid) return false;
                // An address that is already a favourite is not added twice, and the call still
                // returns true.
                if (!IsFavourite(join)) favourites.Add(join);

                // Switches to the favourites tab so the new entry is visible.
                Tab = 0;
                Tick();
                return true;
            }
            catch (Exception e) { Safety.Failed("BrowserData.AddByAddress", e); return false; }
        }

        internal static void Invalidate()
        {
            if (_owned && _lists != null)
                for (int i = 0; i < _lists.Count; i++)
                    try { (_lists[i] as IDisposable)?.Dispose(); }
                    catch (Exception e) { Safety.Failed("BrowserData.Dispose", e); }

            // Clearing _broken lets the next Resolve try again, for example after the game's menu
            // is recreated.
            _owned = false;
            _lists = null;
            _broken = false;
            Rows.Clear();
            Scratch.Clear();
        }

        internal static void Opened()
        {
            if (!Resolve()) return;
            // The stored filter goes to the list first, as it may have been set before the lists resolved.
            try { _lists[_tab].SetFilter(_filter, false); _lists[_tab].OnOpen(); }
            catch (Exception e) { Safety.Failed("BrowserData.Opened", e); }

            // Refreshes every list that allows it, not just the open tab, so other tabs have data
            // when selected.
            for (int i = 0; i < _lists.Count; i++)
                try { if (_lists[i].CanRefresh) _lists[i].Refresh(); }
                catch (Exception e) { Safety.Failed("BrowserData.Prewarm", e); }
        }

        internal static void Closed()
        {
            // Does not resolve, so closing before any open does nothing.
            if (_lists == null) return;
            try { _lists[_tab].OnClose(); }
            catch (Exception e) { Safety.Failed("BrowserData.Closed", e); }
        }

        internal static void Refresh()
        {
            if (!Resolve()) return;
            try { if (_lists[_tab].CanRefresh) _lists[_tab].Refresh(); }
            catch (Exception e) { Safety.Failed("BrowserData.Refresh", e); }
        }

        internal static void SetFilter(string filter, bool isTyping)
        {
            // Stored before Resolve so the filter still applies once the lists resolve later.
            _filter = filter ?? "";
            if (!Resolve()) return;
            try { _lists[_tab].SetFilter(_filter, isTyping); }
            catch (Exception e) { Safety.Failed("BrowserData.SetFilter", e); }
        }

        internal static Column SortBy { get; private set; } = Column.Players;
        internal static bool SortDescending { get; private set; } = true;

        internal static void Sort(Column column)
        {
            // Choosing the same column flips the direction. A new column starts descending, except
            // Name, which starts ascending.
            if (SortBy == column) SortDescending = !SortDescending;
            else { SortBy = column; SortDescending = column != Column.Name; }
        }

        internal static void Tick()
        {
            if (!Resolve()) return;
            try
            {
                // Every list is ticked, not only the current tab, and each one has its own catch
                // so one failure does not stop the rest.
                for (int i = 0; i < _lists.Count; i++)
                    try { _lists[i].Tick(); }
                    catch (Exception e) { Safety.Failed("BrowserData.TickAll", e); }

                Scratch.Clear();
                // The community tab merges servers from the matchmaking backends directly and
                // falls back to the list's own filtered entries when that yields nothing.
                if (!(_lists[_tab] is CommunityServerList) || !GatherCommunity(Scratch))
                    _lists[_tab].GetFilteredList(Scratch);

                Rows.Clear();
                GameVersion current = Version.CurrentVersion;
                for (int i = 0; i < Scratch.Count; i++)
                {
                    var entry = Scratch[i];
                    string key = Servers.KeyFor(entry.m_joinData);
                    Servers.Entry saved = Servers.Get(key);
                    bool mismatch = entry.m_gameVersion.IsValid() && entry.m_gameVersion != current;
                    Rows.Add(new Row
                    {
                        Entry = entry,
                        Saved = saved,
                        Key = key,
                        Display = saved != null && !string.IsNullOrEmpty(saved.Nickname) ? saved.Nickname : entry.m_serverName,
                        VersionMismatch = mismatch,
                    });
                }
                Rows.Sort(Compare);
            }
            catch (Exception e) { Safety.Failed("BrowserData.Tick", e); }
        }

        /// <summary>
        /// Interleaves backends round-robin. Entry 0 is taken from each backend in turn, then entry
        /// 1, and so on. A backend drops out once it runs out of entries.
        /// </summary>
        private static bool GatherCommunity(List<ServerListEntryData> output)
        {
            try
            {
                var backends = MultiBackendMatchmaking.Instance?.Backends;
                if (backends == null || backends.Count == 0) return false;

                var backendCopy = new List<IMatchmakingBackend>(backends);
                var seen = new Dictionary<ServerJoinData, int>();
                int serverIndex = 0;
                int n = 0;

                while (backendCopy.Count > 0)
                {
                    var list = backendCopy[n].FilteredPublicServerList;
                    if (list == null || serverIndex >= list.Count)
                    {
                        // The last backend left ends the loop once it is exhausted, which also
                        // avoids removing the final item.
                        if (backendCopy.Count <= 1) break;
                        backendCopy.RemoveAt(n);
                        // Offsets the n++ below so the backend that moves into this slot is read
                        // next.
                        n--;
                    }
                    else
                    {
                        ServerData server = list[serverIndex];
                        if (seen.TryGetValue(server.m_joinData, out int existing))
                        {
                            // For a server seen more than once, the copy with the newer timestamp
                            // replaces the earlier one in place.
                            if (output[existing].m_timeStampUtc < server.m_matchmakingData.m_timestampUtc)
                                output[existing] = new ServerListEntryData(server, null);
                        }
                        else
                        {
                            // The server's index in output is stored so a later duplicate can
                            // overwrite that slot.
                            seen[server.m_joinData] = output.Count;
                            output.Add(new ServerListEntryData(server, null));
                        }
                    }

                    n++;
                    if (n >= backendCopy.Count) { n = 0; serverIndex++; }
                }

                return output.Count > 0;
            }
            catch (Exception e)
            {
                Safety.Failed("BrowserData.GatherCommunity", e);
                return false;
            }
        }

        private static int Compare(Row a, Row b)
        {
            int c;
            switch (SortBy)
            {
                case Column.Players: c = a.Entry.m_playerCount.CompareTo(b.Entry.m_playerCount); break;
                case Column.Version: c = Rank(a.Entry.m_gameVersion).CompareTo(Rank(b.Entry.m_gameVersion)); break;
                case Column.Password: c = a.Entry.IsPasswordProtected.CompareTo(b.Entry.IsPasswordProtected); break;
                case Column.Online: c = a.Entry.IsOnline.CompareTo(b.Entry.IsOnline); break;
                default: c = string.Compare(a.Display ?? "", b.Display ?? "", StringComparison.OrdinalIgnoreCase); break;
            }
            // Ties on any column except Name are broken by name in ascending order, whatever the
            // direction.
            if (c == 0 && SortBy != Column.Name)
                return string.Compare(a.Display ?? "", b.Display ?? "", StringComparison.OrdinalIgnoreCase);
            return SortDescending ? -c : c;
        }

        /// <summary>
        /// Packs a version into one number so it sorts correctly: 1.2.3 becomes 1002003. This holds
        /// only while minor and patch stay below 1000.
        /// </summary>
        private static int Rank(GameVersion v) => v.m_major * 1000000 + v.m_minor * 1000 + v.m_patch;
    }
}
