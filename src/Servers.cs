/*
 * Keeps the player's per-server records in memory, keyed case-insensitively, and mirrors them to
 * servers.json. The lookups and setters go through Load, which reads the file at most once per
 * session. The setters change an Entry and then call Save, which writes the whole store back
 * through a temporary file. Passwords pass through Secret on the way in and out, so the store
 * keeps them in protected form. If the file exists but cannot be parsed, _unreadable stops every
 * Save, so that file is not overwritten.
 */
using BRATAVIK.Shared;
using System;
using System.Collections.Generic;
using System.IO;

namespace BRATAVIK.Skald
{
    /// <summary>
    /// The player's own record of servers, kept in Skald's <c>servers.json</c>: nicknames, notes, saved
    /// passwords and when each was last joined.
    ///
    /// Dedicated servers are keyed by host and port; every other kind by the game's own text for its join
    /// data.
    /// </summary>
    internal static class Servers
    {
        /// <summary>
        /// One server's record. Key is the value the store is indexed by. Host and Port are filled
        /// in only by MarkJoined for dedicated joins, or by Load from the file.
        /// </summary>
        internal sealed class Entry
        {
            public string Key;
            public string Nickname;
            public string Note;

            /// <summary>
            /// Stored as protected by <see cref="Secret"/>, never in plain text.
            /// </summary>
            public string Password;

            /// <summary>
            /// What the server called itself when last joined.
            /// </summary>
            public string RealName;

            /// <summary>
            /// Unix timestamp, UTC.
            /// </summary>
            public long LastJoinedUnix;

            /// <summary>
            /// Dedicated servers only.
            /// </summary>
            public string Host;
            /// <summary>
            /// Zero means no port is known: Save leaves it out of the file, and
            /// CanReconnectDirectly is false.
            /// </summary>
            public int Port;

            public bool HasPassword
            {
                get { return !string.IsNullOrEmpty(Password); }
            }

            /// <summary>
            /// Only dedicated servers keep the address the browser needs to rebuild the join data.
            /// </summary>
            public bool CanReconnectDirectly
            {
                get { return !string.IsNullOrEmpty(Host) && Port > 0; }
            }

            public string Display
            {
                // The nickname wins, then the name the server gave when last joined, then the raw
                // key.
                get { return string.IsNullOrEmpty(Nickname) ? (RealName ?? Key) : Nickname; }
            }
        }

        /// <summary>
        /// Case-insensitive keys, so the same host written in a different case finds the same
        /// record.
        /// </summary>
        private static readonly Dictionary<string, Entry> Store = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// Set on the first Load and never cleared, so the file is read at most once per session,
        /// even when that read fails.
        /// </summary>
        private static bool _loaded;
        /// <summary>
        /// Set when servers.json is there but could not be read whole, so Save leaves it as it is
        /// rather than overwrite it with what little was read.
        /// </summary>
        private static bool _unreadable;

        /// <summary>
        /// Reads a stored last-joined value as Unix seconds, converting one written as a
        /// <c>DateTime</c> tick count.
        /// </summary>
        private static long ReadLastJoined(long stored)
        {
            // Zero or negative means never joined.
            if (stored <= 0)
            {
                return 0;
            }

            // A value this large is a tick count rather than Unix seconds.
            if (stored >= 1000000000000L)
            {
                // One trillion seconds is far beyond any real Unix time, so anything at or above
                // it is read as ticks. A tick count of 621,355,968,000,000,000 is the Unix epoch
                // itself and converts to 0. A normal value such as 1,700,000,000 stays under the
                // threshold and is returned unchanged.
                return (long)((new DateTime(stored, DateTimeKind.Utc) - Epoch).TotalSeconds);
            }

            return stored;
        }

        private static string FilePath
        {
            get { return Path.Combine(Folder.Override, "servers.json"); }
        }

