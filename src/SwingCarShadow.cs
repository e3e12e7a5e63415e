using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>The soft shadow quad under each car.</summary>
    public static class SwingCarShadow
    {
        /// <summary>Puts a shadow of the car's width and length (source units) under root; returns it.</summary>
        public static MeshRenderer Attach(Transform root, float w, float l) => throw new System.NotImplementedException("gap");

        /// <summary>Lays the car's shadow on the ground under pos.</summary>
        public static void Hug(SwingTraffic.Car car, Vector3 pos) => throw new System.NotImplementedException("gap");

        /// <summary>Sets the car's shadow flat under it where it stands.</summary>
        public static void Settle(SwingTraffic.Car car) => throw new System.NotImplementedException("gap");
    }
}
