using System;
using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    public sealed partial class SwingStoryDam : MonoBehaviour
    {
        /// <summary>The dam's chapter while it runs.</summary>
        static SwingStoryDam It { get; set; }

        /// <summary>True while the dam's chapter is on.</summary>
        public static bool Running { get; private set; }
        /// <summary>True while the chapter owns his vertical movement.</summary>
        public static bool OwnsY { get; private set; }
        /// <summary>True while the yard's fight is on (chapter 5, the yard).</summary>
        public static bool YardOn { get; private set; }

        // ---- the steps ----------------------------------------------------------------------

        /// <summary>The crossing to the island.</summary>
        const int Cross = 12;
        /// <summary>The fight in the air with the choppers.</summary>
        const int Fly = 30;
        /// <summary>The mission passed card.</summary>
        const int Passed = 34;
        /// <summary>The chapter done.</summary>
        const int Done = 35;

        // ---- the hover's lesson ---------------------------------------------------------------

        /// <summary>PlayerPrefs key prefix of a lesson move done.</summary>
        const string OgKey = "swing.dam.lesson.";
        const string HvLock = "hover.lock";
        const string HvPower = "hover.power";
        const string HvDown = "hover.down";
        const string HvNext = "hover.next";
        const string HvClick = "hover.click";
        const string HvPick = "hover.pick";
        /// <summary>The four moves of the lesson, in the order they are asked.</summary>
        static readonly string[] HvMoves = { HvLock, HvPower, HvDown, HvNext };
        const string HvTarget = "TARGET THE HELICOPTER";
        const string HvWheel = "SWITCH TO ELECTRIC OR FIRE";
        /// <summary>The button that locks on in the hover.</summary>
        const string OutKeyLS = "LS";
        /// <summary>The button that opens the ability wheel.</summary>
        const string WheelKey = "LB";
        /// <summary>The cabin of a chopper, in its own space: where the lesson's marker points.</summary>
        static readonly Vector3 HvCabin = new Vector3(0f, 1.2f, 1.6f);

        // ---- looks and timings ----------------------------------------------------------------

        static readonly Color BlueC = new Color(0.35f, 0.62f, 1f);
        /// <summary>Seconds a card or a line fades in; also the turn of the mast horns, radians.</summary>
        const float DuckBark = 0.35f;
        /// <summary>Seconds a subtitle stays past its line.</summary>
        const float OgSurgeLen = 1.2f;
        /// <summary>Gap between the offer's line and its choice, in UI units.</summary>
        const float NightTod = 70f;
        /// <summary>A yacht's length, m, and the share of it one open-water step takes.</summary>
        const float YachtL = 12f, CrestH = 0.5f;

        // ---- state ---------------------------------------------------------------------------

        SwingPlayerMotor _motor;
        SwingInput _input;
        int _step;
        int _offer;
        bool _watchOffer;
        bool _froze;
        GameObject _hid;
        Choice _choice = new Choice();
        string _card;
        Transform _blueDoor, _strap;
        AudioSource _doorVoice;
        Light _doorLight;
        SwingStoryDamChopper _his;
        readonly List<SwingStoryDamChopper> _choppers = new List<SwingStoryDamChopper>();
        int _choppersDown;
        float _escapeAt = -1f;
        bool _flyCard, _launched, _retreated, _passedShown, _killing, _holdFire;
        float _flyCardAt, _flyToldFor = -1f, _passedAt;

        readonly HashSet<string> _ogUp = new HashSet<string>();
        readonly HashSet<string> _ogAsked = new HashSet<string>();
        SwingLockOn _hvLock;
        SwingInput _hvIn;
        SwingStoryDamChopper _hvNear, _hvOn, _hvWasOn;
        bool _hvOther, _hvMarked, _hvDidLock, _hvDidPower, _hvDidMove;
        int _hvSerial;
        int _hvDown0 = -1;
        float _hvSeenAt = -99f;
        int _hvStop = -1;
        readonly bool[] _hvDone = new bool[4];
        readonly bool[] _hvStopped = new bool[4];
        Func<Vector3?> _hvMarkNear, _hvMarkOn;
        Func<bool> _hvLocked, _hvPowered, _hvDowned, _hvMoved;

        /// <summary>A PA horn: where it stands and its voice.</summary>
        sealed class Horn
        {
            public Transform t;
            public AudioSource src;
        }

        /// <summary>Two answers drawn under a line, one of them picked.</summary>
        sealed class Choice
        {
            /// <summary>Draws the two answers at a height on the screen.</summary>
            public void Draw(float y, string a, string b) { throw new NotImplementedException("gap"); }
        }

        readonly List<Horn> _horns = new List<Horn>();
        Material _hornMat;
        readonly HashSet<string> _barked = new HashSet<string>();
        readonly List<(string clip, string text, int last, Func<bool> ok)> _barkQueue = new List<(string clip, string text, int last, Func<bool> ok)>();
        string _barkText;
        bool _barkOn;
        float _barkStartAt, _barkLen, _barkNextAt;
        float _deadUntil = -1f, _stutterUntil = -1f;
        bool _backSaid = true;
        SwingElectricArc _volt;
        bool _voltWas;

        // ---- short helpers --------------------------------------------------------------------

        static void Log(string s) => Debug.Log("[SWING] dam · " + s);
        /// <summary>A line for the outside log: a lesson move and what became of it.</summary>
        static void OutLog(string s) => Debug.Log("[SWING] dam · " + s);
        /// <summary>Reports a part of the chapter that failed, and carries on.</summary>
        static void Oops(string what, Exception e) => Debug.LogWarning("[SWING] dam · " + what + " failed: " + e);
        static float Smooth(float t) { t = Mathf.Clamp01(t); return t * t * (3f - 2f * t); }
        static Vector3 Flatten(Vector3 v) { v.y = 0f; return v; }

        /// <summary>Whether a lesson move was ever done, as saved.</summary>
        static bool Did(string move) => PlayerPrefs.GetInt(OgKey + move, 0) == 1;
        /// <summary>Whether a move's prompt is up.</summary>
        bool OgUp(string move) => _ogUp.Contains(move);
        /// <summary>True while any of the hover's prompts is up.</summary>
        bool HoverPrompting
        {
            get
            {
                for (int i = 0; i < HvMoves.Length; i++) { if (OgUp(HvMoves[i])) { return true; } }
                return OgUp(HvClick) || OgUp(HvPick);
            }
        }

        /// <summary>How long a line lasts: its clip's length, or, with none, a time read from its text.</summary>
        static float LineLength(AudioClip clip, string text)
        {
            if (clip != null) { return clip.length; }
            int words = string.IsNullOrEmpty(text) ? 0 : text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length;
            return 0.8f + words / 2.6f;
        }

        // ---- the chapter itself (the story issue) ---------------------------------------------

        /// <summary>True when he chose the blue man's side.</summary>
        bool Villain { get; set; }
        /// <summary>The top of the dam's axis, where the mast stands.</summary>
        Vector3 Axis => throw new NotImplementedException("gap");
        /// <summary>The root the chapter's props hang under.</summary>
        Transform Set => throw new NotImplementedException("gap");
        /// <summary>True while another line's subtitle is up.</summary>
        bool LineUp => throw new NotImplementedException("gap");
        void SetColumn(bool on) { throw new NotImplementedException("gap"); }
        /// <summary>Puts a move's prompt up, with its key, its words, a marker and what makes it done.</summary>
        void Do(string move, string key, string what, Func<Vector3?> mark, Func<bool> done = null) { throw new NotImplementedException("gap"); }
        /// <summary>Takes a move's prompt down.</summary>
        void Undo(string move) { throw new NotImplementedException("gap"); }
        void StepGive() { throw new NotImplementedException("gap"); }
        void PowersFor(int step) { throw new NotImplementedException("gap"); }
        void Daybreak() { throw new NotImplementedException("gap"); }
        void Music(string clip, float from, float fade) { throw new NotImplementedException("gap"); }
        void OfferTick(Vector3 me) { throw new NotImplementedException("gap"); }
        void OfferOver() { throw new NotImplementedException("gap"); }
        /// <summary>How many choppers are still against him.</summary>
        int Opposing() { throw new NotImplementedException("gap"); }
        void DrawSub(float W, float H, float k, float y, string who, Color c, string line, float a = 1f) { throw new NotImplementedException("gap"); }
        /// <summary>How black the screen is faded, 0..1.</summary>
        float FadeBlack() { throw new NotImplementedException("gap"); }
        bool FindHim() { throw new NotImplementedException("gap"); }
        bool StartSpot(int step, out Vector3 at, out float yaw) { throw new NotImplementedException("gap"); }
        void StageFor(int step) { throw new NotImplementedException("gap"); }
        int TryAgainCross() { throw new NotImplementedException("gap"); }
        /// <summary>A line's volume on the PA.</summary>
        float LineLevel(float level) { throw new NotImplementedException("gap"); }
        void Speak(AudioSource src, AudioClip clip, float duck, float surge, float delay) { throw new NotImplementedException("gap"); }
        void SpokeEnd() { throw new NotImplementedException("gap"); }
    }
}
