using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>The results card at the end of a mission.</summary>
    public static class SwingCard
    {
        /// <summary>True while a card is on screen.</summary>
        public static bool Up { get; private set; }

        /// <summary>Draws the results card: its title, rows, rank, two prompts and its alpha.</summary>
        public static void Results(string title, SwingCardRow[] rows, int count, string rank, SwingAsk a, SwingAsk b, float alpha) => throw new System.NotImplementedException("gap");
    }
}
