using System;
using System.IO;
using UnityEngine;

namespace BRATAVIK.Skald
{
    /// <summary>
    /// Loads the logo from a file on disk. LoadImage reads PNG and JPG, and a
    /// PNG is the format to use.
    /// </summary>
    internal static class LogoSprite
    {
        /// <summary>
        /// The sprite is cached while it lives. If Unity destroys it, it compares equal to null and
        /// Get returns null from then on, because _tried is already set.
        /// </summary>
        static Sprite _cached;
        static bool _tried;
        static Sprite _blank;

        /// <summary>
        /// The logo sprite, loaded once and then cached. Null when the file is
        /// missing or unreadable, which leaves Valheim's own logo in place: a
        /// missing image is never a crash or a black title screen.
        /// </summary>
        public static Sprite Get()
        {
            if (_cached != null) return _cached;
            // A failed load is never retried, so a missing file produces one warning rather than
            // one warning per menu refresh.
            if (_tried) return null;
            _tried = true;

            try { _cached = Load(); }
            catch (Exception e)
            {
                Safety.Failed("LogoSprite.Load", e);
                _cached = null;
            }
            return _cached;
        }

        static Sprite Load()
        {
            var file = SkaldPlugin.LogoFile.Value;
            // An empty setting means no custom logo and is not treated as an error, so no warning
            // is given.
            if (string.IsNullOrEmpty(file)) return null;

            var resolved = Resolve(file);
            if (resolved == null)
            {
                Safety.Warn("Logo.Missing", "could not find '" + file + "'. Looked in " + Folder.Override + " and next to the plugin. The title screen keeps Valheim's own logo.");
                return null;
            }

            var bytes = File.ReadAllBytes(resolved);

            // The 2x2 size is a placeholder, because LoadImage resizes the texture to match the
            // image.
            var texture = new Texture2D(2, 2, TextureFormat.ARGB32, false)
            {
                name = "SkaldWordmark",
                hideFlags = HideFlags.HideAndDontSave,
            };

            // With markNonReadable the pixel copy held in memory is dropped after upload, so the
            // pixels cannot be read back afterwards.
            if (!texture.LoadImage(bytes, markNonReadable: true))
            {
                // The texture is destroyed by hand because HideAndDontSave means it would never be
                // unloaded on its own.
                UnityEngine.Object.Destroy(texture);
                Safety.Warn("Logo.Decode", "'" + resolved + "' is not an image Unity can read. PNG is what this expects.");
                return null;
            }

            // Filtered rather than point-sampled: the logo is scaled to fit its
            // space and must not come out stair-stepped.
            texture.filterMode = FilterMode.Bilinear;
            // Clamp stops the edge pixels from wrapping and bleeding onto the opposite side when
            // the texture is filtered.
            texture.wrapMode = TextureWrapMode.Clamp;

            var sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height),
                new Vector2(0.5f, 0.5f), pixelsPerUnit: 100f);
            sprite.name = "SkaldWordmark";
            sprite.hideFlags = HideFlags.HideAndDontSave;

            SkaldPlugin.Log.LogInfo("Skald: loaded logo '" + Path.GetFileName(resolved) + "' (" + texture.width + "x" + texture.height + ").");
            return sprite;
        }

        /// <summary>
        /// A fully transparent single pixel, swapped into the other logo images
        /// so that they draw empty. Built once and cached.
        /// </summary>
        public static Sprite Blank()
        {
            if (_blank != null) return _blank;

            var texture = new Texture2D(1, 1, TextureFormat.ARGB32, false)
            {
                name = "SkaldBlank",
                hideFlags = HideFlags.HideAndDontSave,
            };
            texture.SetPixel(0, 0, new Color(0f, 0f, 0f, 0f));
            // Without Apply the SetPixel write stays on the CPU, and the sprite would draw the
            // texture's uninitialised contents instead.
            texture.Apply(updateMipmaps: false);

            _blank = Sprite.Create(texture, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 100f);
            _blank.hideFlags = HideFlags.HideAndDontSave;
            return _blank;
        }

        /// <summary>
        /// An absolute path is used as is, otherwise the config folder takes
        /// priority over the bundled file so that a replacement can be dropped in
        /// without editing anything.
        /// </summary>
        internal static string Resolve(string name)
        {
            try
            {
                // A rooted path is taken as the only candidate, so it is never also looked for in
                // either folder.
                if (Path.IsPathRooted(name)) return File.Exists(name) ? name : null;

                var overridden = Path.Combine(Folder.Override, name);
                if (File.Exists(overridden)) return overridden;

                var folder = Folder.Plugin;
                if (!string.IsNullOrEmpty(folder))
                {
                    var bundled = Path.Combine(folder, name);
                    if (File.Exists(bundled)) return bundled;
                }
            }
            catch { }

            return null;
        }
    }
}
