using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>A car's loose parts: its lamps and beams, which go out when it is wrecked.</summary>
    public static class SwingCarParts
    {
        static readonly HashSet<Transform> _out = new HashSet<Transform>();

        /// <summary>Puts out the wrecked car's headlight beams.</summary>
        public static void BeamsOut(SwingTraffic.Car car)
        {
            if (car == null || car.root == null || _out.Contains(car.root)) return;
            // Cars whose objects are gone are dropped before another is kept.
            _out.RemoveWhere(t => t == null);
            _out.Add(car.root);
            foreach (Renderer r in car.root.GetComponentsInChildren<Renderer>(true))
            {
                string n = r.name;
                if (n == "Headlamp" || n == "HeadBar" || n == "headlamp") r.enabled = false;
            }
            foreach (Light l in car.root.GetComponentsInChildren<Light>(true)) l.enabled = false;
        }
    }
}
