// Stand-in for the Unity engine (headless): runs the frame's OnGUI calls - a Layout pass, a Repaint
// pass that records what is drawn, then one pass per input event of the frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Headless;

namespace UnityEngine
{
    internal static class GUIHost
    {
        /// <summary>Every text drawn in this frame's Repaint pass, with its screen rect (origin top left).</summary>
        internal static readonly List<(string text, Rect rect)> Drawn = new List<(string text, Rect rect)>();

        /// <summary>This frame's input events, queued by ScriptedInput.BeginFrame.</summary>
        internal static readonly List<Event> Pending = new List<Event>();

        /// <summary>
        /// Runs the OnGUI calls (one per enabled MonoBehaviour, in order): Layout, then Repaint, then
        /// each queued event front to back by the GUI.depth set in Repaint, until a script uses it.
        /// </summary>
        internal static void Run(List<Action> onGuiCalls)
        {
            Drawn.Clear();
            var calls = onGuiCalls ?? new List<Action>();
            int[] given = Enumerable.Range(0, calls.Count).ToArray();
            Pass(calls, given, new Event(EventType.Layout, ScriptedInput.PointerTopLeft()), null);
            var depths = new int[calls.Count];
            Pass(calls, given, new Event(EventType.Repaint, ScriptedInput.PointerTopLeft()), depths);
            var events = Pending.ToArray();
            Pending.Clear();
            int[] front = given.OrderBy(i => depths[i]).ToArray();
            foreach (var e in events) Pass(calls, front, e, null);
        }

        /// <summary>Forgets focus, queued events and what was drawn.</summary>
        internal static void ResetState()
        {
            Pending.Clear();
            Drawn.Clear();
            GUIUtility.keyboardControl = 0;
            GUIUtility.hotControl = 0;
            GUI.ResetState();
        }

        static void Pass(List<Action> calls, int[] order, Event e, int[] depths)
        {
            foreach (int i in order)
            {
                if (calls[i] == null) continue;
                GUI.BeginCall(i);
                Event.current = e;
                try { calls[i](); }
                catch (Exception ex) { Debug.LogException(ex); }
                finally
                {
                    if (depths != null) depths[i] = GUI.depth;
                    Event.current = null;
                }
                if (e.type == EventType.Used) break;
            }
        }
    }
}
