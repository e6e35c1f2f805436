// The start: does the engine's part and no more. It registers the "NetworkBootstrap" prefab and the
// scenes that the code loads, puts GameLoader in the boot scene, starts the game-server stand-in and
// runs frames until the network is bootstrapped, the three configs have loaded and the front-end scene
// is up, printing the log.
using System;
using Framework;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Startup
{
    /// <summary>The prefabs and scenes that the engine would load from the project's assets.</summary>
    public static void RegisterEngineParts()
    {
        var player = EngineHost.NewPrefab("Player");
        player.AddComponent<NetworkEntity>().networkTypeId = "Player";
        player.AddComponent<FriendListClient>();
        player.AddComponent<AccountLinkingClient>();

        var client = EngineHost.NewPrefab("Client");
        client.AddComponent<NetworkClient>().playerPrefab = player;

        var bootstrap = EngineHost.NewPrefab("NetworkBootstrap");
        bootstrap.AddComponent<NetworkBootstrap>();
        bootstrap.AddComponent<DontDestroyOnLoad>();
        bootstrap.AddComponent<NetworkEventReceiver>();
        var factory = bootstrap.AddComponent<NetworkClientFactory>();
        factory.clientPrefab = client;
        factory.clientContainer = bootstrap;
        bootstrap.AddComponent<NetworkClientPrefabRegistry>().clientNetworkPrefabs = new GameObject[0];
        EngineHost.RegisterPrefab("NetworkBootstrap", bootstrap);
        EngineHost.RegisterPrefab("Player", player);

        EngineHost.RegisterScene("UIFrontEnd", () => new GameObject("UIFrontEnd"));
    }

    /// <summary>Boots the program as the engine does: the boot scene holds GameLoader.</summary>
    public static bool Boot()
    {
        RegisterEngineParts();
        new GameObject("GameLoader").AddComponent<GameLoader>();
        return EngineHost.RunUntil(() => SceneManager.GetSceneByName("UIFrontEnd").isLoaded, 600);
    }

    /// <summary>Starts the game-server stand-in where the client config points.</summary>
    public static GameServer StartGameServer()
    {
        var server = new GameServer { PlayerPrefab = (GameObject)Resources.Load("Player") };
        server.Start(ClientConfig.Instance.staticConnectPort);
        return server;
    }
}

static class Program
{
    static int Main()
    {
        Logging.OverrideLoggingLevel = LogType.Log;
        SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("Scene loaded: " + scene.name);

        bool started = Startup.Boot();
        var server = Startup.StartGameServer();
        Console.WriteLine(started
            ? "Started: network bootstrapped, configs loaded (client available: " + ClientConfig.Instance.isAvailable + "), front end loaded, game server on port " + server.Port + "."
            : "The front end did not load.");
        server.Stop();
        return started ? 0 : 1;
    }
}
