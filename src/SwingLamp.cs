using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>A lamp in a room that he can switch on and off by its pull.</summary>
    public sealed class SwingLamp : MonoBehaviour, ISwingInteractable
    {
        /// <summary>How near his chest must be to the lamp to reach it, in metres.</summary>
        const float Reach = 1.6f;

        /// <summary>Every lamp.</summary>
        public static readonly List<SwingLamp> All = new List<SwingLamp>();

        /// <summary>The light it casts.</summary>
        public Light bulb;

        /// <summary>The top of the lamp, where the light sits.</summary>
        public Vector3 Top => bulb != null ? bulb.transform.position : transform.position;

        /// <summary>True while it is lit.</summary>
        bool On => bulb != null && bulb.enabled;

        void OnEnable() { if (!All.Contains(this)) All.Add(this); SwingInteract.Register(this); }
        void OnDisable() { All.Remove(this); SwingInteract.Unregister(this); }

        /// <summary>Lights it or puts it out.</summary>
        public void Set(bool on) { if (bulb != null) bulb.enabled = on; }

        /// <summary>True when a lamp is within reach of p.</summary>
        public static bool AnyInReach(Vector3 p)
        {
            foreach (var l in All)
                if (l != null && l.isActiveAndEnabled && (l.transform.position - p).sqrMagnitude < Reach * Reach * 4f) return true;
            return false;
        }

        public bool CanInteract => isActiveAndEnabled && bulb != null;
        public Bounds InteractBounds => ISwingInteractable.BoundsOf(GetComponentInChildren<Renderer>(), transform);
        public float InteractReach => Reach;
        public Transform InteractRoot => transform;
        public string InteractVerb => On ? "TURN OFF" : "TURN ON";
        public void InteractRenderers(List<Renderer> into) => SwingInteract.RenderersUnder(transform, into);
        public void Interact() => Set(!On);
    }
}
