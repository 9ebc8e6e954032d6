// The start: plays the part of the Unity player. It loads the opening scene, runs frames in real
// time and takes typed commands from standard input, one a line, until Quit or the end of input.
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
        Engine.LoadSceneNow(Scenes.Opening);
        const float frame = 1f / 30;
        var clock = Stopwatch.StartNew();
        double last = 0, waitUntil = 0;
        while (!Engine.QuitRequested)
        {
            double now = clock.Elapsed.TotalSeconds;
            while (now >= waitUntil && lines.TryTake(out var line))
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
        Engine.Broadcast("OnApplicationQuit");
        return 0;
    }
}
