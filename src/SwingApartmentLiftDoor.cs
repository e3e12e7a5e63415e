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
        Vector3 _leftShut, _rightShut, _apart;

        /// <summary>Landing doors at floorY (source units) that open when the lift stands there.</summary>
        public void Configure(SwingApartmentLift lift, float floorY, Transform left, Transform right, float leafW)
        {
            _lift = lift; _floorY = floorY; _left = left; _right = right; _leafW = leafW; _onCar = false;
            Remember();
        }

        /// <summary>The car's own doors, riding with it.</summary>
        public void ConfigureCarDoor(SwingApartmentLift lift, Transform left, Transform right, float leafW)
        {
            _lift = lift; _left = left; _right = right; _leafW = leafW; _onCar = true;
            Remember();
        }

        /// <summary>Keeps the leaves' shut places and the way they part (from the left leaf to the right, in their parent's frame).</summary>
        void Remember()
        {
            _leftShut = _left.localPosition;
            _rightShut = _right.localPosition;
            _apart = (_rightShut - _leftShut).normalized;
        }

        /// <summary>The leaves slide apart as the lift opens them, each nearly its own width.</summary>
        void Update()
        {
            if (_lift == null || _left == null || _right == null) return;
            float open = _onCar ? _lift.Open : _lift.OpenAt(_floorY);
            Vector3 slide = _apart * (_leafW * 0.9f * open / 6.76f);
            _left.localPosition = _leftShut - slide;
            _right.localPosition = _rightShut + slide;
        }
    }
}
