using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>A pair of sliding lift door leaves, on a landing or on the car itself.</summary>
    public sealed class SwingApartmentLiftDoor : MonoBehaviour
    {
        SwingApartmentLift _lift;
        Transform _left, _right;
        float _leafW, _floorY;
        bool _onCar;

        /// <summary>Landing doors at floorY (source units) that open when the lift stands there.</summary>
        public void Configure(SwingApartmentLift lift, float floorY, Transform left, Transform right, float leafW)
        {
            _lift = lift; _floorY = floorY; _left = left; _right = right; _leafW = leafW; _onCar = false;
        }

        /// <summary>The car's own doors, riding with it.</summary>
        public void ConfigureCarDoor(SwingApartmentLift lift, Transform left, Transform right, float leafW)
        {
            _lift = lift; _left = left; _right = right; _leafW = leafW; _onCar = true;
        }
    }
}
