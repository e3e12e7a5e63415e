// Stand-in for the Unity engine (headless): Rigidbody and the small types around it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    public enum CollisionDetectionMode { Discrete = 0, Continuous = 1, ContinuousDynamic = 2, ContinuousSpeculative = 3 }
    public enum RigidbodyInterpolation { None = 0, Interpolate = 1, Extrapolate = 2 }

    /// <summary>A joint between bodies. Nothing here drives one; the game only finds and removes them.</summary>
    public class Joint : Component { }

    public class Rigidbody : Component
    {
        internal static readonly List<Rigidbody> All = new List<Rigidbody>();

        Vector3 _v, _w;
        bool _kinematic;
        float _mass = 1f;
        internal Vector3 accel, dv, angAccel, dw;    // gathered forces until the next step
        internal bool asleep;
        internal float still;                        // seconds spent below the sleep threshold
        internal bool hasMove, hasTurn;
        internal Vector3 movePos;
        internal Quaternion moveRot;

        public Vector3 position { get => transform.position; set { transform.position = value; Placed(); } }
        public Quaternion rotation { get => transform.rotation; set { transform.rotation = value; Placed(); } }

        /// <summary>Placed through the body: queries see its colliders there at once.</summary>
        void Placed()
        {
            WakeUp();
            var cols = new List<Collider>();
            Colliders(cols);
            Broad.fresh.AddRange(cols);
        }
        public Vector3 linearVelocity
        {
            get => _v;
            set { _v = value; if (value.sqrMagnitude > 0f) WakeUp(); }
        }
        public Vector3 angularVelocity
        {
            get => _w;
            set { _w = value; if (value.sqrMagnitude > 0f) WakeUp(); }
        }
        public bool isKinematic
        {
            get => _kinematic;
            // A body let go of drops the target it was being moved to, as the engine does.
            set { if (_kinematic == value) return; _kinematic = value; if (!value) hasMove = hasTurn = false; WakeUp(); }
        }
        public bool useGravity { get; set; } = true;
        public float mass { get => _mass; set => _mass = Math.Max(1e-7f, value); }
        public bool detectCollisions { get; set; } = true;
        public float sleepThreshold { get; set; } = 0.005f;
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }

        public bool IsSleeping() => asleep;
        public void WakeUp() { asleep = false; still = 0f; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (_kinematic) return;
            switch (mode)
            {
                case ForceMode.Force: accel += force / _mass; break;
                case ForceMode.Acceleration: accel += force; break;
                case ForceMode.Impulse: dv += force / _mass; break;
                default: dv += force; break;
            }
            WakeUp();
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            if (_kinematic) return;
            AddForce(force, mode);
            // The turn it gives: the lever arm from the centre of the body's shapes, over a
            // box-like moment of inertia.
            Extent(out var centre, out var half);
            float inertia = Math.Max(1e-4f, half.sqrMagnitude * 2f / 9f);
            var torque = Vector3.Cross(position - centre, force) / inertia;
            switch (mode)
            {
                case ForceMode.Force: angAccel += torque / _mass; break;
                case ForceMode.Acceleration: angAccel += torque; break;
                case ForceMode.Impulse: dw += torque / _mass; break;
                default: dw += torque; break;
            }
        }

        /// <summary>Takes the body to the position at the next physics step.</summary>
        public void MovePosition(Vector3 position) { hasMove = true; movePos = position; WakeUp(); }
        public void MoveRotation(Quaternion rot) { hasTurn = true; moveRot = rot; WakeUp(); }

        internal override void EngineAdded()
        {
            asleep = false; still = 0f; hasMove = hasTurn = false;
            if (!All.Contains(this)) All.Add(this);
        }

        internal override void EngineRemoved()
        {
            All.Remove(this);
            WakeAll();
        }

        /// <summary>Something a body may rest on went away: every body looks again.</summary>
        internal static void WakeAll() { foreach (var b in All) if (b.asleep) b.WakeUp(); }

        /// <summary>This body's own colliders: on its object and below, short of another body.</summary>
        internal void Colliders(List<Collider> into)
        {
            into.Clear();
            foreach (var c in gameObject.GetComponentsInChildren<Collider>())
                if (c.live && ReferenceEquals(c.attachedRigidbody, this)) into.Add(c);
        }

        /// <summary>The centre and half size of the bounds of the body's colliders.</summary>
        internal void Extent(out Vector3 centre, out Vector3 half)
        {
            var cols = new List<Collider>();
            Colliders(cols);
            bool any = false;
            Vector3 mn = Vector3.zero, mx = Vector3.zero;
            foreach (var c in cols)
            {
                var s = c.Current();
                if (!s.ok) continue;
                if (!any) { mn = s.min; mx = s.max; any = true; }
                else { mn = Vector3.Min(mn, s.min); mx = Vector3.Max(mx, s.max); }
            }
            if (!any) { centre = transform.position; half = new Vector3(0.5f, 0.5f, 0.5f); return; }
            centre = (mn + mx) * 0.5f; half = (mx - mn) * 0.5f;
        }

        internal void SetVelocities(Vector3 v, Vector3 w) { _v = v; _w = w; }
    }

    public struct ContactPoint
    {
        internal Vector3 m_Point, m_Normal;
        internal Collider m_This;
        public Vector3 point => m_Point;
        /// <summary>Points away from the other collider, toward this one.</summary>
        public Vector3 normal => m_Normal;
        public Collider thisCollider => m_This;
    }

    /// <summary>What OnCollisionEnter/Stay/Exit receive, seen from the object that gets it.</summary>
    public class Collision
    {
        internal Collider other;
        internal ContactPoint[] contacts = Array.Empty<ContactPoint>();
        internal Vector3 m_Relative;

        /// <summary>The other object's motion relative to this one's.</summary>
        public Vector3 relativeVelocity => m_Relative;
        public Rigidbody rigidbody => (object)other != null ? other.attachedRigidbody : null;
        public int contactCount => contacts.Length;
        public ContactPoint GetContact(int index) => contacts[index];
    }
}
