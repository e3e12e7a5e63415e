using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>A lift button: a call button on a landing or a floor button in the car.</summary>
    public sealed class SwingLiftButton : MonoBehaviour, ISwingInteractable
    {
        /// <summary>Source units a metre.</summary>
        const float U = 6.76f;

        static readonly List<SwingLiftButton> _all = new List<SwingLiftButton>();

        SwingApartmentLift _lift;
        int _stop;
        float _reach = 1.5f;

        /// <summary>The floor's name, for the prompt.</summary>
        public string Label;

        /// <summary>Joins it to its lift and the stop it calls the lift to.</summary>
        public void Configure(SwingApartmentLift lift, int stop) { _lift = lift; _stop = stop; }

        /// <summary>Sets how far it can be reached, in feet.</summary>
        public void SetReachFt(float ft) { _reach = ft * SwingApartment.Ft / U; }

        void OnEnable() { if (!_all.Contains(this)) _all.Add(this); SwingInteract.Register(this); }
        void OnDisable() { _all.Remove(this); SwingInteract.Unregister(this); }

        /// <summary>True when a lift button is within reach of p.</summary>
        public static bool AnyInReach(Vector3 p)
        {
            foreach (var b in _all)
                if (b != null && b.isActiveAndEnabled && (b.transform.position - p).sqrMagnitude < b._reach * b._reach * 2f) return true;
            return false;
        }

        public bool CanInteract => isActiveAndEnabled && _lift != null;
        public Bounds InteractBounds => ISwingInteractable.BoundsOf(GetComponent<Renderer>(), transform);
        public float InteractReach => _reach;
        public Transform InteractRoot => transform;
        public string InteractVerb => string.IsNullOrEmpty(Label) ? "CALL THE LIFT" : Label;
        public void InteractRenderers(List<Renderer> into) => SwingInteract.RenderersUnder(transform, into);

        /// <summary>Sends the lift to this button's stop.</summary>
        public void Interact() => _lift.Call(_stop);
    }
}
