using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>A lift car of the apartment tower, moving between its stops.</summary>
    public sealed class SwingApartmentLift : MonoBehaviour
    {
        /// <summary>The car's own light, lit while it is in use.</summary>
        public Light interior;

        Vector3 _rootSrc;
        Vector2 _shaft;
        float _w, _d;
        float[] _stops;

        /// <summary>Sets the shaft: the tower's root and the shaft's centre (source units), the car's width and depth, and each stop's height.</summary>
        public void ConfigureStops(Vector3 rootSrc, Vector2 shaft, float w, float d, float[] stops)
        {
            _rootSrc = rootSrc; _shaft = shaft; _w = w; _d = d; _stops = stops;
        }
    }
}
