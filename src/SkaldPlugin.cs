/*
 * The plugin's entry point. Awake binds every config entry, applies all Harmony patches in the
 * assembly, creates the override folder and, only when music replacement is on, starts loading the
 * menu track as a coroutine. The config entries are static, so the patch classes read them
 * directly; the same goes for Log and Instance. Update and OnGUI hand control to the browser each
 * frame, but only while the browser option is on and FejdStartup.instance exists, and each catches
 * and reports its own exceptions so a browser fault never escapes into Unity's loop.
 */
using System;
using System.Collections;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace BRATAVIK.Skald
{
    /// <summary>
    /// A soft dependency lets Skald load with or without Weedheim, while making BepInEx load
    /// Weedheim first when it is present.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency("CyvaNix.Weedheim", BepInDependency.DependencyFlags.SoftDependency)]
    public class SkaldPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also the Harmony id, so UnpatchSelf in OnDestroy removes only patches registered under
        /// this id.
        /// </summary>
        public const string PluginGuid = "bratavik.valheim.skald";
        public const string PluginName = "Skald";
        public const string PluginVersion = "0.3.0";

        /// <summary>
        /// Null until Awake runs; JoinPatches reads it through Log?. for that reason.
        /// </summary>
        internal static BepInEx.Logging.ManualLogSource Log;
        /// <summary>
        /// Set in Awake, and the handle other code needs to start coroutines through Run.
        /// </summary>
        internal static SkaldPlugin Instance;

        // ----- Logo -----
        internal static ConfigEntry<bool> ReplaceLogo;
        /// <summary>
        /// Resolved by LogoSprite.Resolve: an absolute path is used as is, otherwise the override
        /// folder is tried before the plugin folder.
        /// </summary>
        internal static ConfigEntry<string> LogoFile;

        // ----- Music -----
        internal static ConfigEntry<bool> ReplaceMusic;
        /// <summary>
        /// Multiplies the menu entry's vanilla volume, which Music.Apply captures once, and the
        /// result is clamped to 0..2. For example, a vanilla 0.8 with 1.5 gives 1.2, while 3 would
        /// give 2.4 and is clamped to 2.
        /// </summary>
        internal static ConfigEntry<float> MusicVolume;
        internal static ConfigEntry<string> MusicFile;

        // ----- Revel -----
        internal static ConfigEntry<bool> RevelEnabled;
        internal static ConfigEntry<int> RevelCount;
        internal static ConfigEntry<bool> RevelProps;
        internal static ConfigEntry<int> RevelBongs;
        internal static ConfigEntry<int> RevelSmokers;
        internal static ConfigEntry<float> RevelSmokeInterval;
        internal static ConfigEntry<bool> RevelHotTub;
        internal static ConfigEntry<float> RevelRadius;

        // ----- Browser -----
        internal static ConfigEntry<bool> BrowserEnabled;
        /// <summary>
        /// Read at join time in two places: JoinPatches.ArmPassword and the ServerPassword getter
        /// postfix. Toggling it therefore takes effect on the next join without a restart.
        /// </summary>
        internal static ConfigEntry<bool> BrowserPasswords;

        /// <summary>
        /// Kept so OnDestroy can remove exactly what PatchAll applied.
        /// </summary>
        private Harmony _harmony;

        void Awake()
        {
            Log = Logger;
            Instance = this;

            // Bind returns the value already stored in the config file when the entry exists, and
            // writes the default with its description when it does not.
            ReplaceLogo = Config.Bind("General", "Logo", true,
                "Replace the title screen logo. Turn this off to keep Valheim's own logo and use Skald only for the music.");

            LogoFile = Config.Bind("Logo", "File", "bratavik_logo.png",
                "The image to use. Looked for in BepInEx/config/Skald first and then next to the plugin, so putting a file of your own in that folder overrides the one the mod ships with. An absolute path also works. A PNG with a transparent background is what this expects; it is fitted inside the space Valheim's own logo occupies, so any proportions work without being stretched.");

            ReplaceMusic = Config.Bind("General", "Music", true,
                "Replace the main menu music. Turn this off to keep Valheim's own menu track.");

            MusicVolume = Config.Bind("Music", "Volume", 1f,
                "Scales the menu music, where 1 is the same level Valheim plays its own track at. This is on top of the game's music slider, not instead of it.");

            MusicFile = Config.Bind("Music", "File", "bratavik_menu.ogg",
                "The track to play. Looked for in BepInEx/config/Skald first and then next to the plugin, so putting a file of your own in that folder overrides the one the mod ships with. An absolute path also works. Ogg, wav and mp3 are accepted; ogg is what the bundled track is.");

            RevelEnabled = Config.Bind("Revel", "Enabled", true,
                "Put a crowd of randomly generated vikings around the campfire on the title screen, dancing and smoking, with a hot tub off to one side. Weedheim is not needed: with it they carry its bongs and joints, and without it they simply turn up empty handed. Nothing else about the mod changes either way.");

            RevelCount = Config.Bind("Revel", "Count", 6,
                "How many vikings. They are rolled fresh every time the title screen loads and nothing about them is remembered.");

            RevelProps = Config.Bind("Revel", "Props", true,
                "Hand them Weedheim's bongs and joints. Does nothing without Weedheim installed.");

            RevelBongs = Config.Bind("Revel", "Bongs", 2,
                "How many of them carry a bong. Everyone else gets a joint. This is really a smoke dial: a bong brings its own smoke effect with it, so more bongs means a permanently hazier campfire.");

            RevelSmokers = Config.Bind("Revel", "Smokers", 2,
                "How many of them actually breathe out smoke. Everyone else holds their joint or bong without puffing. Keep this low: the mouth smoke and the bong's own built-in smoke stack, and a whole crowd of them hides the campfire. Whoever is in the hot tub never smokes.");

            RevelSmokeInterval = Config.Bind("Revel", "SmokeInterval", 30f,
                "Seconds between smoke clouds, across the whole crowd rather than per viking. They take turns, so two of them never exhale at once however many smokers there are.");

            RevelHotTub = Config.Bind("Revel", "HotTub", true,
                "Stand a hot tub beside the fire with two vikings in it. Positioned to be in shot when you zoom in on the character select screen.");

            RevelRadius = Config.Bind("Revel", "Radius", 3f,
                "How far out from your character they stand, in metres. They keep clear of the line between the camera and your own viking either way.");

            BrowserEnabled = Config.Bind("Browser", "Enabled", true,
                "Replace Valheim's Start Game and Join Game window with Skald's own. Turn this off to get the game's window back exactly as it was; nothing else about the mod changes.");

            BrowserPasswords = Config.Bind("Browser", "Passwords", true,
                "Send a saved password automatically when joining a server you saved one for, so the password prompt never appears. Turn this off to keep saved passwords on file but be asked each time. Passwords are stored in BepInEx/config/Skald/servers.json, never in this file.");

            _harmony = new Harmony(PluginGuid);
            // Every replacement above is an independent guarded patch, so a failure
            // against one game revision leaves the rest in place.
            _harmony.PatchAll(typeof(SkaldPlugin).Assembly);

            // Runs at load so the folder exists before the title screen first asks LogoSprite for
            // the image.
            Folder.EnsureOverride();

            // Until this coroutine produces Audio.Clip, Music.Apply returns false and the title
            // screen keeps Valheim's own track.
            if (ReplaceMusic.Value)
                StartCoroutine(Audio.Load());

            Log.LogInfo(PluginName + " " + PluginVersion + " loaded.");
        }

        /// <summary>
        /// Runs a coroutine, reporting rather than throwing if it cannot be
        /// started. Loading can finish after the title screen has been left.
        /// </summary>
        internal void Run(IEnumerator routine)
        {
            // A null routine is skipped rather than passed to StartCoroutine.
            try { if (routine != null) StartCoroutine(routine); }
            catch (Exception e) { Safety.Failed("SkaldPlugin.Run", e); }
        }

        void Update()
        {
            // FejdStartup.instance is null once the title screen is gone, so the browser is not
            // ticked in game.
            try { if (!BrowserEnabled.Value) return; if (FejdStartup.instance == null) return; Browser.Tick(); } catch (Exception e) { Safety.Failed("SkaldPlugin.Update", e); }
        }

        void OnGUI()
        {
            // Unity calls OnGUI more than once per frame, for layout and repaint, so Browser.Draw
            // runs at that rate and not once per frame.
            try { if (!BrowserEnabled.Value) return; if (FejdStartup.instance == null) return; Browser.Draw(); } catch (Exception e) { Safety.Failed("SkaldPlugin.OnGUI", e); }
        }

        void OnDestroy()
        {
            // Null-conditional because Awake can fail before _harmony is assigned.
            _harmony?.UnpatchSelf();
        }
    }
}
