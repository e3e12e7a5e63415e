namespace Swing.UnityPort
{
    /// <summary>
    /// Witnesses: the people who see what he does.
    /// </summary>
    public static class SwingWitness
    {
        /// <summary>How far a witness sees, m.</summary>
        public static float Reach = 45f;
    }
}
