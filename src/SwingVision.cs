namespace Swing.UnityPort
{
    /// <summary>
    /// His vision: what slows when he sees it coming.
    /// </summary>
    public static class SwingVision
    {
        /// <summary>Bullet time: above 0.5 it is on.</summary>
        public static float BulletTime = 1f;
    }
}
