/*
 * Draws the servers page's left rail and middle list, and the worlds page's list with its action
 * buttons. Both pages share one scroll position and one search string. Tab, sort and refresh
 * choices go straight to BrowserData, which filters and sorts the server rows. The worlds list is
 * filtered here by name on each draw. Clicking a server row calls SelectServer, which fills the
 * detail form's buffers, while clicking a world row selects it in Worlds.
 */
using System;
using System.Collections.Generic;
using BRATAVIK.Shared;
using UnityEngine;

namespace BRATAVIK.Skald
{
    // The server half of the browser: a source rail, a filtered and sorted list and the
    // selection, plus the world list and the shared search field.
    internal static partial class Browser
    {
        private static void DrawSourceRail(Rect r)
        {
            SectionLabel(new Rect(r.x, r.y, r.width, 18f), "SOURCE");
            float ry = r.y + 26f;
            // There is one 38 px row per tab up to BrowserData.TabCount, each showing the tab's
            // name and its total.
            for (int t = 0; t < BrowserData.TabCount; t++)
            {
                var tr = new Rect(r.x, ry, r.width, 38f);
                bool on = BrowserData.Tab == t;
                bool hot = tr.Contains(Event.current.mousePosition);

                if (on)
                {
                    Theme.Fill(tr, Theme.StoneHi);
                    Theme.Fill(new Rect(tr.x, tr.y, 3f, tr.height), Theme.Brass);
                }
                else if (hot)
                {
                    Theme.Fill(tr, new Color(Theme.StoneHi.r, Theme.StoneHi.g, Theme.StoneHi.b, 0.45f));
                }

                GUI.Label(new Rect(tr.x + 16f, tr.y, tr.width - 70f, tr.height), BrowserData.TabName(t),
                    on ? Theme.BodyHi : Theme.Body);
                GUI.Label(new Rect(tr.xMax - 56f, tr.y, 48f, tr.height), BrowserData.TabTotal(t).ToString(), Theme.SmallRight);
                // Changing tab resets the scroll and clears the selection, so the detail side
                // shows its empty state until a row on the new tab is picked.
                if (GUI.Button(tr, GUIContent.none, Theme.Blank) && !on)
                {
                    BrowserData.Tab = t;
                    _listScroll = Vector2.zero;
                    _selectedServer = null;
                }
                ry += 38f;
            }

            ry += 16f;
            Rule(new Rect(r.x, ry, r.width, 1f));
            ry += 16f;
            SectionLabel(new Rect(r.x, ry, r.width, 18f), "SORT");
            ry += 26f;
            // Each sort row is 30 px tall with a 2 px gap below it.
            SortRow(new Rect(r.x, ry, r.width, 30f), "Name", BrowserData.Column.Name); ry += 32f;
            SortRow(new Rect(r.x, ry, r.width, 30f), "Players", BrowserData.Column.Players); ry += 32f;
            SortRow(new Rect(r.x, ry, r.width, 30f), "Version", BrowserData.Column.Version); ry += 32f;
            SortRow(new Rect(r.x, ry, r.width, 30f), "Online", BrowserData.Column.Online);

            // Refresh is anchored to the rail's bottom edge, not placed after the sort rows.
            if (Button(new Rect(r.x, r.yMax - 38f, r.width, 34f), "Refresh"))
            {
                BrowserData.Refresh();
                _status = "Refreshing.";
            }
        }

