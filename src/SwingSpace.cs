using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Space over the city: the ship 4,200 m up, low gravity on the way and none at the top. The
    /// ship is a plain deck (no art yet) over the middle of the city; this component, on it, reads
    /// his height each frame for how much gravity and air there are.
    /// </summary>
    public sealed class SwingSpace : MonoBehaviour
    {
        /// <summary>The ship's height over the city, metres.</summary>
        public const float ShipAltitude = 4200f;
        /// <summary>Where the pull and the air begin to thin, and where space begins, metres.</summary>
        const float ThinFrom = 600f, SpaceFrom = 3600f;
        /// <summary>The top of the sky, metres: nothing rises past it.</summary>
        public const float Ceiling = ShipAltitude + 600f;
        /// <summary>The deck's size, metres.</summary>
        static readonly Vector3 DeckSize = new Vector3(60f, 2f, 120f);

        static SwingSpace _ship;
        SwingPlayerMotor _motor;

        /// <summary>True while he is in space.</summary>
        public static bool InSpace { get; private set; }
        /// <summary>True while the space map is up.</summary>
        public static bool SpaceMap { get; private set; }
        /// <summary>True while space is on in this city.</summary>
        public static bool Active { get; private set; }
        /// <summary>True once he has found the ship.</summary>
        public static bool Discovered { get; private set; }
        /// <summary>The ship's hangar deck, in metres.</summary>
        public static Vector3 HangarDeck { get; private set; }
        /// <summary>How much of gravity pulls at his height, 1 on the ground.</summary>
        public static float GravityScale { get; private set; } = 1f;
        /// <summary>How much air there is at his height, 1 on the ground.</summary>
        public static float AirScale { get; private set; } = 1f;
        /// <summary>True while he can climb to space (stairs, fire escapes and the hall). Default
        /// from SwingSettingsDialed "world.climb to space".</summary>
        public static bool Climb = true;

        /// <summary>His vertical speed after the ceiling of the sky: at p, vy now, vy at the step's
        /// start, over dt.</summary>
        public static float CeilingVy(Vector3 p, float vy, float startVy, float dt)
        {
            if (!InSpace && GravityScale >= 1f) return vy;
            if (p.y < Ceiling) return vy;
            // Past the top of the sky he can't rise: what he had going up is taken, and he is
            // drawn back down by how far he overshot.
            return Mathf.Min(vy, Mathf.Min(startVy, 0f)) - (p.y - Ceiling) * dt;
        }

        /// <summary>Starts the game in space mode.</summary>
        public static void EnterSpaceMode()
        {
            BuildShip();
            Discovered = true;
            var motor = FindFirstObjectByType<SwingPlayerMotor>();
            if (!motor) return;
            // Onto the deck, standing, still.
            Vector3 spot = HangarDeck + Vector3.up * 1f;
            var body = motor.GetComponent<Rigidbody>();
            if (body) { body.position = spot; body.linearVelocity = Vector3.zero; }
            motor.transform.position = spot;
            Debug.Log("[SWING] space · on the ship's deck, " + ShipAltitude.ToString("0") + " m up");
        }

        /// <summary>Puts the ship over the city, once: space is on from then.</summary>
        static void BuildShip()
        {
            if (_ship) return;
            var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            go.name = "SpaceShip";
            go.transform.position = new Vector3(0f, ShipAltitude - DeckSize.y * 0.5f, 0f);
            go.transform.localScale = DeckSize;
            _ship = go.AddComponent<SwingSpace>();
            HangarDeck = new Vector3(0f, ShipAltitude, 0f);
            SwingSpaceShip.Zone = new Bounds(HangarDeck + Vector3.up * 10f, new Vector3(DeckSize.x, 20f, DeckSize.z));
            Active = true;
        }

        void Update()
        {
            if (!_motor) _motor = FindFirstObjectByType<SwingPlayerMotor>();
            if (!_motor) return;
            Vector3 p = _motor.transform.position;
            InSpace = p.y >= SpaceFrom;
            // Both thin smoothly from ThinFrom to none at the ship's height; the ship keeps its own.
            float thin = Mathf.SmoothStep(1f, 0f, Mathf.InverseLerp(ThinFrom, ShipAltitude, p.y));
            bool aboard = SwingSpaceShip.InZone(p);
            GravityScale = aboard ? 1f : thin;
            AirScale = aboard ? 1f : thin;
        }

        void OnDestroy()
        {
            if (_ship != this) return;
            _ship = null;
            Active = InSpace = false;
            GravityScale = AirScale = 1f;
        }
    }
}
