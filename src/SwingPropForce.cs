namespace Swing.UnityPort
{
    /// <summary>
    /// How hard each kind of blow shoves a prop, 1 for as it comes.
    /// </summary>
    public static class SwingPropForce
    {
        /// <summary>Shove of a punch.</summary>
        public static float Punch = 1f;
        /// <summary>Shove of a kick.</summary>
        public static float Kick = 1f;
        /// <summary>Shove of each bullet.</summary>
        public static float Bullet = 1f;
        /// <summary>Shove of each bolt.</summary>
        public static float Bolt = 1f;
        /// <summary>Shove of a car's ram.</summary>
        public static float Car = 1f;
    }
}
