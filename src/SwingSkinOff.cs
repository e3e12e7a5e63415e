namespace Swing.UnityPort
{
    /// <summary>
    /// Skinned bodies drawn off the engine's skinning, pushed in code.
    /// </summary>
    public static class SwingSkinOff
    {
        /// <summary>Pushes every such body's pose to its mesh now.</summary>
        /// <remarks>No body here is skinned off the engine: every skinned body is drawn by the
        /// engine's own skinning, which follows its bones each frame by itself, so there is nothing
        /// to push.</remarks>
        public static void PushEvery() { }
    }
}
