using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The world session: the start of the game. Unity would build the world from a scene; here it is
    /// built in code, once, after the scene would have loaded. It creates what the scene held (the
    /// main camera first), and each part of the world joins it as it comes into the build.
    /// </summary>
    public sealed class SwingWorldSession : MonoBehaviour
    {
        static SwingWorldSession _instance;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Boot()
        {
            if (_instance) return;
            var go = new GameObject("~SwingWorldSession");
            DontDestroyOnLoad(go);
            _instance = go.AddComponent<SwingWorldSession>();
            Debug.Log("[SWING] world session started");
        }

        void Awake()
        {
            var world = new GameObject("World");
            world.AddComponent<SwingTimeOfDay>();
            world.AddComponent<SwingWeather>();
            world.AddComponent<SwingSignage>();
            world.AddComponent<SwingCityGenerator>();
            var cam = new GameObject("Main Camera") { tag = "MainCamera" };
            cam.AddComponent<Camera>();
            cam.AddComponent<SwingDeferredFog>();
            cam.AddComponent<SwingPostFX>();
            cam.AddComponent<AudioListener>();
            cam.AddComponent<SwingMasterLimiter>();
            cam.AddComponent<SwingCameraRig>();
            CreatePlayer();
            // The street traffic at the source's fleet size with the work trucks among it, the free
            // bodies of cars knocked out of it, him at the wheel, and the police cruisers.
            var traffic = new GameObject("Traffic");
            var cars = traffic.AddComponent<SwingTraffic>();
            cars.carCount = SwingTraffic.SourceCarCount;
            SwingWorkTrucks.Spawn(cars);
            traffic.AddComponent<SwingLooseCars>();
            traffic.AddComponent<SwingDriver>();
            traffic.AddComponent<SwingCopCars>();
            // The fights: the director keeps the city's crooks and police, the rounds fly from their guns.
            var fights = new GameObject("Fights");
            fights.AddComponent<SwingOpponentDirector>();
            fights.AddComponent<SwingBullets>();
            fights.AddComponent<SwingRival>();
            fights.AddComponent<SwingBystanders>();
            // The gun range on its own slab off the east quay, running out over the water, and its
            // lesson and shoot house.
            SwingGunRange.Build(new Vector3(SwingTraffic.CityHalfX / 6.76f + 12f, 0f, 0f), 90f);
            new GameObject("RangeMission").AddComponent<SwingRangeMission>();
            // The dam on its island off the west quay, its bridge running out west from the quay's
            // middle.
            SwingDam.Build(new Vector3(-(SwingTraffic.CityHalfX + SwingOcean.Quay) / 6.76f, 0f, 0f), 270f);
            new GameObject("SwingHomeScreen").AddComponent<SwingHomeScreen>();
        }

        /// <summary>The player's object as the scene held it: his body (a capsule the motor moves and
        /// gravity it applies itself), the child his body turns with, and the components that the
        /// files look up on him.</summary>
        static GameObject CreatePlayer()
        {
            // Built inactive and woken whole, as a scene's objects are, so each component's Awake
            // finds the others.
            var player = new GameObject("Player");
            player.SetActive(false);
            // On the Ignore Raycast layer, which the motor's and the webs' masks leave out, so his
            // own capsule never catches his aim or his feet.
            player.layer = 2;
            var rb = player.AddComponent<Rigidbody>();
            rb.useGravity = false;
            rb.interpolation = RigidbodyInterpolation.Interpolate;
            rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            var capsule = player.AddComponent<CapsuleCollider>();
            capsule.radius = 0.35f;
            capsule.height = 1.8f;
            capsule.center = new Vector3(0f, 0.9f, 0f);
            // The motor sets his speed itself: a frictionless skin keeps contacts from dragging it
            // (landing at a run, or pressed to a wall in the air).
            capsule.sharedMaterial = new PhysicsMaterial("Hero") { dynamicFriction = 0f, staticFriction = 0f, frictionCombine = PhysicsMaterialCombine.Minimum };
            var body = new GameObject("Body");
            body.transform.SetParent(player.transform, false);
            player.AddComponent<SwingInput>();
            player.AddComponent<SwingPlayerMotor>().facingRoot = body.transform;
            player.AddComponent<SwingAirTricks>();
            player.AddComponent<SwingPlayerCombatState>();
            player.AddComponent<SwingCombat>();
            player.AddComponent<SwingWebSystem>();
            player.AddComponent<SwingWebThrow>();
            player.AddComponent<SwingWebStrike>();
            player.AddComponent<SwingLockOn>();
            player.AddComponent<SwingElectricArc>();
            player.AddComponent<SwingFirePower>();
            player.AddComponent<SwingGunner>();
            player.AddComponent<SwingPlayerDamage>();
            player.AddComponent<SwingCover>();
            player.SetActive(true);
            // The web effects: the burst and the mark where a line catches, strands in flight and
            // lines let go mid-flight.
            var webFx = new GameObject("WebFX");
            webFx.AddComponent<SwingWebBurst>();
            webFx.AddComponent<SwingWebMark>();
            webFx.AddComponent<SwingWebShot>();
            webFx.AddComponent<SwingFreeWebShot>();
            // The ability wheel (TAB or LB) and the crosshair over the aim.
            new GameObject("AbilityWheel").AddComponent<SwingAbilityWheel>();
            new GameObject("Reticle").AddComponent<SwingReticle>();
            return player;
        }

        // The seed of the city the game started in; 0 until a room's city replaces it.
        int _launchSeed;

        /// <summary>Builds the city a room's code names, so every player in the room has the same one.</summary>
        public void ApplyRoomCode(string code)
        {
            var city = SwingCityGenerator.Instance;
            if (city == null) return;
            // FNV-1a over the code's one form: the same code gives the same seed on every machine.
            uint hash = 2166136261u;
            foreach (char ch in SwingNet.NormalRoom(code)) hash = unchecked((hash ^ ch) * 16777619u);
            int seed = (int)(hash & 0x7fffffffu) | 1;
            if (_launchSeed == 0) _launchSeed = city.seed;
            if (city.seed == seed) return;
            Debug.Log("[SWING] world · the city of room " + SwingNet.NormalRoom(code) + ", seed " + seed);
            city.Build(seed);
        }

        /// <summary>Puts back the city the game started in, after a room's.</summary>
        public void RestoreLaunchCity()
        {
            SwingTestEnvironment.PutAway();
            var city = SwingCityGenerator.Instance;
            if (city == null || _launchSeed == 0) return;
            int seed = _launchSeed;
            _launchSeed = 0;
            if (city.seed == seed) return;
            Debug.Log("[SWING] world · back to the city the game started in, seed " + seed);
            city.Build(seed);
        }
    }
}
