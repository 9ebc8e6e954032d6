using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts the game afresh in its own data folder and pumps frames with a fixed deltaTime.</summary>
public abstract class EngineTest : IDisposable
{
    protected readonly List<string> Logs = new List<string>();
    protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "cardgame-tests", Guid.NewGuid().ToString("N"));

    protected EngineTest()
    {
        Engine.Reset();
        Engine.DataDir = DataDir;
        Scenes.Register();
        Application.logMessageReceived += Collect;
    }

    void Collect(string message, string stackTrace, LogType type) => Logs.Add(message);

    public virtual void Dispose()
    {
        Application.logMessageReceived -= Collect;
        Engine.Reset();
    }

    protected static void Load(string scene) => Engine.LoadSceneNow(scene);

    /// <summary>Runs frames of 0.1 s until that much game time has passed.</summary>
    protected static void Frames(float seconds)
    {
        for (float t = 0; t < seconds - 1e-4f; t += 0.1f) Engine.Step(0.1f);
    }

    /// <summary>Runs frames until the condition holds, for work that finishes in real time (files, sockets).</summary>
    protected static void WaitFor(Func<bool> condition, double seconds = 10)
    {
        var until = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition() && DateTime.UtcNow < until)
        {
            Engine.Step(0.1f);
            System.Threading.Thread.Sleep(10);
        }
        Assert.True(condition());
    }

    protected static void Do(string command)
    {
        Commands.Run(command);
        Engine.Step(0.1f);
    }

    protected static string Screen => Commands.Show();

    protected static GameObject Find(string name) => GameObject.Find(name);
}
