/*
 * Drives the example in a process of its own through Game.Run and checks what it printed and the
 * files it left: servers.json under the Skald config folder, favorite_servers.txt and
 * recent_servers.txt. WithServers gives every test a fresh folder whose servers.txt holds two
 * friends and four community rows from backends A and B, so no state carries between tests except
 * between runs on one Game. Total, Order and Saved pull a rail count, a list order and one saved
 * entry out of that output. Runs on the same folder see the files the earlier run wrote, which the
 * notes and join tests rely on.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace Skald.Tests
{
    /// <summary>The servers page, through the example, with servers.txt standing in for the network.</summary>
    public class JobsServers
    {
        // Field centres, from the example's `screen`: the search and add fields, and the notes form of a
        // selected server whose version matches.
        const string SearchField = "click 489 299", AddressField = "click 441 346";
        /// <summary>
        /// These forms exist only once a server is selected, so each click on them must follow a
        /// click on a server row.
        /// </summary>
        const string NicknameField = "click 1000 496", NoteField = "click 1000 532", PasswordField = "click 1000 568";

        /// <summary>
        /// Address with port is the key that servers.json entries, favorite_servers.txt and
        /// recent_servers.txt are checked against.
        /// </summary>
        const string Odin = "198.51.100.1:2456", Thor = "198.51.100.2:2456";

        static Game WithServers()
        {
            var game = new Game();
            // Both Ironhold rows carry one address; backend B's row has the later report time, so
            // the merged Community list shows it as Ironhold Reborn and leaves three community
            // servers.
            game.Write("servers.txt", string.Join("\n",
                "friends|-|Odin's Hall|" + Odin + "|3|10|0.217.46|yes|yes|",
                "friends|-|Thor Den|" + Thor + "|1|10|0.217.46|no|yes|",
                "community|A|Ironhold|203.0.113.5:2456|4|10|0.217.46|no|yes|2024-05-01T12:00:00Z",
                "community|A|Zeta Camp|203.0.113.6:2456|9|10|0.217.46|no|yes|2024-05-01T12:00:00Z",
                "community|B|Ironhold Reborn|203.0.113.5:2456|5|10|0.217.46|no|yes|2024-05-02T12:00:00Z",
                "community|B|Alpha|203.0.113.7:2456|0|10|0.217.46|no|yes|2024-05-01T12:00:00Z"));
            return game;
        }

        /// <summary>The number a source shows beside its name on the rail.</summary>
        static string Total(string screen, string source)
        {
            var lines = screen.Split('\n').ToList();
            // Finds the line where the quoted source name is followed by the text " (79,"; the
            // count is the first quoted text on the next line, and the result is null when no line
            // matches.
            int at = lines.FindIndex(l => l.Contains("\"" + source + "\" (79,"));
            return at < 0 ? null : lines[at + 1].Split('"')[1];
        }

        /// <summary>The listed servers, top to bottom.</summary>
        static string[] Order(string screen, params string[] names) =>
            names.OrderBy(n => screen.IndexOf("\"" + n + "\"", StringComparison.Ordinal)).ToArray();

        /// <summary>
        /// Reads servers.json anew on every call; Single fails the test when no entry, or more than
        /// one, has the key.
        /// </summary>
        static JsonElement Saved(Game game, string key) =>
            JsonDocument.Parse(File.ReadAllText(game.File("BepInEx", "config", "Skald", "servers.json")))
                .RootElement.GetProperty("servers").EnumerateArray().Single(e => e.GetProperty("key").GetString() == key);

        [Fact]
        public void ServersPage_SourcesWithTotals_CommunityMerged_SortAndSearch()
        {
            using var game = WithServers();
            string output = game.Run("start", "click Servers", "click Community", "screen",
                "click Name", "screen", SearchField, "type iron", "screen");
            var screens = Printed.After(output, "screen");

            Assert.Equal("2", Total(screens[0], "Friends"));
            Assert.Equal("3", Total(screens[0], "Community"));
            // Ironhold is listed by both backends: once, as the newer report has it.
            Assert.DoesNotContain("\"Ironhold\"", screens[0]);
            // The first screen lists players high to low (9, 5, 0); clicking Name turns it to A to
            // Z, and typing "iron" in the search keeps Ironhold Reborn alone, matching without
            // case.
            Assert.Equal(new[] { "Zeta Camp", "Ironhold Reborn", "Alpha" }, Order(screens[0], "Alpha", "Ironhold Reborn", "Zeta Camp"));
            Assert.Equal(new[] { "Alpha", "Ironhold Reborn", "Zeta Camp" }, Order(screens[1], "Alpha", "Ironhold Reborn", "Zeta Camp"));
            Assert.Contains("\"Ironhold Reborn\"", screens[2]);
            Assert.DoesNotContain("\"Alpha\"", screens[2]);
            Assert.DoesNotContain("\"Zeta Camp\"", screens[2]);
        }

        [Fact]
        public void AddByAddress_FavouriteAndUnfavourite_RemoveFromList()
        {
            using var game = WithServers();
            // Adds an address, then favourites Thor Den, favourites and unfavourites Odin's Hall,
            // and removes the added address from Favorites, so the file ends with Thor alone.
            string output = game.Run("start", "click Servers", AddressField, "type 192.0.2.9:2457", "click Add", "screen",
                "click Friends", "click Thor Den", "click Favourite", "click Odin's Hall", "click Favourite", "click Unfavourite",
                "click Favorites", "click 192.0.2.9:2457", "click Remove");

            var added = Printed.After(output, "screen")[0];
            Assert.Contains("\"192.0.2.9:2457\"", added);
            Assert.Equal("1", Total(added, "Favorites"));
            // The log line shows that Odin's Hall was written to the file before Unfavourite took
            // it out again.
            Assert.Contains("[game] added " + Odin + " to favorite_servers.txt", output);
            Assert.Equal(new[] { Thor }, File.ReadAllLines(game.File("favorite_servers.txt")));
        }

        [Fact]
        public void ServerNotes_SavedWithProtectedPassword_ReadBackNextStart_ForgetKey()
        {
            using var game = WithServers();
            game.Run("start", "click Servers", "click Friends", "click Odin's Hall",
                NicknameField, "type Valhalla", NoteField, "type mead hall", PasswordField, "type s3cret", "click Save");
            var entry = Saved(game, Odin);
            Assert.Equal("Valhalla", entry.GetProperty("nickname").GetString());
            Assert.Equal("mead hall", entry.GetProperty("note").GetString());
            Assert.DoesNotContain("s3cret", entry.GetProperty("password").GetString());
            Assert.DoesNotContain("s3cret", File.ReadAllText(game.File("BepInEx", "config", "Skald", "servers.json")));

            // The list now shows the nickname, not the server's name, so clicking Valhalla proves
            // the notes were read back on a new start.
            string next = game.Run("start", "click Servers", "click Friends", "click Valhalla", "screen", "click Forget Key", "screen");
            var screens = Printed.After(next, "screen");
            Assert.Contains("field    \"Valhalla\"", screens[0]);
            Assert.Contains("field    \"mead hall\"", screens[0]);
            Assert.Contains("\"Password Saved, Sent Automatically\"", screens[0]);
            Assert.Contains("\"No Password Saved\"", screens[1]);
            entry = Saved(game, Odin);
            // Forget Key drops the password property from the entry but keeps the nickname.
            Assert.False(entry.TryGetProperty("password", out _), "the password is still saved");
            Assert.Equal("Valhalla", entry.GetProperty("nickname").GetString());

            // A servers.json cut short is left as it is, not overwritten with the one nickname set now.
            using var broken = WithServers();
            // A document cut short; the run must leave these bytes unchanged and log a warning
            // instead of saving.
            string cut = "{\"servers\": [{\"key\": \"" + Thor + "\", \"nickname\": \"Den\"}";
            broken.Write("BepInEx/config/Skald/servers.json", cut);
            string output = broken.Run("start", "click Servers", "click Friends", "click Odin's Hall", NicknameField, "type Valhalla", "click Save");
            Assert.Equal(cut, File.ReadAllText(broken.File("BepInEx", "config", "Skald", "servers.json")));
            Assert.Matches(@"\[Warning *: +Skald\].*servers\.json could not be read", output);
        }

        [Fact]
        public void Join_RecordsLastAndRecent_SendsSavedPassword_Rejoins_NeverLeaksItToAnotherServer()
        {
            using var game = WithServers();
            string first = game.Run("start", "click Servers", "click Friends", "click Odin's Hall",
                PasswordField, "type s3cret", "click Save", "click Join");
            Assert.Contains("[game] joining " + Odin + " with password 's3cret'", first);
            long joined = Saved(game, Odin).GetProperty("lastJoined").GetInt64();
            // lastJoined is in Unix seconds and must lie within the last ten minutes, with a
            // second's slack ahead.
            Assert.InRange(joined, DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 600, DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 1);
            Assert.Equal(new[] { Odin }, File.ReadAllLines(game.File("recent_servers.txt")));

            // The next start: Rejoin, then a server with no saved password.
            string next = game.Run("start", "click Servers", "screen", "click Rejoin",
                "start", "click Friends", "click Thor Den", "click Join");
            Assert.Contains("\"LAST PLAYED\"", Printed.After(next, "screen")[0]);
            var joins = next.Split('\n').Where(l => l.StartsWith("[game] joining")).ToArray();
            Assert.Equal(new[] { "[game] joining " + Odin + " with password 's3cret'", "[game] joining " + Thor + " with no password" }, joins);
            // The newest join comes first: Thor, then Odin, with no duplicate after Odin's rejoin.
            Assert.Equal(new[] { Thor, Odin }, File.ReadAllLines(game.File("recent_servers.txt")));
        }
    }
}
