using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>Bullet holes on car bodies: finds where a round meets a car's skin and marks it.</summary>
    public sealed class SwingBulletMark : MonoBehaviour
    {
        static SwingBulletMark _instance;

        /// <summary>The one marker, made on first use.</summary>
        public static SwingBulletMark Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("SwingBulletMark");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<SwingBulletMark>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// True when a round from from along dir meets the car's skin within reach; at is where and
        /// normal the skin's normal there.
        /// </summary>
        public bool TryHitCar(SwingTraffic.Car car, Vector3 from, Vector3 dir, float reach, out Vector3 at, out Vector3 normal) => throw new System.NotImplementedException("gap");

        /// <summary>Leaves a hole of the given size at at, pushed in by depth.</summary>
        public void HitCar(SwingTraffic.Car car, Vector3 at, Vector3 dir, float depth, float hole) => throw new System.NotImplementedException("gap");

        /// <summary>Forgets the holes on the car with this root.</summary>
        public static void ClearFor(Transform root) { if (_instance != null && root != null) throw new System.NotImplementedException("gap"); }
    }
}
