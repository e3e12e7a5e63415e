using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>A web line let go while still in flight: it flies on by itself to where it was aimed.</summary>
    public sealed class SwingFreeWebShot : MonoBehaviour
    {
        /// <summary>The one free-shot flyer, or null.</summary>
        public static SwingFreeWebShot Instance { get; private set; }

        /// <summary>How fast the line's tip flies, in metres a second, and the line's width.</summary>
        public float shotSpeed;
        public float lineWidth;

        void Awake() { Instance = this; }
        void OnDestroy() { if (Instance == this) Instance = null; }

        /// <summary>Sends a free line from tip toward target; it already has the length out, and lands on a surface of that normal.</summary>
        public void Spawn(Vector3 tip, Vector3 target, float length, Vector3 normal) => throw new System.NotImplementedException("gap");
    }
}
