/*
 * Draws the detail side for the server whose Key is in _selectedServer. The row is looked up again
 * in BrowserData.Current on every draw, so a server that is no longer in the current list shows
 * the empty state. Below the crest, name, stat tiles and any version warning comes a notes card.
 * Its fields edit the Browser buffers that SelectServer filled, and SaveDetail writes them to
 * Servers. A footer holds Favourite, Remove and Join.
 */
using System;
using System.Collections.Generic;
using BRATAVIK.Shared;
using UnityEngine;

namespace BRATAVIK.Skald
{
    // The server half of the browser's detail side: the selected row's sheet, its notes form
    // and the Join, Favourite and Remove buttons.
    internal static partial class Browser
    {
        private static void DrawServerDetail(Rect area)
        {
            // A nullable marks "not found" because Row is a value type.
            BrowserData.Row? maybe = null;
            var rows = BrowserData.Current;
            for (int i = 0; i < rows.Count; i++) if (rows[i].Key == _selectedServer) { maybe = rows[i]; break; }

            if (maybe == null)
            {
                Empty(area, "Choose A Server", "Pick one on the left to see its details and join.");
                return;
            }

            var row = maybe.Value;
            float y = area.y;

            float artSize = 62f;
            Chrome.Crest(new Rect(area.x, y, artSize, artSize), row.Key, row.Entry.IsOnline);
            GUI.Label(new Rect(area.x + artSize + 16f, y + 4f, area.width - artSize - 16f, 30f), row.Display ?? "", Theme.Heading);
            GUI.Label(new Rect(area.x + artSize + 16f, y + 32f, area.width - artSize - 16f, 20f), row.Key ?? "", Theme.MonoDim);
            y += artSize + 16f;

            float cw = (area.width - Gap * 2f) / 3f;
            Stat(new Rect(area.x, y, cw, 62f), "PLAYERS", row.Entry.m_playerCount + " / " + row.Entry.m_playerLimit, Theme.TextHi);
            Stat(new Rect(area.x + cw + Gap, y, cw, 62f), "VERSION",
                row.Entry.m_gameVersion.IsValid() ? row.Entry.m_gameVersion.ToString() : "unknown", row.VersionMismatch ? Theme.Bad : Theme.TextHi);
            // hasPassword comes from the saved entry, not from the server listing, and it enables
            // Forget Key further down.
            bool hasPassword = row.Saved != null && row.Saved.HasPassword;
            Stat(new Rect(area.x + (cw + Gap) * 2f, y, cw, 62f), "STATUS",
                row.Entry.IsOnline ? "Up" : "Down", row.Entry.IsOnline ? Theme.Good : Theme.Bad);
            y += 78f;

            // The warning adds 38 px, pushing the notes card down and shrinking it.
            if (row.VersionMismatch)
            {
                var warn = new Rect(area.x, y, area.width, 30f);
                Theme.Fill(warn, new Color(Theme.Bad.r, Theme.Bad.g, Theme.Bad.b, 0.14f));
                Theme.Fill(new Rect(warn.x, warn.y, 3f, warn.height), Theme.Bad);
                GUI.Label(new Rect(warn.x + 16f, warn.y, warn.width - 24f, warn.height),
                    "This server is on " + row.Entry.m_gameVersion + " and you are on " + Version.CurrentVersion + ". Joining will fail.",
                    Theme.Danger);
                y += 38f;
            }

            // What the server is actually called, where it differs from what we show.
            if (!string.IsNullOrEmpty(row.Entry.m_serverName) && row.Entry.m_serverName != row.Display)
            {
                GUI.Label(new Rect(area.x, y, area.width, 20f), "Listed as " + row.Entry.m_serverName, Theme.Dim);
                y += 26f;
            }

            float footH = 52f;
            // The notes card takes the height left above the footer's 52 px plus a 16 px gap.
            var form = Card(new Rect(area.x, y, area.width, area.yMax - y - footH - 16f), "YOUR NOTES");
            float fy = form.y;
            fy = Labelled(form, fy, "Nickname", ref _nickBuffer, 48);
            fy = Labelled(form, fy, "Note", ref _noteBuffer, 160);
            fy = Labelled(form, fy, "Password", ref _passBuffer, 64, secret: true);

            fy += 8f;
            if (Button(new Rect(form.x + 110f, fy, 120f, 30f), "Save")) SaveDetail(row);

            // GUI.enabled is set for this one button and restored straight after, so later
            // controls are not greyed.
            GUI.enabled = hasPassword;
            if (Button(new Rect(form.x + 238f, fy, 140f, 30f), "Forget Key", danger: true))
            {
                Servers.ForgetPassword(row.Key);
                _status = "Password forgotten. The game will ask for it again.";
            }
            GUI.enabled = true;

            var keyR = new Rect(form.x + 392f, fy + 11f, 17f, 9f);
            if (hasPassword)
            {
                Chrome.KeyMark(keyR, Theme.BrassHi);
                var prev = GUI.contentColor;
                GUI.contentColor = Theme.BrassHi;
                GUI.Label(new Rect(form.x + 416f, fy, form.width - 416f, 30f), "Password Saved, Sent Automatically", Theme.Small);
                GUI.contentColor = prev;
            }
            else
            {
                GUI.Label(new Rect(form.x + 392f, fy, form.width - 392f, 30f), "No Password Saved", Theme.Small);
            }

            float footY = area.yMax - footH + 4f;
            // Join takes at least 180 px or 34% of the width. Favourite and Remove split what
            // remains after a further 24 px. For example, 530 px gives Join 180.2 px and each of
            // the others 162.9 px.
            float joinW = Mathf.Max(180f, area.width * 0.34f);
            float splitW = (area.width - joinW - 24f) / 2f;

            bool fav = BrowserData.IsFavourite(row.Entry.m_joinData);
            if (Button(new Rect(area.x, footY, splitW, RowH), fav ? "Unfavourite" : "Favourite"))
            {
                BrowserData.ToggleFavourite(row.Entry.m_joinData);
                _status = fav ? "Removed From Favourites." : "Added To Favourites.";
            }

            // Only where the current list allows removal.
            GUI.enabled = BrowserData.CanRemoveFromList;
            // After a removal the method returns at once, since the row is no longer listed.
            // GUI.enabled is restored first because the early return skips the reset below.
            if (Button(new Rect(area.x + splitW + Gap, footY, splitW, RowH), "Remove", danger: true))
            {
                BrowserData.RemoveFromList(row.Entry.m_joinData);
                _selectedServer = null;
                _status = "Removed From This List.";
                GUI.enabled = true;
                return;
            }
            GUI.enabled = true;

            // Join is greyed for entries that report IsUnjoinable. It passes the listed server
            // name, not the display name, on to Join.
            GUI.enabled = !row.Entry.IsUnjoinable;
            if (Button(new Rect(area.xMax - joinW, footY, joinW, RowH), "Join", primary: true)) Join(row.Entry.m_joinData, row.Entry.m_serverName);
            GUI.enabled = true;
        }

