// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour, Transform, RectTransform, ScriptableObject): a real parent/child tree with Unity's life-cycle rules, driven by Player.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Keeps a tree of game objects whose transforms hold parent and child links, with components
    /// attached to each object. Destruction, activation changes, coroutines, invokes and messages
    /// are handed to Player. Destroyed objects compare equal to null, so the usual Unity null
    /// checks work.
    /// </summary>
    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }
    public enum Space { World, Self }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public class Object
    {
        static int nextId;
        readonly int id = Interlocked.Increment(ref nextId);
        string objName = "";
        internal bool destroyed, destroying;
        internal bool dontDestroyOnLoad;
        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => objName;
        internal virtual void SetName(string value) => objName = value ?? "";
        public int GetInstanceID() => id;
        public override int GetHashCode() => id;
        public override bool Equals(object other) => ReferenceEquals(this, other) || (other is null && !Alive(this));
        public override string ToString() => $"{name} ({GetType().FullName})";

        internal static bool Alive(Object o) => o is not null && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b)
        {
            bool la = Alive(a), lb = Alive(b);
            if (!la || !lb) return la == lb;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj) => Destroy(obj, 0);
        public static void Destroy(Object obj, float t) { if (Alive(obj)) Player.ScheduleDestroy(obj, t); }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        /// <summary>
        /// allowDestroyingAssets is ignored and every live object is destroyed at once, whereas
        /// Unity refuses to destroy an asset unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { if (Alive(obj)) Player.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // For a child object this marks its root. Unity instead warns that this works only for
            // root objects and leaves the child as it is.
            if (go) go.transform.root.gameObject.dontDestroyOnLoad = true; else if (Alive(target)) target.dontDestroyOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, null, false, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, position, rotation);
        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool worldPositionStays) => Cloner.Clone(original, parent, worldPositionStays, null, null);

        /// <summary>
        /// Only game objects and their components reachable from Player.Roots are searched. A
        /// ScriptableObject type is therefore never found here, while Unity's search covers every
        /// loaded object, ScriptableObject instances included.
        /// </summary>
        static IEnumerable<T> All<T>(bool includeInactive) where T : class =>
            typeof(GameObject).IsAssignableFrom(typeof(T))
                ? Player.Roots.SelectMany(r => r.transform.Walk()).Select(t => t.gameObject).Where(g => includeInactive || g.activeInHierarchy).OfType<T>()
                : Player.Roots.SelectMany(r => r.GetComponentsInChildren<T>(includeInactive));
        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => All<T>(includeInactive).FirstOrDefault();
        public static T FindFirstObjectByType<T>() where T : Object => All<T>(false).FirstOrDefault();
        public static T FindFirstObjectByType<T>(FindObjectsInactive inactive) where T : Object => All<T>(inactive == FindObjectsInactive.Include).FirstOrDefault();
        public static T FindAnyObjectByType<T>() where T : Object => FindFirstObjectByType<T>();
        public static T FindAnyObjectByType<T>(FindObjectsInactive inactive) where T : Object => FindFirstObjectByType<T>(inactive);
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sortMode) where T : Object
        {
            var r = All<T>(inactive == FindObjectsInactive.Include);
            return (sortMode == FindObjectsSortMode.InstanceID ? r.OrderBy(o => o.GetInstanceID()) : r).ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();
        bool activeSelfValue = true;
        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            var tr = rect ? new RectTransform() : new Transform();
            tr.go = this; this.components.Add(tr); transform = tr;
            Player.AddRoot(this);
            foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }
        internal GameObject(string name, bool rect) { this.name = name; var tr = rect ? new RectTransform() : new Transform(); tr.go = this; components.Add(tr); transform = tr; }

        public Transform transform { get; internal set; }
        public GameObject gameObject => this;
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool CompareTag(string t) => tag == t;
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => !destroyed && !destroying && activeSelfValue && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        internal void SetActiveQuiet(bool value) => activeSelfValue = value;
        public void SetActive(bool value)
        {
            if (value == activeSelfValue || destroyed) return;
            bool was = activeInHierarchy;
            activeSelfValue = value;
            if (was != activeInHierarchy) Player.ActiveChanged(this, !was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (destroyed) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed.");
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && transform is not RectTransform) { var r = new RectTransform(); transform.ReplaceBy(r); return r; }
                return transform;
            }
            foreach (var req in type.GetCustomAttributes<RequireComponent>(true))
                foreach (var rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (rt != null && GetComponent(rt) is null) AddComponent(rt);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            return c;
        }
        internal void Attach(Component c)
        {
            c.go = this; components.Add(c);
            if (c is MonoBehaviour b) Player.Added(b);
        }

        IEnumerable<Component> Live => components.Where(c => !c.destroyed);
        public T GetComponent<T>() => Live.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type t) => Live.FirstOrDefault(t.IsInstanceOfType);
        public Component GetComponent(string type) => Live.FirstOrDefault(c => c.GetType().Name == type);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public bool TryGetComponent(Type type, out Component component) { component = GetComponent(type); return component is not null; }
        public T[] GetComponents<T>() => Live.OfType<T>().ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(Live.OfType<T>()); }
        public Component[] GetComponents(Type t) => Live.Where(t.IsInstanceOfType).ToArray();
        // The object asked is always searched; includeInactive decides only which children are (Unity's documented rule).
        IEnumerable<GameObject> Below(bool includeInactive) => transform.Walk(includeInactive ? null : t => ReferenceEquals(t.gameObject, this) || t.gameObject.activeInHierarchy).Select(t => t.gameObject);
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => Below(includeInactive).SelectMany(g => g.Live.OfType<T>()).FirstOrDefault();
        public Component GetComponentInChildren(Type t, bool includeInactive = false) => Below(includeInactive).SelectMany(g => g.Live.Where(t.IsInstanceOfType)).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Below(includeInactive).SelectMany(g => g.Live.OfType<T>()).ToArray();
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public Component[] GetComponentsInChildren(Type t, bool includeInactive = false) => Below(includeInactive).SelectMany(g => g.Live.Where(t.IsInstanceOfType)).ToArray();
        IEnumerable<GameObject> Above(bool includeInactive) { for (var t = transform; t is not null; t = t.parent) if (includeInactive || t.gameObject.activeInHierarchy) yield return t.gameObject; }
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => Above(includeInactive).SelectMany(g => g.Live.OfType<T>()).FirstOrDefault();
        public Component GetComponentInParent(Type t, bool includeInactive = false) => Above(includeInactive).SelectMany(g => g.Live.Where(t.IsInstanceOfType)).FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => Above(includeInactive).SelectMany(g => g.Live.OfType<T>()).ToArray();


        public static GameObject Find(string name)
        {
            foreach (var r in Player.Roots)
            {
                if (!r.activeInHierarchy) continue;
                if (name.Contains('/')) { var parts = name.TrimStart('/').Split('/', 2); if (r.name == parts[0]) { var t = r.transform.Find(parts[1]); if (t && t.gameObject.activeInHierarchy) return t.gameObject; } continue; }
                var f = r.Below(false).FirstOrDefault(g => g.name == name);
                if (f) return f;
            }
            return null;
        }
        /// <summary>
        /// The result is an empty object named after the type, with only a Transform. Unity also
        /// adds a mesh filter, a mesh renderer and a collider.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type) => new(type.ToString());
    }


    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        internal override string GetName() => go?.name ?? base.GetName();
        internal override void SetName(string value) { if (go is not null) go.name = value; else base.SetName(value); }
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string t) => go.CompareTag(t);
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type t) => go.GetComponent(t);
        public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => go.GetComponents(results);
        public Component[] GetComponents(Type t) => go.GetComponents(t);
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type t, bool includeInactive = false) => go.GetComponentInChildren(t, includeInactive);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => go.GetComponentsInChildren(includeInactive, results);
        public void GetComponentsInChildren<T>(List<T> results) => go.GetComponentsInChildren(false, results);
        public Component[] GetComponentsInChildren(Type t, bool includeInactive = false) => go.GetComponentsInChildren(t, includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => go.GetComponentInParent<T>(includeInactive);
        public Component GetComponentInParent(Type t, bool includeInactive = false) => go.GetComponentInParent(t, includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => go.GetComponentsInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        bool enabledValue = true;
        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                if (this is MonoBehaviour b && go is not null && go.activeInHierarchy && !destroyed) { if (value) Player.Enable(b); else Player.Disable(b); }
            }
        }
        internal void SetEnabledQuiet(bool value) => enabledValue = value;
        public bool isActiveAndEnabled => !destroyed && enabledValue && go is not null && go.activeInHierarchy && (this is not MonoBehaviour m || m.enableCalled);
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, enableCalled;
        internal CancellationTokenSource destroyCts;
        public CancellationToken destroyCancellationToken => (destroyCts ??= destroyed ? CancelledSource() : new CancellationTokenSource()).Token;
        static CancellationTokenSource CancelledSource() { var s = new CancellationTokenSource(); s.Cancel(); return s; }

        public Coroutine StartCoroutine(IEnumerator routine) => Player.StartCoroutine(this, routine ?? throw new NullReferenceException("routine is null"), null);
        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            var m = Player.FindMethod(GetType(), methodName, value == null ? 0 : 1);
            if (m == null) { Debug.LogError($"Coroutine '{methodName}' couldn't be started!"); return null; }
            return Player.StartCoroutine(this, (IEnumerator)Player.Call(this, m, value), methodName);
        }
        public void StopCoroutine(Coroutine routine) => Player.StopCoroutines(this, c => c == routine);
        public void StopCoroutine(IEnumerator routine) => Player.StopCoroutines(this, c => c.root == routine);
        public void StopCoroutine(string methodName) => Player.StopCoroutines(this, c => c.methodName == methodName);
        public void StopAllCoroutines() => Player.StopCoroutines(this, c => true);
        public void Invoke(string methodName, float time) => Player.AddInvoke(this, methodName, time, -1);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Player.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => Player.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => Player.CancelInvoke(this, methodName);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var s = (ScriptableObject)Activator.CreateInstance(type, true);
            Player.CallMessage(s, "Awake"); Player.CallMessage(s, "OnEnable");
            return s;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentValue;
        internal readonly List<Transform> children = new();
        Vector3 localPositionValue;
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        /// <summary>
        /// Only reparenting and RectTransform edits set this back to true. Unity also sets it
        /// whenever position, rotation or scale change.
        /// </summary>
        public bool hasChanged { get; set; } = true;
        internal Transform() { }

        public virtual Vector3 localPosition { get => localPositionValue; set => localPositionValue = value; }
        public Transform parent { get => parentValue; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.parentValue is not null) t = t.parentValue; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
        internal IEnumerable<Transform> Walk(Func<Transform, bool> filter = null)
        {
            if (filter != null && !filter(this)) yield break;
            yield return this;
            foreach (var c in children.ToList()) foreach (var d in c.Walk(filter)) yield return d;
        }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p is not null && p.destroyed) p = null;
            if (ReferenceEquals(p, parentValue)) return;
            for (var a = p; a is not null; a = a.parentValue) if (ReferenceEquals(a, this)) return;
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            bool was = go.activeInHierarchy;
            if (parentValue is null) Player.RemoveRoot(go); else parentValue.children.Remove(this);
            parentValue = p;
            if (p is null) Player.AddRoot(go); else p.children.Add(this);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                var ps = p is null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(ps.x == 0 ? ws.x : ws.x / ps.x, ps.y == 0 ? ws.y : ws.y / ps.y, ps.z == 0 ? ws.z : ws.z / ps.z);
            }
            hasChanged = true;
            Player.SendToSubtree(go, "OnTransformParentChanged");
            if (was != go.activeInHierarchy) Player.ActiveChanged(go, !was);
        }
        internal void ReplaceBy(Transform r)
        {
            r.go = go; r.parentValue = parentValue; r.localPosition = localPositionValue; r.localRotation = localRotation; r.localScale = localScale;
            r.children.AddRange(children); foreach (var c in children) c.parentValue = r;
            if (parentValue is not null) parentValue.children[parentValue.children.IndexOf(this)] = r;
            go.components[go.components.IndexOf(this)] = r; go.transform = r; destroyed = true;
        }
        public int GetSiblingIndex() => parentValue is null ? Player.Roots.IndexOf(go) : parentValue.children.IndexOf(this);
        public void SetSiblingIndex(int index)
        {
            // For a root object the order is left unchanged here. Unity moves root objects within
            // the scene's list of roots.
            if (parentValue is null) return;
            var l = parentValue.children; l.Remove(this); l.Insert(Math.Clamp(index, 0, l.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                t = part == ".." ? t.parentValue : t.children.FirstOrDefault(c => c.name == part);
                if (t is null) return null;
            }
            return t;
        }

        public Matrix4x4 localToWorldMatrix => parentValue is null ? Matrix4x4.TRS(localPosition, localRotation, localScale) : parentValue.localToWorldMatrix * Matrix4x4.TRS(localPosition, localRotation, localScale);
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;
        public Vector3 position
        {
            get => parentValue is null ? localPosition : parentValue.TransformPoint(localPosition);
            set => localPosition = parentValue is null ? value : parentValue.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentValue is null ? localRotation : parentValue.rotation * localRotation;
            set => localRotation = parentValue is null ? value : Quaternion.Inverse(parentValue.rotation) * value;
        }
        public Vector3 lossyScale => parentValue is null ? localScale : Vector3.Scale(parentValue.lossyScale, localScale);
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = localRotation * q; else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) => Rotate(new Vector3(x, y, z), relativeTo);
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self) => Rotate(axis, angle, relativeTo, true);
        void Rotate(Vector3 axis, float angle, Space relativeTo, bool _)
        {
            if (relativeTo == Space.Self) localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        public enum Edge { Left, Right, Top, Bottom }
        Vector2 anchoredPositionValue, sizeDeltaValue = new(100, 100), anchorMinValue = new(0.5f, 0.5f), anchorMaxValue = new(0.5f, 0.5f), pivotValue = new(0.5f, 0.5f);
        float z;
        internal RectTransform() { }
        // Unity sends OnRectTransformDimensionsChange when a rect's size changes; a child's size follows its parent's when its anchors differ.
        void Changed(bool size = true)
        {
            hasChanged = true;
            if (!size) return;
            Player.RectChanged(this);
            foreach (var c in children) if (c is RectTransform r && (r.anchorMinValue.x != r.anchorMaxValue.x || r.anchorMinValue.y != r.anchorMaxValue.y)) r.Changed();
        }

        Rect ParentRect => parentValue is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);
        public Vector2 anchoredPosition { get => anchoredPositionValue; set { anchoredPositionValue = value; Changed(false); } }
        public Vector3 anchoredPosition3D { get => new(anchoredPositionValue.x, anchoredPositionValue.y, z); set { z = value.z; anchoredPosition = value; } }
        public Vector2 sizeDelta { get => sizeDeltaValue; set { sizeDeltaValue = value; Changed(); } }
        public Vector2 anchorMin { get => anchorMinValue; set { anchorMinValue = value; Changed(); } }
        public Vector2 anchorMax { get => anchorMaxValue; set { anchorMaxValue = value; Changed(); } }
        public Vector2 pivot { get => pivotValue; set { pivotValue = value; Changed(false); } }
        public Vector2 offsetMin
        {
            get => anchoredPositionValue - Vector2.Scale(sizeDeltaValue, pivotValue);
            set { var d = value - offsetMin; sizeDeltaValue -= d; anchoredPositionValue += Vector2.Scale(d, Vector2.one - pivotValue); Changed(); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPositionValue + Vector2.Scale(sizeDeltaValue, Vector2.one - pivotValue);
            set { var d = value - offsetMax; sizeDeltaValue += d; anchoredPositionValue += Vector2.Scale(d, pivotValue); Changed(); }
        }
        public Rect rect
        {
            get
            {
                var pr = ParentRect;
                var size = Vector2.Scale(pr.size, anchorMaxValue - anchorMinValue) + sizeDeltaValue;
                return new Rect(-Vector2.Scale(pivotValue, size), size);
            }
        }
        Vector2 AnchorReference()
        {
            var pr = ParentRect;
            return pr.position + Vector2.Scale(pr.size, anchorMinValue + Vector2.Scale(anchorMaxValue - anchorMinValue, pivotValue));
        }
        public override Vector3 localPosition
        {
            get { var a = AnchorReference() + anchoredPositionValue; return new Vector3(a.x, a.y, z); }
            set { anchoredPositionValue = (Vector2)value - AnchorReference(); z = value.z; Changed(false); }
        }
        public void GetLocalCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin); corners[1] = new Vector3(r.xMin, r.yMax); corners[2] = new Vector3(r.xMax, r.yMax); corners[3] = new Vector3(r.xMax, r.yMin);
        }
        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            var m = localToWorldMatrix;
            for (int i = 0; i < 4; i++) corners[i] = m.MultiplyPoint3x4(corners[i]);
        }
    }
}
