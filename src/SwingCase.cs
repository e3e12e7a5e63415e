using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>The jewel case in the dam's chamber, staged for the signal's scene.</summary>
    public sealed class SwingCase : MonoBehaviour
    {
        /// <summary>The case standing now, or null.</summary>
        public static SwingCase It { get; private set; }

        /// <summary>Stands a case at at, facing yaw (degrees); returns it.</summary>
        public static SwingCase Make(Vector3 at, float yaw) => throw new System.NotImplementedException("gap");

        /// <summary>Takes the case away.</summary>
        public static void Strike()
        {
            if (It != null) Destroy(It.gameObject);
            It = null;
        }

        /// <summary>Opens the lid to a fraction, 0 shut.</summary>
        public void Open(float amount) => throw new System.NotImplementedException("gap");

        /// <summary>Lets it go to physics, or holds it.</summary>
        public void Let(bool loose) => throw new System.NotImplementedException("gap");

        /// <summary>Frees it from its stand, at at facing yaw.</summary>
        public void Free(Vector3 at, float yaw) => throw new System.NotImplementedException("gap");

        /// <summary>Glides it along the points over the seconds.</summary>
        public void Glide(List<Vector3> path, float seconds) => throw new System.NotImplementedException("gap");

        void OnDestroy() { if (It == this) It = null; }
    }
}
