using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace BRATAVIK.Skald
{
    /// <summary>
    /// Replaces Valheim's title logo with Skald's wordmark, and reports the size
    /// the logo occupies at the window's resolution, so the artwork can be cut to
    /// match the space it has to fit. PNG is the format to use.
    /// </summary>
    [HarmonyPatch]
    internal static class Logo
    {
        /// <summary>
        /// Runs after the game builds its menu. The config is checked on every call, and any
        /// exception is reported rather than allowed to break the title screen.
        /// </summary>
        [HarmonyPatch(typeof(FejdStartup), "SetupGui")]
        [HarmonyPostfix]
        static void SetupGui(FejdStartup __instance) { try { if (!SkaldPlugin.ReplaceLogo.Value) return; Apply(__instance); } catch (Exception e) { Safety.Failed("FejdStartup.SetupGui", e); } }

        /// <summary>
        /// Sets the image again once the opening cinematic stops.
        /// </summary>
        [HarmonyPatch(typeof(FejdStartup), "OnCinematicsStop")]
        [HarmonyPostfix]
        static void OnCinematicsStop(FejdStartup __instance) { try { if (!SkaldPlugin.ReplaceLogo.Value) return; Apply(__instance); } catch (Exception e) { Safety.Failed("FejdStartup.OnCinematicsStop", e); } }

        /// <summary>
        /// Set after the first report, so the size is logged once per session however often the
        /// logo is reapplied.
        /// </summary>
        static bool _reportedSize;

        static void Apply(FejdStartup startup)
        {
            // The patch can run before the main menu object exists, and in that case there is
            // nothing to search.
            if (startup == null || startup.m_mainMenu == null) return;

            var found = Find(startup.m_mainMenu);
            if (found.Count == 0)
            {
                Safety.Warn("Logo.NotFound", "could not find the title logo under the main menu, so the vanilla one is left alone. This usually means a game update renamed it.");
                return;
            }

            // Valheim has more than one image that looks like a logo. The largest
            // of them gets the wordmark and the rest are blanked.
            Image chosen = found[0];
            // Only a strictly larger area replaces the current choice, so on a tie the image
            // earliest in the hierarchy wins.
            for (int i = 1; i < found.Count; i++) if (Area(found[i]) > Area(chosen)) chosen = found[i];

            var wordmark = LogoSprite.Get();
            // Nothing is blanked when the wordmark is missing, so the vanilla logo stays whole
            // rather than being half removed.
            if (wordmark == null) return;

            if (!_reportedSize)
            {
                _reportedSize = true;
                var r = chosen.rectTransform.rect;
                SkaldPlugin.Log.LogInfo("Skald: the title logo occupies " + Mathf.Round(Mathf.Abs(r.width)) + "x" + Mathf.Round(Mathf.Abs(r.height)) + " at this resolution.");
            }

            chosen.sprite = wordmark;
            chosen.preserveAspect = true;
            // The null check matters because Unity destroys objects between calls, and a destroyed
            // image compares equal to null.
            for (int i = 0; i < found.Count; i++) if (found[i] != null && found[i] != chosen) found[i].sprite = LogoSprite.Blank();
        }

        /// <summary>
        /// Every active image under the main menu that describes itself as a logo,
        /// in hierarchy order rather than by size.
        /// </summary>
        static List<Image> Find(GameObject mainMenu)
        {
            var found = new List<Image>();
            // Passing true includes inactive children, and ActiveWithin then filters them, so an
            // inactive ancestor is judged by this code rather than by Unity.
            foreach (var image in mainMenu.GetComponentsInChildren<Image>(true))
            {
                if (image == null || !Looks(image)) continue;
                if (ActiveWithin(image.transform, mainMenu.transform)) found.Add(image);
            }
            return found;
        }

        static bool Looks(Image image)
        {
            // Either the object's name or its sprite's name is enough to count, which catches a
            // renamed object that still carries a logo sprite.
            if (Mentions(image.gameObject.name)) return true;
            return image.sprite != null && Mentions(image.sprite.name);
        }

        /// <summary>
        /// Whether a name contains "logo", in any case.
        /// </summary>
        static bool Mentions(string name)
        {
            return !string.IsNullOrEmpty(name) && name.IndexOf("logo", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Whether it and every parent up to the menu is active.
        /// </summary>
        static bool ActiveWithin(Transform t, Transform root)
        {
            while (t != null)
            {
                if (!t.gameObject.activeSelf) return false;
                if (t == root) return true;
                t = t.parent;
            }
            // Reaching the top without meeting root means the image sits outside the menu. It
            // still counts as active when every ancestor was active.
            return true;
        }

        static float Area(Image image)
        {
            var r = image.rectTransform.rect;
            // Abs guards against a negative width or height from flipped anchors, so the area is
            // never negative. For example, a 600 by 200 rect gives 120000.
            return Mathf.Abs(r.width) * Mathf.Abs(r.height);
        }
    }
}
