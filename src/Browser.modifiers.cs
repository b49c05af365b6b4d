/*
 * Draws the four sheets that DrawWindow lays over the worlds page body: world modifiers, a new
 * world, world removal and save management. Each sheet is a centred card on a dark fill. The
 * sheets read and change state through Modifiers, Worlds and Saves, then close by clearing their
 * own Browser flag and setting _status for the footer. In the modifier sheet, presets, sliders and
 * switches change the values held in Modifiers at once. Done calls Commit for the selected world,
 * while Cancel calls Load to read that world's values back.
 */
using System;
using BRATAVIK.Shared;
using UnityEngine;

namespace BRATAVIK.Skald
{
    // The sheets drawn over the worlds page: world modifiers, the create sheet, removal and the
    // saves manager.
    internal static partial class Browser
    {
        private static void DrawModifiers(Rect body)
        {
            Theme.Fill(body, new Color(0f, 0f, 0f, 0.55f));
            // The panel is at most 780 by 580 and keeps a 16 px margin on each side and 8 px at
            // the top and bottom, centred in the body.
            float w = Mathf.Min(780f, body.width - 32f);
            float h = Mathf.Min(580f, body.height - 16f);
            var panel = new Rect(body.x + (body.width - w) * 0.5f, body.y + (body.height - h) * 0.5f, w, h);
            var area = Chrome.Card(panel, "WORLD MODIFIERS");

            float y = area.y;
            GUI.Label(new Rect(area.x, y, area.width, 18f), "Presets", Theme.Small);
            y += 24f;
            // The presets fill a three-column grid: i % 3 picks the column and i / 3 the row. For
            // example, preset 4 sits in column 1 of the second row, 38 px down.
            float pw = (area.width - Gap * 2f) / 3f;
            for (int i = 0; i < Modifiers.Presets.Length; i++)
            {
                var preset = Modifiers.Presets[i];
                var pr = new Rect(area.x + (i % 3) * (pw + Gap), y + (i / 3) * 38f, pw, 32f);
                if (Button(pr, Modifiers.PresetName(preset)))
                {
                    Modifiers.ApplyPreset(Worlds.Selected, preset);
                    _status = Modifiers.PresetName(preset) + " Applied.";
                }
            }
            // The 84 px step leaves room for two rows of presets, that is, up to six.
            y += 84f;
            if (Button(new Rect(area.x, y, 200f, 30f), "Reset To Normal"))
            {
                Modifiers.ApplyPreset(Worlds.Selected, WorldPresets.Normal);
                _status = "Reset To Normal.";
            }

            y += 46f;
            Chrome.Rule(new Rect(area.x, y, area.width, 1f), true);

            y += 16f;
            foreach (var slider in Modifiers.Sliders)
            {
                GUI.Label(new Rect(area.x, y, 150f, 26f), slider.Label, Chrome.FieldLabel);
                var current = Modifiers.ValueOf(slider);

                float bx = area.x + 158f;
                // Each option gets an equal share of the width to the right of the 158 px label.
                // Max(1, …) avoids dividing by zero when a slider has no options. For example, a
                // 600 px area with 4 options gives (600 minus 158) / 4, which is 110.5 px each,
                // drawn 3 px narrower to leave a gap.
                float bw = (area.width - 158f) / Mathf.Max(1, slider.Options.Count);
                for (int i = 0; i < slider.Options.Count; i++)
                {
                    var option = slider.Options[i];
                    var br = new Rect(bx + i * bw, y, bw - 3f, 26f);
                    // The lit option is the one equal to Modifiers.ValueOf. Clicking the lit
                    // option again calls nothing.
                    bool on = option.Value == current;
                    bool hot = br.Contains(Event.current.mousePosition);

                    Theme.Fill(br, on ? new Color(Theme.Brass.r, Theme.Brass.g, Theme.Brass.b, 0.3f)
                        : new Color(0f, 0f, 0f, hot ? 0.5f : 0.3f));
                    Theme.Outline(br, on ? new Color(Theme.BrassHi.r, Theme.BrassHi.g, Theme.BrassHi.b, 0.8f)
                        : new Color(0f, 0f, 0f, 0.55f), 1f);
                    var prev = GUI.contentColor;
                    GUI.contentColor = on ? Theme.BrassHi : Theme.Text;
                    GUI.Label(br, option.Name, Chrome.Mid);
                    GUI.contentColor = prev;

                    if (GUI.Button(br, GUIContent.none, Theme.Blank) && !on) Modifiers.Set(slider, option.Value);
                }
                y += 32f;
            }

            y += 8f;
            Chrome.Rule(new Rect(area.x, y, area.width, 1f), false);
            y += 16f;

            // The switches fill two columns of 28 px rows spaced 30 px apart.
            float sw = (area.width - Gap) / 2f;
            for (int i = 0; i < Modifiers.Switches.Count; i++)
            {
                var toggle = Modifiers.Switches[i];
                var sr = new Rect(area.x + (i % 2) * (sw + Gap), y + (i / 2) * 30f, sw, 28f);
                // Check works on a local copy, so Modifiers.Toggle is called only when the click
                // actually changed the value.
                bool on = Modifiers.IsOn(toggle);
                bool now = on;
                Check(sr, ref now, toggle.Label);
                if (now != on) Modifiers.Toggle(toggle, now);
            }

            // The footer buttons are placed from the panel's corner rather than the content's y,
            // so they stay at the bottom whatever the content height.
            if (Button(new Rect(panel.xMax - 166f, panel.yMax - 52f, 150f, 40f), "Done", primary: true))
            {
                Modifiers.Commit(Worlds.Selected);
                _modifiers = false;
                _status = "Modifiers Saved.";
            }
            if (Button(new Rect(panel.xMax - 304f, panel.yMax - 52f, 130f, 40f), "Cancel"))
            {
                Modifiers.Load(Worlds.Selected);
                _modifiers = false;
            }
        }