        private static void SortRow(Rect r, string label, BrowserData.Column column)
        {
            bool on = BrowserData.SortBy == column;
            bool hot = r.Contains(Event.current.mousePosition);
            if (on)
            {
                Theme.Fill(r, new Color(Theme.StoneHi.r, Theme.StoneHi.g, Theme.StoneHi.b, 0.7f));
            }
            else if (hot)
            {
                Theme.Fill(r, new Color(Theme.StoneHi.r, Theme.StoneHi.g, Theme.StoneHi.b, 0.35f));
            }

            GUI.Label(new Rect(r.x + 16f, r.y, r.width - 50f, r.height), label,
                on ? Theme.BodyHi : Theme.Dim);

            if (on)
            {
                // The triangle appears on the active column only and is passed the inverse of
                // SortDescending.
                Chrome.Tri(new Rect(r.xMax - 26f, r.y + r.height * 0.5f - 4f, 9f, 7f),
                    !BrowserData.SortDescending, Theme.BrassHi);
            }

            // Unlike the tab rows, a click goes to BrowserData.Sort even on the active column, and
            // Sort decides what a repeat click does.
            if (GUI.Button(r, GUIContent.none, Theme.Blank)) BrowserData.Sort(column);
        }

        private static void DrawServerList(Rect r)
        {
            float y = r.y;
            // DrawSearch returns the y 16 px below the field.
            y = DrawSearch(new Rect(r.x, y, r.width, 32f));

            // Add by address, for a server that is not on any list.
            var addr = new Rect(r.x, y, r.width - 96f, 30f);
            Chrome.Field(addr);
            _addBuffer = GUI.TextField(addr, _addBuffer ?? "", 64, Chrome.Entry);
            if (string.IsNullOrEmpty(_addBuffer))
                GUI.Label(new Rect(addr.x + 17f, addr.y, addr.width, addr.height), "Add By Address", Theme.Dim);

            // Add is greyed for blank or whitespace-only text. When AddByAddress returns false,
            // the text is kept so it can be corrected.
            GUI.enabled = !string.IsNullOrWhiteSpace(_addBuffer);
            if (Button(new Rect(r.xMax - 88f, y, 88f, 30f), "Add"))
            {
                if (BrowserData.AddByAddress(_addBuffer))
                {
                    _status = "Added to Favourites.";
                    _addBuffer = "";
                }
                else
                {
                    _status = "That address could not be read.";
                }
            }
            GUI.enabled = true;
            // This step moves past the address row and a 16 px gap.
            y += 46f;

            // Rejoin shows on every tab.
            Servers.Entry last = Servers.LastJoined();

            // The rejoin card appears only for a last-joined entry that can reconnect directly,
            // and it pushes the list 62 px down.
            if (last != null && last.CanReconnectDirectly)
            {
                var rr = new Rect(r.x, y, r.width, 46f);
                DrawRejoin(rr, last);
                y = rr.yMax + 16f;
            }

            var list = new Rect(r.x, y, r.width, r.yMax - y);
            Well(list);

            var rows = BrowserData.Current;
            var view = new Rect(list.x + 2f, list.y + 2f, list.width - 4f, list.height - 4f);
            // The content height is RowH per row plus 4, so the list scrolls only when the rows
            // overflow the view.
            float listHeight = rows.Count * RowH + 4f;
            _listScroll = GUI.BeginScrollView(view, _listScroll,
                new Rect(0, 0, view.width - 18f, listHeight), GUIStyle.none, Chrome.ScrollV);

            float rw = view.width - 18f;
            for (int i = 0; i < rows.Count; i++)
                DrawServerRow(new Rect(0f, i * RowH, rw, RowH), rows[i]);

            GUI.EndScrollView();

            // An empty list shows a read-failure message when BrowserData.Unavailable is set, and
            // Nothing Here otherwise.
            if (rows.Count == 0)
                Empty(list, BrowserData.Unavailable ? "This List Could Not Be Read" : "Nothing Here");
        }

        private static void DrawRejoin(Rect r, Servers.Entry last)
        {
            Theme.Fill(r, Theme.StoneHi);
            Theme.Outline(r, new Color(Theme.Brass.r, Theme.Brass.g, Theme.Brass.b, 0.55f), 1f);
            Theme.Fill(new Rect(r.x, r.y, 3f, r.height), Theme.Brass);
            GUI.Label(new Rect(r.x + 16f, r.y + 4f, r.width - 110f, 18f), "LAST PLAYED", Theme.Small);
            GUI.Label(new Rect(r.x + 16f, r.y + 20f, r.width - 110f, 22f), last.Display, Theme.BodyHi);
            if (Button(new Rect(r.xMax - 96f, r.y + 8f, 88f, 30f), "Rejoin", primary: true))
            {
                // Rejoin builds dedicated join data from the stored host and port, with the port
                // cast to ushort, and gives RealName as the advertised name.
                Join(new ServerJoinData(new ServerJoinDataDedicated(last.Host, (ushort)last.Port)), last.RealName);
            }
        }

