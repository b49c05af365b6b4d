/*
 * Drives the worlds page end to end through Game. Each test seeds world files into the local and
 * cloud folders and runs a scripted list of start, click, type, key and screen commands. It then
 * checks the printed screens, the game's log lines and the files left on disk.
 * Printed.After(output, "screen") is read as a list indexed in the order the screen commands ran.
 * WithWorlds and Files are the shared setup and the folder listing the assertions compare against.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Skald.Tests
{
    /// <summary>The worlds page and its sheets, each through the example.</summary>
    public class JobsWorlds
    {
        // Field centres, from the example's `screen`.
        const string SearchField = "click 300 299", HostPasswordField = "click 1000 554", NewNameField = "click 700 485";

        /// <summary>
        /// Three worlds with distinct seeds, so a screen can be matched to a world by its seed
        /// text. Asgard also has two .old backups, so the local folder holds four files while the
        /// page should count three worlds.
        /// </summary>
        static Game WithWorlds()
        {
            var game = new Game();
            game.Write("worlds_local/Asgard.fwl", "seed=aaaa\n");
            game.Write("worlds_local/Asgard.fwl.20240101.old", "seed=aaaa\n");
            game.Write("worlds_local/Asgard.fwl.20240202.old", "seed=aaaa\n");
            game.Write("worlds_local/Bifrost.fwl", "seed=bbbb\n");
            game.Write("worlds_cloud/Niflheim.fwl", "seed=cccc\n");
            return game;
        }

        /// <summary>
        /// Sorted so comparisons with the expected arrays don't depend on enumeration order. A
        /// missing folder gives an empty array instead of throwing.
        /// </summary>
        static string[] Files(Game game, string folder) =>
            Directory.Exists(game.File(folder)) ? Directory.GetFiles(game.File(folder)).Select(Path.GetFileName).OrderBy(f => f).ToArray() : new string[0];

        [Fact]
        public void WorldsPage_ListsSearchesSelectsAndStartsWithHostingOptions()
        {
            using var game = WithWorlds();
            // Typing "fro" should leave only Bifrost on the second screen. The three backspaces
            // clear the filter so Niflheim is listed again before it is clicked. The expected log
            // line at the end fixes what the two toggle clicks and the typed password leave
            // behind.
            string output = game.Run("start", "screen", SearchField, "type fro", "screen",
                "key Backspace", "key Backspace", "key Backspace", "click Niflheim",
                "click List On The Community Browser", "click Crossplay", HostPasswordField, "type hunter2", "click Start");
            var screens = Printed.After(output, "screen");
            Assert.Contains("\"seed aaaa\"", screens[0]);
            Assert.Contains("\"seed bbbb\"", screens[0]);
            Assert.Contains("\"seed cccc\"", screens[0]);
            // The count covers local and cloud worlds but not the .old backups.
            Assert.Contains("\"3 Worlds\"", screens[0]);
            Assert.Contains("\"seed bbbb\"", screens[1]);
            Assert.DoesNotContain("\"seed aaaa\"", screens[1]);
            Assert.DoesNotContain("\"seed cccc\"", screens[1]);
            Assert.Contains("[game] starting world 'Niflheim' (seed cccc, Cloud): open server yes, community yes, crossplay no, password 'hunter2'", output);
        }

        [Fact]
        public void NewWorld_RefusesShortName_RerollsSeed_CreatesWorldFile()
        {
            using var game = new Game();
            // The first screen is taken before any typing. "Mid" is refused by Create, and the
            // field keeps it, so typing "gard" later makes "Midgard". Reroll between the two
            // screens must change the seed shown.
            string output = game.Run("start", "click New", "screen", NewNameField, "type Mid", "click Create",
                "click Reroll", "screen", NewNameField, "type gard", "click Create");
            var screens = Printed.After(output, "screen");
            // Captures the quoted field text on the line after the "Seed" label. It gives "" when
            // nothing matches, which is why the next line checks for non-empty before the two
            // seeds are compared.
            string Seed(string screen) => Regex.Match(screen, "\"Seed\".*\n  field +\"(.*)\"").Groups[1].Value;
            Assert.NotEqual("", Seed(screens[0]));
            Assert.NotEqual(Seed(screens[0]), Seed(screens[1]));
            Assert.Contains("\"That Name Is Too Short.\"", screens[1]);
            Assert.DoesNotContain("created world 'Mid'", output);
            // The created file holds exactly the seed shown after the reroll, so creation uses the
            // displayed seed.
            Assert.Equal("seed=" + Seed(screens[1]), File.ReadAllText(game.File("worlds_local", "Midgard.fwl")).Trim());
        }

        [Fact]
        public void RemoveWorld_DeletesTheWorldAndItsBackups()
        {
            using var game = WithWorlds();
            // No world is clicked first, so Remove acts on the already selected world. The
            // assertions show that this is Asgard, whose backups go with it, while the cloud
            // folder is untouched.
            string output = game.Run("start", "click Remove", "click Delete", "screen");
            Assert.Equal(new[] { "Bifrost.fwl" }, Files(game, "worlds_local"));
            Assert.Equal(new[] { "Niflheim.fwl" }, Files(game, "worlds_cloud"));
            Assert.Contains("\"2 Worlds\"", Printed.After(output, "screen")[0]);
        }

        [Fact]
        public void WorldModifiers_PresetResetSliderSwitch_DoneSaves_CancelDiscards_AlsoAfterTitle()
        {
            using var game = new Game();
            game.Write("worlds_local/Asgard.fwl", "seed=aaaa\n");
            string output = game.Run("start",
                "click Modifiers", "click Hammer Mode", "click Done",
                "click Modifiers", "click Very Hard", "click Cancel",
                "click Modifiers", "click Reset To Normal", "click Much More", "click No Map", "click Done",
                "title", "start", "click Modifiers", "click Much Less", "click Done");
            // One entry per logged save. Cancel logs nothing, so three saves are expected.
            var saved = Regex.Matches(output, @"\[game\] world modifiers of 'Asgard' saved: (.*)").Select(m => m.Groups[1].Value.Trim()).ToList();
            Assert.Equal(3, saved.Count);
            // The preset expands to three settings whose order isn't fixed, hence the sort.
            Assert.Equal(new[] { "NoBuildCost=on", "PassiveMobs=on", "Raids=None" }, saved[0].Split(", ").OrderBy(s => s));
            // Reset To Normal drops the preset's settings, so only the two changes made afterwards
            // appear.
            Assert.Equal("Resources=MuchMore, NoMap=on", saved[1]);
            // After returning to the title, the sheet reopens with the stored NoMap, and Much Less
            // replaces Resources.
            Assert.Equal("Resources=MuchLess, NoMap=on", saved[2]);
            Assert.Equal(new[] { "seed=aaaa", "Resources=MuchLess", "NoMap=on" }, File.ReadAllLines(game.File("worlds_local", "Asgard.fwl")));
        }

        [Fact]
        public void Saves_MoveToCloudAndBack_CapacityRefusal_DeleteBackupAndSave()
        {
            using var game = WithWorlds();
            // The Saves sheet lists Asgard's two backups, and Move To Cloud carries the world and
            // both backups across.
            string listed = game.Run("start", "click Saves", "screen", "click Move To Cloud");
            Assert.Contains("   2 Backups\"", Printed.After(listed, "screen")[0]);
            Assert.Equal(new[] { "Asgard.fwl", "Asgard.fwl.20240101.old", "Asgard.fwl.20240202.old", "Niflheim.fwl" }, Files(game, "worlds_cloud"));
            Assert.Equal(new[] { "Bifrost.fwl" }, Files(game, "worlds_local"));

            // Move To Local brings Asgard back, and the first Delete removes one backup, leaving
            // two local files. Delete Save on Bifrost only shows the confirm button until "Delete,
            // Really" is clicked.
            string deleted = game.Run("start", "click Saves", "click Move To Local", "click Delete",
                "click Bifrost", "click Delete Save", "screen", "click Delete, Really");
            Assert.Contains("\"Delete, Really\"", Printed.After(deleted, "screen")[0]);
            Assert.Equal(new[] { "Niflheim.fwl" }, Files(game, "worlds_cloud"));
            var local = Files(game, "worlds_local");
            Assert.Equal(2, local.Length);
            Assert.Contains("Asgard.fwl", local);
            Assert.DoesNotContain("Bifrost.fwl", local);

            // With the quota lowered, the move is refused with a message, and the local folder
            // stays exactly as it was.
            game.CloudQuota = 5;
            string refused = game.Run("start", "click Saves", "click Move To Cloud", "screen");
            Assert.Contains("Not Enough Cloud Storage", Printed.After(refused, "screen")[0]);
            Assert.Equal(local, Files(game, "worlds_local"));
        }
    }
}