        internal static string KeyFor(ServerJoinData join)
        {
            try
            {
                // Dedicated servers key on host and port: for example, host myhost on port 2456
                // gives "myhost:2456".
                if (join.m_type == ServerJoinDataType.Dedicated)
                {
                    ServerJoinDataDedicated d = join.Dedicated;
                    return d.m_host + ":" + d.m_port;
                }

                return join.ToString();
            }
            catch (Exception ex)
            {
                // A null key makes Get and GetOrAdd return null, so callers such as MarkJoined
                // then do nothing.
                Safety.Failed("Servers.KeyFor", ex);
                return null;
            }
        }

        internal static Entry Get(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }
            Load();
            return Store.TryGetValue(key, out Entry e) ? e : null;
        }

        /// <summary>
        /// Adds an empty entry in memory only. Nothing reaches the file until a setter calls Save,
        /// and an entry with no nickname, note, password or join time is dropped when it does.
        /// </summary>
        internal static Entry GetOrAdd(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }
            Load();
            if (!Store.TryGetValue(key, out Entry e))
            {
                e = new Entry { Key = key };
                Store[key] = e;
            }
            return e;
        }

        internal static string PasswordFor(string key)
        {
            Entry e = Get(key);
            // Decrypts on every call. A stored value that Secret cannot read comes back null, the
            // same as having no password.
            return e is null ? null : Secret.Unprotect(e.Password);
        }

        internal static Entry LastJoined()
        {
            Load();
            Entry best = null;
            foreach (Entry e in Store.Values)
            {
                // Only entries with a recorded join take part, and null is returned when none has
                // one. On a tie, the entry met first is kept.
                if (e.LastJoinedUnix <= 0)
                {
                    continue;
                }
                if (best is null || e.LastJoinedUnix > best.LastJoinedUnix)
                {
                    best = e;
                }
            }
            return best;
        }

        internal static void SetNickname(string key, string nickname)
        {
            Entry e = GetOrAdd(key);
            if (e is null)
            {
                return;
            }
            // Blank or whitespace input clears the nickname; anything else is trimmed before it is
            // stored.
            e.Nickname = string.IsNullOrWhiteSpace(nickname) ? null : nickname.Trim();
            Save();
        }

        internal static void SetNote(string key, string note)
        {
            Entry e = GetOrAdd(key);
            if (e is null)
            {
                return;
            }
            e.Note = string.IsNullOrWhiteSpace(note) ? null : note.Trim();
            Save();
        }

        internal static void SavePassword(string key, string plain)
        {
            Entry e = GetOrAdd(key);
            if (e is null)
            {
                return;
            }
            // An empty password, or one that Secret fails to protect, stores null, which clears
            // any password saved before.
            e.Password = Secret.Protect(plain);
            Save();
        }

        internal static void ForgetPassword(string key)
        {
            Entry e = Get(key);
            // With nothing to forget, the file is not rewritten.
            if (e is null || e.Password is null)
            {
                return;
            }
            e.Password = null;
            Save();
        }

        internal static void MarkJoined(ServerJoinData join, string advertisedName)
        {
            try
            {
                string key = KeyFor(join);
                Entry e = GetOrAdd(key);
                if (e is null)
                {
                    return;
                }

                // Whole seconds since the Unix epoch in UTC, the same unit ReadLastJoined returns,
                // so LastJoined compares like with like.
                e.LastJoinedUnix = (long)(DateTime.UtcNow - Epoch).TotalSeconds;
                // An empty advertised name keeps the name recorded before.
                if (!string.IsNullOrEmpty(advertisedName))
                {
                    e.RealName = advertisedName;
                }

                if (join.m_type == ServerJoinDataType.Dedicated)
                {
                    ServerJoinDataDedicated d = join.Dedicated;
                    e.Host = d.m_host;
                    e.Port = d.m_port;
                }

                Save();
            }
            catch (Exception ex)
            {
                Safety.Failed("Servers.MarkJoined", ex);
            }
        }

        internal static void Forget(string key)
        {
            Load();
            // The file is rewritten only when an entry was actually removed.
            if (Store.Remove(key))
            {
                Save();
            }
        }

        private static void Load()
        {
            if (_loaded)
            {
                return;
            }
            _loaded = true;

            try
            {
                string path = FilePath;
                // A missing file is not marked unreadable, so the first Save creates it.
                if (!File.Exists(path))
                {
                    return;
                }

                JsonValue root = JsonValue.TryParse(File.ReadAllText(path));
                // A file that does not parse is marked unreadable, so Save will not replace it
                // with the empty store.
                _unreadable = root is null;
                if (root is null || root.IsNull)
                {
                    return;
                }

                foreach (JsonValue it in root["servers"].Items)
                {
                    string key = it["key"].AsString(null);
                    if (string.IsNullOrEmpty(key))
                    {
                        continue;
                    }
                    // A later entry whose key matches an earlier one, in any letter case, replaces
                    // it.
                    Store[key] = new Entry
                    {
                        Key = key,
                        Nickname = it["nickname"].AsString(null),
                        Note = it["note"].AsString(null),
                        Password = it["password"].AsString(null),
                        RealName = it["realName"].AsString(null),
                        LastJoinedUnix = ReadLastJoined(it["lastJoined"].AsLong(0)),
                        Host = it["host"].AsString(null),
                        Port = it["port"].AsInt(0),
                    };
                }
            }
            catch (Exception ex)
            {
                // A failure partway through also blocks Save. The entries read so far stay in
                // memory, while the file keeps its full original content.
                _unreadable = true;
                Safety.Failed("Servers.Load", ex);
            }
        }

        private static void Save()
        {
            // While the file is unreadable, changes live only in memory, and the warning is logged
            // once.
            if (_unreadable)
            {
                Safety.Warn("Servers.Unreadable", "servers.json could not be read, so it is left as it is and server notes and passwords changed now are kept only until the game closes.");
                return;
            }
            try
            {
                JsonValue arr = JsonValue.NewArray();
                foreach (Entry e in Store.Values)
                {
                    // Entries the player never touched are not a record of anything.
                    if (string.IsNullOrEmpty(e.Nickname) && string.IsNullOrEmpty(e.Note)
                        && string.IsNullOrEmpty(e.Password) && e.LastJoinedUnix <= 0)
                    {
                        continue;
                    }

                    // Only fields that hold a value are written. RealName, Host and Port alone do
                    // not keep an entry, but they are saved along with one that is kept.
                    JsonValue o = JsonValue.NewObject().Set("key", e.Key);
                    if (!string.IsNullOrEmpty(e.Nickname)) { o.Set("nickname", e.Nickname); }
                    if (!string.IsNullOrEmpty(e.Note)) { o.Set("note", e.Note); }
                    if (!string.IsNullOrEmpty(e.Password)) { o.Set("password", e.Password); }
                    if (!string.IsNullOrEmpty(e.RealName)) { o.Set("realName", e.RealName); }
                    if (e.LastJoinedUnix > 0) { o.Set("lastJoined", e.LastJoinedUnix); }
                    if (!string.IsNullOrEmpty(e.Host)) { o.Set("host", e.Host); }
                    if (e.Port > 0) { o.Set("port", e.Port); }
                    arr.Add(o);
                }

                JsonValue root = JsonValue.NewObject().Set("servers", arr);

                string path = FilePath;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                string tmp = path + ".tmp";
                // Writing to the .tmp file first means a failure while writing leaves the old
                // servers.json in place. The old file is deleted before the move because File.Move
                // will not overwrite an existing file.
                File.WriteAllText(tmp, root.ToPrettyString());
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                File.Move(tmp, path);
            }
            catch (Exception ex)
            {
                Safety.Failed("Servers.Save", ex);
            }
        }
    }
}
