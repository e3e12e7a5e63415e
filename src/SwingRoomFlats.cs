using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Runs the tower's other flats: the rooms behind the doors he passes.
    /// </summary>
    public sealed class SwingRoomFlats : MonoBehaviour
    {
        /// <summary>Sets it up with the tower's lights.</summary>
        public void Configure(SwingApartmentLights lights) => throw new System.NotImplementedException("gap");

        /// <summary>Adds a flat: its rooms, its door (metres), and the renderers it shows.</summary>
        public void Add(HashSet<int> rooms, Vector3 door, List<Renderer> renderers) => throw new System.NotImplementedException("gap");
    }
}
