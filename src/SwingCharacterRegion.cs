namespace Swing.UnityPort
{
    /// <summary>A region of a character's body.</summary>
    public enum SwingCharacterRegion
    {
        Chest
    }
}
