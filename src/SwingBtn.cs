namespace Swing.UnityPort
{
    /// <summary>A pad button, as the prompts name it.</summary>
    public enum SwingBtn
    {
        A, B, X, Y,
        LB, RB, LT, RT,
        /// <summary>The left stick pressed in.</summary>
        LSClick,
        /// <summary>The right stick.</summary>
        RS,
        DPad, DPadUp, DPadDown
    }
}
