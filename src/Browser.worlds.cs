/*
 * Draws the worlds page's detail side for Worlds.Selected: stat tiles, a hosting card and Start.
 * The hosting checkboxes and password edit Browser fields that ForceClose leaves untouched, so
 * they carry over between openings. Start passes all of them to Worlds.StartSelected.
 */
using System.Collections.Generic;
using BepInEx;
using BRATAVIK.Shared;
using UnityEngine;

namespace BRATAVIK.Skald
{
    // The worlds half of the browser: the selected world's details and its hosting card.
    internal static partial class Browser
    {
        private static void DrawWorldDetail(Rect area)
        {
            var world = Worlds.Selected;
            if (world == null)
            {
                Empty(area, "Choose A World", "Pick one on the left, or make a new one.");
                return;
            }

            float y = area.y;

            GUI.Label(new Rect(area.x, y, area.width, 32f), world.m_name, Theme.Heading);
            y += 36f;

            float cw = (area.width - Gap * 2f) / 3f;
            Stat(new Rect(area.x, y, cw, 58f), "SEED", Worlds.SeedOf(world), Theme.TextHi);
            Stat(new Rect(area.x + cw + Gap, y, cw, 58f), "STORAGE", Worlds.SourceOf(world), Theme.TextHi);
            // MODE reflects the Open To Other Players box, not anything stored in the world.
            Stat(new Rect(area.x + (cw + Gap) * 2f, y, cw, 58f), "MODE", _openServer ? "Hosting" : "Solo", _openServer ? Theme.Good : Theme.Text);
            y += 74f;

            float footH = 52f;
            var card = new Rect(area.x, y, area.width, area.yMax - y - footH - 16f);
            var inner = Card(card, "HOSTING");
            float iy = inner.y;

            iy = Check(new Rect(inner.x, iy, inner.width, 30f), ref _openServer, "Open To Other Players");

            // With hosting off, the sub-options and password are greyed but keep their values.
            GUI.enabled = _openServer;
            iy = Check(new Rect(inner.x + 24f, iy, inner.width - 24f, 30f), ref _community, "List On The Community Browser");
            iy = Check(new Rect(inner.x + 24f, iy, inner.width - 24f, 30f), ref _crossplay, "Crossplay");

            // A password belongs with the other hosting settings, not in the footer.
            iy += 8f;
            GUI.Label(new Rect(inner.x + 24f, iy, 110f, 30f), "Password", Chrome.FieldLabel);
            var pr = new Rect(inner.x + 120f, iy, Mathf.Min(300f, inner.width - 130f), 30f);
            Chrome.Field(pr);
            _hostPassword = GUI.PasswordField(pr, _hostPassword ?? "", '*', 64, Chrome.Entry);
            iy += 36f;

            GUI.Label(new Rect(inner.x + 24f, iy, inner.width - 24f, 20f),
                _openServer ? "Other players can join this world while you are playing it." : "Only you can play this world.", Theme.Dim);
            GUI.enabled = true;

            // Start passes all four hosting values, including those greyed by an unticked Open To
            // Other Players.
            if (Button(new Rect(area.xMax - 300f, area.yMax - footH + 4f, 300f, RowH), "Start", primary: true))
                Worlds.StartSelected(_openServer, _community, _crossplay, _hostPassword);
        }
    }
}
