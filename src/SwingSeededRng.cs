namespace Swing.UnityPort
{
    /// <summary>
    /// A small random number source that gives the same numbers from the same seed, so a place is
    /// built the same every time (xorshift).
    /// </summary>
    public struct SwingSeededRng
    {
        uint _s;

        public SwingSeededRng(uint seed) { _s = seed != 0 ? seed : 0x9E3779B9u; }

        /// <summary>The next number, from 0 up to but not including 1.</summary>
        public float Next01()
        {
            _s ^= _s << 13;
            _s ^= _s >> 17;
            _s ^= _s << 5;
            return (_s >> 8) * (1f / 16777216f);
        }
    }
}
