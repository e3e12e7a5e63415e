using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The van's body model.
    /// </summary>
    public static class SwingVanBody
    {
        /// <summary>The driver's eye in the body's model, source units (z counted backward).</summary>
        public static Vector3 DriverEye { get; } = new Vector3(-4.1f, 13.6f, -14.2f);
    }
}
