namespace Swing.UnityPort
{
    /// <summary>
    /// Skinned bodies drawn off the engine's skinning, pushed in code.
    /// </summary>
    public static class SwingSkinOff
    {
        /// <summary>Pushes every such body's pose to its mesh now.</summary>
        public static void PushEvery() => throw new System.NotImplementedException("gap");
    }
}
