/*
 * Holds the browser's shared static state and drives it each frame. Tick handles Escape, hides or
 * shows the native panel and polls data. Draw paints the IMGUI window through DrawWindow, which
 * lays out the masthead, the active page or sheet, and the footer. Both Tick and Draw stop while
 * IsOpen is false or Suspended is true, and both call ForceClose on an exception. Open sizes the
 * window and raises IsOpen. ForceClose clears the sheet flags, the selection and the buffers, and
 * shows the native Start Game panel again. The native panel is hidden only after one complete
 * draw, as recorded in _drawnOnce.
 */
using System;
using BRATAVIK.Shared;
using UnityEngine;

namespace BRATAVIK.Skald
{
    // Skald's own start-up surface: singleplayer worlds and multiplayer servers, in one window
    // opened over the title screen. It is the whole start menu rather than a row added to the
    // existing one.
    internal static partial class Browser
    {
        private enum Page { Worlds, Servers }

        /// <summary>
        /// A fixed id is passed to GUI.Window so IMGUI keeps this window's identity from frame to
        /// frame.
        /// </summary>
        private const int WindowId = 0x534B4C44; // 'SKLD'
        private const float Gap = 8f;

        /// <summary>
        /// These are the servers page column widths and the height shared by list rows and the
        /// footer. HeaderH is the draggable band at the top of the window.
        /// </summary>
        private const float RailW = 210f;
        private const float ListW = 400f;
        private const float RowH = 44f;
        private const float HeaderH = 72f;

        private static Rect _window;
        private static Page _page = Page.Worlds;
        private static Vector2 _listScroll;

        // worlds
        private static string _search = "";
        /// <summary>
        /// _status is the footer's message line. Null lets the footer show its default text.
        /// </summary>
        private static string _status;
        private static string _addBuffer = "";
        private static string _newName = "";
        private static string _newSeed = "";
        /// <summary>
        /// ForceClose does not reset the hosting defaults, so they persist from one opening to the
        /// next, as do _search, _page and _community.
        /// </summary>
        private static bool _openServer = true;
        private static bool _crossplay = true;
        private static string _hostPassword = "";

        // servers, selection and the per-row form
        private static string _selectedServer;
        /// <summary>
        /// _selectedServer holds a row Key. The three buffers are the detail form's edit copies:
        /// SelectServer fills them and ForceClose sets them to null.
        /// </summary>
        private static string _nickBuffer;
        private static string _noteBuffer;
        private static string _passBuffer;

        // worlds, the modifier panel
        private static bool _modifiers;

        // sub-dialogs, drawn over the list
        private static bool _creating;
        /// <summary>
        /// DrawWindow and Escape in Tick both give the sheets this priority: removing, creating,
        /// saves, then modifiers. _confirmDelete holds the Name of the save waiting for its second
        /// delete click.
        /// </summary>
        private static bool _saves;
        private static bool _removing;
        private static string _confirmDelete;
        private static Vector2 _savesScroll;

        private static bool _community;
        /// <summary>
        /// _drawnOnce and _announced drive the native panel hiding in Tick.
        /// </summary>
        private static bool _drawnOnce;
        private static bool _announced;

        internal static bool IsOpen { get; private set; }

        // Valheim's own dialogs and popups take the screen while they are up.
        private static bool Suspended
        {
            get
            {
                // A missing FejdStartup also counts as suspended, so Draw paints nothing when it
                // is absent.
                var startup = FejdStartup.instance;
                if (startup == null) return true;
                if (startup.m_createWorldPanel != null && startup.m_createWorldPanel.activeSelf) return true;
                if (startup.m_serverOptions != null && startup.m_serverOptions.gameObject.activeSelf) return true;
                if (startup.m_removeWorldDialog != null && startup.m_removeWorldDialog.activeSelf) return true;
                if (startup.m_manageSavesMenu != null && startup.m_manageSavesMenu.IsVisible()) return true;
                if (UnifiedPopup.IsVisible()) return true;
                return false;
            }
        }

