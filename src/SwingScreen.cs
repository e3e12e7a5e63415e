using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// A TV set. All the sets show the one programme on air; each can be switched on or off.
    /// </summary>
    public sealed class SwingScreen : MonoBehaviour, ISwingInteractable
    {
        static readonly List<SwingScreen> _all = new List<SwingScreen>();

        /// <summary>The programme on air, by name ("news_storm" ...); empty when none is.</summary>
        public static string Programme { get; private set; } = "";

        bool _on;

        /// <summary>True while this set is on and showing the programme.</summary>
        public bool Broadcasting => _on && Programme.Length > 0;
        /// <summary>The middle of its screen.</summary>
        public Vector3 Centre => InteractBounds.center;

        /// <summary>Puts a programme on air on every set.</summary>
        public static void Air(string programme)
        {
            Programme = programme ?? "";
            Debug.Log("[SWING] tv · on air: " + (Programme.Length > 0 ? Programme : "nothing"));
        }

        /// <summary>Switches every set off and takes the programme off the air.</summary>
        public static void StandDownAll()
        {
            Programme = "";
            foreach (SwingScreen s in _all) s._on = false;
        }

        /// <summary>The nearest set to p within reach, or null.</summary>
        public static SwingScreen Nearest(Vector3 p, float reach)
        {
            SwingScreen best = null;
            float d = reach * reach;
            foreach (SwingScreen s in _all)
            {
                float e = (s.Centre - p).sqrMagnitude;
                if (e <= d) { d = e; best = s; }
            }
            return best;
        }

        /// <summary>True when a set is in reach in front of him at p, facing fwd.</summary>
        public static bool AnyInAim(Vector3 p, Vector3 fwd)
        {
            foreach (SwingScreen s in _all)
            {
                if (!s.CanInteract) continue;
                Vector3 to = s.Centre - p;
                to.y = 0f;
                float d = to.magnitude;
                // In reach and no more than 45 degrees off his facing.
                if (d <= s.InteractReach && (d < 0.01f || Vector3.Dot(to / d, fwd.normalized) > 0.7071f)) return true;
            }
            return false;
        }

        bool _lockOff;

        /// <summary>Switches it on, seen from from.</summary>
        public void SwitchOn(Vector3 from)
        {
            _on = true;
            Debug.Log($"[SWING] tv · '{name}' switched on from {Vector3.Distance(from, Centre):0.0} m · showing {(Programme.Length > 0 ? Programme : "nothing")}");
        }

        /// <summary>Keeps it from being switched off until the broadcast on it ends.</summary>
        public void LockOffForOneBroadcast() { _lockOff = true; }

        void OnEnable() { _all.Add(this); SwingInteract.Register(this); }
        void OnDisable() { _all.Remove(this); SwingInteract.Unregister(this); }

        public bool CanInteract => isActiveAndEnabled;
        public Bounds InteractBounds => ISwingInteractable.BoundsOf(GetComponent<Renderer>(), transform);
        public float InteractReach => 2.5f;
        public Transform InteractRoot => transform;
        public string InteractVerb => _on ? "TURN OFF" : "TURN ON";
        public void InteractRenderers(List<Renderer> into) => SwingInteract.RenderersUnder(transform, into);

        /// <summary>Switches it on or off.</summary>
        public void Interact()
        {
            // The lock holds only while the broadcast it was set for is still on air.
            if (_lockOff && Broadcasting) return;
            _lockOff = false;
            _on = !_on;
        }
    }
}
