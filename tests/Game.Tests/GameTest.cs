using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of the game's tests: a fresh engine, the server stand-in on a free port, and the first
/// scene as the example builds it, from which the game moves on to the scene under test.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly GameServer server = new GameServer(freePort());

    protected GameTest()
    {
        EngineHost.Reset();
        StatsClientUnity.makeInstallCall = true;
        StatsClientUnity.makeLoadCall = true;
    }

    public void Dispose()
    {
        EngineHost.Reset();
        server.Dispose();
    }

    protected static int freePort()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    protected static GameObject add(string name, GameObject parent, params Type[] components)
    {
        return FirstScene.Add(name, parent, components);
    }

    /// <summary>Builds the first scene and steps it once, so the player's profile and the stats client are up.</summary>
    protected void startGame()
    {
        EngineHost.BuildScene(() => FirstScene.Build(server.url));
        step();
    }

    /// <summary>Starts the game, then moves to the given level as the game does, built by the given scene builder.</summary>
    protected void startScene(int level, Action build)
    {
        startGame();
        EngineHost.RegisterScene(level, build);
        Application.LoadLevel(level);
        step(2);
    }

    protected static void step(int frames = 1, float deltaTime = 0.1f)
    {
        for (int i = 0; i < frames; i++) EngineHost.Step(deltaTime);
    }

    /// <summary>Steps frames, in real time as well since requests are real, until the condition holds.</summary>
    protected static void stepUntil(Func<bool> condition, float deltaTime = 0.1f, int maxFrames = 300)
    {
        for (int i = 0; i < maxFrames && !condition(); i++)
        {
            EngineHost.Step(deltaTime);
            Thread.Sleep(10);
        }
        Assert.True(condition(), "condition not reached; log tail:\n" + string.Join("\n", EngineHost.log.Skip(Math.Max(0, EngineHost.log.Count - 15))));
    }

    protected static T find<T>(string path) { return GameObject.Find(path).GetComponent<T>(); }

    protected static void noExceptions()
    {
        Assert.True(EngineHost.exceptions.Count == 0, string.Join("\n", EngineHost.exceptions));
    }
}