        /// <summary>
        /// Draws a label and a field and returns y plus 36, the top of the next row. The buffer is
        /// passed by ref, so this one helper edits any of the form's strings, and secret switches
        /// it to a masked field.
        /// </summary>
        private static float Labelled(Rect area, float y, string label, ref string buffer, int max, bool secret = false)
        {
            GUI.Label(new Rect(area.x, y, 100f, 30f), label, Chrome.FieldLabel);
            var field = new Rect(area.x + 110f, y, area.width - 110f, 30f);
            Chrome.Field(field);
            buffer = secret
                ? GUI.PasswordField(field, buffer ?? "", '*', max, Chrome.Entry)
                : GUI.TextField(field, buffer ?? "", max, Chrome.Entry);
            return y + 36f;
        }

        private static void SaveDetail(BrowserData.Row row)
        {
            Servers.SetNickname(row.Key, _nickBuffer);
            Servers.SetNote(row.Key, _noteBuffer);
            // An empty password field leaves the stored password unchanged, so Save can update the
            // nickname and note without retyping it. A typed password is saved and the field is
            // cleared. The nickname and note are always written, even when empty.
            if (!string.IsNullOrEmpty(_passBuffer))
            {
                Servers.SavePassword(row.Key, _passBuffer);
                _passBuffer = "";
                _status = Secret.IsStrong ? "Saved. The password is protected with your Windows account." : "Saved. The password is obfuscated only; see the readme.";
            }
            else
            {
                _status = "Saved.";
            }
        }
    }
}
