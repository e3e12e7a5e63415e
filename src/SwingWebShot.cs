using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The pool of web shots in flight: strands fired from his wrists at a target.
    /// </summary>
    public sealed class SwingWebShot : MonoBehaviour
    {
        /// <summary>The pool, or null before there is one.</summary>
        public static SwingWebShot Instance { get; private set; }

        /// <summary>Fires a strand from from to to, meeting normal; stuck when it holds there; burst
        /// when it is one of a spread.</summary>
        public void Spawn(Vector3 from, Vector3 to, Vector3 normal, bool stuck, bool burst)
            => throw new System.NotImplementedException("gap");

        void Awake() { Instance = this; }
        void OnDestroy() { if (Instance == this) Instance = null; }
    }
}
