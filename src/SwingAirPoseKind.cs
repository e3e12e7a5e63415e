namespace Swing.UnityPort
{
    /// <summary>The held poses SwingAirTricks can play in the air.</summary>
    public enum SwingAirPoseKind
    {
        /// <summary>Knees tucked up, as over a ledge or a vault.</summary>
        Knees
    }
}