        /// <summary>
        /// Layout runs first and _status is cleared here, so any caller that wants a message, such
        /// as Join, must set it after calling Open.
        /// </summary>
        internal static void Open()
        {
            Layout();
            IsOpen = true;
            _status = null;
            BrowserData.Opened();
        }

        internal static void ForceClose()
        {
            BrowserData.Closed();
            // Tick no longer runs once the browser is closed, so the native panel is shown again here.
            if (FejdStartup.instance != null) Veil(FejdStartup.instance.m_startGamePanel, false);
            // Resetting the draw flags makes the next Open wait for a fresh complete draw before
            // it hides the native panel again.
            IsOpen = false;
            _drawnOnce = false;
            _announced = false;
            _modifiers = false;
            _creating = _saves = _removing = false;
            _confirmDelete = null;
            _selectedServer = null;
            _nickBuffer = _noteBuffer = _passBuffer = null;
            _status = null;
        }

        // We veil rather than dismiss: the native panel stays active, so Valheim keeps its own
        // state, but it is not painted and takes no input.
        private static void Veil(GameObject go, bool hidden)
        {
            if (go == null) return;
            var cg = go.GetComponent<CanvasGroup>();
            // A CanvasGroup is added on first use and reused afterwards. Alpha, interaction and
            // raycast blocking are switched together, so a veiled panel is neither seen nor
            // clicked.
            if (cg == null) cg = go.AddComponent<CanvasGroup>();

            cg.alpha = hidden ? 0f : 1f;
            cg.interactable = !hidden;
            cg.blocksRaycasts = !hidden;
        }

        private static void Layout()
        {
            // The window is capped at 1240 by 720 and keeps a 40 px margin on each side of smaller
            // screens.
            float w = Mathf.Min(1240f, Screen.width - 80f);
            float h = Mathf.Min(720f, Screen.height - 80f);
            // Left of centre, where the native window sits.
            float x = Mathf.Clamp(Screen.width * 0.34f - w * 0.5f, 32f, Mathf.Max(32f, Screen.width - w - 32f));
            // Worked example on 1920 by 1080: w is 1240 and h is 720. x is 652.8 minus 620, which
            // is 32.8; that lies within the clamp range of 32 to 648 and rounds to 33. y is (1080
            // minus 720) / 2, which is 180.
            _window = new Rect(Mathf.Round(x), Mathf.Round((Screen.height - h) * 0.5f), w, h);
        }

        internal static void Tick()
        {
            try
            {
                if (!IsOpen) return;

                var startup = FejdStartup.instance;
                if (startup == null) { ForceClose(); return; }

                if (startup.m_startGamePanel != null)
                {
                    // take becomes true only after DrawWindow has completed once and no native
                    // dialog is up. A native dialog therefore unveils the native panel again.
                    bool take = _drawnOnce && !Suspended;
                    Veil(startup.m_startGamePanel, take);
                    // _announced turns each change into a single log line or warning rather than
                    // one per frame.
                    if (take && !_announced)
                    {
                        _announced = true;
                        SkaldPlugin.Log?.LogInfo("Skald: the browser has taken over the Start Game window.");
                    }
                    else if (!take && _announced)
                    {
                        _announced = false;
                        // The native window is visible again, so say so rather than leave the
                        // player wondering, unless one of Valheim's own dialogs is simply up.
                        if (!Suspended)
                            Safety.Warn("Browser.NotDrawing",
                                "the browser stopped rendering, so Valheim's own Start Game window is visible again. Nothing is lost. This is a bug in Skald; please report it.");
                    }
                }

                // While suspended, Escape handling and data polling are skipped.
                if (Suspended) return;

                // Escape closes only the topmost sheet, in the same order DrawWindow uses. With no
                // sheet open it acts as Back and closes the browser. The return skips this frame's
                // polling.
                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    if (_removing) _removing = false;
                    else if (_creating) _creating = false;
                    else if (_saves) { _saves = false; _confirmDelete = null; }
                    // Escape on the modifier panel discards its changes, like its Cancel.
                    else if (_modifiers) { Modifiers.Load(Worlds.Selected); _modifiers = false; }
                    else Back();
                    return;
                }

                // Worlds are polled every frame, but server data only while the servers page is
                // shown.
                Worlds.Tick();
                if (_page == Page.Servers) BrowserData.Tick();
            }
            catch (Exception e)
            {
                // The title screen is the one window the player cannot be playing without, so
                // failing here means putting Valheim's own back.
                Safety.Failed("Browser.Tick", e);
                ForceClose();
            }
        }

