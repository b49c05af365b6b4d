using System;
using HarmonyLib;
using UnityEngine;

namespace BRATAVIK.Skald
{
    /// <summary>
    /// Swaps the main menu music track.
    ///
    /// The loaded file is put into MusicMan's own data: the entry named "menu"
    /// holds the clips the game plays on the title screen. MusicMan is a
    /// MonoBehaviour, so the patch targets its Awake, and the music is restarted
    /// once the clip is ready.
    /// </summary>
    [HarmonyPatch]
    internal static class Music
    {
        const string MenuEntry = "menu";

        [HarmonyPatch(typeof(MusicMan), "Awake")]
        [HarmonyPostfix]
        static void Awake(MusicMan __instance)
        {
            try
            {
                // Only the instance MusicMan keeps as its singleton is changed, so a duplicate
                // that Awake is about to discard is ignored.
                if (MusicMan.instance != __instance) return;
                Apply(__instance);
            }
            catch (Exception e) { Safety.Failed("MusicMan.Awake", e); }
        }

        /// <summary>
        /// Restarts the menu music once the clip has loaded.
        /// </summary>
        public static void ApplyAndRestart()
        {
            try
            {
                // The restart happens only when the clip was actually applied, so a disabled or
                // failed swap never interrupts the vanilla music.
                if (!Apply(MusicMan.instance)) return;

                // The menu's own way of restarting its music is ResetStartupMusic.
                var startup = FejdStartup.instance;
                if (startup != null) startup.ResetStartupMusic();
            }
            catch (Exception e) { Safety.Failed("Music.ApplyAndRestart", e); }
        }

        /// <summary>
        /// A value of -1 marks the volume as not captured yet, because a real volume is never
        /// negative.
        /// </summary>
        static float _vanillaVolume = -1f;

        static bool Apply(MusicMan music)
        {
            if (!SkaldPlugin.ReplaceMusic.Value) return false;
            if (music == null || music.m_music == null) return false;

            var clip = Audio.Clip;
            if (clip == null) return false;

            var entry = Entry(music);
            if (entry == null)
            {
                Safety.Warn("Music.NoEntry", "MusicMan has no track called 'menu', so the menu keeps Valheim's own music. This usually means a game update renamed it.");
                return false;
            }

            // Remembered once and always scaled from there, so changing the volume
            // in the config really does change the level rather than compounding.
            if (_vanillaVolume < 0f) _vanillaVolume = entry.m_volume;

            // The vanilla clips are replaced entirely, not added to, so the game never picks one
            // of its own tracks at random here.
            entry.m_clips = new[] { clip };
            // Looping is what makes this a track rather than a cue: without it the
            // music simply stops after the file has played once.
            entry.m_loop = true;
            // Always start from the top rather than resume.
            entry.m_resume = false;
            entry.m_enabled = true;
            // Clamped to 0 through 2, so a negative or very large config value cannot mute the
            // track or blow it out. A vanilla 0.8 with Volume 3 clamps to 2.
            entry.m_volume = Mathf.Clamp(_vanillaVolume * SkaldPlugin.MusicVolume.Value, 0f, 2f);
            return true;
        }

        static MusicMan.NamedMusic Entry(MusicMan music)
        {
            var list = music.m_music;
            for (int i = 0; i < list.Count; i++)
                if (list[i] != null && list[i].m_name == MenuEntry) return list[i];
            return null;
        }
    }
}
