using System;
using System.IO;
using BepInEx.Bootstrap;
using BestHTTP;
using GameServer;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolleVel.Tests;

/// <summary>The host's part: BepInEx loads the plug-in once; each test starts from a fresh scene.</summary>
public static class Host
{
    /// <summary>
    /// Lazy runs LoadPlugin once for all tests. If it throws, Lazy keeps the exception and every
    /// later test gets it again. Console.SetOut is process-wide, and these statics are shared, so
    /// tests must not run in parallel.
    /// </summary>
    private static readonly Lazy<string> loadOutput = new(() =>
    {
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            Chainloader.LoadPlugin(Path.Combine(AppContext.BaseDirectory, "SolleVel.dll"));
        }
        finally
        {
            // Restored even when loading throws, so later output still reaches the real console.
            Console.SetOut(console);
        }
        return output.ToString();
    });

    /// <summary>What was logged while the plug-in loaded.</summary>
    public static string LoadOutput => loadOutput.Value;

    public static void NewScene()
    {
        // Loads the plug-in on the first call, before any scene state is reset.
        _ = LoadOutput;
        Engine.Reset();
        Input.Reset();
        PlayerPrefs.DeleteAll();
        // Drops the address from an earlier test's Serve, whose server has been disposed by now.
        HTTPManager.LocalServer = null;
    }

    /// <summary>Starts the game-server stand-in with these files and sends every request to it.</summary>
    public static LocalGameServer Serve(params (string path, string content)[] files)
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        foreach (var (path, content) in files)
        {
            // A path may hold folders, as "v1/fetchStats", and they must exist before the file is
            // written.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, path)));
            File.WriteAllText(Path.Combine(folder, path), content);
        }
        var server = new LocalGameServer(folder);
        // From here every request goes to this server, whatever its host; the Host header still
        // names the intended host.
        HTTPManager.LocalServer = server.Address;
        return server;
    }

    /// <summary>Runs the action with the console captured, and answers what it printed.</summary>
    public static string Capture(Action action)
    {
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }
}
