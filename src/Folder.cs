using System;
using System.IO;
using System.Reflection;
using BepInEx;

namespace BRATAVIK.Skald
{
    /// <summary>
    /// Where Skald keeps and looks for its files.
    /// </summary>
    internal static class Folder
    {
        /// <summary>
        /// The folder the DLL is loaded from, which is where the bundled files
        /// live when Skald is installed as a single DLL.
        /// </summary>
        public static string Plugin
        {
            // Re-evaluated on every access and not cached.
            get
            {
                // The location can be empty when the DLL was loaded from memory,
                // and a folder that cannot be worked out is null rather than a
                // throw, so only the override folder is searched then.
                try { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
                catch { return null; }
            }
        }

        /// <summary>
        /// The override folder, BepInEx/config/Skald, kept apart from the plugin
        /// so an image the player chose themselves is never overwritten.
        /// </summary>
        public static string Override
        {
            // Paths.ConfigPath comes from BepInEx, so this folder follows wherever that install
            // keeps its config.
            get { return Path.Combine(Paths.ConfigPath, "Skald"); }
        }

        /// <summary>
        /// Creates the override folder so there is somewhere obvious to put an
        /// image, and so a custom logo lives next to Skald's own config from the
        /// start instead of having to be fished out of somewhere else.
        /// </summary>
        public static void EnsureOverride()
        {
            // A failure here is only a warning, because Resolve still falls back to the plugin
            // folder.
            try { if (!Directory.Exists(Override)) Directory.CreateDirectory(Override); }
            catch (Exception e) { Safety.Warn("Folder.Create", "could not create " + Override + ": " + e.Message); }
        }
    }
}
