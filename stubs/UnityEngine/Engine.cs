// Stand-in for the Unity engine (not the real engine): time, screen, input and the frame loop. Engine is
// the stand-in's own door for the host (the example and the tests); the real engine has no such class.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Steps frames by hand: each Frame adds a fixed 0.1 s to time, takes at most one queued click
    /// or key, runs Start, Update and coroutines, destroys what is due, then calls OnGUI with that
    /// event and a Repaint. Unlike Unity's, time here never follows the wall clock, so
    /// realtimeSinceStartup equals time.
    /// </summary>
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime => Engine.Step;
        public static float realtimeSinceStartup => time;
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed at 1920 by 1080, where Unity reports the real window size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Delete = 127 }

    public static class Input
    {
        internal static KeyCode KeyThisFrame;
        internal static bool MouseThisFrame;
        public static bool GetKeyDown(KeyCode key) => key != KeyCode.None && KeyThisFrame == key;
        /// <summary>
        /// True only for button 0 and only on the frame a queued click is taken, where Unity's
        /// stays true while the button is held.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && MouseThisFrame;
    }

    public static class Engine
    {
        /// <summary>Seconds that pass each frame.</summary>
        public const float Step = 0.1f;

        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> Pending = new List<KeyValuePair<Object, float>>();
        static readonly Queue<Event> Inputs = new Queue<Event>();

        /// <summary>A text, field or button the last Repaint drew, where it drew it on screen.</summary>
        public sealed class Control
        {
            public string Kind, Text;
            public Rect Rect;
            public bool Enabled;
        }

        /// <summary>What the last Repaint drew, in drawing order.</summary>
        public static readonly List<Control> Drawn = new List<Control>();

        public static bool InputPending => Inputs.Count > 0;

        /// <summary>Whether a text field has the keyboard.</summary>
        public static bool KeyboardTaken => GUI.Focused;

        public static void Click(float x, float y) => Inputs.Enqueue(new Event { type = EventType.MouseDown, screenMouse = new Vector2(x, y) });
        public static void Press(KeyCode key) => Inputs.Enqueue(new Event { type = EventType.KeyDown, keyCode = key });
        public static void Type(string text) { foreach (char c in text) Inputs.Enqueue(new Event { type = EventType.KeyDown, character = c }); }

        public static void Run(int frames) { for (int i = 0; i < frames; i++) Frame(); }

        /// <summary>Destroys every root object not kept with DontDestroyOnLoad, then builds the new scene.</summary>
        public static void LoadScene(Action build)
        {
            foreach (var go in Objects.Where(o => o.transform.parentT is null && !o.persistent && !o.destroyed).ToList()) Kill(go);
            build();
        }

        /// <summary>One frame: input, Start and Update, coroutines, delayed destroys, then OnGUI.</summary>
        public static void Frame()
        {
            Time.time += Step;
            var input = Inputs.Count > 0 ? Inputs.Dequeue() : null;
            Input.KeyThisFrame = input?.type == EventType.KeyDown ? input.keyCode : KeyCode.None;
            Input.MouseThisFrame = input?.type == EventType.MouseDown;
            if (Input.MouseThisFrame) GUI.Mouse = input.screenMouse;
            else if (input != null) input.screenMouse = GUI.Mouse;

            foreach (var b in Live()) if (!b.started) { b.started = true; Send(b, "Start"); }
            foreach (var b in Live()) if (b.enabled && !b.destroyed) Send(b, "Update");

            foreach (var co in Coroutines.ToList())
                if (co.Owner.destroyed || !co.Owner.gameObject.activeInHierarchy || !Advance(co)) Coroutines.Remove(co);

            foreach (var p in Pending.Where(p => p.Value <= Time.time).ToList()) { Pending.Remove(p); Kill(p.Key); }

            if (input != null) GUI.Pass(input, Live().Where(b => b.enabled).ToList());
            GUI.Pass(new Event { type = EventType.Repaint, screenMouse = GUI.Mouse }, Live().Where(b => b.enabled).ToList());
        }

        static List<MonoBehaviour> Live() =>
            Objects.Where(go => !go.destroyed && go.activeInHierarchy).SelectMany(go => go.components.OfType<MonoBehaviour>())
                .Where(b => b.awoken && !b.destroyed).ToList();

        internal static void Later(Object obj, float when) => Pending.Add(new KeyValuePair<Object, float>(obj, when));

        internal static void Kill(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToList()) Kill(child.gameObject);
                foreach (var c in go.components.ToList()) Kill(c);
                go.transform.parentT?.children.Remove(go.transform);
                Objects.Remove(go);
                go.destroyed = true;
            }
            else if (obj is Component c)
            {
                c.destroyed = true;
                if (c is MonoBehaviour b && b.awoken) Send(b, "OnDestroy");
                if (!(c is Transform)) c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static readonly Dictionary<KeyValuePair<System.Type, string>, MethodInfo> Methods = new Dictionary<KeyValuePair<System.Type, string>, MethodInfo>();

        /// <summary>Calls a message method by name, as Unity does; an exception is printed and the frame goes on.</summary>
        internal static void Send(MonoBehaviour b, string message)
        {
            var key = new KeyValuePair<System.Type, string>(b.GetType(), message);
            if (!Methods.TryGetValue(key, out var m))
            {
                for (System.Type t = b.GetType(); m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
                Methods[key] = m;
            }
            try { m?.Invoke(b, null); }
            catch (TargetInvocationException e) { Console.WriteLine("[unity] " + b.GetType().Name + "." + message + " threw: " + e.InnerException); }
        }

        /// <summary>Runs a coroutine up to its next yield; false once it has finished.</summary>
        internal static bool Advance(Coroutine co)
        {
            if (co.Waiting is AsyncOperation op && !op.isDone) return true;
            co.Waiting = null;
            while (co.Steps.Count > 0)
            {
                var top = co.Steps.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Console.WriteLine("[unity] coroutine threw: " + e); return false; }
                if (!more) { co.Steps.Pop(); continue; }
                if (top.Current is IEnumerator nested) { co.Steps.Push(nested); continue; }
                // Any other yielded value resumes the coroutine on the next frame, so a wait
                // object such as WaitForSeconds does not wait out its time as it does in Unity.
                co.Waiting = top.Current;
                return true;
            }
            return false;
        }
    }
}