        internal static void Draw()
        {
            try
            {
                if (!IsOpen || Suspended) return;
                Theme.EnsureBuilt();
                Chrome.EnsureBuilt();
                EnsureStyles();

                // A window narrower than 100 px, as with the default zero rect, is laid out again
                // before drawing.
                if (_window.width < 100f) Layout();

                // The colours are reset so that earlier tints do not carry into the window.
                GUI.color = Color.white;
                GUI.backgroundColor = Color.white;
                // GUI.Window returns the rect after any drag, so storing it keeps the moved
                // position.
                _window = GUI.Window(WindowId, _window, DrawWindow, GUIContent.none, Theme.Blank);
            }
            catch (Exception e)
            {
                Safety.Failed("Browser.Draw", e);
                ForceClose();
            }
        }

        // ---------- window ----------

        private static GUIStyle _mid;
        private static GUIStyle _midHi;
        private static GUIStyle _capHead;

        private static void EnsureStyles()
        {
            // The styles are built once, after Theme.EnsureBuilt in Draw, because they copy
            // Theme's styles.
            if (_mid != null) return;

            _mid = new GUIStyle(Theme.Body) { alignment = TextAnchor.MiddleCenter };
            _midHi = new GUIStyle(Theme.BodyHi) { alignment = TextAnchor.MiddleCenter };
            _capHead = new GUIStyle(Theme.Small) { alignment = TextAnchor.MiddleLeft };
        }

        private static void DrawWindow(int id)
        {
            // Coordinates inside the window callback are local, so the window rect is rebuilt at
            // the origin.
            var win = new Rect(0, 0, _window.width, _window.height);
            Chrome.Shadow(win, 22f, 0.9f);
            Theme.DrawSlab(win);

            float pad = 30f;
            // The inner area has 30 px of padding at the sides and 15 px at the top and bottom.
            var inner = new Rect(pad, pad * 0.5f, win.width - pad * 2f, win.height - pad);

            float bodyTop = DrawMasthead(inner);
            // Worked example for a 720 px window: the inner area runs from y 15 to 705, and
            // DrawMasthead returns 103. bodyBottom is 705 minus 44, which is 661. The body height
            // is 661 minus 103 minus 24, which is 534.
            float bodyBottom = inner.yMax - RowH;
            float bodyHeight = bodyBottom - bodyTop - 24f;

            var body = new Rect(inner.x, bodyTop, inner.width, bodyHeight);
            Rule(new Rect(inner.x, bodyBottom - 16f, inner.width, 1f));

            // The sheets belong to the worlds page, so they only take the body there.
            if ((_modifiers || _creating || _saves || _removing) && _page == Page.Worlds)
            {
                if (_removing) DrawRemoveWorld(body);
                else if (_creating) DrawNewWorld(body);
                else if (_saves) DrawSaves(body);
                else DrawModifiers(body);
            }
            else if (_page == Page.Servers)
            {
                DrawServersPage(body);
            }
            else
            {
                DrawWorldsPage(body);
            }

            DrawFooter(new Rect(inner.x, bodyBottom, inner.width, RowH));
            // The drag is set after the controls, so the page tabs in that band still receive
            // their clicks. Only the top HeaderH band drags the window.
            GUI.DragWindow(new Rect(0, 0, _window.width, HeaderH));

            // Tick veils the native panel only once this has drawn.
            _drawnOnce = true;
        }

