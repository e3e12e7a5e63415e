using UnityEngine;
using UnityEngine.InputSystem;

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
        public void LeaveScope()
        {
            if (!Scoped) return;
            Scoped = false;
            if (aimCamera != null) aimCamera.fieldOfView = _fovBefore;
        }

        /// <summary>For a mission: puts the gun in his hands with the rounds (0 for a full gun).</summary>
        public void MissionWeapon(Weapon w, int rounds)
        {
            LeaveScope();
            Current = w;
            IsSwapping = Reloading = false;
            MissionRounds(w, rounds);
        }

        /// <summary>For a mission: sets the gun's rounds.</summary>
        public void MissionRounds(Weapon w, int rounds)
        {
            int i = (int)w, mag = Magazine[i];
            // A full gun with the rounds to spare uncounted; otherwise the rounds fill the gun
            // first and the rest wait for the reloads.
            _loaded[i] = rounds > 0 ? Mathf.Min(mag, rounds) : mag;
            _spare[i] = rounds > 0 ? rounds - _loaded[i] : -1;
            if (w == Current) { CurrentAmmo = _loaded[i]; Reloading = false; }
        }

        /// <summary>Opens the gun wheel to show him where the gun is.</summary>
        public void WheelDemo(Weapon w)
        {
            _demoUntil = Time.unscaledTime + DemoSeconds;
            WheelPoint(w, DemoSeconds);
            Debug.Log("[SWING] gun wheel · shows the " + w.ToString().ToLowerInvariant());
        }

        /// <summary>Points the gun wheel's hint at a gun for the seconds.</summary>
        public static void WheelPoint(Weapon w, float seconds)
        {
            _hint = w;
            _hintUntil = Mathf.Max(_hintUntil, Time.unscaledTime + seconds);
        }

        /// <summary>The guns' places on his body, for a recording.</summary>
        public float[] TakeGuns(Transform rig)
        {
            // The gun in his hands: which gun, then its place in the rig's space; none while put away.
            if (_prop == null || _prop.root == null || !_prop.root.gameObject.activeInHierarchy || rig == null) return null;
            Vector3 p = rig.InverseTransformPoint(_prop.root.position);
            return new[] { (float)Current, p.x, p.y, p.z };
        }

        // ---- the gun ----------------------------------------------------------------------------

        /// <summary>Rounds a gun holds, seconds between rounds, seconds to reload, the spread from
        /// the hip and aimed (degrees), the balls a round throws and what a ball does to a man.</summary>
        static readonly int[] Magazine = { 12, 30, 6, 5 };
        static readonly float[] Interval = { 0.18f, 0.1f, 0.8f, 1.1f };
        static readonly float[] ReloadTime = { 1.2f, 1.8f, 2.2f, 2.4f };
        static readonly float[] HipSpread = { 2.5f, 3f, 6f, 4f };
        static readonly float[] AimSpread = { 0.4f, 0.6f, 4f, 0.05f };
        static readonly int[] Balls = { 1, 1, 6, 1 };
        static readonly float[] ManDamage = { 34f, 28f, 18f, 120f };
        /// <summary>How far a round carries, m.</summary>
        const float Reach = 300f;
        /// <summary>Seconds the wheel's demo stays up, and how far the mouse travels to light a gun (pixels).</summary>
        const float DemoSeconds = 1.6f, WheelDead = 40f;
        /// <summary>The scope's field of view, degrees.</summary>
        const float ScopeFov = 20f;
        /// <summary>Seconds a swap takes.</summary>
        const float SwapTime = 0.4f;

        readonly int[] _loaded = { 12, 30, 6, 5 };
        readonly int[] _spare = { -1, -1, -1, -1 };
        SwingInput _input;
        SwingLockOn _lock;
        SwingGunProp _prop;
        float _nextShot, _busyUntil, _bloom, _fovBefore = 60f, _demoUntil;
        bool _firePrev;
        Weapon _swapTo;
        Vector2 _wheelAim;
        int _offered = -1;
        static Weapon _hint;
        static float _hintUntil;
        static readonly RaycastHit[] _hits = new RaycastHit[32];

        /// <summary>A new run starts with no wheel up and no hint.</summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void Fresh() { WheelUp = false; _hintUntil = 0f; }

        void Awake()
        {
            _input = GetComponent<SwingInput>();
            _lock = GetComponent<SwingLockOn>();
            CurrentAmmo = _loaded[(int)Current];
        }

        void Start()
        {
            if (aimCamera == null) aimCamera = Camera.main;
            if (aimCamera != null) _fovBefore = aimCamera.fieldOfView;
            // The gun in his hands: a plain block at his right hand.
            var hand = GetComponent<SwingPlayerMotor>() is SwingPlayerMotor m && m.facingRoot != null ? m.facingRoot : transform;
            var mat = new Material(Shader.Find("Standard")) { name = "Gun", color = new Color(0.12f, 0.12f, 0.13f) };
            var gun = SwingPrimitives.Create(hand, "Gun", PrimitiveType.Cube, mat);
            gun.localScale = new Vector3(0.06f, 0.1f, 0.5f);
            _prop = new SwingGunProp { root = gun, muzzle = new Vector3(0f, 0f, 0.5f) };
            gun.gameObject.SetActive(false);
        }

        void Update()
        {
            float now = Time.time, dt = Time.deltaTime;
            bool his = SwingAbilityWheel.GunnerEnabled && _input != null && !_input.MenuOpen && !_input.SettingsOpen
                       && !SwingDriver.Active && !SwingPlayerDamage.Dead;
            if (_prop != null && _prop.root != null)
            {
                if (_prop.root.gameObject.activeSelf != his) _prop.root.gameObject.SetActive(his);
                // One hand at the hip, or both hands with it up at the shoulder.
                _prop.root.localPosition = Hold == 1 ? new Vector3(0.3f, 1.0f, 0.3f) : new Vector3(0.2f, 1.35f, 0.45f);
                _prop.flashT = Mathf.Max(0f, _prop.flashT - dt);
            }
            if (!his)
            {
                AimBlend = 0f;
                LeaveScope();
                WheelOpen = WheelUp = false;
                return;
            }
            if (IsSwapping && now >= _busyUntil) { IsSwapping = false; Current = _swapTo; CurrentAmmo = _loaded[(int)Current]; }
            if (Reloading && now >= _busyUntil) FinishReload();
            TickWheel();
            if (WheelOpen) { _firePrev = _input.WallRunRightHeld; return; }

            if (_input.WeaponSwapPressed && !IsSwapping) SwapTo(IsLong(Current) ? NextLong(Current) : Weapon.Rifle);
            if (_input.ReloadPressed) StartReload();

            bool aim = _input.WallRunLeftHeld;
            AimBlend = Mathf.MoveTowards(AimBlend, aim ? 1f : 0f, dt / 0.15f);
            // The sniper's scope: in and out on a tap of the right stick or a middle click.
            bool scope = _input.ViewTapPressed || Mouse.current != null && Mouse.current.middleButton.wasPressedThisFrame;
            if (!IsSniper || scope && Scoped) LeaveScope();
            else if (scope && aimCamera != null)
            {
                _fovBefore = aimCamera.fieldOfView;
                aimCamera.fieldOfView = ScopeFov;
                Scoped = true;
            }
            int i = (int)Current;
            _bloom = Mathf.MoveTowards(_bloom, 0f, dt * 6f);
            SpreadNow = Mathf.Lerp(HipSpread[i], Scoped ? AimSpread[i] * 0.5f : AimSpread[i], AimBlend) + _bloom + SwingCover.BlindSpreadDeg;

            bool fire = _input.WallRunRightHeld;
            // The rifle fires while held; the others once a pull.
            bool pull = Current == Weapon.Rifle ? fire : fire && !_firePrev;
            _firePrev = fire;
            // At cover he fires only once held on it, leaning out or blind.
            if (!pull || now < _nextShot || Reloading || IsSwapping || (SwingCover.Active && !SwingCover.Holding)) return;
            if (CurrentAmmo <= 0) return;
            Fire();
            _nextShot = now + Interval[i];
        }

        static bool IsLong(Weapon w) => w != Weapon.Pistol;
        static Weapon NextLong(Weapon w) => w == Weapon.Rifle ? Weapon.Shotgun : w == Weapon.Shotgun ? Weapon.Sniper : Weapon.Rifle;

        void SwapTo(Weapon w)
        {
            if (w == Current && !IsSwapping) return;
            LeaveScope();
            Reloading = false;
            _swapTo = w;
            IsSwapping = true;
            _busyUntil = Time.time + SwapTime;
            Debug.Log("[SWING] gunner · to the " + w.ToString().ToLowerInvariant());
        }

        void StartReload()
        {
            int i = (int)Current;
            if (Reloading || IsSwapping || CurrentAmmo >= Magazine[i] || _spare[i] == 0) return;
            Reloading = true;
            _busyUntil = Time.time + ReloadTime[i];
            SwingSfx.Reload(Current, transform.position);
        }

        void FinishReload()
        {
            int i = (int)Current;
            Reloading = false;
            int want = Magazine[i] - _loaded[i];
            if (_spare[i] >= 0) { want = Mathf.Min(want, _spare[i]); _spare[i] -= want; }
            _loaded[i] += want;
            CurrentAmmo = _loaded[i];
        }

        /// <summary>The gun wheel: up while the gun's hold (ALT, RB) is down; the mouse's travel or
        /// the stick lights a gun (pistol up, rifle right, shotgun down, sniper left) and letting go takes it.</summary>
        void TickWheel()
        {
            bool held = _input.PoseModifierHeld && !SwingAbilityWheel.Open;
            if (held)
            {
                if (!WheelOpen) { WheelOpen = true; _wheelAim = Vector2.zero; _offered = -1; }
                var pad = Gamepad.current;
                Vector2 stick = pad != null ? pad.rightStick.ReadValue() : Vector2.zero;
                if (stick.magnitude >= 0.45f) _wheelAim = stick / 0.45f;
                else if (Mouse.current != null)
                {
                    Vector2 d = Mouse.current.delta.ReadValue();
                    _wheelAim = Vector2.ClampMagnitude(_wheelAim + d / WheelDead, 1.5f);
                }
                if (_wheelAim.magnitude >= 1f)
                    _offered = Mathf.RoundToInt(Mathf.Repeat(Mathf.Atan2(_wheelAim.x, _wheelAim.y) * Mathf.Rad2Deg, 360f) / 90f) % 4;
            }
            else if (WheelOpen)
            {
                WheelOpen = false;
                if (_offered >= 0) SwapTo(WedgeGun[_offered]);
            }
            WheelUp = WheelOpen || Time.unscaledTime < _demoUntil;
        }

        /// <summary>The guns round the wheel, clockwise from straight up.</summary>
        static readonly Weapon[] WedgeGun = { Weapon.Pistol, Weapon.Rifle, Weapon.Shotgun, Weapon.Sniper };

        void OnGUI()
        {
            if (!WheelUp || Event.current.type != EventType.Repaint) return;
            float k = SwingUI.K, cx = Screen.width * 0.5f, cy = Screen.height * 0.5f, r = 170f * k;
            bool hinting = Time.unscaledTime < _hintUntil;
            for (int w = 0; w < 4; w++)
            {
                float a = w * 90f * Mathf.Deg2Rad;
                var box = new Rect(cx + Mathf.Sin(a) * r - 90f * k, cy - Mathf.Cos(a) * r - 20f * k, 180f * k, 40f * k);
                bool lit = WheelOpen ? _offered == w : hinting && WedgeGun[w] == _hint;
                SwingUI.Plate(box, lit ? 0.9f : 0.5f);
                SwingUI.Text(box, WedgeGun[w].ToString().ToUpperInvariant(), 22f, lit ? SwingUI.GoodC : SwingUI.Paper, TextAnchor.MiddleCenter, lit);
            }
        }

        /// <summary>One pull: the rounds leave along his aim (the lock's mark when he holds one, else
        /// the middle of the view), each spread about it, and strike what they meet first.</summary>
        void Fire()
        {
            int i = (int)Current;
            CurrentAmmo = --_loaded[i];
            ShotCount++;
            _bloom = Mathf.Min(_bloom + 0.25f, HipSpread[i]);
            if (_prop != null) _prop.flashT = 0.06f;
            Vector3 eye = transform.position + Vector3.up * 1.5f;
            Camera cam = aimCamera != null ? aimCamera : Camera.main;
            Vector3 origin, dir;
            Vector3? locked = _lock != null && _lock.HasTarget ? _lock.TargetChestSource : null;
            if (locked.HasValue) { origin = eye; dir = locked.Value / SourcePerMetre - eye; }
            else if (cam != null) { origin = cam.transform.position; dir = cam.transform.forward; }
            else { origin = eye; dir = transform.forward; }
            // Fired blind, the aim goes over the cover's top; the cover he holds is passed over.
            if (SwingCover.Blind > 0.3f) dir = SwingCover.BlindAimPoint(origin + dir.normalized * 20f) - origin;
            dir.Normalize();
            float skip = SwingCover.AimRaySkip(origin, dir);
            origin += dir * skip;
            SwingSfx.Shot(Current, eye);
            Debug.Log("[SWING] gunner · " + Current.ToString().ToLowerInvariant() + " round " + ShotCount + (locked.HasValue ? " at the lock" : "") + ", " + CurrentAmmo + " left");
            for (int b = 0; b < Balls[i]; b++)
                Round(origin, Quaternion.AngleAxis(Random.Range(0f, 360f), dir) * Quaternion.AngleAxis(Random.Range(0f, SpreadNow), Vector3.Cross(dir, Vector3.up).sqrMagnitude > 1e-6f ? Vector3.Cross(dir, Vector3.up) : Vector3.right) * dir);
        }

        /// <summary>A round from origin along dir: a board, a man or a passer-by in its way before the
        /// first solid, or the solid.</summary>
        void Round(Vector3 origin, Vector3 dir)
        {
            int n = Physics.RaycastNonAlloc(origin, dir, _hits, Reach, ~(1 << 2), QueryTriggerInteraction.Ignore);
            RaycastHit first = default;
            float far = Reach;
            for (int h = 0; h < n; h++)
            {
                var c = _hits[h].collider;
                if (_hits[h].distance >= far || c == null || c.transform.IsChildOf(transform) || CarBox(c)) continue;
                far = _hits[h].distance;
                first = _hits[h];
            }
            if (Body(origin, dir, far)) return;
            if (first.collider == null) return;
            var board = first.collider.GetComponentInParent<SwingRangeTarget>();
            if (board != null && board.Up && !board.Hit) { board.Strike(first.point, Current); return; }
            RoundStops(first, dir, Current == Weapon.Sniper ? 1.4f : 1f, true, true, Current);
        }

        /// <summary>The nearest man or passer-by whose body the round passes before far (metres); true when one took it.</summary>
        bool Body(Vector3 origin, Vector3 dir, float far)
        {
            SwingOpponent best = null;
            SwingBystanders.Civ civ = null;
            float bestT = far;
            var director = SwingOpponentDirector.Live;
            if (director != null)
                foreach (var o in director.Opponents)
                    if (!o.populationDisabled && !o.corpseRemoved && !o.vanPassenger && !o.Dead && o.N != null
                        && Crosses(origin, dir, o.N[1].pos / SourcePerMetre, ref bestT)) { best = o; civ = null; }
            var people = SwingBystanders.Instance;
            if (people != null)
                foreach (var c in people.Civs)
                    if (c != null && c.root != null && c.state == "stand" && !c.isDead
                        && Crosses(origin, dir, c.chest / SourcePerMetre, ref bestT)) { civ = c; best = null; }
            if (best != null)
            {
                SwingOpponentDamage.Hit(best, dir.x, dir.z, 74f, 14f, null, ManDamage[(int)Current], false, -1, true);
                SwingSfx.HitConfirm(best.Dead);
                // The round that kills him: the kill cam rides it.
                if (best.Dead) StartCoroutine(SwingBulletCam.Ride(origin, origin + dir * bestT, Scoped));
                return true;
            }
            if (civ == null) return false;
            // A round kills a passer-by where it meets him, as the crooks' rounds do.
            SwingBystanders.ByHim(civ, true, 1f, "innocent killed", civ.chest / SourcePerMetre);
            SwingBystanders.Hit(civ, dir.x, dir.z, 55f, 12f, true);
            return true;
        }

        /// <summary>True when the ray passes within a body's girth of chest, nearer than t (which it then takes).</summary>
        static bool Crosses(Vector3 origin, Vector3 dir, Vector3 chest, ref float t)
        {
            float along = Vector3.Dot(chest - origin, dir);
            if (along <= 0f || along >= t) return false;
            Vector3 off = origin + dir * along - chest;
            // A body: 0.3 m round, from the knees to the head.
            if (new Vector2(off.x, off.z).sqrMagnitude > 0.3f * 0.3f || off.y < -0.9f || off.y > 0.5f) return false;
            t = along;
            return true;
        }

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
