// Stands in for the engine's player: loads the game, boots it as Unity does, then runs its frames headless.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Headless;

static class Program
{
    const string Usage = "usage: Player [--frames N] [--input FILE] [--screen F,F,...] [--watch NAME] [--size WxH]";

    static int Main(string[] args)
    {
        // The run is bounded: it stops after 600 frames unless --frames gives another count,
        // whereas Unity's player keeps running until the game quits.
        int frames = 600;
        var screens = new HashSet<int>();
        string input = null, watch = null;
        for (int i = 0; i < args.Length; i++)
        {
            string value = i + 1 < args.Length ? args[i + 1] : null;
            switch (args[i])
            {
                case "--frames": frames = int.Parse(value, CultureInfo.InvariantCulture); i++; break;
                case "--input": input = value; i++; break;
                case "--screen": foreach (var f in value.Split(',')) screens.Add(int.Parse(f, CultureInfo.InvariantCulture)); i++; break;
                case "--watch": watch = value; i++; break;
                case "--size": var wh = value.Split('x'); Host.SetScreen(int.Parse(wh[0]), int.Parse(wh[1])); i++; break;
                default: Console.Error.WriteLine(Usage); return 2;
            }
        }
        if (input != null) ScriptedInput.Load(input);
        Host.Boot(Assembly.Load("Swing"));
        int perSecond = Mathf.Max(1, Mathf.RoundToInt(1f / Host.FrameSeconds));
        Host.Run(frames, frame =>
        {
            if (screens.Contains(frame))
            {
                Console.WriteLine($"-- screen at frame {frame}");
                foreach (var (text, rect) in Host.Drawn)
                    Console.WriteLine(FormattableString.Invariant($"  [{rect.x:0},{rect.y:0} {rect.width:0}x{rect.height:0}] {text}"));
            }
            if (watch != null && frame % perSecond == 0)
            {
                var go = Host.FindObject(watch);
                Console.WriteLine(go ? FormattableString.Invariant($"-- {watch} at {go.transform.position} (frame {frame})") : $"-- {watch}: none (frame {frame})");
            }
        });
        Host.Shutdown();
        Console.WriteLine($"[player] ran {Host.Frame} frames");
        return 0;
    }
}
