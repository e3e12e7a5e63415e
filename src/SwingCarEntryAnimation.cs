namespace Swing.UnityPort
{
    /// <summary>Whether getting in and out of a car is animated (game.car entry / exit animation = 1).</summary>
    public static class SwingCarEntryAnimation
    {
        public static bool UseAnimation = true;
    }
}
