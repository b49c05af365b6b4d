// Stand-in for the Unity engine (not the real engine): objects, components and transforms, with plain
// behaviour: destroyed objects compare equal to null, Instantiate copies a hierarchy, messages run by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, DontSave = 52, HideAndDontSave = 61 }
    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }

    public class Object
    {
        internal bool destroyed;
        string _name = "";
        public virtual string name { get => _name; set => _name = value ?? ""; }
        public HideFlags hideFlags { get; set; }

        static bool Dead(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);
        public override bool Equals(object o) => o is Object other ? this == other : o is null && Dead(this);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        /// <summary>
        /// Instantiate copies through this, so every field, private or not, is copied as is, and
        /// lists or other reference fields are shared by the original and the clone. Unity copies
        /// only serialized fields and gives the clone its own lists.
        /// </summary>
        internal Object ShallowCopy() => (Object)MemberwiseClone();

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) { if (!Dead(obj)) Engine.Later(obj, Time.time + t); }
        public static void DestroyImmediate(Object obj) { if (!Dead(obj)) Engine.Kill(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.persistent = true;
        }

        public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays) => Copy(original, parent, worldPositionStays);

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var go = Copy(original, null, true, wake: false);
            go.transform.position = position;
            go.transform.rotation = rotation;
            go.Wake();
            return go;
        }

        static GameObject Copy(GameObject original, Transform parent, bool worldPositionStays, bool wake = true)
        {
            var map = new Dictionary<Object, Object>();
            var copy = CopyTree(original, map);
            copy.name = original.name + "(Clone)";
            // Fields that pointed inside the original now point at the copy's part.
            foreach (var pair in map)
                if (pair.Value is Component c && !(c is Transform)) Remap(c, map);
            if (parent != null) copy.transform.SetParent(parent, worldPositionStays);
            if (wake) copy.Wake();
            return copy;
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = (GameObject)src.ShallowCopy();
            go.components = new List<Component>();
            go.persistent = false;
            map[src] = go;
            foreach (var c in src.components)
            {
                var cc = (Component)c.ShallowCopy();
                cc.Attach(go);
                if (cc is Transform t) { go.transform = t; t.children = new List<Transform>(); t.parentT = null; }
                go.components.Add(cc);
                map[c] = cc;
            }
            Engine.Objects.Add(go);
            foreach (var child in src.transform.children)
            {
                var cg = CopyTree(child.gameObject, map);
                cg.transform.parentT = go.transform;
                go.transform.children.Add(cg.transform);
            }
            return go;
        }

        /// <summary>
        /// Only fields that hold an Object or an Object[] are pointed at the clone's parts. Unity
        /// also remaps references inside serialized lists and nested serializable classes.
        /// </summary>
        static void Remap(Component c, Dictionary<Object, Object> map)
        {
            for (var type = c.GetType(); type != typeof(Behaviour) && type != typeof(Component) && type != null; type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var value = f.GetValue(c);
                    if (value is Object o && map.TryGetValue(o, out var to)) f.SetValue(c, to);
                    else if (value is Object[] arr && arr.Any(e => e is object && map.ContainsKey(e)))
                    {
                        var copy = (Object[])arr.Clone();
                        for (int i = 0; i < copy.Length; i++) if (copy[i] is object && map.TryGetValue(copy[i], out var e)) copy[i] = e;
                        f.SetValue(c, copy);
                    }
                }
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);

        /// <summary>
        /// sortMode is ignored, so results come in the order Engine.Objects yields them. Unity
        /// sorts by instance ID when asked.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sortMode) where T : Object =>
            Engine.Objects.Where(go => !go.destroyed && (inactive == FindObjectsInactive.Include || go.activeInHierarchy))
                .SelectMany(go => go.components.OfType<T>()).Where(c => !c.destroyed).ToArray();

        public static T FindFirstObjectByType<T>() where T : Object => FindFirstObjectByType<T>(FindObjectsInactive.Exclude);
        public static T FindFirstObjectByType<T>(FindObjectsInactive inactive) where T : Object => FindObjectsByType<T>(inactive, FindObjectsSortMode.None).FirstOrDefault();
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool persistent;

        public Transform transform { get; internal set; }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.Attach(this);
            components.Add(transform);
            Engine.Objects.Add(this);
        }

        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => activeSelfValue && (transform.parentT is null || transform.parentT.gameObject.activeInHierarchy);

        /// <summary>
        /// Only Awake is run, on activation. Unlike Unity, this method sends no OnEnable on
        /// activation and no OnDisable on deactivation.
        /// </summary>
        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            activeSelfValue = value;
            if (value) Wake();
        }

        /// <summary>Runs Awake on every component of this hierarchy that has become active and not yet woken.</summary>
        internal void Wake()
        {
            if (!activeInHierarchy) return;
            foreach (var c in components.ToArray()) c.Wake();
            foreach (var child in transform.children.ToArray()) child.gameObject.Wake();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            components.Add(c);
            if (activeInHierarchy) c.Wake();
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault(c => !((Object)(object)c).destroyed);
        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            found.AddRange(go.components.OfType<T>().Where(c => !((Object)(object)c).destroyed));
            foreach (var child in go.transform.children) Collect(child.gameObject, includeInactive, found);
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; t is object; t = t.parentT)
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    var c = t.gameObject.GetComponent<T>();
                    if (c != null) return c;
                }
            return default;
        }

        public static GameObject Find(string name)
        {
            var live = Engine.Objects.Where(go => !go.destroyed && go.activeInHierarchy);
            if (name.IndexOf('/') < 0) return live.FirstOrDefault(go => go.name == name);
            var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
            foreach (var root in live.Where(go => go.transform.parentT is null && go.name == parts[0]))
            {
                var t = parts.Length > 1 ? root.transform.Find(parts[1]) : root.transform;
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }
    }

    public class Component : Object
    {
        GameObject _gameObject;
        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject?.transform;
        public override string name { get => _gameObject?.name; set { if (_gameObject is object) _gameObject.name = value; } }

        internal virtual void Attach(GameObject go) { _gameObject = go; destroyed = false; }
        internal virtual void Wake() { }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public sealed class Coroutine
    {
        internal readonly Stack<IEnumerator> Steps = new Stack<IEnumerator>();
        internal MonoBehaviour Owner;
        internal object Waiting;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        internal override void Attach(GameObject go) { base.Attach(go); awoken = started = false; }

        internal override void Wake()
        {
            if (awoken || destroyed) return;
            awoken = true;
            Engine.Send(this, "Awake");
        }

        /// <summary>
        /// Nothing checks that the object is active. Unity refuses to start a coroutine on an
        /// inactive object and logs an error; here it starts anyway.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine { Owner = this };
            co.Steps.Push(routine);
            // As in Unity, the routine runs at once up to its first yield.
            if (Engine.Advance(co)) Engine.Coroutines.Add(co);
            return co;
        }

    }

    public class Transform : Component
    {
        internal Transform parentT;
        internal List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        Vector3 LossyScale => parentT is null ? localScale : Vector3.Scale(parentT.LossyScale, localScale);

        public Vector3 position
        {
            get => parentT is null ? localPosition : parentT.position + parentT.rotation * Vector3.Scale(parentT.LossyScale, localPosition);
            set
            {
                if (parentT is null) { localPosition = value; return; }
                var local = Quaternion.Inverse(parentT.rotation) * (value - parentT.position);
                var s = parentT.LossyScale;
                localPosition = new Vector3(local.x / s.x, local.y / s.y, local.z / s.z);
            }
        }

        public Quaternion rotation
        {
            get => parentT is null ? localRotation : parentT.rotation * localRotation;
            set => localRotation = parentT is null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }

        public Vector3 right => rotation * Vector3.right;
        public Vector3 forward => rotation * Vector3.forward;
        public Transform root => parentT is null ? this : parentT.root;

        public Transform parent { get => parentT; set => SetParent(value, true); }

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 p = position;
            Quaternion r = rotation;
            parentT?.children.Remove(this);
            parentT = parent;
            parent?.children.Add(this);
            // Only position and rotation are kept. With worldPositionStays, Unity also changes
            // localScale to keep the world scale, which this stub leaves unchanged.
            if (worldPositionStays) { position = p; rotation = r; }
            gameObject.Wake();
        }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.gameObject.name == part);
                if (t is null) return null;
            }
            return t;
        }
    }

    /// <summary>
    /// In Unity, RectTransform is a Transform and takes its place. Here it is a separate component
    /// beside the plain Transform, and rect assumes a centred pivot.
    /// </summary>
    public sealed class RectTransform : Component
    {
        public Vector2 sizeDelta { get; set; }
        public Rect rect => new Rect(-sizeDelta.x / 2f, -sizeDelta.y / 2f, sizeDelta.x, sizeDelta.y);
    }

    public sealed class Rigidbody : Component { }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public sealed class BoxCollider : Collider { }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Bounds bounds { get; set; }
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }

    public struct AnimatorStateInfo
    {
        public int tagHash { get; internal set; }
    }

    /// <summary>Records what it is told. A fired trigger is its current state for a short fixed time.</summary>
    public sealed class Animator : Behaviour
    {
        const float TriggerSeconds = 2f;
        Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        string _state = "";
        float _until;

        // A copy starts from rest rather than sharing what the original was told.
        internal override void Attach(GameObject go) { base.Attach(go); _bools = new Dictionary<string, bool>(); _state = ""; _until = 0f; }

        public AnimatorUpdateMode updateMode { get; set; }

        /// <summary>
        /// string.GetHashCode need not match between runs (it is randomised per process on .NET
        /// Core), unlike Unity's StringToHash. Within one run the hashes still agree.
        /// </summary>
        public static int StringToHash(string name) => name.GetHashCode();

        public void SetBool(string name, bool value) => _bools[name] = value;
        /// <summary>
        /// Unity clears a pending trigger without stopping a state already playing. Here, a trigger
        /// with the current state's name ends that state.
        /// </summary>
        public void ResetTrigger(string name) { if (_state == name) _until = 0f; }
        public void SetTrigger(string name) { _state = name; _until = Time.time + TriggerSeconds; }
        // Playing a state part-way through shortens what is left of the current one.
        public void Play(string stateName, int layer, float normalizedTime) { _until = Time.time + TriggerSeconds * (1f - normalizedTime); }
        /// <summary>
        /// This always returns false. Unity reports true while a transition blends between states.
        /// </summary>
        public bool IsInTransition(int layer) => false;

        /// <summary>
        /// layer is ignored. The tag hash comes from the trigger name up to its first '_', not from
        /// a state's tag as in Unity. For example, "attack_01" gives the hash of "attack" for two
        /// seconds, then 0.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) =>
            new AnimatorStateInfo { tagHash = Time.time < _until ? StringToHash(_state.Split('_')[0]) : 0 };

        /// <summary>Stand-in only, for the host: the state it plays now, or the bools that are on.</summary>
        public string currentState => Time.time < _until ? _state : string.Join(",", _bools.Where(b => b.Value).Select(b => b.Key));
    }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite { get; set; }
        public bool preserveAspect { get; set; }
        public RectTransform rectTransform => gameObject.GetComponent<RectTransform>() ?? gameObject.AddComponent<RectTransform>();
    }

    public class Toggle : MonoBehaviour
    {
        /// <summary>
        /// Setting isOn here raises no onValueChanged event, unlike Unity's Toggle.
        /// </summary>
        public bool isOn { get; set; }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.MonoBehaviour
    {
        public string text { get; set; } = "";
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : UnityEngine.MonoBehaviour
    {
        public string text { get; set; } = "";
    }
}
