/*
 * Starts a fresh Game per test and runs the example on it, checking the log, the settings file it
 * writes and the scene dumps. Between runs on one folder, Printed.Edit or Game.Write changes the
 * settings file the way a player would, and the next run must act on the new value. Printed holds
 * the shared readers: After cuts the output into one piece per run of a command, Lines and Height
 * pick out scene lines and their heights, and Settings and Edit read and change
 * bratavik.valheim.skald.cfg.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Skald.Tests
{
    /// <summary>Loading, the title screen and the browser's frame, each through the example.</summary>
    public class JobsTitle
    {
        [Fact]
        public void Loading_WritesEverySettingAndAnEditedValueChangesTheNextStart()
        {
            using var game = new Game();
            string first = game.Run();

            Assert.Matches(@"\[Info +: +Skald\] Skald [\d.]+ loaded\.", first);
            Assert.True(Directory.Exists(game.File("BepInEx", "config", "Skald")), "no override folder");
            string cfg = Printed.Settings(game);
            // Fifteen settings lines, and the second count demands that each one has a "## "
            // description line directly above it, with only single-# lines between, so every
            // setting is described.
            Assert.Equal(15, Regex.Matches(cfg, @"^\w+ = ", RegexOptions.Multiline).Count);
            Assert.Equal(15, Regex.Matches(cfg, @"^## \S.*\n(#[^#].*\n)*\w+ = ", RegexOptions.Multiline).Count);
            Assert.Contains("8 revellers at the fire", first);

            // The printed total is two more than Count: 6 gives 8 and 3 gives 5; the Revel test
            // finds those two standing above the rest.
            Printed.Edit(game, "Count = 6", "Count = 3");
            string next = game.Run();
            Assert.Contains("5 revellers at the fire", next);
            Assert.Contains("Count = 3", Printed.Settings(game));
        }

        [Fact]
        public void Logo_LargestImageLoggedOnce_MissingFileWarns_SettingOffLeavesIt()
        {
            using var game = new Game();
            string shown = game.Run("title");
            // The size is logged once in a run, even though the title command rebuilds the title
            // screen.
            Assert.Single(Regex.Matches(shown, "the title logo occupies 600x200"));

            // Each Edit must name the value the file holds now, so these steps run in order:
            // nowhere.png, then scrawl.png, then the logo turned off.
            Printed.Edit(game, "File = bratavik_logo.png", "File = nowhere.png");
            string missing = game.Run();
            Assert.Matches(@"\[Warning *: +Skald\].*could not find 'nowhere\.png'", missing);
            Assert.DoesNotContain("occupies", missing);

            game.Write("BepInEx/config/Skald/scrawl.png", "not a picture");
            Printed.Edit(game, "File = nowhere.png", "File = scrawl.png");
            string unreadable = game.Run();
            Assert.Matches(@"\[Warning *: +Skald\].*scrawl\.png' is not an image", unreadable);
            Assert.DoesNotContain("occupies", unreadable);

            Printed.Edit(game, "Logo = true", "Logo = false");
            string off = game.Run();
            // With the logo off, no Skald log line mentions a logo in any case.
            Assert.DoesNotMatch(@"(?i)\[\w+ *: +Skald\].*logo", off);
        }

        [Fact]
        public void Music_BundledTrackLoopedAndClamped_OwnTrackInOverrideFolderWins()
        {
            using var game = new Game();
            // Write replaces the whole settings file with one Music section; the first run writes
            // out the other settings, and a volume of 3 plays at 2.00.
            game.Write(Printed.Cfg, "[Music]\nVolume = 3\n");
            string bundled = game.Run();
            Assert.Contains("[game] music: playing 'menu': clip bratavik_menu, volume 2.00, loop yes", bundled);

            game.Write("BepInEx/config/Skald/mine.wav", "RIFF\0\0\0\0WAVEfmt \0\0\0\0");
            // A file of the same name in plugins is not a wave file; the one in the config folder
            // is the one played, as clip mine, and a volume of 0.5 plays at 0.40.
            game.Write("BepInEx/plugins/mine.wav", "not a wave file at all");
            Printed.Edit(game, "File = bratavik_menu.ogg", "File = mine.wav");
            Printed.Edit(game, "Volume = 3", "Volume = 0.5");
            string own = game.Run();
            Assert.Contains("[game] music: playing 'menu': clip mine, volume 0.40, loop yes", own);
        }

        [Fact]
        public void Music_MissingUnknownOrUnreadableTrackWarnsAndKeepsTheGamesOwn()
        {
            using var game = new Game();
            game.Write("BepInEx/config/Skald/track.flac", "fLaC");
            game.Write("BepInEx/config/Skald/broken.ogg", "not an ogg stream");
            // Each case rewrites the settings file with one track: absent, of an unknown type, and
            // unreadable. Each must warn and leave the game's own menu_theme at 0.80, unlooped.
            foreach (var (file, warning) in new[] { ("nowhere.ogg", "could not find 'nowhere.ogg'"), ("track.flac", "is not ogg, wav or mp3"), ("broken.ogg", "could not load") })
            {
                game.Write(Printed.Cfg, "[Music]\nFile = " + file + "\n");
                string output = game.Run();
                Assert.Matches(@"\[Warning *: +Skald\].*" + Regex.Escape(warning), output);
                Assert.Contains("[game] music: playing 'menu': clip menu_theme, volume 0.80, loop no", output);
                Assert.DoesNotContain("loop yes", output);
            }
        }

        [Fact]
        public void Revel_CrowdAndHotTubRebuiltPerTitle_WeedheimPropsAndPuffsInTurn()
        {
            using (var plain = new Game())
            {
                // The dumps before and after the title reload each hold eight revellers and one
                // hot tub, so the crowd is rebuilt, not added to.
                var scenes = Printed.After(plain.Run("scene", "title", "scene"), "scene");
                Assert.Equal(2, scenes.Count);
                foreach (string scene in scenes)
                {
                    var revellers = Printed.Lines(scene, "SkaldReveller");
                    Assert.Equal(8, revellers.Count);
                    Assert.All(revellers, r => Assert.Contains("holding nothing", r));
                    Assert.Equal(2, revellers.Count(r => Printed.Height(r) > 54.9f));
                    Assert.Single(Printed.Lines(scene, "SkaldHotTub"));
                }
            }

            using var weed = new Game(weedheim: true);
            weed.Write(Printed.Cfg, "[Revel]\nSmokeInterval = 1\n");
            var after = Printed.After(weed.Run("frames 25", "scene"), "scene")[0];
            // Only the six lower revellers hold props: two the bong, four a joint.
            var crowd = Printed.Lines(after, "SkaldReveller").Where(r => Printed.Height(r) < 54.9f).ToList();
            Assert.Equal(6, crowd.Count);
            Assert.Equal(2, crowd.Count(r => r.Contains("holding LokisMagicalBong")));
            Assert.Equal(4, crowd.Count(r => r.Contains("holding a joint")));
            // Puffs at 0, 1 and 2 seconds, the two smokers taking turns.
            var puffs = Printed.Lines(after, "spliffMouthSmoke(Clone)");
            Assert.Equal(3, puffs.Count);
            // The first and third puffs print the same line and the second differs, so the two
            // smokers alternate.
            Assert.Equal(puffs[0], puffs[2]);
            Assert.NotEqual(puffs[0], puffs[1]);
        }

        [Fact]
        public void SkaldProps_ReportsWhatResolvedWithAndWithoutWeedheim()
        {
            using (var weed = new Game(weedheim: true))
            {
                // The skald_props console command reports each prop it looks up; without
                // Weedheim.dll the four Weedheim lookups report missing.
                string report = weed.Run("console skald_props");
                Assert.Contains("Skald: Weedheim assembly: found", report);
                Assert.Contains("Skald: bong 'LokisMagicalBong': resolved", report);
                Assert.Contains("Skald: joints: 8 of 8 resolved", report);
                Assert.Contains("Skald: mouth smoke: resolved", report);
                Assert.Contains("Skald: hot tub 'piece_bathtub': resolved", report);
            }

            using var plain = new Game();
            string bare = plain.Run("console skald_props");
            Assert.Contains("Skald: Weedheim assembly: NOT found", bare);
            Assert.Contains("Skald: bong 'LokisMagicalBong': missing", bare);
            Assert.Contains("Skald: joints: 0 of 8 resolved", bare);
            Assert.Contains("Skald: mouth smoke: missing", bare);
        }

        [Fact]
        public void Browser_OpensOverStartGame_BackAndEscapeClose_SettingOffLeavesGamesPanel()
        {
            using var game = new Game();
            // The second start opens the new-world sheet; the first Escape closes only the sheet
            // and the second closes the browser, so Back and that Escape give the two panel-closed
            // lines.
            string output = game.Run("start", "screen", "click Back", "screen",
                "start", "click New", "key Escape", "screen", "key Escape", "screen");
            var screens = Printed.After(output, "screen");
            Assert.Contains("\"SKALD\"", screens[0]);
            Assert.DoesNotContain("SKALD", screens[1]);
            // Escape closed the new-world sheet only, then the browser.
            Assert.Contains("\"New\"", screens[2]);
            Assert.DoesNotContain("\"Create\"", screens[2]);
            Assert.DoesNotContain("SKALD", screens[3]);
            Assert.Equal(2, Regex.Matches(output, @"\[game\] Start Game panel closed").Count);

            // The search starts at the [Browser] header, so only that section's Enabled line
            // changes.
            Printed.Edit(game, "Enabled = true", "Enabled = false", section: "[Browser]");
            string off = game.Run("start", "screen");
            Assert.Contains("[game] Start Game panel shown", off);
            Assert.DoesNotContain("SKALD", Printed.After(off, "screen")[0]);
        }
    }

    /// <summary>Reading what the example printed, and the settings file.</summary>
    internal static class Printed
    {
        public const string Cfg = "BepInEx/config/bratavik.valheim.skald.cfg";

        /// <summary>What each run of a command printed (a `screen`'s dump, a `scene`'s list), in order.</summary>
        public static List<string> After(string output, string command) =>
            output.Replace("\r", "").Split("\n> ").Where(s => s == command || s.StartsWith(command + "\n")).ToList();

        /// <summary>
        /// Keeps lines whose text, after leading spaces, starts with the prefix.
        /// </summary>
        public static List<string> Lines(string text, string start) =>
            text.Split('\n').Where(l => l.TrimStart().StartsWith(start)).ToList();

        /// <summary>The height in a scene line's position.</summary>
        public static float Height(string sceneLine) =>
            float.Parse(Regex.Match(sceneLine, @"at \([-\d.]+, ([-\d.]+),").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// Cfg uses forward slashes; splitting them here builds the path that Game.File expects.
        /// </summary>
        public static string Settings(Game game) => File.ReadAllText(game.File(Cfg.Split('/')));

        /// <summary>Edits the settings file as a player would: the first text (in the section, when given) becomes the second.</summary>
        public static void Edit(Game game, string from, string to, string section = "")
        {
            string path = game.File(Cfg.Split('/'));
            string text = File.ReadAllText(path);
            // An empty section is found at 0 and a missing one gives -1, which Math.Max turns into
            // 0, so both search from the start; only the first match after that point is replaced.
            int at = text.IndexOf(from, Math.Max(0, text.IndexOf(section, StringComparison.Ordinal)), StringComparison.Ordinal);
            Assert.True(at >= 0, "the settings file has no '" + from + "'");
            text = text.Substring(0, at) + to + text.Substring(at + from.Length);
            File.WriteAllText(path, text);
        }
    }
}
