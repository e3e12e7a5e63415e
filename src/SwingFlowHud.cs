using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>The flow counter on the HUD.</summary>
    public static class SwingFlowHud
    {
        /// <summary>The counter shown (the row's Def is 1).</summary>
        public static bool Counter = true;

        /// <summary>His flow, while he has a chain going, at the right of the screen.</summary>
        internal static void Draw(SwingPlayerMotor motor)
        {
            int n = motor.FlowCount;
            if (n <= 0) return;
            float k = SwingUI.K;
            SwingUI.Text(new Rect(Screen.width - 260f * k, Screen.height * 0.5f - 30f * k, 236f * k, 60f * k),
                "FLOW  ×" + n, 36f, SwingUI.Paper, TextAnchor.MiddleRight, true);
        }
    }
}
