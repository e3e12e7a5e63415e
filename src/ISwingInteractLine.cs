namespace Swing.UnityPort
{
    /// <summary>
    /// An interactable that shows a whole line of its own in place of the usual button prompt.
    /// </summary>
    public interface ISwingInteractLine
    {
        /// <summary>The line to show; null or empty falls back to the prompt with the verb.</summary>
        string InteractLine { get; }
    }
}
