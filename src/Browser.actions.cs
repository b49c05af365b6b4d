/*
 * Draws the browser's footer, runs the join step, and wraps Chrome and Theme widgets under short
 * names for the other Browser parts. DrawWindow calls DrawFooter once per paint. Join and Back
 * both call ForceClose, which resets the browser's shared static state, and then hand control to
 * JoinPatches or Worlds. Check is an immediate-mode toggle: it draws from the value passed by ref,
 * flips that value when its invisible button is clicked, and returns the y where the next row
 * starts.
 */
using System;
using BRATAVIK.Shared;
using UnityEngine;

namespace BRATAVIK.Skald
{
    // The shared bottom of the browser: the footer, the joining step and the small widget
    // helpers.
    internal static partial class Browser
    {
        /// <summary>
        /// Back sits at the left and the count in the right 260 px. The status label gets the width
        /// minus 420 px, starting 146 px in.
        /// </summary>
        private static void DrawFooter(Rect r)
        {
            if (Button(new Rect(r.x, r.y, 130f, 34f), "Back")) Back();

            // A set _status always wins. Only when it is empty on the servers page does the footer
            // show a note on how saved passwords are kept, worded by Secret.IsStrong.
            string msg = _status;
            if (string.IsNullOrEmpty(msg) && _page == Page.Servers)
                msg = Secret.IsStrong ? "Saved passwords are protected with your Windows account."
                                      : "Saved passwords are obfuscated only on this system.";
            // The ?? stops a null status from reaching the label.
            GUI.Label(new Rect(r.x + 146f, r.y, r.width - 420f, 34f), msg ?? "", Theme.Small);

            // The count follows the page: the worlds list size on Worlds, or the current server
            // rows on Servers, for example "12 Servers".
            var count = _page == Page.Worlds ? Worlds.Current.Count + " Worlds" : BrowserData.Current.Count + " Servers";
            GUI.Label(new Rect(r.xMax - 260f, r.y, 260f, 34f), count, Theme.SmallRight);
        }

        private static void Rule(Rect r) { Chrome.Rule(r, false); }
        private static void Rule(Rect r, bool ornament) { Chrome.Rule(r, ornament); }
        private static void Well(Rect r)
        {
            Chrome.Well(r);
        }

        private static void SectionLabel(Rect r, string text)
        {
            GUI.Label(r, text, Theme.Small);
            Theme.Fill(new Rect(r.x, r.yMax - 2f, 28f, 1f),
                new Color(Theme.Brass.r, Theme.Brass.g, Theme.Brass.b, 0.7f));
        }

        private static void Dot(Rect r, Color c) { Chrome.Dot(r, c, true); }
        private static void Meter(Rect r, float frac) { Chrome.Meter(r, frac); }
        private static void Badge(Rect r, string text, Color c) { Chrome.Badge(r, text, c); }

        private static Rect Card(Rect r, string title) { return Chrome.Card(r, title); }

        private static void Stat(Rect r, string label, string value, Color tint)
        {
            Chrome.Surface(r, Theme.StoneDeep, 0.09f);
            Theme.Outline(r, new Color(0f, 0f, 0f, 0.6f), 1f);
            Chrome.Corners(r, new Color(Theme.Brass.r, Theme.Brass.g, Theme.Brass.b, 0.3f), 8f);

            var prev = GUI.contentColor;
            GUI.contentColor = Theme.BrassHi;
            GUI.Label(new Rect(r.x + 14f, r.y + 7f, r.width - 28f, 16f), Chrome.Space(label), Chrome.Caps);
            GUI.contentColor = tint;
            GUI.Label(new Rect(r.x + 14f, r.y + 24f, r.width - 28f, 28f), value, Chrome.Numeral);
            GUI.contentColor = prev;
        }

        // A silent empty list looked broken.
        private static void Empty(Rect r, string message) { Chrome.EmptyState(r, message, null); }
        private static void Empty(Rect r, string title, string sub) { Chrome.EmptyState(r, title, sub); }

        /// <summary>
        /// The hover highlight needs the mouse inside the row and GUI.enabled, so a greyed row such
        /// as the hosting options with Open To Other Players off stays unlit.
        /// </summary>
        private static float Check(Rect r, ref bool value, string label)
        {
            bool hot = r.Contains(Event.current.mousePosition) && GUI.enabled;
            var box = new Rect(r.x, r.y + 5f, 18f, 18f);
            Theme.Fill(box, Theme.StoneDeep);
            Theme.Outline(box, value ? Theme.Brass : new Color(0f, 0f, 0f, 0.6f), 1f);
            if (value) Theme.Fill(new Rect(box.x + 4f, box.y + 4f, box.width - 8f, box.height - 8f), Theme.BrassHi);
            GUI.Label(new Rect(r.x + 28f, r.y, r.width - 28f, r.height), label, hot ? Theme.BodyHi : Theme.Body);
            // The blank button covers the whole row, label included, so clicking the text also
            // toggles the box. The new state is painted from the next GUI event.
            if (GUI.Button(r, GUIContent.none, Theme.Blank)) value = !value;
            // Returns the bottom of the row plus a 2 px gap. For example, a row at y 100 with
            // height 30 gives 132.
            return r.yMax + 2f;
        }

        private static bool Button(Rect r, string label, bool primary = false, bool danger = false)
        {
            return Chrome.Button(r, label, primary, danger);
        }

        // Back closes the browser and hands over to the worlds' own way back.
        private static void Back()
        {
            ForceClose();
            Worlds.Back();
        }

        /// <summary>
        /// The server is marked as joined before the browser closes, so it becomes the last joined
        /// even if starting fails. On a false start the browser reopens and the message is set
        /// after Open, because Open clears _status.
        /// </summary>
        private static void Join(ServerJoinData join, string advertisedName)
        {
            try
            {
                Servers.MarkJoined(join, advertisedName);
                ForceClose();
                if (!JoinPatches.Start(join)) { Open(); _status = "Could not start the join."; }
            }
            catch (Exception e)
            {
                // Any exception is reported through Safety.Failed, and the browser stays however
                // far ForceClose got.
                Safety.Failed("Browser.Join", e);
            }
        }
    }
}
