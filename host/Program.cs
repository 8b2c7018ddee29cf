// The start: plays the engine's part and no more. It starts the engine stand-in, runs the game's
// [RuntimeInitializeOnLoadMethod] methods, creates the objects that the first scene holds (SteamMain
// with the BootScript it is handed, and the AntiCracking login beside them, kept through scene loads as
// one marked DontDestroyOnLoad is, for the menus read its token), and steps frames, printing the log.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    // The main menu scene that BootScript loads by its Addressables address.
    const string MainMenuScene = "SceneBootScreen";

    public static int Main(string[] args)
    {
        var frames = args.Length > 0 && int.TryParse(args[0], out var n) ? n : 600;
        var game = Assembly.Load("Undying");
        StandIn.Catalog.RegisterScene(MainMenuScene);
        // The project's graphics settings: the game renders through the universal pipeline.
        UnityEngine.Rendering.GraphicsSettings.renderPipelineAsset =
            ScriptableObject.CreateInstance<UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset>();
        StandIn.Engine.Start(game);

        var steamMain = game.GetType("SteamMain");
        var bootScript = game.GetType("BootScript");
        if (steamMain == null || bootScript == null)
        {
            Debug.LogError("SteamMain or BootScript is not in the build yet: nothing to boot.");
            return 1;
        }
        // Its shared-secret config is not here and stays unset: the login ends on its own error path.
        var login = new GameObject("AntiCracking");
        UnityEngine.Object.DontDestroyOnLoad(login);
        login.AddComponent(game.GetType("AntiCracking"));
        var boot = new GameObject("Boot");
        var script = boot.AddComponent(bootScript);
        var main = boot.AddComponent(steamMain);
        steamMain.GetField("bootScript", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(main, script);

        var stepped = 0;
        while (stepped < frames && !StandIn.Engine.QuitRequested)
        {
            StandIn.Engine.Step(1f / 60f);
            stepped++;
        }
        Debug.Log($"host: stepped {stepped} frames; active scene '{SceneManager.GetActiveScene().name}'.");
        return 0;
    }
}
