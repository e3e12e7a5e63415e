using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// A pop-up board on the shooting range: a hostile to hit or a friendly to spare.
    /// </summary>
    public sealed class SwingRangeTarget : MonoBehaviour
    {
        /// <summary>What the board shows.</summary>
        public enum Kind { Hostile, Friendly }

        static readonly List<SwingRangeTarget> _all = new List<SwingRangeTarget>();

        /// <summary>Every board in the world.</summary>
        public static IReadOnlyList<SwingRangeTarget> All => _all;

        /// <summary>What this board shows.</summary>
        public Kind kind;
        /// <summary>Called when a round strikes it: the board, the score, where, and with what.</summary>
        public System.Action<SwingRangeTarget, float, Vector3, SwingGunner.Weapon> Struck;

        /// <summary>True while it stands up, showing.</summary>
        public bool Up { get; private set; }
        /// <summary>True once it is hit, until it stands again.</summary>
        public bool Hit { get; private set; }
        /// <summary>Its middle, in the world.</summary>
        public Vector3 Centre => transform.position;
        /// <summary>True for a board the free practice raises near the lesson ring.</summary>
        public bool practice;
        /// <summary>When it last went up or down (Time.time).</summary>
        public float ChangedAt { get; private set; }

        /// <summary>Stands it up, unhit.</summary>
        public void Raise() { Up = true; Hit = false; ChangedAt = Time.time; Show(); }

        /// <summary>Lays it down.</summary>
        public void Lower() { Up = false; ChangedAt = Time.time; Show(); }

        /// <summary>A round strikes it at point: it goes down hit, and Struck hears how well, from 1
        /// in its middle to 0.5 at its rim.</summary>
        public void Strike(Vector3 point, SwingGunner.Weapon weapon)
        {
            var box = GetComponent<BoxCollider>();
            Vector3 l = transform.InverseTransformPoint(point), half = box != null ? box.size * 0.5f : Vector3.one;
            float score = Mathf.Round(100f * (1f - 0.5f * Mathf.Clamp01(new Vector2(l.x / half.x, l.y / half.y).magnitude))) / 100f;
            Lower();
            Hit = true;
            Debug.Log("[SWING] range · " + (kind == Kind.Hostile ? "red" : "blue") + " board hit, " + score.ToString("0.00"));
            Struck?.Invoke(this, score, point, weapon);
        }

        /// <summary>Down, it neither shows nor stops a round.</summary>
        void Show()
        {
            foreach (var r in GetComponentsInChildren<Renderer>(true)) r.enabled = Up;
            var c = GetComponent<Collider>();
            if (c != null) c.enabled = Up;
        }

        void OnEnable() { _all.Add(this); Show(); }
        void OnDisable() { _all.Remove(this); }
    }
}