        private static void DrawServerRow(Rect r, BrowserData.Row row)
        {
            bool on = _selectedServer == row.Key;
            Chrome.Row(r, ("srv" + row.Key).GetHashCode(), on);

            // The right 124 px hold the version and the meter, and the name gets what is left less
            // 38 px for the dot. For example, a 378 px row gives metersL 246 and a name width of
            // 208.
            float mismatchW = 124f;
            float metersL = r.xMax - mismatchW - 8f;
            float nameW = metersL - r.x - 32f - 6f;

            Dot(new Rect(r.x + 16f, r.y + 13f, 6f, 6f), row.Entry.IsOnline ? Theme.Good : Theme.Faint);
            GUI.Label(new Rect(r.x + 32f, r.y + 5f, nameW, 20f), row.Display ?? "", on ? Theme.BodyHi : Theme.Body);

            string sub = row.Entry.m_playerCount + " / " + row.Entry.m_playerLimit;
            GUI.Label(new Rect(r.x + 32f, r.y + 24f, nameW, 18f), sub, Theme.Small);

            // The key mark shows only for locked servers and is lit when a password is saved for
            // this one.
            if (row.Entry.IsPasswordProtected)
            {
                bool saved = row.Saved != null && row.Saved.HasPassword;
                Chrome.KeyMark(new Rect(r.x + 32f + RowH, r.y + 27f, 17f, 9f),
                    saved ? Theme.BrassHi : new Color(Theme.Faint.r, Theme.Faint.g, Theme.Faint.b, 0.8f));
                if (saved)
                    GUI.Label(new Rect(r.x + 32f + 66f, r.y + 24f, 90f, 18f), "Saved", Theme.Small);
            }

            string version = row.Entry.m_gameVersion.IsValid() ? row.Entry.m_gameVersion.ToString() : "?";
            if (row.VersionMismatch)
                Badge(new Rect(metersL, r.y + 6f, mismatchW, 17f), version, Theme.Bad);
            else
                GUI.Label(new Rect(metersL, r.y + 5f, mismatchW, 18f), version, Theme.SmallRight);

            // A meter, not a pair of numbers - at a glance which of these have room.
            float frac = row.Entry.m_playerLimit > 0 ? Mathf.Clamp01((float)row.Entry.m_playerCount / row.Entry.m_playerLimit) : 0f;
            // A limit of zero or less gives an empty meter instead of a division by zero. Clamp01
            // caps an over-full server at a full bar, so 12 of 10 draws as 1.
            Meter(new Rect(metersL + mismatchW - 96f, r.y + 28f, 96f, 5f), frac);

            if (GUI.Button(r, GUIContent.none, Theme.Blank)) SelectServer(row);
        }

        private static void SelectServer(BrowserData.Row row)
        {
            // Picking a row copies its saved nickname and note into the form, blank if none is
            // saved. The password field always starts empty, so a saved password is never shown.
            _selectedServer = row.Key;
            _nickBuffer = row.Saved?.Nickname ?? "";
            _noteBuffer = row.Saved?.Note ?? "";
            _passBuffer = "";
        }

