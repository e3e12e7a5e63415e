using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// A helicopter in the dam chapter: it hovers, shoots, can be taken and brought down, or escapes.
    /// </summary>
    public sealed class SwingStoryDamChopper : MonoBehaviour
    {
        /// <summary>What it means to do.</summary>
        public enum Plan { Hover, Escape }

        /// <summary>What it means to do now.</summary>
        public Plan plan;
        /// <summary>True while he can take it with his line.</summary>
        public bool takeable;
        /// <summary>True for a police helicopter, false for the villains'.</summary>
        public bool police;
        /// <summary>Its top speed.</summary>
        public float topSpeed;
        /// <summary>Its rig.</summary>
        public SwingHeliDamage.Rig Rig => throw new System.NotImplementedException("gap");
        /// <summary>Where it is.</summary>
        public Vector3 Position => transform.position;

        /// <summary>Flies off along away, out of the chapter.</summary>
        public void Escape(Vector3 away) => throw new System.NotImplementedException("gap");

        /// <summary>True once it is down.</summary>
        public bool Down { get; private set; }
        /// <summary>True once it is gone from the chapter.</summary>
        public bool Gone { get; private set; }
    }
}
