namespace Swing.UnityPort
{
    /// <summary>The kill cam that rides a bullet.</summary>
    public static class SwingBulletCam
    {
        /// <summary>0 off, 1 scope ride only, 2 scope ride and action shots (game.kill cam = 2).</summary>
        public static int Mode = 2;
        /// <summary>A sting as it cuts in (game.kill cam music = 1).</summary>
        public static bool Music = true;
        /// <summary>True while the camera rides a bullet.</summary>
        public static bool Riding { get; private set; }
    }
}
