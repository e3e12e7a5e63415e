using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The army's tunables (SETTINGS &gt; ARMY), with their defaults from the rows' ArmyDef, and the
    /// arrangements that set them together. Arrangement 4 is the custom one.
    /// </summary>
    public static class SwingArmyOptions
    {
        public static int Arrangement = 0;
        public static int MenAtOnce = 16;
        public static int ThreatMore = 6;
        public static int ToKill = 94;
        public static bool StandIns = true;
        public static int FarSoldiers = 2;
        public static int Pool = 30;
        public static float BodySeen = 12f;
        public static float BodyUnseen = 4f;
        public static int Trucks = 4;
        public static int TruckLamps = 6;
        public static int Helis = 2;
        public static int Rifles = 6;
        public static bool Torches = true;
        public static int ManShadows = 1;
        public static int YardLamps = 6;
        public static int YardLampShadows = 1;
        public static bool Searchlights = true;
        public static float ViewFar = 300f;
        public static float ViewShadow = 60f;
        public static int Cascades = 2;
        public static bool HideRooms = true;
        public static bool CarLampsOut = true;
        public static bool CarsHidden = true;
        public static bool InsideShut = true;
        public static bool BridgeShut = true;

        /// <summary>The arrangements' names; index 0 is the dialed one, 4 the custom one.</summary>
        public static readonly string[] ArrangementNames = { "0 · AS DIALED", "1", "2", "3", "4 · CUSTOM" };
        /// <summary>The choices of the men's shadows row; the default is index 1.</summary>
        public static readonly string[] ShadowNames = { "none", "the nearest", "all" };

        /// <summary>The arrangement as one line, for the record of changes.</summary>
        public static string ArrangementLine => "arrangement " + ArrangementNames[Mathf.Clamp(Arrangement, 0, ArrangementNames.Length - 1)];

        /// <summary>Seconds as the body-timer rows show them: "12 s".</summary>
        public static string SecondsText(float v) => Mathf.RoundToInt(v) + " s";

        /// <summary>True while the army is in the field, so a change can take effect.</summary>
        public static bool InForce => SwingArmy.Active;

        static readonly List<string> _changes = new List<string>();
        static float _changedAt = -1f;

        /// <summary>
        /// The arranged options (the rows' keys menAtOnce, threatMore, toKill, standIns, pool) as
        /// arrangements 0 to 3 set them: as dialed (the rows' defaults), then from the fewest real
        /// men to the most, the last with every man real and no stand-ins.
        /// </summary>
        static readonly (int men, int threat, int kill, bool standIns, int pool)[] Arranged =
        {
            (16, 6, 94, true, 30), (8, 4, 40, true, 30), (32, 10, 94, true, 62), (64, 20, 94, false, 94),
        };

        /// <summary>Chooses an arrangement and sets every arranged option from it.</summary>
        public static void Arrange(int i)
        {
            Arrangement = Mathf.Clamp(i, 0, ArrangementNames.Length - 1);
            if (Arrangement >= Arranged.Length) return;
            var a = Arranged[Arrangement];
            MenAtOnce = a.men; ThreatMore = a.threat; ToKill = a.kill; StandIns = a.standIns; Pool = a.pool;
        }

        /// <summary>True when every arranged option holds arrangement i's value.</summary>
        public static bool Matches(int i)
        {
            if (i < 0 || i >= Arranged.Length) return true;
            var a = Arranged[i];
            return MenAtOnce == a.men && ThreatMore == a.threat && ToKill == a.kill && StandIns == a.standIns && Pool == a.pool;
        }

        /// <summary>Records a change of one option: its label, the old and new text, and when it takes effect.</summary>
        public static void Changed(string label, string was, string now, string when)
        {
            _changes.Add(label + ": " + was + " → " + now + " (" + when + ")");
            _changedAt = Time.unscaledTime;
        }

        /// <summary>Pushes the options to the army in the field.</summary>
        public static void Apply()
        {
            if (!InForce) return;
            // The live options the chapter's rules read: how long a body lies, the gun torches,
            // and how many rifles fire at once.
            SwingArmyRules.CorpseSeen = BodySeen;
            SwingArmyRules.CorpseUnseen = BodyUnseen;
            SwingArmyRules.Torches = Torches;
            SwingArmyRules.FireCap = Rifles;
        }

        /// <summary>Writes the recorded changes to the log, all at once.</summary>
        public static void Flush()
        {
            if (_changes.Count == 0) return;
            Debug.Log("[SWING] army · options · " + string.Join(" · ", _changes));
            _changes.Clear();
            _changedAt = -1f;
        }

        /// <summary>Each frame: flushes the record two seconds after the last change.</summary>
        public static void Tick()
        {
            if (_changedAt >= 0f && Time.unscaledTime - _changedAt > 2f) Flush();
        }
    }
}
