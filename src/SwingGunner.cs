using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The GUNNER set on the player's object: the gun in his hands, its rounds, the scope, the
    /// gun wheel and the rounds it fires.
    /// </summary>
    public sealed class SwingGunner : MonoBehaviour
    {
        /// <summary>A gun.</summary>
        public enum Weapon { Pistol, Rifle, Shotgun, Sniper }

        /// <summary>How he holds the gun, 1 or 2 (game.gun hold = 2).</summary>
        public static int Hold = 2;
        /// <summary>True while the gun wheel is up on screen.</summary>
        public static bool WheelUp { get; private set; }

        /// <summary>The camera he aims through.</summary>
        public Camera aimCamera;

        public Weapon Current { get; private set; }
        /// <summary>Rounds left in the gun.</summary>
        public int CurrentAmmo { get; private set; }
        /// <summary>Rounds fired since he got the set, counting on.</summary>
        public int ShotCount { get; private set; }
        public bool Reloading { get; private set; }
        public bool IsSwapping { get; private set; }
        public bool IsSniper => Current == Weapon.Sniper;
        /// <summary>True while he looks through the scope.</summary>
        public bool Scoped { get; private set; }
        /// <summary>True while the view is his own eyes over the gun.</summary>
        public bool FirstPersonActive { get; private set; }
        /// <summary>True while his own gun wheel is open.</summary>
        public bool WheelOpen { get; private set; }
        /// <summary>How far he has the gun up to aim, 0 to 1.</summary>
        public float AimBlend { get; private set; }
        /// <summary>The spread of the next round, in degrees.</summary>
        public float SpreadNow { get; private set; }

        /// <summary>Leaves the scope.</summary>
        public void LeaveScope() { if (Scoped) throw new System.NotImplementedException("gap"); }

        /// <summary>For a mission: puts the gun in his hands with the rounds (0 for a full gun).</summary>
        public void MissionWeapon(Weapon w, int rounds) => throw new System.NotImplementedException("gap");

        /// <summary>For a mission: sets the gun's rounds.</summary>
        public void MissionRounds(Weapon w, int rounds) => throw new System.NotImplementedException("gap");

        /// <summary>Opens the gun wheel to show him where the gun is.</summary>
        public void WheelDemo(Weapon w) => throw new System.NotImplementedException("gap");

        /// <summary>Points the gun wheel's hint at a gun for the seconds.</summary>
        public static void WheelPoint(Weapon w, float seconds) => throw new System.NotImplementedException("gap");

        /// <summary>The guns' places on his body, for a recording.</summary>
        public float[] TakeGuns(Transform rig) => throw new System.NotImplementedException("gap");

        /// <summary>True when c is a car's hull box that rounds pass (the cab above its sill).</summary>
        public static bool CarBox(Collider c)
        {
            // The hull box sits on a car's root: a traffic car's or a police cruiser's shell.
            if (!(c is BoxCollider)) return false;
            Transform t = c.transform;
            Vector3 p = t.position * SourcePerMetre;
            var car = SwingTraffic.CarNear(p.x, p.z, 1f);
            if (car != null && car.root == t) return true;
            var shell = SwingCopCars.ShellNear(p.x, p.z, 1f);
            return shell != null && shell.root == t;
        }

        /// <summary>Source units a metre.</summary>
        const float SourcePerMetre = 6.76f;
        /// <summary>How many marks rounds leave in the world before the oldest is reused.</summary>
        const int MarkCount = 64;
        static readonly Transform[] _marks = new Transform[MarkCount];
        static int _nextMark;
        static Material _markMat;

        /// <summary>A round stops in the world at hit: the mark, the dust and the sound.</summary>
        public static void RoundStops(RaycastHit hit, Vector3 dir, float hole, bool heard, bool his, Weapon weapon)
        {
            if (heard) SwingSfx.BulletImpact(hit);
            // A loose body takes a knock along the round.
            var rb = hit.collider != null ? hit.collider.attachedRigidbody : null;
            if (rb != null && !rb.isKinematic) rb.AddForceAtPosition(dir.normalized * (weapon == Weapon.Sniper ? 6f : 2f), hit.point, ForceMode.Impulse);
            // The mark: a dark chip flat on the face it struck, its size the round's hole.
            if (_markMat == null) _markMat = new Material(Shader.Find("Unlit/Color")) { name = "BulletMark", color = new Color(0.06f, 0.06f, 0.06f) };
            Transform m = _marks[_nextMark];
            if (m == null)
            {
                m = SwingPrimitives.Create(null, "BulletMark", PrimitiveType.Quad, _markMat);
                Object.DontDestroyOnLoad(m.gameObject);
                _marks[_nextMark] = m;
            }
            _nextMark = (_nextMark + 1) % MarkCount;
            Vector3 n = hit.normal.sqrMagnitude > 1e-6f ? hit.normal.normalized : -dir.normalized;
            m.position = hit.point + n * 0.005f;
            m.rotation = Quaternion.LookRotation(-n);
            m.localScale = Vector3.one * 0.05f * hole;
            if (hit.collider != null) m.SetParent(hit.collider.transform, true);
        }
    }
}
