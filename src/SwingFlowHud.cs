namespace Swing.UnityPort
{
    /// <summary>The flow counter on the HUD.</summary>
    public static class SwingFlowHud
    {
        /// <summary>The counter shown (the row's Def is 1).</summary>
        public static bool Counter = true;
    }
}
