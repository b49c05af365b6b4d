using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BRATAVIK.Skald;
using UnityEngine;
using Xunit;
using Column = BRATAVIK.Skald.BrowserData.Column;

namespace Skald.Tests
{
    /// <summary>The browser's server lists: sorting, the community merge, favourites (servers.txt in InProcess);
    /// its hold on the game's Start Game panel, and its eased highlights.</summary>
    [Collection("in-process")]
    public class BrowsingRules
    {
        const int Friends = 2;

        readonly InProcess _game;

        public BrowsingRules(InProcess game) { _game = game; }

        /// <summary>The friends list's names, sorted by column in the direction asked, as the browser shows them.</summary>
        static string[] Sorted(Column column, bool descending)
        {
            for (int i = 0; i < 3 && (BrowserData.SortBy != column || BrowserData.SortDescending != descending); i++)
                BrowserData.Sort(column);
            BrowserData.Tick();
            return BrowserData.Current.Select(r => r.Display).ToArray();
        }

        [Fact]
        public void Sort_breaks_ties_by_name_ascending_in_either_direction()
        {
            _game.Title();
            BrowserData.Opened();
            BrowserData.Tab = Friends;

            // alpha and Bravo both have 3 players: alpha first (names without case) whichever way.
            Assert.Equal(new[] { "charlie", "alpha", "Bravo", "delta" }, Sorted(Column.Players, true));
            Assert.Equal(new[] { "delta", "alpha", "Bravo", "charlie" }, Sorted(Column.Players, false));
            Assert.Equal(new[] { "delta", "charlie", "Bravo", "alpha" }, Sorted(Column.Name, true));
            // 0.217.46 > 0.217.5 > 0.216.999 > unknown, as versions rather than as text.
            Assert.Equal(new[] { "Bravo", "charlie", "alpha", "delta" }, Sorted(Column.Version, true));
        }

        [Fact]
        public void Community_merge_is_round_robin_and_keeps_a_duplicate_in_place_unless_newer()
        {
            // Backend A lists a0, x-old, y-new, a3, a4; backend B lists b0, b1, x-new, y-old. x-new is newer
            // than x-old and takes its row where it is; y-old is older than y-new and is dropped; A runs on
            // after B ends.
            _game.Title();
            new CommunityServerList("").Refresh();
            var merged = new List<ServerListEntryData>();
            var gather = typeof(BrowserData).GetMethod("GatherCommunity", BindingFlags.NonPublic | BindingFlags.Static);

            Assert.True((bool)gather.Invoke(null, new object[] { merged }));
            Assert.Equal(new[] { "a0", "b0", "x-new", "b1", "y-new", "a3", "a4" }, merged.Select(e => e.m_serverName));
        }

        [Fact]
        public void Favourites_toggle_and_add_by_address()
        {
            string file = Path.Combine(_game.Folder, "favorite_servers.txt");
            File.Delete(file);
            _game.Title();
            BrowserData.Opened();
            BrowserData.Tab = Friends;
            var join = new ServerJoinData(new ServerJoinDataDedicated("fav.example", 2456));
            Assert.False(BrowserData.IsFavourite(join));

            Assert.True(BrowserData.AddByAddress("  FAV.example:2456 "));
            Assert.True(BrowserData.IsFavourite(join));
            Assert.Equal(0, BrowserData.Tab);
            // Already a favourite (the default port): accepted, not added twice.
            Assert.True(BrowserData.AddByAddress("fav.example"));
            Assert.Single(File.ReadAllLines(file));
            Assert.False(BrowserData.AddByAddress("   "));
            Assert.False(BrowserData.AddByAddress(":2456"));
            Assert.Single(File.ReadAllLines(file));

            BrowserData.ToggleFavourite(join);
            Assert.False(BrowserData.IsFavourite(join));
            Assert.Empty(File.ReadAllLines(file));
            BrowserData.ToggleFavourite(join);
            Assert.True(BrowserData.IsFavourite(join));
        }

        [Fact]
        public void Start_panel_shows_under_a_game_dialog_and_once_the_browser_is_gone()
        {
            _game.Title();
            FejdStartup title = FejdStartup.instance;
            title.ShowStartGame();
            Engine.Run(3);
            var veil = title.m_startGamePanel.GetComponent<CanvasGroup>();
            Assert.Equal(0f, veil.alpha);

            // One of the game's own dialogs: the panel shows under it and is veiled again after, and no bug is reported.
            var log = new StringWriter();
            TextWriter was = Console.Out;
            Console.SetOut(log);
            try
            {
                title.m_removeWorldDialog.SetActive(true);
                Engine.Run(2);
                Assert.Equal(1f, veil.alpha);
                title.m_removeWorldDialog.SetActive(false);
                Engine.Run(2);
                Assert.Equal(0f, veil.alpha);
            }
            finally { Console.SetOut(was); }
            Assert.DoesNotContain("stopped rendering", log.ToString());
            Assert.Contains("has taken over", log.ToString());

            // Back, then the browser turned off: the game's own panel opens usable.
            var back = Engine.Drawn.Last(c => c.Text == "Back");
            Engine.Click(back.Rect.center.x, back.Rect.center.y);
            Engine.Run(2);
            try
            {
                SkaldPlugin.BrowserEnabled.Value = false;
                title.ShowStartGame();
                Engine.Run(2);
                Assert.Equal(1f, veil.alpha);
                Assert.True(veil.interactable);
            }
            finally { SkaldPlugin.BrowserEnabled.Value = true; }
        }

        sealed class EaseProbe : MonoBehaviour
        {
            internal bool Target;
            internal float First, Second;

            void OnGUI()
            {
                if (Event.current.type != EventType.Repaint) return;
                First = Chrome.Ease(-1, Target);
                Second = Chrome.Ease(-2, Target);
            }
        }

        [Fact]
        public void Every_eased_highlight_in_a_repaint_moves_with_the_time_passed()
        {
            var go = new GameObject("EaseProbe");
            var probe = go.AddComponent<EaseProbe>();
            try
            {
                Engine.Run(1);
                probe.Target = true;
                Engine.Run(1);
                // A frame is a tenth of a second, capped at 0.05 s: 0.6 at the default speed.
                Assert.Equal(0.6f, probe.First, 3);
                Assert.Equal(0.6f, probe.Second, 3);
            }
            finally { UnityEngine.Object.DestroyImmediate(go); }
        }
    }
}
