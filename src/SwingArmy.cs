namespace Swing.UnityPort
{
    /// <summary>The army in the yard's fight (chapter 5): whether it is on, and what killed the last of its men.</summary>
    public static class SwingArmy
    {
        /// <summary>True while the army's fight is on.</summary>
        public static bool Active { get; set; }
        /// <summary>True when the force he fights is the police rather than soldiers.</summary>
        public static bool Police { get; set; }
        /// <summary>What the next man felled is put down to ("throw", ...), or null.</summary>
        public static string Cause { get; set; }
    }
}
