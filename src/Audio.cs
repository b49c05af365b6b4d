using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace BRATAVIK.Skald
{
    /// <summary>
    /// Loads the menu track from a file on disk, found the same way as the logo, and hands it to
    /// <see cref="Music"/> once it is ready. Ogg, wav and mp3 are read; ogg is what ships.
    /// </summary>
    internal static class Audio
    {
        /// <summary>
        /// The loaded track. Null until the load finishes, and for good when it fails, which leaves
        /// Valheim's own menu music playing.
        /// </summary>
        public static AudioClip Clip { get; private set; }

        /// <summary>
        /// Started once as a coroutine from the plugin's Awake. The file is read through Unity's own
        /// web request, so the decoding is the engine's and the title screen never waits on it.
        /// </summary>
        public static IEnumerator Load()
        {
            var file = SkaldPlugin.MusicFile.Value;
            // An empty setting means no custom track and is not treated as an error, so no warning
            // is given.
            if (string.IsNullOrEmpty(file)) yield break;

            var resolved = LogoSprite.Resolve(file);
            if (resolved == null)
            {
                Safety.Warn("Audio.Missing", "could not find '" + file + "'. Looked in " + Folder.Override + " and next to the plugin. The menu keeps Valheim's own music.");
                yield break;
            }

            var type = TypeOf(resolved);
            if (type == AudioType.UNKNOWN)
            {
                Safety.Warn("Audio.Format", "'" + resolved + "' is not ogg, wav or mp3, so the menu keeps Valheim's own music.");
                yield break;
            }

            using (var request = UnityWebRequestMultimedia.GetAudioClip(new Uri(resolved).AbsoluteUri, type))
            {
                yield return request.SendWebRequest();

                if (request.result != UnityWebRequest.Result.Success)
                {
                    Safety.Warn("Audio.Load", "could not load '" + resolved + "' (" + request.error + "), so the menu keeps Valheim's own music.");
                    yield break;
                }

                var clip = DownloadHandlerAudioClip.GetContent(request);
                // A clip from a web request has no name of its own, and the name is what shows up
                // in the game's music log.
                clip.name = Path.GetFileNameWithoutExtension(resolved);
                Clip = clip;
            }

            SkaldPlugin.Log.LogInfo("Skald: loaded menu music '" + Path.GetFileName(resolved) + "'.");
            Music.ApplyAndRestart();
        }

        /// <summary>
        /// The audio type by extension, in any case. Anything else is UNKNOWN and is not loaded.
        /// </summary>
        static AudioType TypeOf(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".ogg": return AudioType.OGGVORBIS;
                case ".wav": return AudioType.WAV;
                case ".mp3": return AudioType.MPEG;
                default: return AudioType.UNKNOWN;
            }
        }
    }
}
