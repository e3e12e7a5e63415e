using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The director of the fights: it keeps the city's opponents, shows the ones near him, stages
    /// street crimes and keeps the dead. Positions are in source units.
    /// </summary>
    public sealed class SwingOpponentDirector : MonoBehaviour
    {
        /// <summary>The director running now, or null.</summary>
        public static SwingOpponentDirector Live { get; private set; }
        /// <summary>How many men stand in the on-foot grid.</summary>
        public const int OnFootGridCount = 30;
        /// <summary>The rival's arena, x and z.</summary>
        public const float ArenaX = 0f, ArenaZ = 0f;
        /// <summary>How long an opponent takes to answer, in seconds.</summary>
        public static float Window = 1f;

        /// <summary>True while the city's enemies are on. Default from SwingSettingsDialed "world.enemies".</summary>
        public bool enemiesEnabled = true;
        /// <summary>How many enemies stand about the city.</summary>
        public int enemyPopulation = 30;
        /// <summary>True while the police are on. Default from SwingSettingsDialed "world.police".</summary>
        public bool policeEnabled = true;
        /// <summary>How many police walk the city. Default from SwingSettingsDialed "world.police population · lower PC".</summary>
        public int policePopulation = 15;
        /// <summary>True while SWAT answers.</summary>
        public bool swatEnabled = true;

        readonly List<SwingOpponent> _opponents = new List<SwingOpponent>();

        /// <summary>Every opponent the director keeps.</summary>
        public IReadOnlyList<SwingOpponent> Opponents => _opponents;

        void Awake() { Live = this; }
        void OnDestroy() { if (Live == this) Live = null; }

        /// <summary>True while any opponent is shown.</summary>
        public bool AnyShown => throw new System.NotImplementedException("gap");

        /// <summary>True when o is shown now.</summary>
        public bool Shows(SwingOpponent o) => throw new System.NotImplementedException("gap");

        /// <summary>The body that draws o, or null.</summary>
        public SwingEnemyMesh MeshOf(SwingOpponent o) => throw new System.NotImplementedException("gap");

        /// <summary>Keeps o's corpse on the street.</summary>
        public void KeepCorpse(SwingOpponent o) => throw new System.NotImplementedException("gap");

        /// <summary>Takes o off the street.</summary>
        public void Vanish(SwingOpponent o) => throw new System.NotImplementedException("gap");

        /// <summary>Stands up to count men of a crime at spot into crew; returns how many it stood.</summary>
        public int StageCrime(Vector3 spot, int count, List<SwingOpponent> crew, Vector3 player)
            => throw new System.NotImplementedException("gap");

        /// <summary>True when o takes no part: off the population, gone, or not there.</summary>
        public static bool Off(SwingOpponent o) => o == null || o.populationDisabled || o.corpseRemoved;

        /// <summary>A street spot for a crime between near and far from player, or null.</summary>
        public static Vector3? CrimeSpot(Vector3 player, float near, float far)
            => throw new System.NotImplementedException("gap");
    }
}
