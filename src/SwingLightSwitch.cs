using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>A light switch on a wall: it turns its room's lights on and off.</summary>
    public sealed class SwingLightSwitch : MonoBehaviour, ISwingInteractable
    {
        /// <summary>How far from his chest it can be used, in metres.</summary>
        const float Reach = 1.4f;

        static readonly List<SwingLightSwitch> _all = new List<SwingLightSwitch>();

        /// <summary>The lights it switches.</summary>
        public List<Light> lights = new List<Light>();
        bool _on = true;

        void OnEnable() { if (!_all.Contains(this)) _all.Add(this); SwingInteract.Register(this); }
        void OnDisable() { _all.Remove(this); SwingInteract.Unregister(this); }

        void Set(bool on)
        {
            _on = on;
            foreach (var l in lights) if (l != null) l.enabled = on;
        }

        /// <summary>True when a switch is within reach of p and ahead along fwd.</summary>
        public static bool AnyInReach(Vector3 p, Vector3 fwd)
        {
            foreach (var s in _all)
            {
                if (s == null || !s.isActiveAndEnabled) continue;
                var d = s.transform.position - p;
                d.y = 0f;
                if (d.sqrMagnitude < Reach * Reach * 2f && Vector3.Dot(d, fwd) > 0f) return true;
            }
            return false;
        }

        /// <summary>Turns off every switch within radius of p.</summary>
        public static void AllOffNear(Vector3 p, float radius)
        {
            foreach (var s in _all)
                if (s != null && (s.transform.position - p).sqrMagnitude < radius * radius) s.Set(false);
        }

        public bool CanInteract => isActiveAndEnabled;
        public Bounds InteractBounds => ISwingInteractable.BoundsOf(GetComponentInChildren<Renderer>(), transform);
        public float InteractReach => Reach;
        public Transform InteractRoot => transform;
        public string InteractVerb => _on ? "LIGHTS OFF" : "LIGHTS ON";
        public void InteractRenderers(List<Renderer> into) => SwingInteract.RenderersUnder(transform, into);
        public void Interact() => Set(!_on);
    }
}
