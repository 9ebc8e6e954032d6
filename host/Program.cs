// The start: plays the part of the Unity player. It loads the opening scene (or the scene named by
// its first argument, as the editor plays the open scene), runs frames in real time and takes typed
// commands from standard input, one a line, until Quit or the end of input.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        var lines = new BlockingCollection<string>();
        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true };
        reader.Start();

        Scenes.Register();
        Engine.LoadSceneNow(args.Length > 0 ? args[0] : Scenes.Opening);
        // Starts run in the first frame, before anything can be touched.
        Engine.Step(0);
        const float frame = 1f / 30;
        var clock = Stopwatch.StartNew();
        double last = 0, waitUntil = 0;
        while (!Engine.QuitRequested)
        {
            double now = clock.Elapsed.TotalSeconds;
            // One command a frame, as touches come between frames.
            if (now >= waitUntil && lines.TryTake(out var line))
            {
                float wait = Commands.Run(line);
                if (wait > 0) waitUntil = now + wait;
                if (Engine.QuitRequested) break;
            }
            if (now >= waitUntil && lines.IsCompleted) break;
            Engine.Step((float)Math.Min(now - last, 0.25));
            last = now;
            var rest = frame - (clock.Elapsed.TotalSeconds - now);
            if (rest > 0) Thread.Sleep(TimeSpan.FromSeconds(rest));
        }
        // Application.Quit has sent it already; the end of input has not.
        if (!Engine.QuitRequested) Engine.Broadcast("OnApplicationQuit");
        return 0;
    }
}
