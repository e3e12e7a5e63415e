namespace Swing.UnityPort
{
    /// <summary>What is done with a button on a prompt.</summary>
    public enum SwingGesture
    {
        Press, Hold, Tap, Click, Tilt
    }
}
