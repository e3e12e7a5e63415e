using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The mark a line leaves where it caught, on the wall for a while after.
    /// </summary>
    public sealed class SwingWebMark : MonoBehaviour
    {
        /// <summary>The pool of marks, or null before there is one.</summary>
        public static SwingWebMark Instance { get; private set; }

        /// <summary>A mark at at, facing normal, of size.</summary>
        public void Spawn(Vector3 at, Vector3 normal, float size) => throw new System.NotImplementedException("gap");

        void Awake() { Instance = this; }
        void OnDestroy() { if (Instance == this) Instance = null; }
    }
}
