using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>What a wound shows inside a body part at one replay frame.</summary>
    public sealed class SwingAnatomyFrame
    {
        /// <summary>Writes this frame's insides onto the part's property block.</summary>
        public void Set(MaterialPropertyBlock block, Transform part) => throw new System.NotImplementedException("gap");
    }
}
