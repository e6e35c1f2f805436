// The start: does the engine's part and no more. It registers the "NetworkBootstrap" prefab and the
// scenes that the code loads, puts GameLoader in the boot scene, starts the game-server stand-in and
// runs frames until the network is bootstrapped, the three configs have loaded and the front-end scene
// is up, then logs in as the front end does, printing the log.
using System;
using Framework;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Startup
{
    /// <summary>The prefabs and scenes that the engine would load from the project's assets.</summary>
    public static void RegisterEngineParts()
    {
        var player = EngineHost.NewPrefab("Player");
        player.AddComponent<NetworkEntity>().networkTypeId = "Player";
        player.AddComponent<UserClient>();
        player.AddComponent<FriendListClient>();
        player.AddComponent<AccountLinkingClient>();
        player.AddComponent<AppsFlyerClient>();
        player.AddComponent<ControlFlowTaskManagerClient>();

        var character = EngineHost.NewPrefab("Character");
        character.AddComponent<NetworkEntity>().networkTypeId = "Character";
        character.AddComponent<CharacterClient>();

        var client = EngineHost.NewPrefab("Client");
        client.AddComponent<NetworkClient>().playerPrefab = player;

        var bootstrap = EngineHost.NewPrefab("NetworkBootstrap");
        bootstrap.AddComponent<NetworkBootstrap>();
        bootstrap.AddComponent<DontDestroyOnLoad>();
        bootstrap.AddComponent<NetworkEventReceiver>();
        var factory = bootstrap.AddComponent<NetworkClientFactory>();
        factory.clientPrefab = client;
        factory.clientContainer = bootstrap;
        bootstrap.AddComponent<NetworkClientPrefabRegistry>().clientNetworkPrefabs = new[] { character };
        bootstrap.AddComponent<SystemClient>();
        EngineHost.RegisterPrefab("NetworkBootstrap", bootstrap);
        EngineHost.RegisterPrefab("Player", player);
        EngineHost.RegisterPrefab("Character", character);

        var audioController = EngineHost.NewPrefab("AudioController");
        audioController.AddComponent<AudioController>();
        EngineHost.RegisterPrefab("AudioController", audioController);
        var audioPlayer = EngineHost.NewPrefab("AudioPlayer");
        audioPlayer.AddComponent<AudioPlayer>().m_AudioSource = audioPlayer.AddComponent<AudioSource>();
        audioPlayer.AddComponent<AudioLowPassFilter>();
        audioPlayer.AddComponent<AudioHighPassFilter>();
        EngineHost.RegisterPrefab("AudioPlayer", audioPlayer);

        RegisterCanvases();
        EngineHost.RegisterScene("UIFrontend", BuildFrontEnd);
    }

    /// <summary>The front-end scene: the title screen with its dialogs.</summary>
    static void BuildFrontEnd()
    {
        var root = new GameObject("UIFrontend");
        var frontend = root.AddComponent<UIFrontend>();
        frontend.m_LogoDialog = Child(root, "LogoDialog");
        frontend.m_LoginDialog = Child(root, "LoginDialog");
        frontend.m_ConnectingSpinner = Child(root, "ConnectingSpinner");
        frontend.m_PressStartText = Child(root, "PressStartText");
        frontend.m_LinkFigureRoot = Child(root, "LinkFigureRoot");
        frontend.m_MinigameRoot = Child(root, "MinigameRoot");
        frontend.m_SpecRoots = new[] { Child(root, "Spec0"), Child(root, "Spec1"), Child(root, "Spec2") };
        frontend.m_ExitObjectsToDisable = new GameObject[0];
        frontend.m_ExitObjectsToEnable = new GameObject[0];
    }

    static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    /// <summary>The loading screen, popup dialog and fader canvases that GameCoreClient instantiates.</summary>
    static void RegisterCanvases()
    {
        var loading = EngineHost.NewPrefab("LoadingCanvas");
        var loadingScreen = loading.AddComponent<UILoadingScreen>();
        loadingScreen.m_canvas = Child(loading, "Canvas");
        loadingScreen.m_canvas.SetActive(false);
        EngineHost.RegisterPrefab("LoadingCanvas", loading);

        var popup = EngineHost.NewPrefab("PopupCanvas");
        var dialog = popup.AddComponent<UIPopupDialog>();
        dialog.m_DialogCanvas = Child(popup, "Dialog");
        dialog.m_DialogCanvas.AddComponent<UIEmptyImage>();
        dialog.m_DialogCanvas.SetActive(false);
        dialog.m_background = Child(dialog.m_DialogCanvas, "Background");
        dialog.m_HeadingText = Child(dialog.m_DialogCanvas, "Heading").AddComponent<Text>();
        dialog.m_DialogText = Child(dialog.m_DialogCanvas, "Text").AddComponent<Text>();
        dialog.m_buttons = new GameObject[6];
        for (int i = 0; i < dialog.m_buttons.Length; i++) dialog.m_buttons[i] = Child(dialog.m_DialogCanvas, "Buttons" + i);
        dialog.m_ButtonText = new Text[3];
        for (int i = 0; i < dialog.m_ButtonText.Length; i++) dialog.m_ButtonText[i] = Child(dialog.m_buttons[4 + i / 2], "Label" + i).AddComponent<Text>();
        EngineHost.RegisterPrefab("PopupCanvas", popup);

        var fader = EngineHost.NewPrefab("FaderCanvas");
        var uiFader = fader.AddComponent<UIFader>();
        uiFader.m_FadeCanvas = Child(fader, "Canvas");
        uiFader.m_FadeCanvas.SetActive(false);
        uiFader.m_roots = new GameObject[System.Enum.GetValues(typeof(UIFader.FadeType)).Length];
        for (int i = 0; i < uiFader.m_roots.Length; i++)
        {
            uiFader.m_roots[i] = Child(uiFader.m_FadeCanvas, ((UIFader.FadeType)i).ToString());
            uiFader.m_roots[i].AddComponent<UITransitionImage>();
        }
        uiFader.m_BasicSprite = Child(uiFader.m_roots[(int)UIFader.FadeType.Basic], "Sprite").AddComponent<Image>();
        uiFader.m_CircleSprite = Child(uiFader.m_roots[(int)UIFader.FadeType.Circle], "Sprite").AddComponent<UISplineSprite>();
        uiFader.m_FX1Sprites = new[] { Child(uiFader.m_roots[(int)UIFader.FadeType.FX1], "In").AddComponent<UIFXSprite>(), Child(uiFader.m_roots[(int)UIFader.FadeType.FX1], "Out").AddComponent<UIFXSprite>() };
        EngineHost.RegisterPrefab("FaderCanvas", fader);
    }

    /// <summary>Boots the program as the engine does: the boot scene holds GameLoader.</summary>
    public static bool Boot()
    {
        RegisterEngineParts();
        new GameObject("GameLoader").AddComponent<GameLoader>();
        return EngineHost.RunUntil(() => SceneManager.GetSceneByName("UIFrontend").isLoaded, 600);
    }

    /// <summary>Starts the game-server stand-in on a free loopback port and points the client config at it.</summary>
    public static GameServer StartGameServer()
    {
        var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start();
        int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var server = new GameServer { PlayerPrefab = (GameObject)Resources.Load("Player") };
        server.Start(port);
        ClientConfig.Instance.staticConnectPort = port;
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

        // The login that the front end starts when the player presses start.
        LoginResultCode? login = null;
        EngineHost.RunUntil(() => NetworkClient.ActiveClient != null, 600, 1);
        MonoSingleton<SystemClient>.Instance.TryLogin(AuthConflictResolution.NONE, result => login = result);
        EngineHost.RunUntil(() => login != null, 5000, 1);
        Console.WriteLine("Login: " + (login.HasValue ? login.Value.ToString() : "no answer"));
        server.Stop();
        return started && login == LoginResultCode.SUCCEEDED ? 0 : 1;
    }
}
