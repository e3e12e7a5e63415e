namespace Swing.UnityPort
{
    /// <summary>
    /// The sound's slow motion: how far the mix is pitched down while time runs slow.
    /// </summary>
    public static class SwingSlowMix
    {
        /// <summary>How deep into slow motion the mix is, 0 (none) to 1 (all the way).</summary>
        public static float Depth => UnityEngine.Time.timeScale > 0f ? UnityEngine.Mathf.Clamp01(1f - UnityEngine.Time.timeScale) : 0f;
    }
}
