// Stand-in for the Unity engine (headless): Component, Behaviour and MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Headless;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string tag) => go.CompareTag(tag);

        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => go.GetComponents(results);
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => go.GetComponentsInChildren(results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => go.GetComponentsInChildren(includeInactive, results);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => go.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>() => go.GetComponentsInParent<T>();
        public void SendMessage(string methodName) => go.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => go.SendMessage(methodName, value);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => go.SendMessage(methodName, value, options);

        /// <summary>Right after the component is attached to its GameObject.</summary>
        internal virtual void EngineAdded() { }
        /// <summary>When the component or its GameObject is destroyed.</summary>
        internal virtual void EngineRemoved() { }
        /// <summary>When its GameObject's activeInHierarchy or, for a Behaviour, its enabled changes.</summary>
        internal virtual void EngineActiveChanged() { }

        internal void DestroyNow()
        {
            if (destroyed) return;
            // Destroying a Transform here takes its whole GameObject down with it; Unity refuses
            // to destroy a Transform on its own and logs an error instead.
            if (this is Transform) { go.DestroyNow(); return; }
            if (this is Behaviour b) b.Retire();
            destroyed = true;
            EngineRemoved();
            go.RemoveComponent(this);
        }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        internal bool awoken, started, liveEnabled;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                Host.Refresh(this);
                EngineActiveChanged();
            }
        }
        public bool isActiveAndEnabled => _enabled && go != null && go.activeInHierarchy && !destroyed;

        internal void Retire()
        {
            if (liveEnabled) { liveEnabled = false; Host.Call(this, "OnDisable"); }
            if (awoken) Host.Call(this, "OnDestroy");
            Host.StopCoroutines(this);
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public bool useGUILayout { get; set; } = true;

        public Coroutine StartCoroutine(IEnumerator routine) => Host.StartCoroutine(this, routine);
        public Coroutine StartCoroutine(string methodName)
            => StartCoroutine((IEnumerator)Host.Method(GetType(), methodName, 0)?.Invoke(this, null));
        public void StopCoroutine(Coroutine routine) => Host.StopCoroutine(routine);
        public void StopCoroutine(IEnumerator routine) => Host.StopCoroutine(this, routine);
        public void StopAllCoroutines() => Host.StopCoroutines(this);

        public void Invoke(string methodName, float time) => Host.Schedule(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Host.Schedule(this, methodName, time, repeatRate);
        public void CancelInvoke() => Host.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => Host.CancelInvoke(this, methodName);
        public bool IsInvoking(string methodName) => Host.IsInvoking(this, methodName);

        public static void print(object message) => Debug.Log(message);
    }
}
