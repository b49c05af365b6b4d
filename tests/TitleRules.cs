/*
 * Tests title-screen rules on the shared in-process game. These cover the revel crowd's placement
 * and props, stripping joint and hot tub copies before they wake, which joints RandomJoint may
 * hand out, which image gets the logo, and the unit text for save sizes. Several tests change
 * shared state: plugin settings, prefabs, and ObjectDB's item list. The settings and prefabs are
 * put back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BRATAVIK.Skald;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Skald.Tests
{
    /// <summary>The title screen's rules: the revel's placement and props, the joints on offer, the logo, save sizes.</summary>
    [Collection("in-process")]
    public class TitleRules
    {
        /// <summary>
        /// Height of the crowd. The two extra revellers stand off it and are not counted as crowd.
        /// </summary>
        const float Ground = 54.44f;

        readonly InProcess _game;

        public TitleRules(InProcess game) { _game = game; }

        [Fact]
        public void Revel_keeps_clear_of_the_fire_on_the_ground_with_the_set_bongs_and_smokers()
        {
            // Saved so the finally block can restore them for later tests in the shared game.
            var settings = (SkaldPlugin.RevelCount.Value, SkaldPlugin.RevelRadius.Value, SkaldPlugin.RevelBongs.Value, SkaldPlugin.RevelSmokers.Value);
            try
            {
                // The smallest radius puts almost every spot inside the fire's clearance before it is pushed out.
                SkaldPlugin.RevelCount.Value = 24;
                SkaldPlugin.RevelRadius.Value = 1f;
                SkaldPlugin.RevelBongs.Value = 3;
                SkaldPlugin.RevelSmokers.Value = 5;
                // Rebuilds the title screen with the settings above.
                _game.Title();

                Vector3 fire = GameObject.Find("/Static/MenuFire").transform.position;
                var all = UnityEngine.Object.FindObjectsByType<VisEquipment>(FindObjectsSortMode.None).Where(v => v.name == "SkaldReveller").ToList();
                var crowd = all.Where(v => Math.Abs(v.transform.position.y - Ground) < 0.001f).ToList();
                // Two revellers beyond RevelCount exist, but only the 24 at ground height count as
                // crowd.
                Assert.Equal(24 + 2, all.Count);
                Assert.Equal(24, crowd.Count);
                Assert.All(crowd, v =>
                {
                    Vector3 away = v.transform.position - fire;
                    away.y = 0f;
                    // Distance is measured in the ground plane only, with y zeroed, against a 2.1
                    // clearance less a small tolerance.
                    Assert.True(away.magnitude >= 2.1f - 0.001f, "a reveller stands in the fire at " + v.transform.position);
                });

                // Held items are compared by the stable hash of the prop's name.
                int bong = Props.Bong.GetStableHashCode();
                Assert.Equal(3, all.Count(v => v.m_rightItem == bong));
                // The revellers list is private and static, so it is read by reflection.
                var revellers = (List<Reveller>)typeof(Revel).GetField("Revellers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                Assert.Equal(24 + 2, revellers.Count);
                Assert.Equal(5, revellers.Count(r => r.Smokes));
            }
            finally
            {
                (SkaldPlugin.RevelCount.Value, SkaldPlugin.RevelRadius.Value, SkaldPlugin.RevelBongs.Value, SkaldPlugin.RevelSmokers.Value) = settings;
            }
        }

        /// <summary>Counts its copies that wake.</summary>
        sealed class Woken : MonoBehaviour
        {
            /// <summary>
            /// Static, so every copy's Awake adds to one shared total that the test resets.
            /// </summary>
            internal static int Count;
            void Awake() => Count++;
        }

        [Fact]
        public void Joints_and_the_hot_tub_are_stripped_before_they_can_wake()
        {
            _game.Title();
            // Adding Woken to the prefabs means any copy that runs Awake bumps the count.
            var prefabs = ObjectDB.instance.m_items.Where(i => i.name.StartsWith("joint")).Append(Scenery.Piece(Scenery.HotTub)).ToList();
            foreach (var prefab in prefabs) prefab.AddComponent<Woken>();
            Woken.Count = 0;
            try
            {
                // Calls the private Build directly with the current startup instance.
                typeof(Revel).GetMethod("Build", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { FejdStartup.instance });
                Assert.Contains(UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.None), t => t.name == "SkaldJoint");
                Assert.True(Scenery.TubAlive);
                // Zero wakes while a joint and the tub exist means the copies were stripped first.
                Assert.Equal(0, Woken.Count);
            }
            finally
            {
                // Removed so later tests in the shared game don't carry or count it.
                foreach (var prefab in prefabs) UnityEngine.Object.DestroyImmediate(prefab.GetComponent<Woken>());
            }
        }

        [Fact]
        public void RandomJoint_hands_out_only_installed_joints()
        {
            _game.Title();
            List<GameObject> items = ObjectDB.instance.m_items;
            // Leaves only two joints installed. This edits ObjectDB's shared list in place.
            items.RemoveAll(i => i.name.StartsWith("joint") && i.name != "jointkush" && i.name != "jointwidow");

            // A fixed seed makes the forty draws repeatable. Both joints must appear, and nothing
            // else may.
            var rng = new System.Random(7);
            var handed = Enumerable.Range(0, 40).Select(_ => Props.RandomJoint(rng)).Distinct().OrderBy(n => n, StringComparer.Ordinal);
            Assert.Equal(new[] { "jointkush", "jointwidow" }, handed);

            items.RemoveAll(i => i.name.StartsWith("joint"));
            // With no joints installed, RandomJoint returns null.
            Assert.Null(Props.RandomJoint(rng));
        }

        [Fact]
        public void Logo_goes_to_the_largest_active_logo_image()
        {
            _game.Title();
            Transform menu = FejdStartup.instance.m_mainMenu.transform;
            Image logo = menu.Find("Logo").GetComponent<Image>(), glow = menu.Find("LogoGlow").GetComponent<Image>();
            Image background = menu.Find("Background").GetComponent<Image>();
            Sprite backdrop = background.sprite;
            // The glow becomes the largest (its width flipped negative, as flipped anchors give); a larger
            // logo image that is inactive does not count.
            glow.rectTransform.sizeDelta = new Vector2(-800f, 300f);
            // An inactive image larger than the glow, which must not receive the logo.
            var hidden = new GameObject("LogoHidden");
            hidden.SetActive(false);
            hidden.transform.SetParent(menu, false);
            Image hiddenImage = hidden.AddComponent<Image>();
            hiddenImage.rectTransform.sizeDelta = new Vector2(4000f, 4000f);

            // Triggers the logo swap being tested.
            FejdStartup.instance.OnCinematicsStop();

            Assert.NotNull(LogoSprite.Get());
            Assert.Same(LogoSprite.Get(), glow.sprite);
            // The other active logo image gets the blank sprite, not the logo.
            Assert.Same(LogoSprite.Blank(), logo.sprite);
            Assert.Null(hiddenImage.sprite);
            // Background keeps its sprite.
            Assert.Same(backdrop, background.sprite);
        }

        [Fact]
        public void SizeText_switches_units_at_each_power_of_1024()
        {
            var culture = CultureInfo.CurrentCulture;
            // The invariant culture fixes '.' as the decimal separator in the expected text.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                Assert.Equal("1023 B", Saves.SizeText(1023));
                // KB shows no decimal, while MB and GB show one.
                Assert.Equal("1 KB", Saves.SizeText(1024));
                Assert.Equal("1.0 MB", Saves.SizeText(1024UL * 1024));
                Assert.Equal("1.0 GB", Saves.SizeText(1024UL * 1024 * 1024));
                // 1536 MB over 1024 gives 1.5 GB.
                Assert.Equal("1.5 GB", Saves.SizeText(1024UL * 1024 * 1536));
            }
            finally { CultureInfo.CurrentCulture = culture; }
        }
    }
}
