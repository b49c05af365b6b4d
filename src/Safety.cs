using BepInEx.Logging;
using System;
using System.Collections.Generic;

namespace BRATAVIK.Skald
{
    /// <summary>
    /// Every Skald Harmony patch reaches into game state this mod did not write, so every one of them can
    /// throw. This is where those exceptions go, reported once per site and then left alone.
    /// </summary>
    internal static class Safety
    {
        /// <summary>
        /// One set serves both Failed and Warn, so a site name reported by either is silent
        /// afterwards, and the two must not share a site name by accident.
        /// </summary>
        private static readonly HashSet<string> Reported = new HashSet<string>(StringComparer.Ordinal);

        public static void Failed(string where, Exception ex)
        {
            // The site is marked as reported before the log is checked, so a failure that happens
            // before the plugin's log exists is never written out, even if it happens again later.
            if (!Reported.Add(where))
            {
                return;
            }

            ManualLogSource log = SkaldPlugin.Log;
            if (log is null)
            {
                return;
            }

            log.LogError("Skald: " + where + " threw and was ignored, so the game keeps its own title screen. "
                + "This is a bug in Skald; please report it. It will not be reported again this session.\n" + ex);
        }

        /// <summary>
        /// Runs <paramref name="act"/> with <c>ZNetView.m_forceDisableInit</c> raised, the game's own flag
        /// that keeps a network view from initialising, and puts the flag back afterwards.
        /// </summary>
        public static void WithoutZNetInit(Action act)
        {
            // The previous value is restored rather than cleared, so calls nested inside an outer
            // raise leave the flag raised for the outer one.
            bool was = ZNetView.m_forceDisableInit;
            ZNetView.m_forceDisableInit = true;
            try
            {
                act();
            }
            finally
            {
                ZNetView.m_forceDisableInit = was;
            }
        }

        /// <summary>
        /// Something that did not go as planned, but does not look like a bug: a piece that no longer
        /// exists, a component renamed by an update. Reported once per site like <see cref="Failed"/>, at
        /// warning rather than error, because the right response is to carry on without the one part.
        /// </summary>
        public static void Warn(string where, string message)
        {
            if (!Reported.Add(where))
            {
                return;
            }

            SkaldPlugin.Log?.LogWarning("Skald: " + message);
        }
    }
}
