using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>A lift car of the apartment tower, moving between its stops.</summary>
    /// <remarks>
    /// Called to a stop, it shuts its doors, rides there at Speed, opens them and holds them open
    /// a while. The doors (SwingApartmentLiftDoor) read how open they are from it.
    /// </remarks>
    public sealed class SwingApartmentLift : MonoBehaviour
    {
        /// <summary>The car's own light, lit while it is in use.</summary>
        public Light interior;

        /// <summary>How fast the car rides, source units a second; how long the doors take and stay open, seconds.</summary>
        const float Speed = 40f, DoorSeconds = 1.2f, HoldSeconds = 5f;
        /// <summary>Source units a metre.</summary>
        const float U = 6.76f;

        Vector3 _rootSrc;
        Vector2 _shaft;
        float _w, _d;
        float[] _stops;
        int _at, _target = -1;
        float _y, _open, _hold;

        /// <summary>The stop the car is at or last passed.</summary>
        public int Stop => _at;
        /// <summary>True while the car rides between stops.</summary>
        public bool Moving => _target >= 0 && _open <= 0f;
        /// <summary>The car floor's height, source units in the tower's frame.</summary>
        public float CarY => _y;
        /// <summary>How open the doors are, 0 shut to 1 open.</summary>
        public float Open => _open;

        /// <summary>Sets the shaft: the tower's root and the shaft's centre (source units), the car's width and depth, and each stop's height.</summary>
        public void ConfigureStops(Vector3 rootSrc, Vector2 shaft, float w, float d, float[] stops)
        {
            _rootSrc = rootSrc; _shaft = shaft; _w = w; _d = d; _stops = stops;
            _at = 0;
            _y = stops.Length > 0 ? stops[0] : 0f;
        }

        /// <summary>Calls the car to stop: it opens there when it is already standing at it.</summary>
        public void Call(int stop)
        {
            if (_stops == null || stop < 0 || stop >= _stops.Length) return;
            if (stop == _at && _target < 0) { _hold = HoldSeconds; return; }
            _target = stop;
            Debug.Log($"[SWING] lift · called from stop {_at} to stop {stop}");
        }

        /// <summary>How open the landing doors at floorY (source units, the tower's frame) are.</summary>
        public float OpenAt(float floorY) => _target < 0 && Mathf.Abs(_y - floorY) < 0.5f ? _open : 0f;

        void Update()
        {
            if (_stops == null) return;
            float dt = Time.deltaTime;
            if (_target >= 0)
            {
                // Shut first, then ride.
                _open = Mathf.MoveTowards(_open, 0f, dt / DoorSeconds);
                if (_open <= 0f)
                {
                    _y = Mathf.MoveTowards(_y, _stops[_target], Speed * dt);
                    if (Mathf.Abs(_y - _stops[_target]) < 0.001f)
                    {
                        _at = _target;
                        _target = -1;
                        _hold = HoldSeconds;
                        Debug.Log($"[SWING] lift · arrived at stop {_at}");
                    }
                }
            }
            else
            {
                _hold -= dt;
                _open = Mathf.MoveTowards(_open, _hold > 0f ? 1f : 0f, dt / DoorSeconds);
            }
            var p = transform.localPosition;
            transform.localPosition = new Vector3(p.x, _y / U, p.z);
            if (interior != null) interior.enabled = _target >= 0 || _open > 0f;
        }
    }
}