        private static void DrawNewWorld(Rect body)
        {
            Theme.Fill(body, new Color(0f, 0f, 0f, 0.55f));
            float w = Mathf.Min(560f, body.width - 32f);
            // This sheet has a fixed height, and only its width shrinks with the body.
            float h = 260f;
            var panel = new Rect(body.x + (body.width - w) * 0.5f, body.y + (body.height - h) * 0.5f, w, h);
            var area = Chrome.Card(panel, "NEW WORLD");

            float y = area.y + 8f;
            GUI.Label(new Rect(area.x, y, 90f, 30f), "Name", Chrome.FieldLabel);
            var field = new Rect(area.x + 100f, y, area.width - 100f, 30f);
            Chrome.Field(field);
            // TextField's length limit caps the name at 32 characters and the seed at 16.
            _newName = GUI.TextField(field, _newName ?? "", 32, Chrome.Entry);
            y += 34f;

            // The five-character rule is checked on the trimmed name, and Create receives the
            // trimmed name. The seed is passed as typed.
            bool tooShort = (_newName ?? "").Trim().Length < 5;
            if (tooShort)
                GUI.Label(new Rect(area.x + 100f, y, area.width - 100f, 20f), "Five Characters Minimum", Theme.Dim);
            y += 26f;

            GUI.Label(new Rect(area.x, y, 90f, 30f), "Seed", Chrome.FieldLabel);
            var sf = new Rect(area.x + 100f, y, area.width - 100f - 104f, 30f);
            Chrome.Field(sf);
            _newSeed = GUI.TextField(sf, _newSeed ?? "", 16, Chrome.Entry);
            // Reroll replaces the seed with one from Worlds.NewSeed, the same source the New
            // button uses.
            if (Button(new Rect(sf.xMax + 8f, y, 96f, 30f), "Reroll")) _newSeed = Worlds.NewSeed();

            if (Button(new Rect(panel.xMax - 166f, panel.yMax - 52f, 150f, 40f), "Create", primary: true))
            {
                // When the name is too short, the sheet stays open and only the footer status
                // changes.
                if (!tooShort) { Worlds.Create(_newName.Trim(), _newSeed); _creating = false; _status = "World Created."; }
                else _status = "That Name Is Too Short.";
            }
            if (Button(new Rect(panel.xMax - 304f, panel.yMax - 52f, 130f, 40f), "Cancel")) _creating = false;
        }

