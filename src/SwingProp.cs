using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// A loose piece of furniture that blows and shoves knock about.
    /// </summary>
    public sealed class SwingProp : MonoBehaviour
    {
        static readonly List<SwingProp> _live = new List<SwingProp>();

        /// <summary>Every prop in the world now.</summary>
        public static IReadOnlyList<SwingProp> Live => _live;

        void OnEnable() { _live.Add(this); }
        void OnDisable() { _live.Remove(this); }
    }
}