        private static float DrawMasthead(Rect inner)
        {
            float y = inner.y;

            GUI.Label(new Rect(inner.x, y, 420f, 34f), "SKALD", Theme.Wordmark);
            GUI.Label(new Rect(inner.x + 2f, y + 32f, 520f, 20f),
                _page == Page.Servers ? "Choose A Server To Join" : "Choose A World To Play Or Host", Theme.Small);

            // The two pages.
            float segW = 150f;
            float segH = 38f;
            // The two-tab rail is 300 px wide and sits against the right edge of the masthead.
            var rail = new Rect(inner.xMax - segW * 2f, y + 4f, segW * 2f, segH);
            Theme.Fill(rail, Theme.StoneDeep);
            Theme.Outline(rail, new Color(0f, 0f, 0f, 0.6f), 1f);
            Segment(new Rect(rail.x, rail.y, segW, segH), "Worlds", Page.Worlds);
            Segment(new Rect(rail.x + segW, rail.y, segW, segH), "Servers", Page.Servers);
            Theme.Outline(rail,
                new Color(Theme.Brass.r, Theme.Brass.g, Theme.Brass.b, 0.5f), 1f);

            // Returns 88 px below the masthead top: 64 px to the rule and 24 px past it.
            y += 64f;
            Rule(new Rect(inner.x, y, inner.width, 1f));
            return y + 24f;
        }

        private static void Segment(Rect r, string label, Page page)
        {
            bool on = _page == page;
            bool hot = r.Contains(Event.current.mousePosition);
            if (on)
            {
                Theme.Fill(r, Theme.StoneHi);
                Theme.Fill(new Rect(r.x, r.y, r.width, 1f), new Color(Theme.BrassHi.r, Theme.BrassHi.g, Theme.BrassHi.b, 0.55f));
                Theme.Fill(new Rect(r.x, r.yMax - 2f, r.width, 2f), Theme.Brass);
            }
            else if (hot)
            {
                Theme.Fill(r, new Color(Theme.StoneHi.r, Theme.StoneHi.g, Theme.StoneHi.b, 0.5f));
            }
            GUI.Label(r, label, on ? Theme.TabOn : Theme.TabOff);
            // A click on the active tab does nothing, and SetPage also guards against it.
            if (GUI.Button(r, GUIContent.none, Theme.Blank) && !on) SetPage(page);
        }

        // The search belongs to the page it was made on.
        private static void SetPage(Page page)
        {
            // Switching page resets the scroll, the search and the status. Entering Servers also
            // clears BrowserData's filter to match the emptied search, then asks for a fresh list.
            if (_page == page) return;
            _page = page;
            _listScroll = Vector2.zero;
            _search = "";
            _status = null;
            if (page == Page.Servers)
            {
                BrowserData.SetFilter("", false);
                BrowserData.Refresh();
            }
        }

        private static void DrawServersPage(Rect body)
        {
            // The columns are the rail (210 px), a 16 px gap, the list (400 px) and a 24 px gap,
            // with the detail taking the rest. For example, a 1180 px body leaves 530 px for the
            // detail.
            var rail = new Rect(body.x, body.y, RailW, body.height);
            var list = new Rect(rail.xMax + 16f, body.y, ListW, body.height);
            var detail = new Rect(list.xMax + 24f, body.y, body.xMax - list.xMax - 24f, body.height);

            DrawSourceRail(rail);
            DrawServerList(list);
            DrawServerDetail(detail);
        }

        private static void DrawWorldsPage(Rect body)
        {
            // The 626 px list equals the rail, gap and list of the servers page, so the detail
            // column lines up across both pages: 1180 minus 626 minus 24 gives 530.
            var list = new Rect(body.x, body.y, 626f, body.height);
            var detail = new Rect(list.xMax + 24f, body.y, body.xMax - list.xMax - 24f, body.height);

            DrawWorldList(list);
            DrawWorldDetail(detail);
        }
    }
}