        private static void DrawRemoveWorld(Rect body)
        {
            Theme.Fill(body, new Color(0f, 0f, 0f, 0.55f));
            // With no world selected, the sheet closes itself on its next draw.
            var world = Worlds.Selected;
            if (world == null) { _removing = false; return; }

            float w = Mathf.Min(520f, body.width - 32f);
            float h = 220f;
            var panel = new Rect(body.x + (body.width - w) * 0.5f, body.y + (body.height - h) * 0.5f, w, h);
            var area = Chrome.Card(panel, "REMOVE WORLD");

            GUI.Label(new Rect(area.x, area.y + 8f, area.width, 30f), world.m_name, Theme.Heading);
            GUI.Label(new Rect(area.x, area.y + RowH, area.width, RowH), "This deletes the world and its backups. It cannot be undone.", Theme.Dim);

            // Delete acts at once, because this sheet is itself the confirmation step.
            if (Button(new Rect(panel.xMax - 166f, panel.yMax - 52f, 150f, 40f), "Delete", primary: true, danger: true))
            {
                Worlds.DeleteSelected();
                _removing = false;
                _status = "World Removed.";
            }
            if (Button(new Rect(panel.xMax - 304f, panel.yMax - 52f, 130f, 40f), "Keep")) _removing = false;
        }

