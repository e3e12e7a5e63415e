namespace Swing.UnityPort
{
    /// <summary>The drop-off scene of the story's opening.</summary>
    public static class SwingDropOff
    {
        static bool _staged;

        /// <summary>Takes the drop-off's staging away.</summary>
        public static void Strike() { if (_staged) throw new System.NotImplementedException("gap"); }
    }
}
