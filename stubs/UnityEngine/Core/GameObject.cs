// Stand-in for the Unity engine (headless): GameObject.
using System;
using System.Collections.Generic;
using UnityEngine.Headless;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool _activeSelf = true;
        string _tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) { this.name = name; Host.Register(this); AddComponent<Transform>(); }
        public GameObject(string name, params Type[] components) : this(name) { foreach (var t in components) AddComponent(t); }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public int layer { get; set; }
        /// <summary>
        /// Any string is stored as the tag here; Unity throws when the tag is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag { get => _tag; set => _tag = value; }
        public bool CompareTag(string tag) => _tag == tag;
        public bool isStatic { get; set; }
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && !destroyed && (transform.parent == null || transform.parent.go.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            Reactivate(() => _activeSelf = value);
        }

        /// <summary>Runs a change, then tells every component whose activeInHierarchy it changed.</summary>
        internal void Reactivate(Action change)
        {
            var before = new List<(GameObject, bool)>();
            Walk(transform, t => before.Add((t.go, t.go.activeInHierarchy)));
            change();
            foreach (var (g, was) in before)
                if (g.activeInHierarchy != was)
                    foreach (var c in g.components.ToArray()) { if (c is Behaviour b) Host.Refresh(b); c.EngineActiveChanged(); }
        }

        internal static void Walk(Transform t, Action<Transform> visit)
        {
            visit(t);
            for (int i = 0; i < t.childCount; i++) Walk(t.GetChild(i), visit);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        /// <summary>
        /// RequireComponent is honoured below, but DisallowMultipleComponent is never checked here;
        /// Unity refuses a second component of a type that carries it.
        /// </summary>
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var need in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (need != null && GetComponent(need) == null) AddComponent(need);
            if (typeof(Transform).IsAssignableFrom(type) && components.Count > 0 && (type == typeof(Transform) || transform.GetType() == type)) return null;
            var c = (Component)Activator.CreateInstance(type, true);
            if (c is Transform && components.Count > 0)
            {   // a RectTransform replaces the plain Transform, keeping its place in the hierarchy
                var old = transform; ((Transform)c).TakeOver(old); components[0] = c; c.go = this; c.name = name; return c;
            }
            c.go = this;
            c.name = name;
            components.Add(c);
            c.EngineAdded();
            if (c is Behaviour b) Host.Attach(b);
            return c;
        }

        internal void RemoveComponent(Component c) { components.Remove(c); }

        public T GetComponent<T>() { foreach (var c in components) if (c is T t && !c.destroyed) return t; return default; }
        public Component GetComponent(Type type) { foreach (var c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c; return null; }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() { var l = new List<T>(); GetComponents(l); return l.ToArray(); }
        public void GetComponents<T>(List<T> results) { results.Clear(); foreach (var c in components) if (c is T t && !c.destroyed) results.Add(t); }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var l = new List<T>(); GetComponentsInChildren(includeInactive, l); return l.Count > 0 ? l[0] : default;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); GetComponentsInChildren(includeInactive, l); return l.ToArray(); }
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            Collect(transform, includeInactive, results);
        }
        static void Collect<T>(Transform t, bool includeInactive, List<T> results)
        {
            if (!includeInactive && !t.go.activeInHierarchy) return;
            foreach (var c in t.go.components) if (c is T x && !c.destroyed) results.Add(x);
            for (int i = 0; i < t.childCount; i++) Collect(t.GetChild(i), includeInactive, results);
        }
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.go.activeInHierarchy) { var c = t.go.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
        public T[] GetComponentsInParent<T>()
        {
            var l = new List<T>();
            for (var t = transform; t != null; t = t.parent) if (t.go.activeInHierarchy) l.AddRange(t.go.GetComponents<T>());
            return l.ToArray();
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        /// <summary>
        /// The options argument is dropped here, so RequireReceiver and DontRequireReceiver act the
        /// same; in Unity, RequireReceiver logs an error when no component has the method.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options) => Host.Message(this, methodName, value);

        public static GameObject Find(string name)
        {
            // Only the whole name is compared here; Unity also reads a name holding '/' as a path
            // down the hierarchy.
            foreach (var g in Host.All) if (g.name == name && g.activeInHierarchy) return g;
            return null;
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        public static GameObject FindGameObjectWithTag(string tag)
        {
            // A tag that is not defined just finds nothing here and gives null; Unity throws a
            // UnityException for it.
            foreach (var g in Host.All) if (g._tag == tag && g.activeInHierarchy) return g;
            return null;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var g = new GameObject(type.ToString());
            var mesh = Mesh.EnginePrimitive(type);
            g.AddComponent<MeshFilter>().sharedMesh = mesh;
            g.AddComponent<MeshRenderer>();
            switch (type)
            {
                case PrimitiveType.Cube: { var c = g.AddComponent<BoxCollider>(); c.size = Vector3.one; c.center = Vector3.zero; break; }
                case PrimitiveType.Sphere: { var c = g.AddComponent<SphereCollider>(); c.radius = 0.5f; break; }
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder: { var c = g.AddComponent<CapsuleCollider>(); c.radius = 0.5f; c.height = 2f; c.direction = 1; break; }
                default: { var c = g.AddComponent<MeshCollider>(); c.sharedMesh = mesh; break; }
            }
            return g;
        }

        internal void DestroyNow()
        {
            if (destroyed) return;
            var t = transform;
            for (int i = t.childCount - 1; i >= 0; i--) t.GetChild(i).go.DestroyNow();
            foreach (var c in components.ToArray()) if (c is Behaviour b) b.Retire();
            foreach (var c in components.ToArray()) { c.destroyed = true; c.EngineRemoved(); }
            destroyed = true;
            if (t.parent != null) t.parent.children.Remove(t);
            Host.Unregister(this);
        }
    }
}
