namespace Swing.UnityPort
{
    /// <summary>
    /// The test environment: a bare stage for trying things, in place of the city.
    /// </summary>
    public static class SwingTestEnvironment
    {
        /// <summary>Puts the test environment up.</summary>
        public static void Activate() => throw new System.NotImplementedException("gap");
    }
}