        private static void DrawWorldList(Rect r)
        {
            float y = DrawSearch(new Rect(r.x, r.y, r.width, 32f));
            var list = new Rect(r.x, y, r.width, r.yMax - y - 46f);
            Well(list);

            var all = Worlds.Current;
            // The search is trimmed and matched case-insensitively anywhere in the name, and null
            // worlds are skipped.
            string q = (_search ?? "").Trim();
            var shown = new List<World>();
            for (int i = 0; i < all.Count; i++)
            {
                var w = all[i];
                if (w == null) continue;
                if (q.Length > 0 && w.m_name.IndexOf(q, StringComparison.OrdinalIgnoreCase) < 0) continue;
                shown.Add(w);
            }

            var view = new Rect(list.x + 2f, list.y + 2f, list.width - 4f, list.height - 4f);
            _listScroll = GUI.BeginScrollView(view, _listScroll,
                new Rect(0, 0, view.width - 18f, shown.Count * RowH + 4f), GUIStyle.none, Chrome.ScrollV);
            float rw = view.width - 18f;
            for (int i = 0; i < shown.Count; i++)
            {
                var w = shown[i];
                var row = new Rect(0f, i * RowH, rw, RowH);
                // Selection is compared by name, so the highlight follows any World with the
                // selected name.
                bool on = Worlds.Selected != null && Worlds.Selected.m_name == w.m_name;
                Chrome.Row(row, ("wld" + w.m_name).GetHashCode(), on);

                GUI.Label(new Rect(row.x + 16f, row.y + 4f, row.width - 100f, 20f), w.m_name,
                    on ? Theme.BodyHi : Theme.Body);
                GUI.Label(new Rect(row.x + 16f, row.y + 22f, row.width - 100f, 18f), "seed " + Worlds.SeedOf(w), Theme.Small);
                GUI.Label(new Rect(row.xMax - 88f, row.y, 80f, row.height), Worlds.SourceOf(w), Theme.SmallRight);

                if (GUI.Button(row, GUIContent.none, Theme.Blank)) Worlds.Select(w);
            }
            GUI.EndScrollView();

            // An empty list says whether there are no worlds at all or only no matches for the
            // search.
            if (shown.Count == 0) Empty(list, all.Count == 0 ? "No Worlds Yet" : "No Match");

            float by = r.yMax - 38f;
            // Four buttons share the width with three 8 px gaps. For example, 626 px gives 150.5
            // px each.
            float bw = (r.width - Gap * 3f) / 4f;
            if (Button(new Rect(r.x, by, bw, 34f), "New"))
            {
                _newName = "";
                _newSeed = Worlds.NewSeed();
                _creating = true;
            }
            // Modifiers, Saves and Remove are enabled only while a world is selected.
            GUI.enabled = Worlds.Selected != null;
            if (Button(new Rect(r.x + bw + Gap, by, bw, 34f), "Modifiers"))
            {
                // When Modifiers.Available() is false, the button calls Worlds.Modifiers instead
                // of opening this sheet.
                if (Modifiers.Available()) { Modifiers.Load(Worlds.Selected); _modifiers = true; }
                else Worlds.Modifiers();
            }
            if (Button(new Rect(r.x + (bw + Gap) * 2f, by, bw, 34f), "Saves"))
            {
                // The saves sheet opens after a fresh scan, with its status and delete
                // confirmation cleared and its scroll at the top.
                Saves.ClearStatus();
                Saves.Refresh();
                _confirmDelete = null;
                _savesScroll = Vector2.zero;
                _saves = true;
            }
            if (Button(new Rect(r.x + (bw + Gap) * 3f, by, bw, 34f), "Remove", danger: true)) _removing = true;
            GUI.enabled = true;
        }

        // One search field for both pages; only the servers page filters through BrowserData.
        private static float DrawSearch(Rect r)
        {
            Chrome.Field(r);
            string q = GUI.TextField(r, _search ?? "", 64, Chrome.Entry);
            if (string.IsNullOrEmpty(q))
                GUI.Label(new Rect(r.x + 8f + 9f, r.y, r.width, r.height), "Search", Theme.Dim);
            // Only a changed string is passed on, with true as the second argument, whereas
            // SetPage resets the filter with false.
            if (q != _search)
            {
                _search = q;
                if (_page == Page.Servers) BrowserData.SetFilter(_search, true);
            }
            return r.yMax + 16f;
        }
    }
}
