// The start: does the engine's part and no more. It registers the "NetworkBootstrap" prefab and the
// scenes that the code loads, puts GameLoader in the boot scene, and runs frames until the network is
// bootstrapped, the three configs have loaded and the front-end scene is up, printing the log.
using System;
using Framework;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Program
{
    static int Main()
    {
        Logging.OverrideLoggingLevel = LogType.Log;
        SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("Scene loaded: " + scene.name);

        var bootstrap = EngineHost.NewPrefab("NetworkBootstrap");
        bootstrap.AddComponent<NetworkBootstrap>();
        bootstrap.AddComponent<DontDestroyOnLoad>();
        EngineHost.RegisterPrefab("NetworkBootstrap", bootstrap);
        EngineHost.RegisterScene("UIFrontEnd", () => new GameObject("UIFrontEnd"));

        new GameObject("GameLoader").AddComponent<GameLoader>();

        bool started = EngineHost.RunUntil(() => SceneManager.GetSceneByName("UIFrontEnd").isLoaded, 600);
        Console.WriteLine(started
            ? "Started: network bootstrapped, configs loaded (client available: " + ClientConfig.Instance.isAvailable + "), front end loaded."
            : "The front end did not load.");
        return started ? 0 : 1;
    }
}
