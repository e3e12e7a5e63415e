namespace Swing.UnityPort
{
    /// <summary>
    /// The skydive: a jump from the tallest tower onto a target, learned in the story.
    /// </summary>
    public static class SwingSkydive
    {
        /// <summary>True while a dive runs.</summary>
        public static bool Running { get; private set; }
        /// <summary>True while a dive holds the vertical (it owns his height).</summary>
        public static bool OwnsY => Running;
        /// <summary>True once he has learned it.</summary>
        public static bool Learned { get; private set; }
        /// <summary>True once the story's jump is done.</summary>
        public static bool StoryJumpDone { get; private set; }
        /// <summary>True while the story still has to tell him about it.</summary>
        public static bool TellPending { get; private set; }
    }
}
