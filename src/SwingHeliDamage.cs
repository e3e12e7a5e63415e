using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>A helicopter's damage: whether it is down or a wreck, and its rig.</summary>
    public sealed class SwingHeliDamage : MonoBehaviour
    {
        /// <summary>Who flies it.</summary>
        public sealed class FlightSeat
        {
            /// <summary>True once he has taken the stick from its pilot.</summary>
            public bool Taken;
        }

        /// <summary>The helicopter's rig: its flight, or null for one that only hangs there.</summary>
        public sealed class Rig
        {
            public FlightSeat Flight;
            /// <summary>The damage of the helicopter this rig belongs to.</summary>
            public SwingHeliDamage Damage;
        }

        /// <summary>Every helicopter that can be damaged.</summary>
        public static readonly List<SwingHeliDamage> All = new List<SwingHeliDamage>();

        public Rig rig;
        /// <summary>True once it has been brought down.</summary>
        public bool Down { get; private set; }
        /// <summary>True once it is a burnt-out wreck.</summary>
        public bool IsWreck { get; private set; }

        /// <summary>Brings it down.</summary>
        public void BringDown()
        {
            if (Down) return;
            Down = true;
            Debug.Log("[SWING] helicopter '" + name + "' down");
        }

        /// <summary>The helicopter c belongs to, or null.</summary>
        public static SwingHeliDamage Of(Collider c) => c != null ? c.GetComponentInParent<SwingHeliDamage>() : null;

        void OnEnable() { if (!All.Contains(this)) All.Add(this); }
        void OnDisable() { All.Remove(this); }
    }
}
