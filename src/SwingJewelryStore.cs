using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>The jewelry store, whose inside is a place of its own.</summary>
    public static class SwingJewelryStore
    {
        /// <summary>True once the store is built in this city.</summary>
        static bool _built;

        /// <summary>True when p (metres) is inside the store.</summary>
        public static bool Holds(Vector3 p)
        {
            if (!_built) return false;
            throw new System.NotImplementedException("gap");
        }
    }
}
