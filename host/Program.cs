// The start: plays the engine's part and no more. It starts the engine stand-in, runs the game's
// [RuntimeInitializeOnLoadMethod] methods, creates the object that the first scene holds (SteamMain
// with the BootScript it is handed) and steps frames, printing the log.
using System;
using System.Reflection;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        var frames = args.Length > 0 && int.TryParse(args[0], out var n) ? n : 600;
        var game = Assembly.Load("Undying");
        StandIn.Engine.Start(game);

        var boot = new GameObject("Boot");
        var steamMain = game.GetType("SteamMain");
        var bootScript = game.GetType("BootScript");
        if (steamMain == null || bootScript == null)
        {
            Debug.LogError("SteamMain or BootScript is not in the build yet: nothing to boot.");
            StandIn.Engine.Run(frames);
            return 1;
        }
        var script = boot.AddComponent(bootScript);
        var main = boot.AddComponent(steamMain);
        steamMain.GetField("bootScript", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(main, script);

        for (var i = 0; i < frames; i++) StandIn.Engine.Step(1f / 60f);
        Debug.Log($"host: stepped {frames} frames; active scene '{UnityEngine.SceneManagement.SceneManager.GetActiveScene().name}'.");
        return 0;
    }
}
