using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The room: other players in one city with him, through the game's room server. It knocks on
    /// a room's door, lets him in, keeps the other players in step and leaves.
    /// </summary>
    public sealed class SwingNet : MonoBehaviour
    {
        /// <summary>Another player in the room, as last heard.</summary>
        public sealed class Peer
        {
            /// <summary>Where he is now, in source units.</summary>
            public Vector3 cur;
        }

        /// <summary>The live room, or null when there is none.</summary>
        public static SwingNet Instance { get; private set; }

        /// <summary>The other players in the room, by their number.</summary>
        public readonly Dictionary<int, Peer> Peers = new Dictionary<int, Peer>();

        /// <summary>True while the room runs.</summary>
        public static bool On => Instance != null && Instance.isActiveAndEnabled;
        /// <summary>True while he is in a room.</summary>
        public static bool InRoom { get; private set; }
        /// <summary>True once the room has let him in after a knock.</summary>
        public static bool Inside { get; private set; }
        /// <summary>Why the door didn't open ("full", "gone", ...), empty while nothing is wrong.</summary>
        public static string DoorProblem { get; private set; } = "";
        /// <summary>True while this machine follows another's city (a guest), so it runs no crimes
        /// or police of its own.</summary>
        public static bool Following { get; private set; }
        /// <summary>True while the gunman being aimed is shooting at another player rather than at him.</summary>
        public static bool TargetIsPeer { get; private set; }
        /// <summary>True while the players in a room can hurt each other.</summary>
        public static bool HurtEachOther = true;

        /// <summary>The name he goes by in rooms; empty until he types one.</summary>
        public static string PlayerName { get; set; } = "";

        /// <summary>A typed room code in its one form: letters and digits only, in capitals.</summary>
        public static string NormalRoom(string typed)
        {
            if (string.IsNullOrEmpty(typed)) return "";
            var sb = new System.Text.StringBuilder(typed.Length);
            foreach (char ch in typed)
                if (char.IsLetterOrDigit(ch)) sb.Append(char.ToUpperInvariant(ch));
            return sb.ToString();
        }

        /// <summary>Knocks on the door of room code, making it when create is set.</summary>
        public static void Knock(string code, bool create) => throw new System.NotImplementedException("gap");

        /// <summary>Tells the room he is in and playing.</summary>
        public static void Entered() => throw new System.NotImplementedException("gap");

        /// <summary>Leaves the room, or drops the knock; nothing happens when he is in none.</summary>
        public static void Leave()
        {
            if (!InRoom && !Inside && Instance == null) { DoorProblem = ""; return; }
            throw new System.NotImplementedException("gap");
        }

        /// <summary>Tells the room a gunman o fired from origin along dir.</summary>
        public static void ManFired(SwingOpponent o, Vector3 origin, Vector3 dir)
        {
            if (!InRoom) return;
            throw new System.NotImplementedException("gap");
        }

        /// <summary>True when a gunman's round flying from a to b along dir struck another player
        /// (the host answers it). loud is a rifle's round; hole its size.</summary>
        public static bool ManRoundAlong(Vector3 a, Vector3 b, Vector3 dir, bool loud, float hole)
        {
            if (!InRoom) return false;
            throw new System.NotImplementedException("gap");
        }
    }
}
