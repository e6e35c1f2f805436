// Plays the engine's part for the tests, as example/Program.cs does for the start: the boot scene with
// GameLoader, the "NetworkBootstrap" prefab and the front-end scene. The program boots once per run, as
// the real one does, and every test works on that booted program.
using System.Collections.Generic;
using Framework;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Engine
{
    public static int FrontEndBuilds;
    public static bool ClientEnabledWhenFrontEndBuilt;
    static bool s_Booted;

    public static void Boot()
    {
        if (s_Booted) return;
        s_Booted = true;
        var bootstrap = EngineHost.NewPrefab("NetworkBootstrap");
        bootstrap.AddComponent<NetworkBootstrap>();
        bootstrap.AddComponent<DontDestroyOnLoad>();
        EngineHost.RegisterPrefab("NetworkBootstrap", bootstrap);
        EngineHost.RegisterScene("UIFrontEnd", () =>
        {
            FrontEndBuilds++;
            ClientEnabledWhenFrontEndBuilt = NetworkBootstrap.Instance.IsClientEnabled;
            new GameObject("UIFrontEnd");
        });
        new GameObject("GameLoader").AddComponent<GameLoader>();
        EngineHost.RunUntil(() => SceneManager.GetSceneByName("UIFrontEnd").isLoaded, 600);
    }
}
