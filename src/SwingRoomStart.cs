using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Where a room's players start.
    /// </summary>
    public static class SwingRoomStart
    {
        /// <summary>His home, in metres: the apartment's spawn.</summary>
        public static Vector3 HomeWorld => SwingApartment.SpawnSource / SwingPlayerMotor.SourceUnitsPerMetre;
    }
}
