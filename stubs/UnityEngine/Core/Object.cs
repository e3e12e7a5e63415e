// Stand-in for the Unity engine (headless): Object, the base of everything in the scene.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Headless;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
    public enum Space { World, Self }

    public class Object
    {
        static int _nextId;
        int _id = --_nextId;
        string _name = "";
        internal bool destroyed;

        /// <summary>A field-by-field copy with a new identity; arrays and lists are copied, not shared.</summary>
        internal Object CopyOf()
        {
            var o = (Object)MemberwiseClone();
            o._id = --_nextId;
            for (var t = GetType(); t != null; t = t.BaseType)
                foreach (var f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                    if (f.GetValue(o) is Array a) f.SetValue(o, a.Clone());
                    else if (f.GetValue(o) is System.Collections.IList l && f.FieldType.IsGenericType && !f.IsInitOnly) f.SetValue(o, Activator.CreateInstance(f.FieldType, l));
            return o;
        }

        /// <summary>A component's name is its GameObject's, as in Unity.</summary>
        public string name
        {
            get => this is Component c && c.gameObject != null ? c.gameObject.name : _name;
            set { if (this is Component c && c.gameObject != null) c.gameObject.name = value; else _name = value ?? ""; }
        }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => _id;
        public override string ToString() => name + " (" + GetType().Name + ")";
        public override int GetHashCode() => _id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b)
        {
            bool la = Alive(a), lb = Alive(b);
            if (!la || !lb) return !la && !lb;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!Alive(obj)) return;
            // Objects other than GameObjects and components are marked destroyed at once in this
            // stub, while Unity defers every Destroy until later in the frame.
            if (obj is GameObject || obj is Component) Host.ScheduleDestroy(obj, t);
            else obj.destroyed = true;
        }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            // allowDestroyingAssets is ignored in this stub; Unity refuses to destroy an asset
            // unless it is true.
            if (!Alive(obj)) return;
            if (obj is GameObject go) go.DestroyNow();
            else if (obj is Component c) c.DestroyNow();
            else obj.destroyed = true;
        }
        /// <summary>
        /// Does nothing in this stub; in Unity the object is moved to a scene that survives scene
        /// loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T Instantiate<T>(T original) where T : Object => (T)Host.Clone(original, null, null, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Host.Clone(original, parent, null, null, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Host.Clone(original, parent, null, null, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Host.Clone(original, null, position, rotation, true);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Host.Clone(original, parent, position, rotation, true);

        public static T FindFirstObjectByType<T>() where T : Object => Host.Find(typeof(T), false).OfType<T>().FirstOrDefault();
        public static T FindFirstObjectByType<T>(FindObjectsInactive inactive) where T : Object => Host.Find(typeof(T), inactive == FindObjectsInactive.Include).OfType<T>().FirstOrDefault();
        public static T FindAnyObjectByType<T>() where T : Object => FindFirstObjectByType<T>();
        public static T FindAnyObjectByType<T>(FindObjectsInactive inactive) where T : Object => FindFirstObjectByType<T>(inactive);
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => Sorted(Host.Find(typeof(T), false).OfType<T>(), sortMode);
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sortMode) where T : Object => Sorted(Host.Find(typeof(T), inactive == FindObjectsInactive.Include).OfType<T>(), sortMode);
        public static Object[] FindObjectsByType(Type type, FindObjectsSortMode sortMode) => Sorted(Host.Find(type, false), sortMode);
        public static Object[] FindObjectsByType(Type type, FindObjectsInactive inactive, FindObjectsSortMode sortMode) => Sorted(Host.Find(type, inactive == FindObjectsInactive.Include), sortMode);

        static T[] Sorted<T>(IEnumerable<T> found, FindObjectsSortMode mode) where T : Object
            => mode == FindObjectsSortMode.InstanceID ? found.OrderBy(o => o.GetInstanceID()).ToArray() : found.ToArray();
    }
}
