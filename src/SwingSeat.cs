using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Something he can sit on: a chair, a sofa's cushion. It faces one way, and he sits on its top.
    /// </summary>
    public sealed class SwingSeat : MonoBehaviour, ISwingInteractable
    {
        static readonly List<SwingSeat> _all = new List<SwingSeat>();

        /// <summary>Every seat in the world.</summary>
        public static IReadOnlyList<SwingSeat> All => _all;

        Vector3 _facing = Vector3.forward;

        /// <summary>The way a sitter faces, flat and of length 1.</summary>
        public Vector3 Facing => _facing;
        /// <summary>The way a sitter faces, in degrees about up.</summary>
        public float FacingYaw => Mathf.Atan2(_facing.x, _facing.z) * Mathf.Rad2Deg;
        /// <summary>The middle of its top, where he sits; set by Resolve.</summary>
        public Vector3 SitPoint { get; private set; }
        /// <summary>The height of its top; set by Resolve.</summary>
        public float SeatTopY { get; private set; }
        /// <summary>True when the seat moves and carries the sitter with it.</summary>
        public bool Rides { get; set; }

        /// <summary>Sets the way a sitter faces, given in its parent's frame (the tower's plan).</summary>
        public void Configure(Vector3 facing)
        {
            if (transform.parent != null) facing = transform.parent.TransformDirection(facing);
            facing.y = 0f;
            _facing = facing.sqrMagnitude > 1e-6f ? facing.normalized : Vector3.forward;
            Resolve();
        }

        /// <summary>Measures the seat where it stands now: its top and the point he sits on.</summary>
        public void Resolve()
        {
            Bounds b = InteractBounds;
            SeatTopY = b.max.y;
            SitPoint = new Vector3(b.center.x, b.max.y, b.center.z);
        }

        /// <summary>The nearest seat in front of p (along fwd) within reach of it, if any.</summary>
        public static bool TryFind(Vector3 p, Vector3 fwd, float reach, out SwingSeat seat)
        {
            seat = null;
            float best = reach * reach;
            foreach (SwingSeat s in _all)
            {
                if (!s.CanInteract) continue;
                Vector3 to = s.InteractBounds.ClosestPoint(p) - p;
                to.y = 0f;
                if (to.sqrMagnitude > best || Vector3.Dot(to, fwd) < 0f) continue;
                best = to.sqrMagnitude;
                seat = s;
            }
            return seat != null;
        }

        void OnEnable() { _all.Add(this); SwingInteract.Register(this); }
        void OnDisable() { _all.Remove(this); SwingInteract.Unregister(this); }

        public bool CanInteract => isActiveAndEnabled;
        public Bounds InteractBounds => ISwingInteractable.BoundsOf(GetComponent<Renderer>(), transform);
        public float InteractReach => 1.7f;
        public Transform InteractRoot => transform;
        public string InteractVerb => "SIT";
        public void InteractRenderers(List<Renderer> into) => SwingInteract.RenderersUnder(transform, into);

        /// <summary>Sits him down on it.</summary>
        public void Interact()
        {
            var motor = FindFirstObjectByType<SwingPlayerMotor>();
            if (motor) motor.SitDown(this);
        }
    }
}
