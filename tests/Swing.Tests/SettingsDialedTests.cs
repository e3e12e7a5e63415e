/*
 * Checks that SwingSettingsDialed.TryGet gives 6 for "game.climb style" and misses a key one
 * letter longer.
 */
using Swing.UnityPort;
using Xunit;

namespace Swing.Tests
{
    public class SettingsDialedTests
    {
        [Fact]
        public void KnownKeyGivesItsValueAndUnknownKeyMisses()
        {
            Assert.True(SwingSettingsDialed.TryGet("game.climb style", out float style));
            Assert.Equal(6f, style);
            Assert.False(SwingSettingsDialed.TryGet("game.climb styles", out _));
        }
    }
}
