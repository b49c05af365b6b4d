/*
 * Checks two things Skald stores: Secret's tagged protection of passwords, and how Servers loads,
 * matches and saves entries from the ServersJson fixture. The tests run against the shared
 * in-process game, whose ConfigPath locates servers.json. The Servers test relies on that file
 * having been read once, before any of its calls.
 */
using System;
using System.IO;
using System.Linq;
using BRATAVIK.Shared;
using BRATAVIK.Skald;
using Xunit;

namespace Skald.Tests
{
    /// <summary>What Skald keeps in servers.json: the player's server records and their passwords.</summary>
    [Collection("in-process")]
    public class StoredRules
    {
        /// <summary>
        /// Written by the fixture before the plug-in exists, so it is what Servers reads, once, on first use.
        /// 630822816000000000 is 2000-01-01 UTC in DateTime ticks, as an older version wrote lastJoined.
        /// </summary>
        internal const string ServersJson = @"{""servers"": [
  {""key"": ""ticks.example:2456"", ""nickname"": ""Ticks"", ""lastJoined"": 630822816000000000},
  {""key"": ""seconds.example:2456"", ""note"": ""kept"", ""lastJoined"": 1700000000, ""host"": ""seconds.example"", ""port"": 2456},
  {""key"": ""Case.Example:2456"", ""nickname"": ""first""},
  {""key"": ""case.example:2456"", ""nickname"": ""second""},
  {""nickname"": ""no key""},
  {""key"": ""looked-up.example:2456""}
]}";

        readonly InProcess _game;

        public StoredRules(InProcess game) { _game = game; }

        [Fact]
        public void Secret_round_trips_and_refuses_untagged_or_foreign_values()
        {
            string plain = "pässwörd \"42\"";
            string stored = Secret.Protect(plain);
            // The prefix records which protection was used, chosen by Secret.IsStrong.
            Assert.StartsWith(Secret.IsStrong ? "d1:" : "o1:", stored);
            Assert.DoesNotContain("pässwörd", stored);
            Assert.Equal(plain, Secret.Unprotect(stored));
            // An empty password stores null rather than a tagged empty value.
            Assert.Null(Secret.Protect(""));

            // Untagged text is refused, not passed through as if already plain.
            Assert.Null(Secret.Unprotect(plain));
            // Another account's DPAPI value, garbage base64, and a value cut short of a whole AES block.
            Assert.Null(Secret.Unprotect("d1:" + Convert.ToBase64String(new byte[] { 1, 0, 0, 0, 208, 140, 157, 223, 1, 21, 209, 17 })));
            Assert.Null(Secret.Unprotect("o1:not base64!"));
            // Three characters of tag plus eight base64 characters decode to six bytes, less than
            // one block.
            Assert.Null(Secret.Unprotect(stored.Substring(0, 3 + 8)));
        }

        [Fact]
        public void Servers_read_ticks_as_seconds_match_keys_without_case_and_save_only_touched_entries()
        {
            // The key is looked up without regard to case. The ticks value comes back in Unix
            // seconds.
            Assert.Equal(946684800, Servers.Get("TICKS.example:2456").LastJoinedUnix);
            Assert.Equal(1700000000, Servers.Get("seconds.example:2456").LastJoinedUnix);
            // Two entries differ only in case; the later one in the file wins.
            Assert.Equal("second", Servers.Get("CASE.EXAMPLE:2456").Nickname);
            // Picks the larger lastJoined: 1700000000 beats 946684800.
            Assert.Equal("seconds.example:2456", Servers.LastJoined().Key);

            // Nothing is set on this added key. The assertions show it is not in the saved file,
            // while SetNote trims its value and saves.
            Servers.GetOrAdd("fresh.example:2456");
            Servers.SetNote("Seconds.Example:2456", "  changed  ");

            var saved = JsonValue.TryParse(File.ReadAllText(Path.Combine(_game.ConfigPath, "Skald", "servers.json")))["servers"].Items;
            // Exactly three keys are written. The fresh key, the key-less entry and the looked-up
            // entry are absent.
            Assert.Equal(new[] { "case.example:2456", "seconds.example:2456", "ticks.example:2456" },
                saved.Select(s => s["key"].AsString(null)).OrderBy(k => k, StringComparer.Ordinal));
            JsonValue Saved(string key) => saved.Single(s => s["key"].AsString(null) == key);
            Assert.Equal(946684800, Saved("ticks.example:2456")["lastJoined"].AsLong(0));
            Assert.Equal("changed", Saved("seconds.example:2456")["note"].AsString(null));
            // A field Servers was given, such as port, survives the rewrite.
            Assert.Equal(2456, Saved("seconds.example:2456")["port"].AsInt(0));
            Assert.Equal("second", Saved("case.example:2456")["nickname"].AsString(null));
        }
    }
}
