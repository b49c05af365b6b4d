// Stand-in for the Unity engine (not the real engine): immediate-mode GUI. Nothing is painted. Windows and
// scroll views offset what is inside them, controls take the mouse and the keyboard as in Unity, and each
// Repaint records every text it would draw, with its screen rect: that record is the host's screen.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Sends one event at a time to each enabled behaviour's OnGUI, after resetting colours,
    /// enabled, origin and clip, and during a Repaint records each visible text, field and button
    /// in Engine.Drawn. Unlike Unity, no Layout event is sent, so OnGUI runs only for input and
    /// Repaint.
    /// </summary>
    public enum EventType { MouseDown = 0, MouseUp = 1, KeyDown = 4, KeyUp = 5, Repaint = 7, Layout = 8, Used = 12 }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
    public enum TextClipping { Overflow, Clip }

    public sealed class Event
    {
        internal Vector2 screenMouse;
        public static Event current { get; internal set; }
        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        /// <summary>In the local space of the window or scroll view being drawn.</summary>
        public Vector2 mousePosition => screenMouse - GUI.Origin;
        public void Use() => type = EventType.Used;
    }

    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent("");
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    public class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; } = Color.black;
    }

    public class GUIStyle
    {
        public static GUIStyle none => new GUIStyle();

        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; }
        public TextClipping clipping { get; set; }
        public RectOffset padding { get; set; } = new RectOffset();
        public RectOffset margin { get; set; } = new RectOffset();
        public RectOffset border { get; set; } = new RectOffset();
        public RectOffset overflow { get; set; } = new RectOffset();
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            foreach (var p in typeof(GUIStyle).GetProperties())
            {
                var v = p.GetValue(other);
                if (v is GUIStyleState s) v = new GUIStyleState { background = s.background, textColor = s.textColor };
                else if (v is RectOffset o) v = new RectOffset(o.left, o.right, o.top, o.bottom);
                if (p.CanWrite) p.SetValue(this, v);
            }
        }
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;

        /// <summary>Where the mouse last was, in screen space.</summary>
        internal static Vector2 Mouse = new Vector2(-1f, -1f);
        internal static Vector2 Origin;
        static Rect _clip;
        static readonly Stack<KeyValuePair<Vector2, Rect>> Spaces = new Stack<KeyValuePair<Vector2, Rect>>();
        /// <summary>The text field that has the keyboard, by its screen rect.</summary>
        static Rect? _focus;
        internal static bool Focused => _focus.HasValue;

        internal static void Pass(Event e, List<MonoBehaviour> behaviours)
        {
            if (e.type == EventType.Repaint) Engine.Drawn.Clear();
            // A click anywhere takes the keyboard from the field that had it; a field that is hit takes it back.
            if (e.type == EventType.MouseDown) _focus = null;
            foreach (var b in behaviours)
            {
                color = backgroundColor = contentColor = Color.white;
                enabled = true;
                Origin = Vector2.zero;
                _clip = new Rect(0, 0, Screen.width, Screen.height);
                Spaces.Clear();
                Event.current = e;
                Engine.Send(b, "OnGUI");
            }
            Event.current = null;
        }

        static Rect ToScreen(Rect r) => new Rect(r.x + Origin.x, r.y + Origin.y, r.width, r.height);

        static bool Visible(Rect s) => s.xMax > _clip.x && s.x < _clip.xMax && s.yMax > _clip.y && s.y < _clip.yMax;

        static bool Hit(Rect r)
        {
            var s = ToScreen(r);
            return s.Contains(Event.current.screenMouse) && _clip.Contains(Event.current.screenMouse);
        }

        static void Record(string kind, Rect r, string text)
        {
            var s = ToScreen(r);
            if (Event.current.type == EventType.Repaint && Visible(s))
                Engine.Drawn.Add(new Engine.Control { Kind = kind, Text = text, Rect = s, Enabled = enabled });
        }

        static void Push(Vector2 origin, Rect clip)
        {
            Spaces.Push(new KeyValuePair<Vector2, Rect>(Origin, _clip));
            Origin = origin;
            _clip = clip;
        }

        static void Pop()
        {
            var top = Spaces.Pop();
            Origin = top.Key;
            _clip = top.Value;
        }

        public static void Label(Rect position, string text, GUIStyle style) { if (!string.IsNullOrEmpty(text)) Record("label", position, text); }

        /// <summary>True for a mouse-down inside it while enabled, which it uses up.</summary>
        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            if (!string.IsNullOrEmpty(content?.text)) Record("button", position, content.text);
            // Fires on the mouse-down itself, where Unity's button fires on the release that
            // follows a press inside it.
            if (!enabled || Event.current.type != EventType.MouseDown || !Hit(position)) return false;
            Event.current.Use();
            return true;
        }

        public static string TextField(Rect position, string text, int maxLength, GUIStyle style) => Field(position, text, maxLength, null);

        public static string PasswordField(Rect position, string password, char maskChar, int maxLength, GUIStyle style) => Field(position, password, maxLength, maskChar);

        static string Field(Rect position, string text, int maxLength, char? mask)
        {
            text = text ?? "";
            var e = Event.current;
            if (enabled && e.type == EventType.MouseDown && Hit(position)) { _focus = ToScreen(position); e.Use(); }
            else if (enabled && e.type == EventType.KeyDown && _focus.HasValue && _focus.Value.Equals(ToScreen(position)))
            {
                // Only Backspace at the end and typed characters up to maxLength change the text;
                // there is no caret, selection or Delete key as in Unity's field.
                if (e.keyCode == KeyCode.Backspace) { if (text.Length > 0) text = text.Substring(0, text.Length - 1); e.Use(); }
                else if (e.character != '\0' && !char.IsControl(e.character)) { if (text.Length < maxLength) text += e.character; e.Use(); }
            }
            Record(mask.HasValue ? "password" : "field", position, mask.HasValue ? new string(mask.Value, text.Length) : text);
            return text;
        }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar)
        {
            var s = ToScreen(position);
            float x = Math.Max(s.x, _clip.x), y = Math.Max(s.y, _clip.y);
            Push(s.position - scrollPosition, new Rect(x, y, Math.Min(s.xMax, _clip.xMax) - x, Math.Min(s.yMax, _clip.yMax) - y));
            // The scroll position comes back unchanged, since no wheel or scrollbar moves it here,
            // unlike Unity.
            return scrollPosition;
        }

        public static void EndScrollView() => Pop();

        public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent content, GUIStyle style)
        {
            Push(ToScreen(clientRect).position, ToScreen(clientRect));
            try { func(id); }
            finally { Pop(); }
            // The rect comes back unchanged, so a window never moves, where Unity returns the
            // dragged position.
            return clientRect;
        }

        /// <summary>Takes a mouse-down on the drag strip that no control used; the host never drags.</summary>
        public static void DragWindow(Rect position)
        {
            if (Event.current.type == EventType.MouseDown && Hit(position)) Event.current.Use();
        }

        /// <summary>
        /// Records nothing in Engine.Drawn, so a texture never shows up among the drawn controls.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
    }
}
