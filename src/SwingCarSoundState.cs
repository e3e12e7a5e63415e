namespace Swing.UnityPort
{
    /// <summary>What the engine synth is told each frame: revs, load, speed, slides, damage, gain.</summary>
    public struct SwingCarSoundState
    {
        public float rpm, load, mph, squeal, slip, handbrake, health, interior, gain;
        public bool reverse;
    }
}
