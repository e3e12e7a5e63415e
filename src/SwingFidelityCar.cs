using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The detailed car body that a traffic shell wears up close: its cockpit, the figures seated
    /// in it, its doors, its wheels' animation and the van's driver and lamps.
    /// </summary>
    public static class SwingFidelityCar
    {
        /// <summary>Builds the detailed body on the car's shell.</summary>
        public static void Build(SwingTraffic.Car car) => throw new System.NotImplementedException("gap");

        /// <summary>Turns the wheels and sways the body: steer, speed, lean and the frame's time.</summary>
        public static void Animate(SwingTraffic.Car car, float steer, float speed, float lean, float dt) => throw new System.NotImplementedException("gap");

        /// <summary>The seated driver's figure, or null.</summary>
        public static Transform SeatedDriverTransform(SwingTraffic.Car car) => throw new System.NotImplementedException("gap");

        /// <summary>The seated passenger's figure, or null.</summary>
        public static Transform SeatedPassengerTransform(SwingTraffic.Car car) => throw new System.NotImplementedException("gap");

        /// <summary>Makes sure the car has a passenger seat with a figure; false when it can't have one.</summary>
        public static bool EnsurePassenger(SwingTraffic.Car car) => throw new System.NotImplementedException("gap");

        public static void SetCockpitVisible(SwingTraffic.Car car, bool on) => throw new System.NotImplementedException("gap");
        public static void SetSeatedDriverVisible(SwingTraffic.Car car, bool on) => throw new System.NotImplementedException("gap");
        public static void SetSeatedPassengerVisible(SwingTraffic.Car car, bool on) => throw new System.NotImplementedException("gap");

        /// <summary>Dresses the car for the camera: the whole body from outside, the cockpit from the seat.</summary>
        public static void SetCameraDressing(SwingTraffic.Car car, bool thirdPerson) => throw new System.NotImplementedException("gap");

        /// <summary>The hinge of the front door on a side (-1 left, 1 right), or null.</summary>
        public static Transform FrontDoorHinge(SwingTraffic.Car car, int side) => throw new System.NotImplementedException("gap");

        /// <summary>A point by the driver's head in the car's local space, scaled to the kind from source offsets.</summary>
        public static Vector3 DriverPointLocal(SwingTraffic.Kind kind, float x, float y, float z) => throw new System.NotImplementedException("gap");

        /// <summary>The van's driver figure, shown or hidden, from outside or the seat.</summary>
        public static void VanDriver(SwingVan van, bool on, bool thirdPerson) => throw new System.NotImplementedException("gap");

        /// <summary>The van's lamps on or off.</summary>
        public static void VanLights(SwingVan van, bool on) => throw new System.NotImplementedException("gap");

        /// <summary>Lends a replay ghost the car meshes it shows; lent receives them.</summary>
        public static void Share(GameObject ghost, List<Mesh> lent) => throw new System.NotImplementedException("gap");

        /// <summary>Takes back meshes lent to a ghost.</summary>
        public static void Unshare(List<Mesh> lent) { if (lent != null && lent.Count > 0) throw new System.NotImplementedException("gap"); }
    }
}
