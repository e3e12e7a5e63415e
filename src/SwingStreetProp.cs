namespace Swing.UnityPort
{
    /// <summary>
    /// A piece of street furniture he can knock over or throw.
    /// </summary>
    public static class SwingStreetProp
    {
        /// <summary>What a piece is.</summary>
        public enum Kind { Bench, TrashCan }
    }
}