        private static void DrawSaves(Rect body)
        {
            Theme.Fill(body, new Color(0f, 0f, 0f, 0.55f));
            float w = Mathf.Min(900f, body.width - 32f);
            float h = Mathf.Min(560f, body.height - 16f);
            var panel = new Rect(body.x + (body.width - w) * 0.5f, body.y + (body.height - h) * 0.5f, w, h);
            var area = Chrome.Card(panel, "MANAGE SAVES");

            float lw = 320f;
            float fh = 52f;
            // The list column is 320 px wide. fh keeps 52 px at the bottom for the status line and
            // Done.
            var list = new Rect(area.x, area.y, lw, area.height - fh);
            Chrome.Well(list);

            var all = Saves.Current;
            var view = new Rect(list.x + 2f, list.y + 2f, list.width - 4f, list.height - 4f);
            // The content height is RowH per save plus 4, so the view scrolls only when rows
            // overflow. 18 px are left for the vertical bar.
            _savesScroll = GUI.BeginScrollView(view, _savesScroll,
                new Rect(0, 0, view.width - 18f, all.Count * RowH + 4f), GUIStyle.none, Chrome.ScrollV);
            for (int i = 0; i < all.Count; i++)
            {
                var e = all[i];
                var row = new Rect(0f, i * RowH, view.width - 18f, RowH);
                bool on = Saves.Selected == e;
                // Each list hashes its names with its own prefix, so equal names in different
                // lists give different values for Row.
                Chrome.Row(row, ("sav" + e.Name).GetHashCode(), on);
                GUI.Label(new Rect(row.x + 16f, row.y + 4f, row.width - 90f, 20f), e.Name,
                    on ? Theme.BodyHi : Theme.Body);
                GUI.Label(new Rect(row.x + 16f, row.y + 23f, row.width - 90f, 18f),
                    Saves.SizeText(e.Size) + "   " + e.Backups + " Backups", Theme.Small);
                GUI.Label(new Rect(row.xMax - 74f, row.y, 66f, row.height), e.IsCloud ? "Cloud" : "Local", Theme.SmallRight);
                if (GUI.Button(row, GUIContent.none, Theme.Blank))
                {
                    // Choosing another save drops any pending delete confirmation.
                    Saves.Select(e);
                    _confirmDelete = null;
                }
            }
            GUI.EndScrollView();
            // The empty state is drawn after the scroll view, so it sits over the blank well.
            if (all.Count == 0) Chrome.EmptyState(list, "No Saves", null);

            // With nothing selected, say what the space is for.
            var detail = new Rect(list.xMax + Gap * 2f, area.y, area.xMax - list.xMax - Gap * 2f, area.height - fh);
            var pick = Saves.Selected;
            if (pick == null)
            {
                Chrome.EmptyState(detail, "Choose A Save", null);
            }
            else
            {
                float y = detail.y;
                GUI.Label(new Rect(detail.x, y, detail.width, 28f), pick.Name, Theme.Heading);
                y += 32f;
                GUI.Label(new Rect(detail.x, y, detail.width, 20f), Saves.SizeText(pick.Size) + " total   ·   " + (pick.IsCloud ? "Cloud" : "Local") + "   ·   " + pick.Modified.ToString("yyyy-MM-dd HH:mm"), Theme.Dim);
                y += 28f;

                if (Button(new Rect(detail.x, y, 170f, 32f), pick.IsCloud ? "Move To Local" : "Move To Cloud")) Saves.Move(pick, !pick.IsCloud);

                // Deleting a save takes two clicks. The first stores the save's Name, which swaps
                // in the Delete, Really and Keep buttons. Because the confirmation is tied to the
                // name, it applies only while that same save is shown.
                if (_confirmDelete == pick.Name)
                {
                    if (Button(new Rect(detail.x + 178f, y, 150f, 32f), "Delete, Really", primary: false, danger: true)) { Saves.Delete(pick); _confirmDelete = null; }
                    if (Button(new Rect(detail.x + 336f, y, 100f, 32f), "Keep")) _confirmDelete = null;
                }
                else
                {
                    if (Button(new Rect(detail.x + 178f, y, 150f, 32f), "Delete Save", primary: false, danger: true)) _confirmDelete = pick.Name;
                }

                // The backup manager.
                y += 40f;
                Chrome.Rule(new Rect(detail.x, y, detail.width, 1f), false);
                y += 16f;
                GUI.Label(new Rect(detail.x, y, detail.width, 18f), "Backups", Theme.Small);
                y += 24f;

                // Save may be null, so a missing save and an empty backup list both show None.
                var backups = pick.Save?.BackupFiles;
                if (backups == null || backups.Length == 0)
                {
                    GUI.Label(new Rect(detail.x, y, detail.width, 20f), "None.", Theme.Dim);
                }
                else
                {
                    // Rows stop once y reaches 26 px above the detail's bottom, so a long backup
                    // list is cut off at that point.
                    for (int i = 0; i < backups.Length && y < detail.yMax - 26f; i++)
                    {
                        var f = backups[i];
                        if (f == null) continue;
                        GUI.Label(new Rect(detail.x, y, detail.width - 96f, 22f), f.LastModified.ToString("yyyy-MM-dd HH:mm") + "   " + Saves.SizeText(f.Size), Theme.Body);
                        // After a deletion the break ends the loop, and no further backup rows are
                        // drawn this frame.
                        if (Button(new Rect(detail.xMax - 88f, y, 88f, 22f), "Delete", primary: false, danger: true)) { Saves.DeleteBackup(pick, f); break; }
                        y += 26f;
                    }
                }
            }

            // The status text comes from Saves rather than _status. The saves sheet clears it when
            // it opens.
            GUI.Label(new Rect(area.x, panel.yMax - 46f, area.width - 180f, 30f), Saves.Status ?? "", Theme.Small);
            if (Button(new Rect(panel.xMax - 166f, panel.yMax - 52f, 150f, 40f), "Done", primary: true))
            {
                _saves = false;
                _confirmDelete = null;
            }
        }
    }
}
