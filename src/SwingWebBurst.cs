using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The burst of web where a line catches.
    /// </summary>
    public sealed class SwingWebBurst : MonoBehaviour
    {
        /// <summary>The pool of bursts, or null before there is one.</summary>
        public static SwingWebBurst Instance { get; private set; }

        /// <summary>A burst at at, facing normal, of size.</summary>
        public void Spawn(Vector3 at, Vector3 normal, float size) => throw new System.NotImplementedException("gap");

        void Awake() { Instance = this; }
        void OnDestroy() { if (Instance == this) Instance = null; }
    }
}
