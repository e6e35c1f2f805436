// The start: does the engine's part and no more. It registers the "NetworkBootstrap" prefab and the
// scenes that the code loads, puts GameLoader in the boot scene, starts the game-server stand-in and
// runs frames until the network is bootstrapped, the three configs have loaded and the front-end scene
// is up, then presses the controls of a user: start (the login), create, play a character into its
// zone, send a bug report from the settings and quit to the title, printing the log.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Framework;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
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
        // The figure's voice when a claim succeeds: a serialized field that the prefab sets.
        typeof(CharacterListClient).GetField("claimSuccessAudioCategory", BindingFlags.Instance | BindingFlags.NonPublic)
            .SetValue(player.AddComponent<CharacterListClient>(), (string)FigureAudioCategory.EnterWorld);
        player.AddComponent<RuntimeItemDatabaseClient>();
        player.AddComponent<UserInventoryClient>();
        player.AddComponent<UserProfileClient>();
        player.AddComponent<UserDailyRewardsClient>();
        player.AddComponent<AchievementManagerClient>();
        player.AddComponent<CardRewardClient>();
        player.AddComponent<BIClient>();
        player.AddComponent<FusableVerifierClient>();
        player.AddComponent<CardOwnershipClient>();

        var character = EngineHost.NewPrefab("Character");
        character.AddComponent<NetworkEntity>().networkTypeId = "Character";
        character.AddComponent<CharacterClient>();
        character.AddComponent<PlayerStateClient>();
        character.AddComponent<ImportantItemStateClient>();
        character.AddComponent<PlayerInventoryClient>();
        character.AddComponent<NPCSpawnPointHandlerClient>();
        character.AddComponent<GatheringSpawnPointHandlerClient>();
        character.AddComponent<QuestVariablesClient>();
        character.AddComponent<QuestStatisticsClient>();
        character.AddComponent<QuestManagerClient>();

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

        // The stand-in model for an unknown character holds its own camera rig.
        var unknown = EngineHost.NewPrefab("UI3DCharacterUnknown");
        Child(unknown, "Camera").AddComponent<Camera>();
        EngineHost.RegisterPrefab("UI3DCharacterUnknown", unknown);

        RegisterCanvases();
        RegisterModel("Tyrax");
        RegisterModel("Mako");
        RegisterPlayerMarkers();
        RegisterCombatPrefabs();
        RegisterInteractables();
        RegisterBugReporting();
        RegisterAccountLinking();
        // The welcome card's picture (game asset 10).
        EngineHost.RegisterPrefab("Tutorial_Welcome", EngineHost.NewPrefab("Tutorial_Welcome").AddComponent<Image>().gameObject);
        RegisterAR();
        RegisterFlight();
        EngineHost.RegisterScene("UIFrontend", BuildFrontEnd);
        EngineHost.RegisterScene("UIGameScene", BuildZone);
        EngineHost.RegisterScene("VFX", () => new GameObject("VFX"));
        EngineHost.RegisterScene("HUDScene", BuildHUD);
        EngineHost.RegisterScene("ChestRewards", BuildChestRewards);
        EngineHost.RegisterScene("WhackAMole", BuildWhackAMole);
        RegisterMapMarkers();
        EngineHost.RegisterScene("Z02-D03", BuildDungeon);
        EngineHost.RegisterScene("Standalone_DeckScreen", () => ConnectingStandalone("Standalone_DeckScreen", BuildDeck(new GameObject("Deck"), true).gameObject));
    }

    /// <summary>A zone: the floor, the character spawner, the default entry point and the game camera.</summary>
    static void BuildZone()
    {
        var root = new GameObject("Zone");
        // The ground: a floor collider whose top is at height 0.
        var floor = Child(root, "Floor");
        floor.layer = LayerMask.NameToLayer("Terrain");
        floor.transform.position = new Vector3(0f, -0.5f, 0f);
        floor.AddComponent<BoxCollider>().size = new Vector3(500f, 1f, 500f);
        Child(root, "CharacterSpawner").AddComponent<CharacterSpawner>();
        var entry = Child(root, "ZoneEntry");
        entry.transform.position = new Vector3(10f, 0f, 20f);
        entry.AddComponent<ZoneEntryPoint>().m_Flags = ZoneEntryPoint.Flags.Default;
        BuildNPCSpawnPoints(root);
        var camera = Child(root, "Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.AddComponent<GameCameraNew>();
        Child(camera, "AudioListener").AddComponent<AudioListener>();
        BuildDungeonEntrance(root);
        // The quest givers, the chest and the vendor, a short walk ahead of the entry point.
        Interactable(root, "Elder", new Vector3(16f, 0f, 26f), "Elder");
        Interactable(root, "Smith", new Vector3(4f, 0f, 26f));
        Interactable(root, "Chest", new Vector3(10f, 0f, 30f));
        // The chest opens once: its icon shows until the chest has been interacted with.
        root.transform.Find("Chest").GetComponent<InteractableElementConfiguration>().conditions = new SL.ControlFlowConditionArray
            { conditions = new SL.ControlFlowCondition[] { new SL.TestItemStateCondition { name = "Chest", comparer = IntComparer.NotEquals } } };
        Interactable(root, "Vendor", new Vector3(-2f, 0f, 30f));
    }

    /// <summary>The items that a tap interacts with in the zone and the dungeon, as their scenes and the
    /// game server's copy of them hold them: each item's interactions by their control flow graphs (the
    /// Elder's quest 1, the Smith's quest 3, the chest, the vendor's shop and the dungeon's exit).</summary>
    public static readonly Dictionary<string, int[]> Interactions = new Dictionary<string, int[]>
    {
        { "Elder", new[] { 1 } }, { "Smith", new[] { 6 } }, { "Chest", new[] { 3 } }, { "Vendor", new[] { 10 } }, { "ExitPortal", new[] { 12 } },
    };

    /// <summary>An item that a tap interacts with, hidden until the server activates it: its animator (on
    /// its model, where it has one), an interaction for each of its graphs, and the item.</summary>
    static void Interactable(GameObject root, string name, Vector3 position, string model = null)
    {
        var item = Child(root, name);
        item.transform.position = position;
        if (model != null) UnityEngine.Object.Instantiate((GameObject)Resources.Load(model), item.transform);
        else item.AddComponent<Animator>();
        item.AddComponent<InteractableConfiguration>();
        foreach (int graph in Interactions[name]) item.AddComponent<InteractableElementConfiguration>().graph = graph;
        item.AddComponent<ImportantItemHandler>();
    }

    /// <summary>What an item's interactions instantiate: the controller under the item (its handler, the
    /// trigger sphere that the item sizes, and the icons' root, hidden until the item is tapped, which
    /// turns to the camera) and the icon of an interaction (its handler), the one kind in the
    /// "InteractableIcons" asset.</summary>
    static void RegisterInteractables()
    {
        var controller = EngineHost.NewPrefab("InteractController");
        controller.layer = LayerMask.NameToLayer("PlayerTriggers");
        controller.AddComponent<InteractableHandler>();
        var trigger = controller.AddComponent<SphereCollider>();
        trigger.isTrigger = true;
        trigger.enabled = false;
        var icons = Child(controller, "Icons");
        icons.SetActive(false);
        icons.AddComponent<InteractableController>();
        EngineHost.RegisterPrefab("InteractController", controller);
        var icon = EngineHost.NewPrefab("InteractIcon");
        icon.AddComponent<InteractableElementHandler>();
        var asset = ScriptableObject.CreateInstance<InteractableIcons>();
        asset.icons.Add(new InteractableIcons.Icon { name = "Interact", icon = icon });
        EngineHost.RegisterPrefab("InteractableIcons", asset);
    }

    /// <summary>The zone's way into the dungeon (map 2), a point of interest on the map once the server
    /// activates it, and the entry point that the dungeon's exit leads back to.</summary>
    static void BuildDungeonEntrance(GameObject root)
    {
        var entrance = Child(root, "DungeonEntrance");
        entrance.transform.position = new Vector3(100f, 0f, -50f);
        var loader = entrance.AddComponent<LevelLoaderItemHandler>();
        loader.mapID = 2;
        // Serialized fields that the scene sets: shown on the map as a dungeon, labelled with its name.
        var fields = BindingFlags.Instance | BindingFlags.NonPublic;
        typeof(LevelLoaderItemHandler).GetField("showPOI", fields).SetValue(loader, true);
        typeof(LevelLoaderItemHandler).GetField("poi", fields).SetValue(loader, POI.Dungeon);
        typeof(LevelLoaderItemHandler).GetField("label", fields).SetValue(loader, 5202);
        var exit = Child(root, "DungeonExit");
        exit.transform.position = new Vector3(95f, 0f, -50f);
        exit.AddComponent<ZoneEntryPoint>();
    }

    /// <summary>The dungeon of map 2: its floor, the character spawner, the entry point, the camera and the
    /// exit.</summary>
    static void BuildDungeon()
    {
        var root = new GameObject("Dungeon");
        var floor = Child(root, "Floor");
        floor.layer = LayerMask.NameToLayer("Terrain");
        floor.transform.position = new Vector3(0f, -0.5f, 0f);
        floor.AddComponent<BoxCollider>().size = new Vector3(100f, 1f, 100f);
        Child(root, "CharacterSpawner").AddComponent<CharacterSpawner>();
        Child(root, "DungeonEntry").AddComponent<ZoneEntryPoint>().m_Flags = ZoneEntryPoint.Flags.Default;
        var camera = Child(root, "Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.AddComponent<GameCameraNew>();
        Child(camera, "AudioListener").AddComponent<AudioListener>();
        Interactable(root, "ExitPortal", new Vector3(0f, 0f, 10f));
    }

    /// <summary>The map's marker for each kind of point of interest (Player, Location, Dungeon, Quest),
    /// active or not: a button anchored on the map with its label; pressing it goes to its point.</summary>
    static void RegisterMapMarkers()
    {
        var icons = ScriptableObject.CreateInstance<PointOfInterestIcons>();
        foreach (POI poi in Enum.GetValues(typeof(POI)))
        {
            var marker = EngineHost.NewPrefab("MapMarker" + poi);
            marker.AddComponent<RectTransform>();
            var button = Fill(marker.AddComponent<UIMapButton>());
            button.m_Button.onClick.AddListener(button.OnPOIClicked);
            icons.icons.Add(new PointOfInterestIcons.Icon { active = marker, inactive = marker });
        }
        EngineHost.RegisterPrefab("PointOfInterestIcons", icons);
    }

    /// <summary>The corner of map 1 that the game server hashes spawn point positions from.</summary>
    public static readonly Vector3 MapMin = new Vector3(-250f, -10f, -250f);

    /// <summary>Map 1's NPC spawn points, beyond spawning distance of the entry point, and the NPC that
    /// the game server places at each: a bandit.</summary>
    public static readonly Vector3[] NPCSpawnPoints = { new Vector3(10f, 0f, 120f) };
    public static readonly int[] NPCSpawnIDs = { 101 };

    static void BuildNPCSpawnPoints(GameObject root)
    {
        for (int i = 0; i < NPCSpawnPoints.Length; i++)
        {
            var point = Child(root, "NPCSpawnPoint" + i);
            point.transform.position = NPCSpawnPoints[i];
            point.AddComponent<NPCSpawnPoint>();
        }
    }

    /// <summary>The front-end scene: the title screen with its dialogs, under the root that the account
    /// linking canvas opens under. The title's press-start control logs in to the character list; the
    /// main menu under the login dialog opens the minigame picker, the card scanner, the daily rewards,
    /// the deck, the link figure dialog and the settings menu.</summary>
    static void BuildFrontEnd()
    {
        var root = new GameObject("FRONTEND_Root");
        var frontend = root.AddComponent<UIFrontend>();
        frontend.m_LogoDialog = Child(root, "LogoDialog");
        frontend.m_LoginDialog = Child(root, "LoginDialog");
        frontend.m_ConnectingSpinner = Child(root, "ConnectingSpinner");
        frontend.m_PressStartText = Child(root, "PressStartText");
        frontend.m_LinkFigureRoot = Child(root, "LinkFigureRoot");
        frontend.m_MinigameRoot = BuildMinigamePicker(root);
        frontend.m_SpecRoots = new[] { Child(root, "Spec0"), Child(root, "Spec1"), Child(root, "Spec2") };
        frontend.m_LinkFigureRoot.SetActive(false);
        frontend.m_PressStartText.AddComponent<Button>().onClick.AddListener(frontend.SelectCharacters);
        var mainMenu = Child(frontend.m_LoginDialog, "MainMenu").AddComponent<UIFrontendMainMenu>();
        Child(mainMenu.gameObject, "Minigames").AddComponent<Button>().onClick.AddListener(frontend.ShowMiniGames);
        Child(mainMenu.gameObject, "Camera").AddComponent<Button>().onClick.AddListener(frontend.ShowCamera);
        Child(mainMenu.gameObject, "DailyRewards").AddComponent<Button>().onClick.AddListener(frontend.LoadDailyRewardsScene);
        Child(mainMenu.gameObject, "Deck").AddComponent<Button>().onClick.AddListener(frontend.LoadDeckScene);
        mainMenu.m_LinkToToyButton = Child(mainMenu.gameObject, "LinkFigure").AddComponent<Button>();
        mainMenu.m_LinkToToyButton.onClick.AddListener(frontend.LinkFigure);

        // The link figure dialog: its buttons, status text, spinner and stat text, and the linking and
        // linked object sets; the character list is the player's, given as the dialog opens.
        var linkFigure = frontend.m_LinkFigureRoot.AddComponent<UIFrontendLinkFigure>();
        linkFigure.m_UIFrontend = frontend;
        linkFigure.m_LoginDialog = frontend.m_LoginDialog;
        linkFigure.m_BackButton = Child(frontend.m_LinkFigureRoot, "BackButton");
        linkFigure.m_AdvanceButton = Child(frontend.m_LinkFigureRoot, "AdvanceButton");
        linkFigure.m_StatusSpinner = Child(frontend.m_LinkFigureRoot, "StatusSpinner");
        linkFigure.m_statustext = Child(frontend.m_LinkFigureRoot, "StatusText").AddComponent<Text>();
        linkFigure.m_stattext = Child(frontend.m_LinkFigureRoot, "StatText").AddComponent<Text>();
        linkFigure.m_linkingobjects = new[] { Child(frontend.m_LinkFigureRoot, "Linking") };
        linkFigure.m_linkedobjects = new[] { Child(frontend.m_LinkFigureRoot, "Linked") };
        linkFigure.m_BackButton.AddComponent<Button>().onClick.AddListener(linkFigure.OnBackClicked);
        linkFigure.m_AdvanceButton.AddComponent<Button>().onClick.AddListener(linkFigure.OnAdvanceClicked);

        // The character select screen: its lists sit two levels under their scroll views, its slots
        // are prefabs that carry the toggle, the name, the 3D preview and the toy status. Back from
        // creating returns to the list; with no character, the other back button leaves for the title.
        // The rename button opens the rename dialog, whose OK renames.
        var select = Child(root, "CharacterSelect").AddComponent<UICharacterSelect>();
        select.m_AvailableCharacters = new[] { 1, 2 };
        select.m_contentroot1 = ScrollContent(root, "CharacterList");
        select.m_contentroot2 = ScrollContent(root, "RaceList");
        select.m_togglegroup1 = Child(root, "CharacterToggles").AddComponent<ToggleGroup>();
        select.m_togglegroup2 = Child(root, "RaceToggles").AddComponent<ToggleGroup>();
        select.m_togglegroup1.allowSwitchOff = select.m_togglegroup2.allowSwitchOff = true;
        select.m_characterprefab1 = SlotPrefab("CharacterSlot");
        select.m_characterprefab2 = SlotPrefab("RaceSlot");
        select.m_LinkFigureDialog = linkFigure;
        Fill(select);
        select.m_DialogCanvas.SetActive(false);
        select.m_RenameDialog.SetActive(false);
        // Leaving online for the title hides the spinner and the character list, and shows start again.
        frontend.m_ExitObjectsToDisable = new[] { frontend.m_ConnectingSpinner, select.m_DialogCanvas };
        frontend.m_ExitObjectsToEnable = new[] { frontend.m_LoginDialog, frontend.m_PressStartText };
        select.m_PlayButton.onClick.AddListener(select.PlayClicked);
        select.m_NewCharacterButton.onClick.AddListener(select.NewCharacterClicked);
        select.m_CreateCharacterButton.onClick.AddListener(select.CreateCharacterClicked);
        select.m_LinkCharacterButton.onClick.AddListener(select.LinkCharacterClicked);
        select.m_BackButton.onClick.AddListener(select.BackClicked);
        select.m_BackButton2.onClick.AddListener(frontend.ExitOnlineToTitle);
        select.m_ClaimToyButton.onClick.AddListener(select.ShowLinkFigureDialogClaim);
        select.m_LinkToToyButton.onClick.AddListener(select.ShowLinkFigureDialogLink);
        Child(select.m_DialogCanvas, "Rename").AddComponent<Button>().onClick.AddListener(select.OnRenameClicked);
        Child(select.m_DialogCanvas, "Orphan").AddComponent<Button>().onClick.AddListener(select.OrphanCharacterClicked);
        Child(select.m_RenameDialog, "Cancel").AddComponent<Button>().onClick.AddListener(select.RenameCancel);
        Child(select.m_RenameDialog, "Ok").AddComponent<Button>().onClick.AddListener(select.DoRename);

        // The settings menu, held inactive until its menu button opens it (closing it saves the
        // volumes); its resolution toggles share a group, and Apply applies the one that is on.
        var settingsMenu = Child(root, "Settings");
        settingsMenu.SetActive(false);
        Child(mainMenu.gameObject, "Settings").AddComponent<Button>().onClick.AddListener(() => settingsMenu.SetActive(true));
        var settings = Fill(settingsMenu.AddComponent<UIFrontendSettings>());
        Child(settingsMenu, "Close").AddComponent<Button>().onClick.AddListener(() => settingsMenu.SetActive(false));
        settings.m_musicslider.onValueChanged.AddListener(value => settings.OnMusicVolumeChanged());
        settings.m_sfxslider.onValueChanged.AddListener(value => settings.OnSFXVolumeChanged());
        settings.m_ThirdPartyLoginButton.onClick.AddListener(settings.ThirdPartyLogin);
        Child(settingsMenu, "LinkAccount").AddComponent<Button>().onClick.AddListener(settings.LinkAccount);
        Child(settingsMenu, "Version").AddComponent<Button>().onClick.AddListener(settings.ShowVersionDialog);
        Child(settingsMenu, "ScreenScale").AddComponent<Button>().onClick.AddListener(() => settings.ShowResolutionDialog(true));
        settings.m_ScreenResolutionCanvas.SetActive(false);
        var resolutions = settings.m_ScreenResolutionCanvas.AddComponent<ToggleGroup>();
        settings.m_ResolutionToggles = new Toggle[3];
        for (int i = 0; i < settings.m_ResolutionToggles.Length; i++)
        {
            int index = i;
            settings.m_ResolutionToggles[i] = Child(settings.m_ScreenResolutionCanvas, "Resolution" + i).AddComponent<Toggle>();
            settings.m_ResolutionToggles[i].group = resolutions;
            settings.m_ResolutionToggles[i].onValueChanged.AddListener(on => settings.SetResolutionIndex(index));
        }
        Child(settings.m_ScreenResolutionCanvas, "Apply").AddComponent<Button>().onClick.AddListener(settings.ApplyResolutionChange);
        Child(settings.m_ScreenResolutionCanvas, "Cancel").AddComponent<Button>().onClick.AddListener(() => settings.ShowResolutionDialog(false));
    }

    /// <summary>The title's minigame picker, hidden until its menu button shows it: an entry for each
    /// minigame map in one toggle group, the description, Play and Back to the title.</summary>
    static GameObject BuildMinigamePicker(GameObject parent)
    {
        var root = Child(parent, "MinigameRoot");
        root.SetActive(false);
        var picker = root.AddComponent<UIFrontendMinigames>();
        picker.m_helptextID = 5961;
        picker.m_togglegroup = root.AddComponent<ToggleGroup>();
        picker.m_togglegroup.allowSwitchOff = true;
        picker.m_Minigames = new[] { MinigameEntry(picker, 5203, 5962, 3), MinigameEntry(picker, 50001, 50002, 1301), MinigameEntry(picker, 50003, 50004, 1302) };
        Fill(picker);
        picker.m_PlayButton.onClick.AddListener(picker.LoadMiniGame);
        Child(root, "Back").AddComponent<Button>().onClick.AddListener(parent.GetComponent<UIFrontend>().BackToTitle);
        return root;
    }

    static UIMinigameEntry MinigameEntry(UIFrontendMinigames picker, int name, int description, int map)
    {
        var entry = Fill(Child(picker.gameObject, "Entry" + map).AddComponent<UIMinigameEntry>());
        entry.m_MinigameName = name;
        entry.m_MinigameDesciption = description;
        entry.m_MinigameMap = map;
        entry.m_Toggle.group = picker.m_togglegroup;
        return entry;
    }

    /// <summary>The whack-a-mole minigame (map 3): its front end, seven slime holes, the two robot
    /// arms with their characters and hit effects, the 3-2-1 countdown that starts the round, the
    /// game-over screen with the rewards panel, and the main camera with its four views.</summary>
    static void BuildWhackAMole()
    {
        var root = new GameObject("WhackAMole");
        root.SetActive(false);
        var game = root.AddComponent<WackaMoleGame>();
        game.MapID = 3;
        game.m_SlimeRespawnMin = AnimationCurve.Linear(0f, 1.5f, 1f, 0.5f);
        game.m_SlimeRespawnMax = AnimationCurve.Linear(0f, 3f, 1f, 1.5f);
        game.m_BlueSlimeDespawnMin = game.m_CyanSlimeDespawnMin = game.m_GreenSlimeDespawnMin = game.m_RedSlimeDespawnMin = AnimationCurve.Linear(0f, 2f, 1f, 1f);
        game.m_BlueSlimeDespawnMax = game.m_CyanSlimeDespawnMax = game.m_GreenSlimeDespawnMax = game.m_RedSlimeDespawnMax = AnimationCurve.Linear(0f, 3f, 1f, 2f);
        // The 3-2-1 and "GO!" sounds: the tap and the flourish.
        game.m_soundIDs = new[] { 2, 4 };

        var camera = Child(root, "Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        game.m_camerablender = Child(root, "CameraBlender").AddComponent<UICameraBlender>();
        game.m_camerablender.m_MainCamera = camera.transform;
        game.m_camerablender.m_CameraPositions = Enumerable.Range(0, 4).Select(i => Child(game.m_camerablender.gameObject, "View" + i).transform).ToArray();
        game.GamePlayRoot = Child(root, "GamePlay").transform;
        game.m_ToyConnector = Child(root, "ToyConnector").AddComponent<MiniGameFigureConnector>();

        // The slime holes share one animator: up and idle, hit, spawning, despawning and gone.
        var slimes = Controller("Slime", new[] { "Idle", "IdleExtra", "Hit", "Spawn", "Despawn", "Dead" }, new[] { 2f, 2f, 0.5f, 0.5f, 0.5f, 1f });
        slimes.AddTransition("IdleExtra", "Idle");
        slimes.AddTransition("Hit", "Dead");
        slimes.AddTransition("Spawn", "Idle");
        slimes.AddTransition("Despawn", "Dead");
        var materials = Enumerable.Range(0, 4).Select(i => new Material((Shader)null) { name = "Slime" + i }).ToArray();
        game.m_Slimes = Enumerable.Range(0, 7).Select(i =>
        {
            var hole = Child(game.GamePlayRoot.gameObject, "Slime" + i);
            hole.AddComponent<Animator>().runtimeAnimatorController = slimes;
            var slime = hole.AddComponent<SlimeController>();
            slime.m_GameController = game;
            slime.m_Materials = materials;
            slime.meshrenderer = hole.AddComponent<SkinnedMeshRenderer>();
            slime.m_ColliderObj = Child(hole, "Bubble");
            slime.m_AnimData = new[]
            {
                SlimeEvents(), SlimeEvents(),
                SlimeEvents(new SlimeController.AnimEvent { func = "HideCollider", time = 0f }),
                SlimeEvents(new SlimeController.AnimEvent { func = "SetMaterial", time = 0f }, new SlimeController.AnimEvent { func = "ShowCollider", time = 0.25f }),
                SlimeEvents(new SlimeController.AnimEvent { func = "HideCollider", time = 0f }),
                SlimeEvents(),
            };
            return slime;
        }).ToArray();

        // The arms of players 1 and 2: no character, Tyrax or Mako; each attack reaches one of the arm's
        // four holes.
        var arms = Controller("RobotArm", new[] { "Idle", "RightAttack01", "LeftAttack01", "RightAttack02", "LeftAttack02" }, new[] { 1f, 0.5f, 0.5f, 0.5f, 0.5f });
        foreach (var attack in new[] { "RightAttack01", "LeftAttack01", "RightAttack02", "LeftAttack02" }) arms.AddTransition(attack, "Idle");
        game.m_Characters1 = RobotArm(game, "Player1Arm", arms, new[] { 0, 1, 4, 5 });
        game.m_Characters2 = RobotArm(game, "Player2Arm", arms, new[] { 2, 3, 5, 6 });
        game.m_Characters2.playerindex = 1;
        game.m_InputCanvas = new[] { Child(root, "Player1Input"), Child(root, "Player2Input") };
        game.m_FrontendInputCanvas = new GameObject[0];
        game.m_SinglePlayerConnectingRoots = new[] { Child(root, "Waiting"), Child(root, "Connected") };
        game.m_TwoPlayerConnectingRoots = Enumerable.Range(0, 6).Select(i => Child(root, "TwoPlayerConnecting" + i)).ToArray();
        game.m_TwoPlayerToyConnectedText = new[] { Child(root, "Player1Toy").AddComponent<Text>(), Child(root, "Player2Toy").AddComponent<Text>() };

        // The 3-2-1 countdown: its clip's end starts the round.
        game.m_CountdownUI = Child(root, "Countdown");
        var countdown = new RuntimeAnimatorController { name = "Countdown" };
        countdown.AddState("321Go", new AnimationClip { name = "321Go", length = 3f });
        game.m_CountdownUI.AddComponent<Animator>().runtimeAnimatorController = countdown;
        var go = new UIAnimEventCatcher.UIAnimEvent();
        go.AddListener(game.After321);
        go.AddListener(game.UnPause);
        game.m_CountdownUI.AddComponent<UIAnimEventCatcher>().m_AnimData = new[] { new UIAnimEventCatcher.AnimEventData { Name = "321Go", time = 3f, _event = go } };

        // Game over: the result screen and its rewards panel.
        game.m_GameOverRoot = Child(root, "GameOver");
        var gameOver = game.m_GameOverRoot.AddComponent<UIWackaGameOver>();
        gameOver.m_GameController = game;
        gameOver.m_Rewards = RewardsPanel(game.m_GameOverRoot);
        Fill(game);

        // The game's front end: one or two players, or exit to the title; one player picks Tyrax or
        // Mari, two play by touch; back returns to the front end. Each player's touch input holds the
        // arm's four attacks; the game pauses from its in-game screen and resumes from the pause screen.
        Child(game.m_FrontendCanvas, "OnePlayer").AddComponent<Button>().onClick.AddListener(game.OnClickOnePlayer);
        Child(game.m_FrontendCanvas, "TwoPlayer").AddComponent<Button>().onClick.AddListener(game.OnClickTwoPlayer);
        Child(game.m_FrontendCanvas, "Exit").AddComponent<Button>().onClick.AddListener(game.OnClickExitMinigame);
        Child(game.m_OnePlayerUI, "Tyrax").AddComponent<Button>().onClick.AddListener(game.StartSinglePlayerAsTyrax);
        Child(game.m_OnePlayerUI, "Mari").AddComponent<Button>().onClick.AddListener(game.StartSinglePlayerAsMari);
        Child(game.m_OnePlayerUI, "Back").AddComponent<Button>().onClick.AddListener(game.OnClickBackToFrontEnd);
        Child(game.m_TwoPlayerUI, "Touch").AddComponent<Button>().onClick.AddListener(game.StartGameUsingTouch);
        Child(game.m_TwoPlayerUI, "Back").AddComponent<Button>().onClick.AddListener(game.OnClickBackToFrontEnd);
        foreach (var attack in new[] { "RightAttack01", "LeftAttack01", "RightAttack02", "LeftAttack02" })
        {
            Child(game.m_InputCanvas[0], attack).AddComponent<Button>().onClick.AddListener(() => game.m_Characters1.PlayAnim(attack));
            Child(game.m_InputCanvas[1], attack).AddComponent<Button>().onClick.AddListener(() => game.m_Characters2.PlayAnim(attack));
        }
        Child(game.m_InGameUI, "Pause").AddComponent<Button>().onClick.AddListener(game.Pause);
        Child(game.m_PauseRoot, "Resume").AddComponent<Button>().onClick.AddListener(game.UnPause);
        root.SetActive(true);
    }

    /// <summary>A controller with one state per clip, in clip order.</summary>
    static RuntimeAnimatorController Controller(string name, string[] states, float[] lengths)
    {
        var controller = new RuntimeAnimatorController { name = name };
        for (int i = 0; i < states.Length; i++) controller.AddState(states[i], new AnimationClip { name = states[i], length = lengths[i], isLooping = states[i] == "Idle" || states[i] == "Dead" });
        return controller;
    }

    /// <summary>The animation events of one slime clip, as an inspector holds them.</summary>
    static SlimeController.AnimEventData SlimeEvents(params SlimeController.AnimEvent[] events) { return new SlimeController.AnimEventData { events = events }; }

    static RobotArm RobotArm(WackaMoleGame game, string name, RuntimeAnimatorController controller, int[] holes)
    {
        var root = Child(game.GamePlayRoot.gameObject, name);
        var arm = root.AddComponent<RobotArm>();
        arm.m_GameController = game;
        arm.m_slimes = holes.Select(i => game.m_Slimes[i]).ToArray();
        arm.m_Characters = new[] { "None", "Tyrax", "Mako" }.Select(character =>
        {
            var model = Child(root, character);
            model.AddComponent<Animator>().runtimeAnimatorController = controller;
            var catcher = model.AddComponent<EventCatcher>();
            catcher.m_RobotArm = arm;
            catcher.m_AnimWackData = Enumerable.Range(0, 5).Select(clip => new EventCatcher.AnimEventData { AnimIndex = (EventCatcher.AnimIndex)clip, events = clip == 0
                ? new[] { new EventCatcher.AnimEvent { func = "AnimStartCallBack", time = 0f } }
                : new[] { new EventCatcher.AnimEvent { func = "AnimStartCallBack", time = 0f }, new EventCatcher.AnimEvent { func = "AnimImpact", time = 0.25f } } }).ToArray();
            return model;
        }).ToArray();
        arm.m_VFXHit = Enumerable.Range(0, 4).Select(i =>
        {
            var hit = Child(root, "Hit" + i);
            var tint = hit.AddComponent<VFXTint>();
            tint.m_ParticleSystems = Enumerable.Range(0, 5).Select(p => Child(hit, "Particles" + p).AddComponent<ParticleSystem>()).ToArray();
            tint.m_TintData = Enumerable.Range(0, 4).Select(c => new VFXTint.TintData()).ToArray();
            return hit.AddComponent<ParticleSystem>();
        }).ToArray();
        arm.m_VFXMiss = Enumerable.Range(0, 4).Select(i => Child(root, "Miss" + i).AddComponent<ParticleSystem>()).ToArray();
        return Fill(arm);
    }

    /// <summary>The minigame results panel, hidden until a result shows it, with its Quit, Restart and
    /// Continue buttons.</summary>
    static UIMinigameRewards RewardsPanel(GameObject parent)
    {
        var panel = Child(parent, "Rewards");
        panel.SetActive(false);
        var rewards = panel.AddComponent<UIMinigameRewards>();
        System.Func<string, int, GameObject[]> roots = (name, count) => Enumerable.Range(0, count).Select(i => Child(panel, name + i)).ToArray();
        System.Func<string, UIValueText> value = name => Fill(Child(panel, name).AddComponent<UIValueText>());
        rewards.m_Buttons = new[] { "Quit", "Restart", "Continue" }.Select(name => Child(panel, name).AddComponent<Button>()).ToArray();
        rewards.m_Buttons[0].onClick.AddListener(rewards.OnClickQuit);
        rewards.m_Buttons[1].onClick.AddListener(rewards.OnClickRestart);
        rewards.m_Buttons[2].onClick.AddListener(rewards.OnClickContinue);
        rewards.m_RewardRoots = roots("Reward", 2);
        rewards.m_StatRoots = roots("Stats", 2);
        rewards.m_ScoreRoots = roots("Score", 2);
        rewards.m_StatRootsP1 = roots("StatP1", 2);
        rewards.m_StatRootsP2 = roots("StatP2", 2);
        rewards.m_StatTextP1 = new[] { Child(panel, "StatNameP1_0").AddComponent<Text>(), Child(panel, "StatNameP1_1").AddComponent<Text>() };
        rewards.m_StatTextP2 = new[] { Child(panel, "StatNameP2_0").AddComponent<Text>(), Child(panel, "StatNameP2_1").AddComponent<Text>() };
        rewards.m_StatTextValueP1 = new[] { value("StatP1_0"), value("StatP1_1") };
        rewards.m_StatTextValueP2 = new[] { value("StatP2_0"), value("StatP2_1") };
        rewards.m_ScoreTextValueP1 = value("ScoreP1");
        rewards.m_ScoreTextValueP2 = value("ScoreP2");
        rewards.m_PersonalBestRoots = roots("PersonalBest", 2);
        rewards.m_PersonalBestValue = value("PersonalBestValue");
        rewards.m_StarRoots = roots("Star", 5);
        rewards.m_FinalScoreTextValue = value("FinalScoreValue");
        rewards.m_GoldRewardTextValue = value("Gold");
        rewards.m_FragmentsRewardTextValue = value("Fragments");
        rewards.m_sfx = new int[10];
        return Fill(rewards);
    }

    /// <summary>The flight minigame's prefabs (game assets 950-954): the pickup, whose one visual per
    /// pickup type is shown as it is rolled and whose mesh keeps its effect alive until it is taken; the
    /// reticle canvas; the flight jetpack with its minigame trail; the players' flight animator; a
    /// blank effect. Its scene serves both flight maps.</summary>
    static void RegisterFlight()
    {
        var pickup = EngineHost.NewPrefab("FlightMiniGamePickup");
        pickup.AddComponent<MeshRenderer>();
        pickup.AddComponent<VFXHandler>();
        pickup.AddComponent<FlightMiniGamePickupControl>().m_Entries = Enum.GetNames(typeof(FlightMiniGamePickupType))
            .Select(type => new FlightMiniGamePickupEntry { m_GameObject = Child(pickup, type) }).ToArray();
        EngineHost.RegisterPrefab("FlightMiniGamePickup", pickup);

        var reticle = EngineHost.NewPrefab("HUD Reticle");
        reticle.AddComponent<RectTransform>();
        reticle.AddComponent<Canvas>();
        var handler = reticle.AddComponent<FlightMiniGameReticleHandler>();
        handler.m_BlendCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        var image = Child(reticle, "Reticle");
        handler.m_ReticleTransform = image.AddComponent<RectTransform>();
        handler.m_ReticleImage = image.AddComponent<Image>();
        EngineHost.RegisterPrefab("HUD Reticle", reticle);

        var jetpack = EngineHost.NewPrefab("FlightJetpack");
        var trails = jetpack.AddComponent<JetpackVFXHandler>();
        trails.m_TrailVFX = new ParticleSystem[0];
        trails.m_MinigameTrailVFX = new[] { Child(jetpack, "Trail").AddComponent<ParticleSystem>() };
        EngineHost.RegisterPrefab("FlightJetpack", jetpack);

        var flyer = Controller("FlightPlayerAnimator", new[] { "Idle", "Collect", "Win", "Lose", "Spin" }, new[] { 1f, 0.5f, 2f, 2f, 1f });
        flyer.AddParameter("TurnBlend", AnimatorControllerParameterType.Float);
        EngineHost.RegisterPrefab("FlightPlayerAnimator", flyer);

        // The effect of a coin taken or an enemy downed: blank, so it is over at once.
        var effect = EngineHost.NewPrefab("FlightEffect");
        effect.AddComponent<VFXHandler>();
        EngineHost.RegisterPrefab("FlightEffect", effect);

        EngineHost.RegisterScene("FlightMiniGame", BuildFlight);
    }

    /// <summary>The flight loop: a circle of eight waypoints of this radius round the origin; the first
    /// waypoint counts the laps and sets the corridor.</summary>
    const float FlightRadius = 100f;

    /// <summary>A point of the flight loop, a fraction of the way round from its first waypoint.</summary>
    static Vector3 FlightLoopPoint(float fraction, float height = 0f)
    {
        float angle = fraction * 2f * Mathf.PI;
        return new Vector3(FlightRadius * Mathf.Sin(angle), height, -FlightRadius * Mathf.Cos(angle));
    }

    /// <summary>The heading along the flight loop at that fraction of the way round.</summary>
    static Quaternion FlightLoopHeading(float fraction)
    {
        return Quaternion.Euler(0f, 90f - fraction * 360f, 0f);
    }

    /// <summary>The flight minigame's scene (maps 1301 and 1302): MiniGameManager with the figure
    /// connector; the HUD with player connect, the 3-2-1 countdown whose clip's end starts the flight,
    /// the health bars, the respawn prompts and the results panel; two cameras; the looping spline and
    /// its two character spawners; a wave spawner at the start that releases a ring of coins, a score
    /// buff, a bomb and two enemies.</summary>
    static void BuildFlight()
    {
        var root = new GameObject("FlightMiniGame");
        root.SetActive(false);
        var manager = root.AddComponent<MiniGameManager>();
        root.AddComponent<MiniGameFigureConnector>();
        manager.m_BackupMiniGameMapDefinition = 1301;
        manager.m_OnDevicePlayers = new[] { 1, 2 };
        manager.m_SpeedUpgradeCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        manager.m_AttractCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

        var spline = Child(root, "FlightPath").AddComponent<FlightMiniGameSpline>();
        spline.m_IsLooping = true;
        spline.m_LylatWaypointArray.m_Points = Enumerable.Range(0, 8).Select(i => new Waypoint { m_Position = FlightLoopPoint(i / 8f) }).ToArray();
        var start = spline.m_LylatWaypointArray.m_Points[0];
        start.m_Flags = Waypoint.WaypointFlags.IncrementLap | Waypoint.WaypointFlags.ModifySplineDistance;
        start.m_SplineDistance = new[] { 1.5f, 1.5f };

        manager.m_CharacterSpawners = Enumerable.Range(0, 2).Select(i =>
        {
            var spawner = Child(root, "Player" + (i + 1) + "Spawner").AddComponent<FlightMiniGameCharacterSpawner>();
            spawner.transform.position = FlightLoopPoint(0.02f + 0.01f * i);
            spawner.m_FlightPath = spline;
            spawner.m_PlayerIndex = i;
            spawner.m_DefaultCharacterID = i + 1;
            return spawner;
        }).ToArray();
        manager.m_PlayerCameras = Enumerable.Range(0, 2).Select(i =>
        {
            var camera = Child(root, "Player" + (i + 1) + "Camera");
            if (i == 0) camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            return camera.AddComponent<FlightMiniGameCamera>();
        }).ToArray();
        Child(manager.m_PlayerCameras[0].gameObject, "AudioListener").AddComponent<AudioListener>();

        // The waves: released as the flyers pass the start, all at once.
        var waves = Child(root, "WaveSpawner");
        waves.layer = LayerMask.NameToLayer("PlayerTriggers");
        waves.transform.position = FlightLoopPoint(0.025f);
        waves.transform.rotation = FlightLoopHeading(0.025f);
        var trigger = waves.AddComponent<BoxCollider>();
        trigger.isTrigger = true;
        trigger.size = new Vector3(20f, 20f, 10f);
        var coins = PickupWave(waves, "Coins", 1301, null);
        coins.m_FlightPath = spline;
        coins.m_SpawnCount = 10;
        var spawner = waves.AddComponent<FlightMiniGameObjectSpawner>();
        spawner.m_WaveConfigs = new FlightMiniGameTriggerConfig[] { coins, PickupWave(waves, "Score", 1302, 0.25f), PickupWave(waves, "Bomb", 1303, 0.35f),
            EnemyWave(waves, "Enemy", 0.5f), EnemyWave(waves, "Enemy2", 0.75f) };
        spawner.m_WavesToSpawn = spawner.m_WaveConfigs.Length;
        foreach (var wave in spawner.m_WaveConfigs) wave.m_ConditionArray = new FlightMiniGameTriggerConditionArray { m_Conditions = new FlightMiniGameTriggerCondition[0] };

        manager.m_HudController = FlightHUD(root);
        root.SetActive(true);
    }

    /// <summary>A wave of one enemy (1301) that hovers straight ahead of the flyers that fraction of the
    /// way round, where the loop turns away.</summary>
    static FlightMiniGameEnemyWaveConfig EnemyWave(GameObject parent, string name, float fraction)
    {
        var enemy = Child(parent, name).AddComponent<FlightMiniGameEnemyWaveConfig>();
        enemy.transform.position = FlightLoopPoint(fraction, 4f) + FlightLoopHeading(fraction) * Vector3.forward * 40f;
        enemy.m_EvenlySpaced = true;
        enemy.m_SpawnCount = 1;
        enemy.m_Duration = 120f;
        enemy.m_E1 = enemy.m_E2 = enemy.m_E3 = 1301;
        return enemy;
    }

    /// <summary>A wave of pickups from a pickup list, laid out along a path or one where it stands (that
    /// fraction of the way round the loop).</summary>
    static FlightMiniGamePickupWaveConfig PickupWave(GameObject parent, string name, int pickupList, float? fraction)
    {
        var wave = Child(parent, name).AddComponent<FlightMiniGamePickupWaveConfig>();
        if (fraction.HasValue) wave.transform.position = FlightLoopPoint(fraction.Value);
        wave.m_EvenlySpaced = true;
        wave.m_SpawnCount = 1;
        wave.m_DropTable = pickupList;
        return wave;
    }

    /// <summary>The flight HUD: each panel the controller shows and hides, the menu with its animator;
    /// player connect (its
    /// background and each player's waiting and connect prompts); the countdown, whose "321Go" clip
    /// calls CountdownComplete as it ends; a health bar (speed, ammo and item) and a respawn prompt per
    /// player; the item button; the results panel. There is no separate game-over panel: the results
    /// are the game over.</summary>
    static UIFlightMiniGameHUDController FlightHUD(GameObject parent)
    {
        var root = Child(parent, "HUD");
        var hud = root.AddComponent<UIFlightMiniGameHUDController>();
        foreach (var name in new[] { "m_PlayerDeath", "m_CentreBar", "m_InGame", "m_Menu", "m_1PlayerTimer", "m_2PlayerTimer1", "m_2PlayerTimer2", "m_HowToPlayTablet", "m_HowToPlayToy", "m_Paused" })
            typeof(UIFlightMiniGameHUDController).GetField(name).SetValue(hud, Child(root, name.Substring(2)));

        // The menu, with its restart and quit buttons; its animator switches it over as a restart is confirmed.
        var menu = new RuntimeAnimatorController { name = "FlightMenu" };
        menu.AddState("Idle", new AnimationClip { name = "Idle", length = 1f, isLooping = true });
        menu.AddParameter("Switch", AnimatorControllerParameterType.Trigger);
        hud.m_Menu.AddComponent<Animator>().runtimeAnimatorController = menu;
        Child(hud.m_Menu, "Restart").AddComponent<Button>().onClick.AddListener(hud.RestartButtonClicked);
        Child(hud.m_Menu, "Quit").AddComponent<Button>().onClick.AddListener(hud.QuitButtonClicked);

        hud.m_PlayerConnect = Child(root, "PlayerConnect");
        hud.m_PlayerConnect.SetActive(false);
        var connect = hud.m_PlayerConnect.AddComponent<UIFlightMiniGamePlayerConnect>();
        connect.m_Background = Child(hud.m_PlayerConnect, "Background");
        connect.m_PlayerConnectInfo = Enumerable.Range(1, 2).Select(i => new UIFlightMiniGamePlayerConnect.PlayerConnectInfo
        {
            m_Waiting = Child(hud.m_PlayerConnect, "Player" + i + "Waiting"),
            m_Connect = Child(hud.m_PlayerConnect, "Player" + i + "Connect"),
        }).ToArray();
        hud.m_Player1Connect = Child(hud.m_PlayerConnect, "Player1").AddComponent<RectTransform>();
        Child(hud.m_PlayerConnect, "PlayOnDevice").AddComponent<Button>().onClick.AddListener(() => MiniGameManager.Instance.PlayOnDevice(0));

        hud.m_321Go = Child(root, "321Go");
        hud.m_321Go.SetActive(false);
        var countdown = new RuntimeAnimatorController { name = "321Go" };
        countdown.AddState("321Go", new AnimationClip { name = "321Go", length = 3f });
        hud.m_321Go.AddComponent<Animator>().runtimeAnimatorController = countdown;
        var go = new UIAnimEventCatcher.UIAnimEvent();
        go.AddListener(hud.CountdownComplete);
        hud.m_321Go.AddComponent<UIAnimEventCatcher>().m_AnimData = new[] { new UIAnimEventCatcher.AnimEventData { Name = "321Go", time = 3f, _event = go } };

        hud.m_PlayerHealthBars = Enumerable.Range(0, 2).Select(i =>
        {
            var bar = Child(hud.m_InGame, "Player" + (i + 1) + "Health").AddComponent<UIFlightMiniGamePlayerHealth>();
            bar.m_PlayerIndex = i;
            bar.m_Parent = bar.gameObject;
            Fill(bar);
            bar.m_PickupIcons = Enum.GetValues(typeof(FlightMiniGameItemType)).Cast<FlightMiniGameItemType>().Select(type => new UIFlightMiniGamePlayerHealth.PickupInfo { m_Type = type }).ToArray();
            return bar;
        }).ToArray();
        hud.m_PlayerRespawns = Enumerable.Range(0, 2).Select(i =>
        {
            var respawn = Child(hud.m_PlayerDeath, "Player" + (i + 1) + "Respawn").AddComponent<UIFlightMiniGamePlayerDeath>();
            respawn.m_PlayerIndex = i;
            respawn.m_Parent = respawn.gameObject;
            return Fill(respawn);
        }).ToArray();
        hud.m_Player1UseItem = Child(hud.m_InGame, "UseItem").AddComponent<Button>();
        hud.m_Player1UseItem.onClick.AddListener(() => MiniGameManager.Instance.UsePlayer1Item());
        hud.m_GameComplete = RewardsPanel(root);
        return hud;
    }

    static GameObject ScrollContent(GameObject parent, string name)
    {
        var scroll = Child(parent, name);
        scroll.AddComponent<ScrollRect>();
        return Child(Child(scroll, "Viewport"), "Content");
    }

    static GameObject SlotPrefab(string name)
    {
        var prefab = EngineHost.NewPrefab(name);
        var slot = prefab.AddComponent<UICharacterSlot>();
        slot.m_ToggleObject = prefab.AddComponent<Toggle>();
        Fill(Fill(slot).m_ToyStatus);
        return prefab;
    }

    /// <summary>Fills the screen's unset serialized UI fields as a loaded scene holds them: a
    /// GameObject field gets a child of that name, a field of an engine component or of one of the
    /// project's UI components (UI…) a child that carries it (an Image for a Graphic or
    /// MaskableGraphic). Gameplay components (PlayerBase) are never made.</summary>
    public static T Fill<T>(T screen) where T : Component
    {
        foreach (var field in screen.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            if (field.GetValue(screen) as UnityEngine.Object != null) continue;
            var type = field.FieldType;
            if (type == typeof(GameObject)) field.SetValue(screen, Child(screen.gameObject, field.Name));
            else if (type.IsAssignableFrom(typeof(Image))) field.SetValue(screen, Child(screen.gameObject, field.Name).AddComponent<Image>());
            else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && (type.Assembly == typeof(Component).Assembly || type.Name.StartsWith("UI")))
                field.SetValue(screen, Child(screen.gameObject, field.Name).AddComponent(type));
        }
        return screen;
    }

    public static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    // What the HUD scene's screens need beyond what Fill gives them:
    //   arrays     UIProxy: 6 main menu tabs, 1 ability, 2 weapon-special and 1 combo buttons; UIInventory: 60
    //              bag and 9 equipped slots (hands, head, chest, legs, 4 trinkets), 3 tabs with their scroll
    //              views and detail roots; UIInventoryStats: 16 stat texts; UIUpdateInventoryItemDetails: 3
    //              damage/defence/recovery texts; UIStatView: its rows; UICorestones: 6 stat slots (two
    //              toggles, a lock, two icons), 3 tier fills twice; UIHitMarkManager: 6 hit-mark prefabs (one
    //              per HitmarkType); UIGameLog: 4 lines; UIConversationDialog: 4 options; UIFlourishPopup: 2
    //              canvases (level up, quest complete)
    //   parents    an ability button's holder (its image; the jetpack hides it); the item details' corestone
    //              image's grandparent; the shop's vendor list's scroll view, two up; the thumb pad's first
    //              child holds its UIEmptyImage
    //   groups     "Hero Container" (every inventory slot finds it by name), the tabs, the corestones and
    //              their stats
    //   inactive   the main menu, map, crafting, settings and dialogs' canvases until opened; the target
    //              window's bar, which it copies per panel and shows once the panel has a character
    //   on screen  the side bar's panel down the left edge, the thumb pad's area at the lower left (the
    //              other graphics keep the size and place they are made with)
    /// <summary>The in-game HUD scene: "_HUD_Root", the canvas with its raycaster, holds UIProxy and the
    /// screens, built inactive and activated at the end as a loaded scene wakes; the scene's event
    /// system sits beside it. The proxy's HUD holds the side bar menu (its buttons open the main menu,
    /// the settings and the card scanner, switch character and exit), the HUD buttons and bars, the
    /// target windows, the thumb pad, the game log and the hit marks; its main menu holds the tabbed
    /// screens, its close, help and deck buttons; the settings menu and the dialogs sit beside them.</summary>
    static void BuildHUD()
    {
        var root = new GameObject("_HUD_Root");
        root.SetActive(false);
        root.AddComponent<Canvas>();
        root.AddComponent<GraphicRaycaster>();
        var proxy = root.AddComponent<UIProxy>();
        proxy.m_HUDRoot = Child(root, "HUD");
        proxy.m_GameHudRoot = Child(proxy.m_HUDRoot, "GameHud");
        var sideBar = Child(proxy.m_GameHudRoot, "SideBarMenu");
        sideBar.AddComponent<Animator>();
        var panel = sideBar.AddComponent<Image>().rectTransform;
        panel.position = new Vector3(40f, 360f, 0f);
        panel.sizeDelta = new Vector2(80f, 400f);
        var sideBarMenu = Fill(sideBar.AddComponent<UISideBarMenu>());
        AddButton(sideBarMenu.m_SideBarCanvas, "MainMenuButton").onClick.AddListener(() => proxy.ShowMainMenu(true));
        AddButton(sideBarMenu.m_SideBarCanvas, "CardScannerButton").onClick.AddListener(sideBarMenu.LoadAR);
        AddButton(sideBarMenu.m_SideBarCanvas, "SwitchCharacterButton").onClick.AddListener(sideBarMenu.SwitchCharacter);
        AddButton(sideBarMenu.m_SideBarCanvas, "ExitButton").onClick.AddListener(sideBarMenu.ExitToTitle);
        proxy.m_VirtualJoystickRoot = Child(proxy.m_GameHudRoot, "VirtualJoystick");
        proxy.m_VirtualJoystickRoot.SetActive(false);
        BuildHUDButtons(proxy);
        BuildHUDBars(proxy);
        proxy.m_AreaText = Child(proxy.m_GameHudRoot, "AreaText").AddComponent<UIAreaText>();
        proxy.m_AreaText.m_textobj = proxy.m_AreaText.gameObject.AddComponent<Text>();
        proxy.m_AreaText.gameObject.SetActive(false);

        proxy.m_MainMenuRoot = Child(root, "MainMenu");
        proxy.m_MainMenuRoot.SetActive(false);
        proxy.m_MainMenuCanvas = Child(proxy.m_MainMenuRoot, "MainMenuCanvas");
        // Hidden until the main menu shows it: the map shows in the main menu root without it.
        proxy.m_MainMenuCanvas.SetActive(false);
        proxy.m_MapRoot = Child(proxy.m_MainMenuRoot, "Map");
        proxy.m_MapRoot.SetActive(false);
        proxy.m_CraftingMenuRoot = Child(root, "Crafting");
        proxy.m_CraftingMenuRoot.SetActive(false);
        BuildMainMenuTabs(proxy);
        AddButton(proxy.m_MainMenuCanvas, "CloseButton").onClick.AddListener(() => proxy.ShowMainMenu(false));
        AddButton(proxy.m_MainMenuCanvas, "HelpButton").onClick.AddListener(() => proxy.ShowMenuMenuHelp(true));
        AddButton(proxy.m_MainMenuCanvas, "DeckButton").onClick.AddListener(proxy.NavigateToDeckScreen);

        // The settings menu, held inactive until the side bar's settings button opens it: the joystick
        // toggle shows a checkmark and turns the joystick on and off, the other toggle of its group (on
        // as the joystick starts off) turns it off; no difficulty faces and no HUD elements to switch.
        // Its volume sliders, the auto-retaliate and loot toggles, the difficulty steps and the bug
        // report, help and close buttons call their handlers.
        var settingsMenu = Child(root, "Settings");
        settingsMenu.SetActive(false);
        AddButton(sideBarMenu.m_SideBarCanvas, "SettingsButton").onClick.AddListener(() => settingsMenu.SetActive(true));
        var settings = Fill(settingsMenu.AddComponent<UISettings>());
        settings.OptionsJoystickToggleOn.group = settingsMenu.AddComponent<ToggleGroup>();
        settings.OptionsJoystickToggleOn.graphic = Child(settings.OptionsJoystickToggleOn.gameObject, "Checkmark").AddComponent<Image>();
        settings.OptionsJoystickToggleOn.onValueChanged.AddListener(on => settings.OptionsVirtualJoystick = on);
        var joystickOff = Child(settingsMenu, "OptionsJoystickToggleOff").AddComponent<Toggle>();
        joystickOff.group = settings.OptionsJoystickToggleOn.group;
        joystickOff.isOn = true;
        settings.m_faces = new GameObject[0];
        settings.m_Bars.m_MenuItems = settings.m_Buttons.m_MenuItems = new UISwitchHUDElements.menuItemsClass[0];
        settings.m_musicslider.onValueChanged.AddListener(value => settings.OnMusicVolumeChanged());
        settings.m_sfxslider.onValueChanged.AddListener(value => settings.OnSFXVolumeChanged());
        settings.m_FigureVolumeSlider.onValueChanged.AddListener(value => settings.OnFigureVolumeChanged());
        settings.DisableRetaliateToggle.onValueChanged.AddListener(on => settings.SetAutoRetaliate());
        settings.LootNotificationsToggle.onValueChanged.AddListener(on => settings.SetLootNotifications());
        AddButton(settingsMenu, "DifficultyUpButton").onClick.AddListener(settings.IncreaseDifficulty);
        AddButton(settingsMenu, "DifficultyDownButton").onClick.AddListener(settings.DecreaseDifficulty);
        AddButton(settingsMenu, "BugReportButton").onClick.AddListener(settings.ShowBugReporter);
        AddButton(settingsMenu, "HelpButton").onClick.AddListener(settings.ShowMenuTutorial);
        AddButton(settingsMenu, "CloseButton").onClick.AddListener(settings.CloseSettingsMenu);
        proxy.m_Settings = settings;
        Fill(proxy);
        BuildDialogs(root);
        BuildShop(root);
        BuildQuestHUD(root);
        BuildFlourish(root);
        BuildTutorials(root);
        BuildMapScreen(proxy);
        BuildDungeonDialogs(root);
        root.SetActive(true);
        new GameObject("EventSystem").AddComponent<EventSystem>();
    }

    /// <summary>A new child "name" that is a button.</summary>
    static Button AddButton(GameObject parent, string name)
    {
        return Child(parent, name).AddComponent<Button>();
    }

    /// <summary>The HUD's five ability buttons (slots 0-4), the two weapon-special buttons (slots 5, 6) and the
    /// combo button (slot 7): each sits in a holder whose image stands behind it, which the jetpack
    /// hides, and has its blocker's frame and icon; the map button beside them.</summary>
    static void BuildHUDButtons(UIProxy proxy)
    {
        var buttons = Child(proxy.m_GameHudRoot, "Buttons");
        proxy.m_AbilityButtons = Enumerable.Range(0, 5).Select(i => HUDButton<AbilityButton>(buttons, "Ability" + i, i, AbilityButton.ButtonType.Ability)).ToArray();
        // Pressing an ability button casts its ability, as the scene's wiring has it.
        foreach (var ability in proxy.m_AbilityButtons) ability.GetComponent<Button>().onClick.AddListener(ability.OnAbilityClicked);
        proxy.m_WeaponSpecialButtons = new[]
        {
            HUDButton<WeaponSpecialButton>(buttons, "LeftSpecial", 5, AbilityButton.ButtonType.LeftSpecial),
            HUDButton<WeaponSpecialButton>(buttons, "RightSpecial", 6, AbilityButton.ButtonType.RightSpecial),
        };
        proxy.m_ComboButtons = new[] { HUDButton<ComboButton>(buttons, "Combo", 7, AbilityButton.ButtonType.ComboAndManualAttack) };
        proxy.m_MapButton = Child(buttons, "MapButton").AddComponent<Button>();
    }

    static T HUDButton<T>(GameObject parent, string name, int index, AbilityButton.ButtonType type) where T : AbilityButton
    {
        var holder = Child(parent, name + "Holder");
        holder.AddComponent<Image>();
        var go = Child(holder, name);
        go.AddComponent<Button>();
        go.AddComponent<Animator>();
        var button = go.AddComponent<T>();
        button.m_Index = index;
        button.m_ButtonType = type;
        button.m_AbilityBlocker = Child(go, "AbilityBlocker");
        Child(button.m_AbilityBlocker, "Frame").AddComponent<Image>();
        Child(button.m_AbilityBlocker, "Icon").AddComponent<UISplineSprite>();
        return Fill(button);
    }

    /// <summary>The HUD's level, XP and gold bars, the target windows (the player's panel; the current
    /// target's and the aggro slots', with the find-target button that cycles targets), the thumb pad,
    /// the game log (its lines are its children) and the hit marks (a prefab per HitmarkType).</summary>
    static void BuildHUDBars(UIProxy proxy)
    {
        var hud = proxy.m_GameHudRoot;
        Fill(Child(hud, "PlayerLevel").AddComponent<UIPlayerLevel>());
        Fill(Child(hud, "PlayerXP").AddComponent<UIPlayerXP>());
        var currency = Fill(Child(hud, "PlayerCurrency").AddComponent<UIPlayerCurrency>());
        currency.m_Currency = 1;

        var playerWindow = Child(hud, "PlayerWindow").AddComponent<UITargetWindow>();
        playerWindow.m_ShowPlayer = true;
        playerWindow.m_HealthBarObject = HealthBar(playerWindow.gameObject);
        Fill(playerWindow);
        var aggroWindow = Child(hud, "AggroWindow").AddComponent<UITargetWindow>();
        aggroWindow.m_ShowAggroMobs = aggroWindow.m_ShowPlayerTarget = true;
        aggroWindow.m_HealthBarObject = HealthBar(aggroWindow.gameObject);
        Fill(aggroWindow).m_FindTargetButton.AddComponent<Button>().onClick.AddListener(proxy.CycleTarget);

        var thumbPad = Child(proxy.m_VirtualJoystickRoot, "ThumbPad");
        var padArea = thumbPad.AddComponent<UIEmptyImage>().rectTransform;
        padArea.position = new Vector3(240f, 200f, 0f);
        padArea.sizeDelta = new Vector2(320f, 320f);
        var area = Child(thumbPad, "Area");
        area.AddComponent<RectTransform>();
        area.AddComponent<UIEmptyImage>();
        Fill(thumbPad.AddComponent<UIThumbPad>());

        var log = Child(hud, "GameLog").AddComponent<UIGameLog>();
        log.m_TextLines = new Text[4];
        for (int i = 0; i < log.m_TextLines.Length; i++) log.m_TextLines[i] = Child(log.gameObject, "Line" + i).AddComponent<Text>();

        var hitMarks = Child(hud, "HitMarks").AddComponent<UIHitMarkManager>();
        hitMarks.m_HitmarkPrefabs = new GameObject[System.Enum.GetValues(typeof(UIHitMarkManager.HitmarkType)).Length];
        for (int i = 0; i < hitMarks.m_HitmarkPrefabs.Length; i++)
        {
            hitMarks.m_HitmarkPrefabs[i] = EngineHost.NewPrefab("Hitmark" + (UIHitMarkManager.HitmarkType)i);
            hitMarks.m_HitmarkPrefabs[i].AddComponent<UIHitmark>().m_Text = hitMarks.m_HitmarkPrefabs[i].AddComponent<Text>();
        }
    }

    /// <summary>The bar the target window copies for each of its panels, saved inactive: a panel shows
    /// once it has a character; pressing it selects that character.</summary>
    static GameObject HealthBar(GameObject window)
    {
        var bar = Child(window, "HealthBar");
        bar.AddComponent<Button>().onClick.AddListener(Fill(bar.AddComponent<UITarget>()).OnClicked);
        bar.SetActive(false);
        return bar;
    }

    /// <summary>The main menu's six tabs in a group (inventory, powers, talents, corestones, feedback,
    /// pets), each showing its page as its inspector wiring would; the feedback tab shows the quest
    /// journal.</summary>
    static void BuildMainMenuTabs(UIProxy proxy)
    {
        var tabs = Child(proxy.m_MainMenuCanvas, "Tabs").AddComponent<ToggleGroup>();
        proxy.m_MainMenuTabs = new Toggle[6];
        for (int i = 0; i < proxy.m_MainMenuTabs.Length; i++)
        {
            proxy.m_MainMenuTabs[i] = Child(tabs.gameObject, "Tab" + i).AddComponent<Toggle>();
            proxy.m_MainMenuTabs[i].group = tabs;
        }
        // The first tab is on, showing its screen.
        proxy.m_MainMenuTabs[0].isOn = true;
        var inventory = BuildInventory(proxy.m_MainMenuCanvas);
        proxy.m_MainMenuTabs[0].onValueChanged.AddListener(inventory.gameObject.SetActive);
        inventory.m_AddCorestoneDialog = BuildAddCorestone(proxy.m_MainMenuCanvas).gameObject;
        var corestones = BuildCorestones(proxy.m_MainMenuCanvas);
        proxy.m_MainMenuTabs[3].onValueChanged.AddListener(corestones.gameObject.SetActive);
        BuildTalentsScreen(proxy);
        BuildJournal(proxy);
        BuildPetsScreen(proxy);
    }

    /// <summary>The inventory screen (main menu tab 0): the hero's nine
    /// equipped slots (left and right hand, head, chest, legs, four trinkets) in "Hero Container",
    /// whose toggle group every slot joins; its three tabs (items, unclaimed, currencies) with their
    /// scroll views and detail roots; the 60 bag slots, whose sibling index is their bag index; the six
    /// unclaimed slots; the item details, whose corestone image sits two levels under the panel it
    /// shows; its unclaimed buttons on the unclaimed tab's detail root, whose claim button claims the
    /// unclaimed item picked; the sixteen stat texts.</summary>
    static UIInventory BuildInventory(GameObject menu)
    {
        var screen = Child(menu, "Inventory");
        var inventory = screen.AddComponent<UIInventory>();
        inventory.m_HeroItemsContainer = Child(screen, "Hero Container");
        inventory.m_HeroItemsContainer.AddComponent<ToggleGroup>().allowSwitchOff = true;
        var equipped = new[] { InventorySlot.LeftHand, InventorySlot.RightHand, InventorySlot.Head, InventorySlot.Chest, InventorySlot.Legs,
            InventorySlot.Trinket, InventorySlot.Trinket, InventorySlot.Trinket, InventorySlot.Trinket };
        inventory.m_equippedItems = new UIInventorySlot[equipped.Length];
        for (int i = 0; i < equipped.Length; i++)
            inventory.m_equippedItems[i] = InventorySlotObject(inventory.m_HeroItemsContainer, equipped[i] + (i < 5 ? "" : (i - 5).ToString()), equipped[i], i < 5 ? 0 : i - 5);

        inventory.m_TabToggleGroup = Child(screen, "Tabs").AddComponent<ToggleGroup>();
        inventory.m_TabsToggles = new Toggle[3];
        inventory.m_TabScrollViewRoots = new GameObject[3];
        inventory.m_TabDetailRoots = new GameObject[3];
        var tabNames = new[] { "Items", "Unclaimed", "Currencies" };
        for (int i = 0; i < 3; i++)
        {
            inventory.m_TabsToggles[i] = Child(inventory.m_TabToggleGroup.gameObject, tabNames[i]).AddComponent<Toggle>();
            inventory.m_TabsToggles[i].group = inventory.m_TabToggleGroup;
            inventory.m_TabScrollViewRoots[i] = Child(screen, tabNames[i] + "ScrollView");
            inventory.m_TabDetailRoots[i] = Child(screen, tabNames[i] + "Details");
        }
        var bag = Child(inventory.m_TabScrollViewRoots[0], "Bag");
        inventory.m_bagItems = new UIInventorySlot[60];
        for (int i = 0; i < inventory.m_bagItems.Length; i++) inventory.m_bagItems[i] = InventorySlotObject(bag, "BagSlot" + i, InventorySlot.Bag, i);
        for (int i = 0; i < global::UserInventory.MAX_NUM_UNCLAIMED_ITEMS; i++) InventorySlotObject(inventory.m_TabScrollViewRoots[1], "UnclaimedSlot" + i, InventorySlot.Unclaimed, i);

        var details = Child(inventory.m_TabDetailRoots[0], "ItemDetails").AddComponent<UIUpdateInventoryItemDetails>();
        details.m_CorestoneImage = Child(Child(Child(details.gameObject, "CorestonePanel"), "CorestoneFrame"), "CorestoneImage").AddComponent<Image>();
        details.m_DamageDefenseRecoveryText = new Text[3];
        for (int i = 0; i < 3; i++) details.m_DamageDefenseRecoveryText[i] = Child(details.gameObject, "DamageDefenseRecovery" + i).AddComponent<Text>();
        details.m_HelpTextInventoryItems = new[] { Child(details.gameObject, "ItemHelp") };
        details.m_StatView = StatView(details.gameObject, 8);
        details.m_ItemToggle = Child(details.gameObject, "ItemToggle").AddComponent<Toggle>();
        details.m_CorestoneToggle = Child(details.gameObject, "CorestoneToggle").AddComponent<Toggle>();
        details.m_SelectionToggleGroup = Child(details.gameObject, "SelectionToggles").AddComponent<ToggleGroup>();
        details.m_ItemToggle.group = details.m_CorestoneToggle.group = details.m_SelectionToggleGroup;
        details.m_UnclaimedButtonsContainer = Child(inventory.m_TabDetailRoots[1], "UnclaimedButtons");
        details.m_ClaimItemButton = AddButton(details.m_UnclaimedButtonsContainer, "ClaimButton");
        inventory.m_details = Fill(details);

        var stats = Child(inventory.m_TabDetailRoots[0], "Stats").AddComponent<UIInventoryStats>();
        stats.m_statText = new Text[System.Enum.GetValues(typeof(UIInventoryStats.StatIndex)).Length];
        for (int i = 0; i < stats.m_statText.Length; i++) stats.m_statText[i] = Child(stats.gameObject, ((UIInventoryStats.StatIndex)i).ToString()).AddComponent<Text>();
        inventory.m_inventorystats = Fill(stats);
        inventory.m_toggleGroup = inventory.m_HeroItemsContainer.GetComponent<ToggleGroup>();
        details.m_ClaimItemButton.onClick.AddListener(inventory.ClaimUnclaimedItem);
        return Fill(inventory);
    }

    /// <summary>An inventory slot: its toggle on itself, its icon, background, quantity and four arrows.</summary>
    static UIInventorySlot InventorySlotObject(GameObject parent, string name, InventorySlot slot, int index)
    {
        var go = Child(parent, name);
        var item = go.AddComponent<UIInventorySlot>();
        item.m_InventorySlot = slot;
        item.m_SlotIndex = index;
        item.m_ToggleObject = go.AddComponent<Toggle>();
        item.m_Arrows = new GameObject[4];
        for (int i = 0; i < item.m_Arrows.Length; i++) item.m_Arrows[i] = Child(go, "Arrow" + i);
        return Fill(item);
    }

    /// <summary>A stat view with its rows (no foldout).</summary>
    static UIStatView StatView(GameObject parent, int rows)
    {
        var view = Child(parent, "StatView").AddComponent<UIStatView>();
        view.m_stats = new UIStatEntry[rows];
        for (int i = 0; i < rows; i++) view.m_stats[i] = Fill(Child(view.gameObject, "Stat" + i).AddComponent<UIStatEntry>());
        return view;
    }

    /// <summary>The add-corestone picker that the inventory and the pets screen open: its dialog held
    /// hidden, its content root for the 60 items it makes from its prefab (a toggle and the item), its
    /// add button.</summary>
    static UIAddCorestone BuildAddCorestone(GameObject menu)
    {
        var picker = Child(menu, "AddCorestone").AddComponent<UIAddCorestone>();
        picker.m_AddCorestoneDialog = Child(picker.gameObject, "Dialog");
        picker.m_AddCorestoneDialog.SetActive(false);
        picker.m_togglegroup = picker.m_AddCorestoneDialog.AddComponent<ToggleGroup>();
        picker.m_corestoneContentRoot = Child(picker.m_AddCorestoneDialog, "Content");
        picker.m_AddCorestonebutton = AddButton(picker.m_AddCorestoneDialog, "AddButton");
        picker.m_AddCorestonebutton.onClick.AddListener(picker.OnClickAddCoreStone);
        picker.m_statview = StatView(picker.m_AddCorestoneDialog, 8);
        var prefab = EngineHost.NewPrefab("AddCorestoneItem");
        prefab.AddComponent<Toggle>();
        var item = prefab.AddComponent<UIAddCorestoneItem>();
        item.m_InventorySlot = InventorySlot.Bag;
        item.m_ToggleObject = prefab.GetComponent<Toggle>();
        Fill(item);
        picker.m_corestoneItemPrefab = prefab;
        return picker;
    }

    /// <summary>The corestone screen (main menu tab 3), inactive until its tab is on: its stone list
    /// made from its prefab (a toggle and the item), its panels, and per stat slot (six) a toggle in
    /// each of two sets (in one group), a lock and two icons; per tier (three) two fills.</summary>
    static UICorestones BuildCorestones(GameObject menu)
    {
        var screen = Child(menu, "Corestones");
        screen.SetActive(false);
        var corestones = screen.AddComponent<UICorestones>();
        corestones.m_togglegroup = Child(screen, "Stones").AddComponent<ToggleGroup>();
        corestones.m_togglegroup.allowSwitchOff = true;
        corestones.m_corestoneContentRoot = corestones.m_togglegroup.gameObject;
        var prefab = EngineHost.NewPrefab("CorestoneItem");
        var item = prefab.AddComponent<UICorestoneItem>();
        item.m_ToggleObject = prefab.AddComponent<Toggle>();
        corestones.m_corestoneItemPrefab = Fill(item).gameObject;

        corestones.m_overviewStatsStrings = Texts(screen, "OverviewStat", 6);
        corestones.m_overviewOtherStrings = Texts(screen, "OverviewOther", 3);
        corestones.m_progresstogglegroup = Child(screen, "Progress").AddComponent<ToggleGroup>();
        corestones.m_progresstogglegroup.allowSwitchOff = true;
        corestones.m_progressToggles1 = new Toggle[6];
        corestones.m_progressToggles2 = new Toggle[6];
        corestones.m_progressLocks = new GameObject[6];
        corestones.m_Icons1 = new Image[6];
        corestones.m_Icons2 = new Image[6];
        for (int i = 0; i < 6; i++)
        {
            corestones.m_progressToggles1[i] = Child(corestones.m_progresstogglegroup.gameObject, "Stat" + i).AddComponent<Toggle>();
            corestones.m_progressToggles2[i] = Child(corestones.m_progresstogglegroup.gameObject, "StatUnavailable" + i).AddComponent<Toggle>();
            corestones.m_progressToggles1[i].group = corestones.m_progressToggles2[i].group = corestones.m_progresstogglegroup;
            corestones.m_progressLocks[i] = Child(corestones.m_progressToggles1[i].gameObject, "Lock");
            corestones.m_Icons1[i] = Child(corestones.m_progressToggles1[i].gameObject, "Icon").AddComponent<Image>();
            corestones.m_Icons2[i] = Child(corestones.m_progressToggles2[i].gameObject, "Icon").AddComponent<Image>();
        }
        corestones.m_progressTierfills1 = new UISplineSprite[3];
        corestones.m_progressTierfills2 = new UISplineSprite[3];
        for (int i = 0; i < 3; i++)
        {
            corestones.m_progressTierfills1[i] = Child(corestones.m_progresstogglegroup.gameObject, "TierFill" + i).AddComponent<UISplineSprite>();
            corestones.m_progressTierfills2[i] = Child(corestones.m_progresstogglegroup.gameObject, "TierFillUnavailable" + i).AddComponent<UISplineSprite>();
        }
        corestones.m_corestoneProgressRoot = corestones.m_progresstogglegroup.gameObject;
        return Fill(corestones);
    }

    static Text[] Texts(GameObject parent, string name, int count)
    {
        var texts = new Text[count];
        for (int i = 0; i < count; i++) texts[i] = Child(parent, name + i).AddComponent<Text>();
        return texts;
    }

    /// <summary>The conversation dialog: its canvas hidden; four option buttons, each with its text as
    /// a child.</summary>
    static void BuildDialogs(GameObject root)
    {
        var conversation = Child(root, "ConversationDialog").AddComponent<UIConversationDialog>();
        conversation.m_DialogCanvas = Child(conversation.gameObject, "Canvas");
        conversation.m_DialogCanvas.SetActive(false);
        conversation.m_TextContentRoot = Child(conversation.m_DialogCanvas, "TextContent");
        conversation.m_OptionsContentRoot = Child(conversation.m_DialogCanvas, "OptionsContent");
        conversation.m_OptionObjects = new GameObject[4];
        for (int i = 0; i < conversation.m_OptionObjects.Length; i++)
        {
            conversation.m_OptionObjects[i] = Child(conversation.m_OptionsContentRoot, "Option" + i);
            conversation.m_OptionObjects[i].AddComponent<Button>();
            Child(conversation.m_OptionObjects[i], "Text").AddComponent<UIGameText>();
        }
        Fill(conversation);
    }

    /// <summary>The shop: its dialog hidden; its vendor list two levels under its scroll view, made
    /// from the vendor item prefab, and its bag list, made from the inventory item prefab (each a
    /// toggle and the item); the selected item's panel with its stat view and foldout; the currency
    /// shown beside it; the buy, sell, help and close buttons.</summary>
    static void BuildShop(GameObject root)
    {
        var shop = Child(root, "Shop").AddComponent<UIShop>();
        shop.m_DialogCanvas = Child(shop.gameObject, "Dialog");
        shop.m_DialogCanvas.SetActive(false);
        shop.m_togglegroup = shop.m_DialogCanvas.AddComponent<ToggleGroup>();
        shop.m_togglegroup.allowSwitchOff = true;
        shop.m_vendorContentRoot = ScrollContent(shop.m_DialogCanvas, "VendorItems");
        shop.m_playerContentRoot = ScrollContent(shop.m_DialogCanvas, "PlayerItems");
        var vendorItem = EngineHost.NewPrefab("ShopVendorItem");
        vendorItem.AddComponent<Toggle>();
        shop.m_vendorItemPrefab = Fill(vendorItem.AddComponent<UIShopVendorItem>()).gameObject;
        var inventoryItem = EngineHost.NewPrefab("ShopInventoryItem");
        var slot = inventoryItem.AddComponent<UIShopInventoryItem>();
        slot.m_ToggleObject = inventoryItem.AddComponent<Toggle>();
        shop.m_inventoryItemPrefab = Fill(slot).gameObject;
        shop.m_SelectedItem = Child(shop.m_DialogCanvas, "SelectedItem").AddComponent<UIShopSelectedItem>();
        shop.m_SelectedItem.m_statview = StatView(shop.m_SelectedItem.gameObject, 8);
        Fill(Fill(shop.m_SelectedItem).m_foldout);
        Fill(Fill(shop).m_DisplayedCurrency);
        shop.m_BuyButton.onClick.AddListener(shop.DoTransactionBuy);
        shop.m_SellButton.onClick.AddListener(shop.DoTransactionSell);
        AddButton(shop.m_DialogCanvas, "HelpButton").onClick.AddListener(shop.ShowMenuTutorial);
        AddButton(shop.m_DialogCanvas, "CloseButton").onClick.AddListener(shop.CloseDialog);
    }

    /// <summary>New children "name0", "name1", ...</summary>
    static GameObject[] Children(GameObject parent, string name, int count)
    {
        return Enumerable.Range(0, count).Select(i => Child(parent, name + i)).ToArray();
    }

    /// <summary>Components of the given type on new children "name0", "name1", ...</summary>
    static T[] Children<T>(GameObject parent, string name, int count) where T : Component
    {
        return Children(parent, name, count).Select(child => child.AddComponent<T>()).ToArray();
    }

    /// <summary>The main menu's talents and powers pages (tabs 2 and 1), hidden until their tabs show
    /// them. Talents: three element toggles, twelve talent slots (two a row) and five abilities, whose toggles sit on
    /// the slots in one group; the screen itself is the page's last child, so that its toggles are
    /// enabled (and in their groups) when it sets them up; its plus button buys a point in the talent
    /// picked, its refund button gives the points back. Powers: the ability rows made from a prefab,
    /// five control-bar slots and the two weapon abilities.</summary>
    static void BuildTalentsScreen(UIProxy proxy)
    {
        var talentsPage = Child(proxy.m_MainMenuCanvas, "Talents");
        talentsPage.SetActive(false);
        proxy.m_MainMenuTabs[2].onValueChanged.AddListener(talentsPage.SetActive);
        var elementGroup = talentsPage.AddComponent<ToggleGroup>();
        var talentGroup = Child(talentsPage, "TalentToggles").AddComponent<ToggleGroup>();
        talentGroup.allowSwitchOff = true;
        var elements = Children<Toggle>(talentsPage, "Element", 3);
        var slots = Children<UITalentItem>(talentsPage, "Talent", 12);
        var abilities = Children<UITalentAbility>(talentsPage, "Ability", 5);
        foreach (var slot in slots)
        {
            slot.m_Toggle = slot.gameObject.AddComponent<Toggle>();
            Fill(slot).m_Toggle.group = talentGroup;
        }
        foreach (var ability in abilities)
        {
            ability.m_Toggle = ability.gameObject.AddComponent<Toggle>();
            Fill(ability).m_Toggle.group = talentGroup;
        }
        var talents = Child(talentsPage, "Screen").AddComponent<UITalents>();
        talents.m_ElementToggleGroup = elementGroup;
        talents.m_TalentToggleGroup = talentGroup;
        talents.m_ElementToggles = elements;
        foreach (var toggle in elements) toggle.group = elementGroup;
        talents.m_ElementImages = elements.Select(toggle => Child(toggle.gameObject, "Icon").AddComponent<Image>()).ToArray();
        talents.m_Talents = slots;
        talents.m_Abilities = abilities;
        talents.m_TalentAbilityJoinVFX = Children(talentsPage, "Join", 4);
        Fill(talents).m_PlusButton.onClick.AddListener(talents.BuyTalent);
        AddButton(talents.gameObject, "RefundButton").onClick.AddListener(talents.RefundTalents);

        var powersPage = Child(proxy.m_MainMenuCanvas, "Powers");
        powersPage.SetActive(false);
        proxy.m_MainMenuTabs[1].onValueChanged.AddListener(powersPage.SetActive);
        var powers = powersPage.AddComponent<UIPower>();
        powers.m_abilityprefab = EngineHost.NewPrefab("AbilityEntry");
        powers.m_abilityprefab.AddComponent<Toggle>();
        powers.m_abilityprefab.AddComponent<Animator>();
        Fill(powers.m_abilityprefab.AddComponent<UIAbilityEntry>());
        powers.m_HUDAbilities = Children<UIAbility>(powersPage, "HudAbility", 5);
        for (int i = 0; i < powers.m_HUDAbilities.Length; i++)
        {
            Fill(powers.m_HUDAbilities[i]).m_abilitybuttonindex = i;
        }
        powers.m_WeaponAbilities = Children<UIWeaponAbilityEntry>(powersPage, "WeaponAbility", 2);
        foreach (var weapon in powers.m_WeaponAbilities) Fill(weapon);
        Fill(powers);
        powers.m_togglegrouphud.allowSwitchOff = powers.m_togglegroup.allowSwitchOff = true;
        foreach (var ability in powers.m_HUDAbilities) ability.m_Toggle.group = powers.m_togglegrouphud;
    }

    /// <summary>The map on the proxy's map root, hidden until the HUD's map button shows it: the map
    /// image that the markers go under, four link arrows (each showing the map it links to), the
    /// compass, the travel button and the close button.</summary>
    static void BuildMapScreen(UIProxy proxy)
    {
        var mapRoot = proxy.m_MapRoot;
        var map = mapRoot.AddComponent<UIMap>();
        map.m_MapImage = Child(mapRoot, "MapImage").AddComponent<UISoftMaskSprite>();
        map.m_Arrows = Children<Button>(mapRoot, "Arrow", 4);
        map.m_Arrows[0].onClick.AddListener(() => map.OnMapLinkClicked(0));
        map.m_Arrows[1].onClick.AddListener(() => map.OnMapLinkClicked(1));
        map.m_Arrows[2].onClick.AddListener(() => map.OnMapLinkClicked(2));
        map.m_Arrows[3].onClick.AddListener(() => map.OnMapLinkClicked(3));
        Fill(map).m_TravelButton.onClick.AddListener(map.OnTravelToMapClicked);
        AddButton(mapRoot, "CloseButton").onClick.AddListener(map.CloseMapMenu);
        proxy.m_MapButton.onClick.AddListener(() => proxy.ShowMapMenu(true));
    }

    /// <summary>The dungeon dialogs, under a hub that is up from the HUD's start, whose three buttons the
    /// dialogs show by mask (the enter dialog's enter button; the exit dialog's leave and tokens
    /// buttons): the enter dialog (the difficulty with its up and down buttons, its faces and loot
    /// colours, its exit button), the exit dialog (time, XP, difficulty face and the tokens earned)
    /// and the tokens dialog with its wheel of ten slots (the win line fifth) and doors, its spend,
    /// claim, nudge up and nudge down buttons, its help and close buttons, and its list of dungeons
    /// (a row prefab with the name and the slots, made per dungeon with tokens) whose token slots (a
    /// prefab with the icon, the count and the toggle that picks the token) share a group.</summary>
    static void BuildDungeonDialogs(GameObject root)
    {
        var dialogs = Child(root, "DungeonDialogs").AddComponent<UIDungeonDialog>();
        dialogs.m_buttons = Children<Button>(dialogs.gameObject, "Button", 3);
        dialogs.m_LootColourInfo = new[] { 10, 20, 50 }.Select(level => new UIDungeonDialog.LootColourInfo { m_Level = level, m_ColorInner = Color.green, m_ColorOuter = Color.blue }).ToArray();
        var flip = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 180f));

        var enter = Child(dialogs.gameObject, "Enter");
        enter.SetActive(false);
        var enterDialog = enter.AddComponent<UIDungeonEnter>();
        enterDialog.m_EnterDungeonButton = dialogs.m_buttons[0];
        dialogs.m_EnterDialog = Fill(enterDialog);
        enterDialog.m_ExitButton.AddComponent<Button>().onClick.AddListener(enterDialog.ExitDialog);
        AddButton(enter, "DifficultyUpButton").onClick.AddListener(enterDialog.IncreaseDifficulty);
        AddButton(enter, "DifficultyDownButton").onClick.AddListener(enterDialog.DecreaseDifficulty);
        dialogs.m_EnterDialog.m_faces = Children(enter, "Face", 11);
        foreach (var tinter in new[] { dialogs.m_EnterDialog.m_InnerTinter, dialogs.m_EnterDialog.m_OuterTinter }) tinter.m_UIElements = new Graphic[] { tinter.gameObject.AddComponent<Image>() };

        var exit = Child(dialogs.gameObject, "Exit");
        exit.SetActive(false);
        dialogs.m_ExitDialog = Fill(exit.AddComponent<UIDungeonExit>());
        dialogs.m_ExitDialog.m_faces = Children(exit, "Face", 11);
        dialogs.m_ExitDialog.m_DungeonTokens = Children<UIDungeonTokenSlot>(exit, "Token", 3);
        foreach (var slot in dialogs.m_ExitDialog.m_DungeonTokens) Fill(slot).rotcurve = flip;
        dialogs.m_buttons[1].onClick.AddListener(dialogs.m_ExitDialog.ExitDungeon);
        dialogs.m_buttons[2].onClick.AddListener(dialogs.m_ExitDialog.ShowTokensDialog);

        var tokensRoot = Child(dialogs.gameObject, "Tokens");
        tokensRoot.SetActive(false);
        var tokens = dialogs.m_TokensDialog = tokensRoot.AddComponent<UIDungeonTokens>();
        tokens.m_buttons = Children<Button>(tokensRoot, "Button", 4);
        tokens.m_buttons[0].onClick.AddListener(tokens.SpendToken);
        tokens.m_buttons[1].onClick.AddListener(tokens.ClaimItem);
        tokens.m_buttons[2].onClick.AddListener(tokens.NudgeUp);
        tokens.m_buttons[3].onClick.AddListener(tokens.NudgeDown);
        AddButton(tokensRoot, "HelpButton").onClick.AddListener(tokens.ShowMenuTutorial);
        AddButton(tokensRoot, "CloseButton").onClick.AddListener(tokens.Hide);
        tokens.m_statview = Child(tokensRoot, "StatView").AddComponent<UIStatView>();
        tokens.m_statview.m_stats = Children<UIStatEntry>(tokens.m_statview.gameObject, "Stat", 6);
        foreach (var stat in tokens.m_statview.m_stats) Fill(stat);
        var dungeons = Child(tokensRoot, "Dungeons").AddComponent<UIPopulateDungeonMaps>();
        dungeons.m_contentroot = ScrollContent(dungeons.gameObject, "DungeonList").transform;
        dungeons.m_togglegroup = dungeons.gameObject.AddComponent<ToggleGroup>();
        dungeons.m_togglegroup.allowSwitchOff = true;
        dungeons.m_dungeonslotprefab = EngineHost.NewPrefab("DungeonRow");
        dungeons.m_dungeonslotprefab.SetActive(false);
        var row = dungeons.m_dungeonslotprefab.AddComponent<UIPopulateDungeonCurrencies>();
        row.m_contentroot = Child(row.gameObject, "Tokens").transform;
        row.m_DungeonName = Child(row.gameObject, "Name").AddComponent<Text>();
        row.m_currencyslotprefab = EngineHost.NewPrefab("DungeonTokenSlot");
        row.m_currencyslotprefab.SetActive(false);
        var tokenSlot = row.m_currencyslotprefab.AddComponent<UICurrencySlot>();
        tokenSlot.m_ToggleObject = tokenSlot.gameObject.AddComponent<Toggle>();
        Fill(tokenSlot);
        Fill(tokens);
        Fill(tokens.m_SecondaryCurrency);
        var wheel = tokens.m_banditwheel;
        wheel.m_DungeonTokens = tokens;
        wheel.m_Doors = tokens.m_banditdoors;
        tokens.m_banditdoors.m_Wheel = wheel;
        wheel.m_ItemToggleGroup = wheel.gameObject.AddComponent<ToggleGroup>();
        wheel.m_ItemToggleGroup.allowSwitchOff = true;
        wheel.m_newrotroot = Child(wheel.gameObject, "Reel");
        wheel.m_newslots = Children<UIBanditSlot>(wheel.m_newrotroot, "Slot", 10);
        foreach (var slot in wheel.m_newslots)
        {
            slot.m_wheel = wheel;
            slot.m_toggle = slot.gameObject.AddComponent<Toggle>();
            Fill(slot).m_toggle.group = wheel.m_ItemToggleGroup;
        }
    }

    /// <summary>The card deck on its page (the one the HUD's deck navigation opens, or the title's
    /// stand-alone deck scene): a toggle for each of the seven orders, eight card faces a page, the next
    /// and previous page buttons, the combo-only toggle, and the card overlay, whose five combo slots
    /// share a group (the stand-alone overlay has no combos). The page is left hidden.</summary>
    static UIDeck BuildDeck(GameObject page, bool standAlone)
    {
        page.SetActive(false);
        var deck = page.AddComponent<UIDeck>();
        deck.m_OrderToggleGroup = page.AddComponent<ToggleGroup>();
        deck.m_OrderToggles = Children<UIDeckOrderEntry>(page, "Order", 7);
        foreach (var order in deck.m_OrderToggles)
        {
            order.m_Toggle = order.gameObject.AddComponent<Toggle>();
            Fill(order).m_Toggle.group = deck.m_OrderToggleGroup;
        }
        deck.m_Cards = Enumerable.Range(0, 8).Select(i => BuildCard(page, "Card" + i)).ToArray();
        AddButton(page, "NextPageButton").onClick.AddListener(deck.IncrementCardPage);
        AddButton(page, "PreviousPageButton").onClick.AddListener(deck.DecreaseCardPage);

        var overlay = deck.m_DeckOverlay = Child(page, "Overlay").AddComponent<UIDeckOverlay>();
        overlay.m_StandAloneMode = standAlone;
        overlay.m_roots = Children(overlay.gameObject, "Root", 2);
        overlay.m_Buttons = Children<Button>(overlay.gameObject, "Button", 5);
        overlay.m_Buttons2 = Children<Button>(overlay.gameObject, "ComboButton", 4);
        overlay.m_Card = BuildCard(overlay.gameObject, "Card");
        overlay.m_togglegroup = overlay.gameObject.AddComponent<ToggleGroup>();
        overlay.m_togglegroup.allowSwitchOff = true;
        overlay.m_comboslots = Children<UIDeckComboSlot>(overlay.gameObject, "ComboSlot", 5);
        foreach (var slot in overlay.m_comboslots)
        {
            slot.m_Toggle = slot.gameObject.AddComponent<Toggle>();
            Fill(slot).m_Toggle.group = overlay.m_togglegroup;
        }
        Fill(overlay);
        Fill(deck);
        return deck;
    }

    /// <summary>A card face as the screens hold it: its tinters, corners, type roots, element and hero
    /// stat icons, the dimmer of a card not owned, and the button over it.</summary>
    static UI3DCard BuildCard(GameObject parent, string name)
    {
        var card = Child(parent, name).AddComponent<UI3DCard>();
        var face = card.gameObject;
        card.m_NameBannerTinters = Children<UITintElements>(face, "NameBanner", 1);
        card.m_CornersText = Children<Text>(face, "CornerText", 4);
        card.m_CornerShapes = Children(face, "CornerShape", 8);
        card.m_CornerRoots = Children(face, "CornerRoot", 4);
        card.m_PrimaryCardTypeRoots = Children(face, "PrimaryType", 8);
        card.m_SecondaryCardTypeRoots = Children(face, "SecondaryType", 8);
        card.m_CardNameText = Children<Text>(face, "Name", 1);
        card.m_ElementsOdd = Children(face, "ElementOdd", 3);
        card.m_ElementImagesOdd = card.m_ElementsOdd.Select(element => element.AddComponent<Image>()).ToArray();
        card.m_ElementsEven = Children(face, "ElementEven", 4);
        card.m_ElementImagesEven = card.m_ElementsEven.Select(element => element.AddComponent<Image>()).ToArray();
        card.m_HeroStatGlows = Children(face, "HeroStatGlow", 3);
        card.m_HeroStatImages = Children<Image>(face, "HeroStat", 3);
        card.m_HeroStatSurrounds = Children<Image>(face, "HeroStatSurround", 3);
        Fill(card).m_DescriptionText.m_rects = new GameObject[0];
        foreach (var tinter in card.m_NameBannerTinters.Concat(new[] { card.m_CardTopTinter, card.m_CardBottomTinter, card.m_CornersTinter }))
        {
            tinter.m_UIElements = new Graphic[] { tinter.gameObject.AddComponent<Image>() };
        }
        Child(face, "Button").AddComponent<Button>();
        return card;
    }

    /// <summary>The main menu's pets page (tab 5), hidden until its tab shows it: the list of pets made
    /// from a prefab (the toggle, name, element, mugshot, level and XP), the chosen pet's model, stats, three
    /// abilities and its battle, spirit and war stones, each with its add, swap and remove buttons (in
    /// the order of CorestoneType) and a toggle in one group; the summon and dismiss buttons.</summary>
    static void BuildPetsScreen(UIProxy proxy)
    {
        var page = Child(proxy.m_MainMenuCanvas, "Pets");
        page.SetActive(false);
        proxy.m_MainMenuTabs[5].onValueChanged.AddListener(page.SetActive);
        var pets = page.AddComponent<UIPets>();
        pets.m_petentryprefab = EngineHost.NewPrefab("PetEntry");
        var entry = pets.m_petentryprefab.AddComponent<UIPetEntry>();
        entry.m_toggle = pets.m_petentryprefab.AddComponent<Toggle>();
        Fill(entry);
        pets.m_corestonetogglegroup = Child(page, "CorestoneToggles").AddComponent<ToggleGroup>();
        pets.m_corestonetogglegroup.allowSwitchOff = true;
        pets.m_corestonetoggles = Children<Toggle>(page, "CorestoneToggle", 3);
        foreach (var toggle in pets.m_corestonetoggles) toggle.group = pets.m_corestonetogglegroup;
        pets.m_corestonebuttons = new[] { PetStoneButtons(page, 0, pets.AddSpiritStone, pets.RemoveSpiritStone),
            PetStoneButtons(page, 1, pets.AddBattleStone, pets.RemoveBattleStone), PetStoneButtons(page, 2, pets.AddWarStone, pets.RemoveWarStone) };
        pets.m_petabilities = Children<UIPetAbility>(page, "Ability", 3);
        foreach (var ability in pets.m_petabilities) Fill(ability);
        pets.m_petcorestones = Children<UIPetCorestone>(page, "Corestone", 3);
        var stoneTypes = new[] { CorestoneItem.CorestoneType.BattleStone, CorestoneItem.CorestoneType.SpiritStone, CorestoneItem.CorestoneType.WarStone };
        for (int i = 0; i < pets.m_petcorestones.Length; i++) Fill(pets.m_petcorestones[i]).m_type = stoneTypes[i];
        pets.m_statview = Child(page, "StatView").AddComponent<UIStatView>();
        pets.m_statview.m_stats = Children<UIStatEntry>(pets.m_statview.gameObject, "Stat", 6);
        foreach (var stat in pets.m_statview.m_stats) Fill(stat);
        Fill(pets).m_summonbutton.onClick.AddListener(pets.SummonPet);
        pets.m_unsummonbutton.onClick.AddListener(pets.DismissPet);
    }

    /// <summary>A pet stone's add, swap and remove buttons: swapping picks a stone as adding does.</summary>
    static UIPets.CorestoneButton PetStoneButtons(GameObject page, int index, UnityAction add, UnityAction remove)
    {
        var buttons = new UIPets.CorestoneButton { m_AddCorestoneButton = AddButton(page, "Add" + index),
            m_SwapCorestoneButton = AddButton(page, "Swap" + index), m_RemoveCorestoneButton = AddButton(page, "Remove" + index) };
        buttons.m_AddCorestoneButton.onClick.AddListener(add);
        buttons.m_SwapCorestoneButton.onClick.AddListener(add);
        buttons.m_RemoveCorestoneButton.onClick.AddListener(remove);
        return buttons;
    }

    /// <summary>The HUD's quest dialogs, hidden until a quest shows them: the offer's Yes and No and the
    /// reward's OK each answer the dialog, then close it.</summary>
    static void BuildQuestHUD(GameObject root)
    {
        var offer = Child(root, "QuestDialog").AddComponent<UIQuestDialog>();
        offer.m_DialogCanvas = Child(offer.gameObject, "DialogCanvas");
        offer.m_DialogCanvas.SetActive(false);
        offer.m_3dCharacter = Child(offer.m_DialogCanvas, "Character").AddComponent<UI3DCharacter>();
        Fill(offer);
        var yes = AddButton(offer.m_DialogCanvas, "YesButton");
        yes.onClick.AddListener(offer.AcceptQuest);
        yes.onClick.AddListener(() => offer._Show(false));
        var no = AddButton(offer.m_DialogCanvas, "NoButton");
        no.onClick.AddListener(offer.DontAcceptQuest);
        no.onClick.AddListener(() => offer._Show(false));

        // The reward choice: its rows are made from a prefab that holds the toggle and the named parts.
        var rewards = Child(root, "QuestRewards").AddComponent<UIQuestRewards>();
        rewards.m_DialogCanvas = Child(rewards.gameObject, "DialogCanvas");
        rewards.m_DialogCanvas.SetActive(false);
        rewards.m_3dCharacter = Child(rewards.m_DialogCanvas, "Character").AddComponent<UI3DCharacter>();
        rewards.m_contentroot = Child(rewards.m_DialogCanvas, "Content");
        rewards.m_rewardprefab = EngineHost.NewPrefab("QuestReward");
        rewards.m_rewardprefab.AddComponent<Toggle>();
        foreach (var name in new[] { "Text Title", "Text Description" }) Child(rewards.m_rewardprefab, name).AddComponent<Text>();
        foreach (var name in new[] { "Image Ability", "Image Ability BG" }) Child(rewards.m_rewardprefab, name).AddComponent<UISplineSprite>();
        Fill(rewards).m_OKButton.onClick.AddListener(rewards.AcceptReward);
        rewards.m_OKButton.onClick.AddListener(() => rewards._Show(false));

        // The quest tab, whose animator plays its clips in the order of UIQuestTabAnimation.AnimIndex;
        // each slide ends in its resting state.
        var tabAnimator = new RuntimeAnimatorController { name = "QuestTab" };
        foreach (var state in new[] { "QuestSlideOff", "QuestSlideIn", "QuestOff", "QuestOn" }) tabAnimator.AddState(state, new AnimationClip { name = state, length = 0.25f });
        tabAnimator.AddTransition("QuestSlideOff", "QuestOff");
        tabAnimator.AddTransition("QuestSlideIn", "QuestOn");
        var tab = Child(root, "QuestTab");
        tab.AddComponent<Animator>().runtimeAnimatorController = tabAnimator;
        tab.SetActive(false);
        var questTab = tab.AddComponent<UIQuestTab>();
        questTab.m_animcontroller = tab.AddComponent<UIQuestTabAnimation>();
        Fill(questTab);
        tab.SetActive(true);
    }

    /// <summary>The quest journal, the page of the main menu's feedback tab (4), hidden until the tab
    /// shows it: its three tabs in a group, showing its pages (quests, achievements, deck); the quest
    /// list in pools of toggles, the selected quest's overview and stage rows and the button that pins
    /// it; the achievements with one filter toggle per AchievementCategory and entries of three tiers
    /// of two sub-achievements; the deck. The journal root sits last, so that its tabs are enabled (and in their group) when it
    /// clicks one.</summary>
    static void BuildJournal(UIProxy proxy)
    {
        var pages = Child(proxy.m_MainMenuCanvas, "QuestJournal");
        pages.SetActive(false);
        proxy.m_MainMenuTabs[4].onValueChanged.AddListener(pages.SetActive);
        var tabs = Child(pages, "Tabs").AddComponent<ToggleGroup>();
        var tabToggles = Enum.GetNames(typeof(UIQuestJournalTabRootIndex)).Select(name => Child(tabs.gameObject, name).AddComponent<Toggle>()).ToArray();
        foreach (var toggle in tabToggles) toggle.group = tabs;
        var journal = Child(pages, "Quests").AddComponent<UIQuestJournal>();
        journal.m_togglegroup = journal.gameObject.AddComponent<ToggleGroup>();
        Func<string, UIQuestJournalButton> button = name =>
        {
            var questButton = Fill(Child(journal.gameObject, name).AddComponent<UIQuestJournalButton>());
            questButton.m_toggle.group = journal.m_togglegroup;
            return questButton;
        };
        journal.m_EpicQuestButtons = new[] { button("Epic0") };
        journal.m_NormalQuestButtons = new[] { button("Quest0"), button("Quest1") };
        journal.m_overviewroots = new[] { Child(journal.gameObject, "NoOverview") };
        journal.m_AvailableQuestRoots = new[] { Child(journal.gameObject, "QuestList"), Child(journal.gameObject, "NoQuests") };
        journal.m_stages = Enumerable.Range(0, 2).Select(i => Fill(Child(journal.gameObject, "Stage" + i).AddComponent<UIQuestJournalStage>())).ToArray();
        Fill(Fill(journal).m_OverviewScrollView);
        AddButton(journal.gameObject, "PinButton").onClick.AddListener(journal.SetActiveQuest);

        var achievements = Child(pages, "Achievements").AddComponent<UIAchievements>();
        achievements.m_FilterToggleGroup = achievements.gameObject.AddComponent<ToggleGroup>();
        achievements.m_FilterToggles = Enum.GetNames(typeof(AchievementCategory)).Select(name => Child(achievements.gameObject, name).AddComponent<Toggle>()).ToArray();
        foreach (var toggle in achievements.m_FilterToggles) toggle.group = achievements.m_FilterToggleGroup;
        achievements.m_AchievementEntries = Enumerable.Range(0, 2).Select(i =>
        {
            var entry = Fill(Child(achievements.gameObject, "Entry" + i).AddComponent<UIAchievementEntry>());
            entry.SubAchievementTiers = Children(entry.gameObject, "Tier", 3);
            entry.SubAchievementEntries = Enumerable.Range(0, 6).Select(sub => Child(entry.SubAchievementTiers[sub / 2], "SubAchievement" + sub)).ToArray();
            entry.m_SubAchievementNames = entry.SubAchievementEntries.Select(sub => sub.AddComponent<Text>()).ToArray();
            return entry;
        }).ToArray();
        journal.gameObject.SetActive(false);
        achievements.gameObject.SetActive(false);

        var deck = BuildDeck(Child(pages, "Deck"), false);
        var journalRoot = Child(pages, "Root").AddComponent<UIQuestJournalRoot>();
        journalRoot.m_TabToggles = tabToggles;
        journalRoot.m_TabRoots = new[] { journal.gameObject, achievements.gameObject, deck.gameObject };
        proxy.m_QuestJournalRoot = journalRoot;
    }

    /// <summary>The HUD's flourish: a level-up and a quest-complete canvas under a hidden root; each
    /// canvas's fanfare ends in the clip event that switches it off and shows the next one.</summary>
    static void BuildFlourish(GameObject root)
    {
        var fanfare = new RuntimeAnimatorController { name = "Fanfare" };
        fanfare.AddState("Fanfare", new AnimationClip { name = "Fanfare", length = 1f, events = new[] { new AnimationEvent { functionName = "SwitchOff", time = 1f } } });
        var flourish = Child(root, "Flourish").AddComponent<UIFlourishPopup>();
        flourish.m_rootcanvas = Child(flourish.gameObject, "Root");
        flourish.m_rootcanvas.SetActive(false);
        flourish.m_canvases = new[] { "LevelUp", "QuestComplete" }.Select(name =>
        {
            var canvas = Child(flourish.m_rootcanvas, name);
            canvas.SetActive(false);
            canvas.AddComponent<Animator>().runtimeAnimatorController = fanfare;
            canvas.AddComponent<UIFanfareSwitchOff>();
            return canvas;
        }).ToArray();
        flourish.m_levelnum = Child(flourish.m_canvases[0], "Level").AddComponent<Text>();
        flourish.m_leveltxt = Child(flourish.m_canvases[0], "Text").AddComponent<Text>();
        flourish.m_questcompletetxt = Child(flourish.m_canvases[1], "Text").AddComponent<Text>();
    }

    /// <summary>The tutorials, hidden until one is shown: the card tutorial's three cards and its close
    /// button, and one walkthrough per interactive tutorial index whose animator turns its pages on the
    /// controller's triggers, with its next and close buttons; every menu's help is the card tutorial 2.</summary>
    static void BuildTutorials(GameObject root)
    {
        var pages = new RuntimeAnimatorController { name = "TutorialPages" };
        pages.AddState("Page0");
        pages.AddState("Page1");
        pages.AddTransition("Page0", "Page1", "Increment");
        pages.AddTransition(null, "Page0", "Reset");
        var tutorials = Child(root, "Tutorials").AddComponent<UITutorialController>();
        tutorials.MenuTutorials = Enumerable.Repeat(2, MenuTutorial.Shop + 1).ToArray();
        tutorials.m_Tutorials = Enumerable.Range(0, 6).Select(i =>
        {
            var canvas = Child(tutorials.gameObject, "Tutorial" + i);
            canvas.SetActive(false);
            var walkthrough = Child(canvas, "Walkthrough").AddComponent<Animator>();
            walkthrough.runtimeAnimatorController = pages;
            walkthrough.enabled = false;
            walkthrough.gameObject.SetActive(false);
            AddButton(canvas, "NextButton").onClick.AddListener(tutorials.AdvanceTutorial);
            AddButton(canvas, "CloseButton").onClick.AddListener(tutorials.EndTutorial);
            return new UITutorialController.tutorial { m_TutorialCanvas = canvas, m_TutorialAnimController = walkthrough };
        }).ToArray();
        tutorials.m_TutorialCanvasRoot = Child(tutorials.gameObject, "CardCanvas");
        tutorials.m_TutorialCanvasRoot.SetActive(false);
        tutorials.m_CardTutorialRoot = Child(tutorials.m_TutorialCanvasRoot, "Cards");
        AddButton(tutorials.m_CardTutorialRoot, "CloseButton").onClick.AddListener(tutorials.EndCardTutorial);
        tutorials.m_TutorialCards = Enumerable.Range(0, 3).Select(i =>
        {
            var card = Child(tutorials.m_CardTutorialRoot, "Card" + i).AddComponent<UITutorialCard>();
            card.RootLinks = Enum.GetNames(typeof(UITutorialCard.RootObjects)).Select(name => Child(card.gameObject, name).AddComponent<RectTransform>().gameObject).ToArray();
            card.m_ListRoots = Enumerable.Range(0, 4).Select(row => Child(card.RootLinks[(int)UITutorialCard.RootObjects.List], "Row" + row)).ToArray();
            card.m_ListIcons = card.m_ListRoots.Select(row => Child(row, "Icon").AddComponent<Image>()).ToArray();
            card.m_ListText = card.m_ListRoots.Select(row => Child(row, "Text").AddComponent<Text>()).ToArray();
            return Fill(card);
        }).ToArray();
    }


    /// <summary>A title scene that signs in by itself: its root holds the spinner, shown until the local
    /// player exists, the screen (hidden until then) and the back button, which leaves for the title.</summary>
    static void ConnectingStandalone(string name, GameObject screen)
    {
        var root = new GameObject(name);
        root.SetActive(false);
        var connecting = root.AddComponent<UIConnectingStandalone>();
        connecting.SpinnerRoot = Child(root, "Spinner");
        screen.SetActive(false);
        screen.transform.SetParent(root.transform);
        connecting.PostConnectObjects = new[] { screen };
        AddButton(root, "BackButton").onClick.AddListener(connecting.ExitToFrontend);
        root.SetActive(true);
    }

    /// <summary>The title's daily rewards, signed in by its scene: the progress ticks, two chests, the
    /// overlays and the winning item's panel, wired before the screen wakes; the chest button opens the
    /// chest, Continue goes on.</summary>
    static void BuildChestRewards()
    {
        var root = new GameObject("Rewards");
        root.SetActive(false);
        var rewards = root.AddComponent<UIDailyRewardSimple>();
        rewards.m_RewardProgressTicks = Enumerable.Range(0, 5).Select(i => Child(root, "Tick" + i)).ToArray();
        rewards.m_ChestObjects = Enumerable.Range(0, 2).Select(i => Child(root, "Chest" + i)).ToArray();
        rewards.m_ChestAnimator = rewards.m_ChestObjects.Select(chest => chest.AddComponent<Animator>()).ToArray();
        rewards.m_Overlays = Enumerable.Range(0, 2).Select(i => Child(root, "Overlay" + i)).ToArray();
        Fill(rewards);
        Fill(rewards.m_SecondaryCurrency);
        Fill(rewards.m_WinningItemQuantity);
        rewards.m_ChestButton.SetActive(false);
        rewards.m_ChestButton.AddComponent<Button>().onClick.AddListener(rewards.OnChestClicked);
        rewards.m_ContinueButton.AddComponent<Button>().onClick.AddListener(rewards.OnContinuePressed);
        ConnectingStandalone("ChestRewards", root);
    }

    /// <summary>A character model (game assets 301, 302) with what the character code finds on it: the
    /// animator, the collider and the skinned mesh with its material on the root.</summary>
    static void RegisterModel(string name)
    {
        var model = EngineHost.NewPrefab(name);
        model.AddComponent<Animator>();
        model.AddComponent<CapsuleCollider>();
        model.AddComponent<SkinnedMeshRenderer>().sharedMaterial = new Material((Shader)null);
        // The rig: the reference bone that slopes tilt, and the bones that turns and hits move.
        var bone = model;
        foreach (var boneName in new[] { "Reference", "T_SH_ROOTJ", "T_SH_Spine01J1", "T_SH_Spine01JTop", "T_SH_Neck01" }) bone = Child(bone, boneName);
        // The attachment points that equipment hangs from.
        var chest = bone.transform.parent.gameObject;
        foreach (var side in new[] { "l", "r" }) Child(Child(chest, side + "ElbowAttachment"), side + "WristAttachment");
        Child(chest, "BackAttachment");
        EngineHost.RegisterPrefab(name, model);
    }

    /// <summary>What the characters in a zone and their combat instantiate: the NPC models (game assets
    /// 311-314), their health bar, the animator controllers with the states the code plays, the
    /// weapons that characters hold (game assets 401, 402), the fireball with its impact, the flame
    /// patch, the loot bag and a hit's pickup.</summary>
    static void RegisterCombatPrefabs()
    {
        foreach (var name in new[] { "Bandit", "Elder", "Pup", "Spirit" }) RegisterModel(name);
        EngineHost.RegisterPrefab("EnemyHealthbar", EngineHost.NewPrefab("EnemyHealthbar"));
        var ripple = EngineHost.NewPrefab("Ripple VFX Looping");
        ripple.AddComponent<VFXHandler>();
        EngineHost.RegisterPrefab("Ripple VFX Looping", ripple);
        var fireball = EngineHost.NewPrefab("Fireball");
        fireball.AddComponent<PooledItemHandler>();
        fireball.AddComponent<ProjectileHandler>().enabled = false;
        EngineHost.RegisterPrefab("Fireball", fireball);
        var impact = EngineHost.NewPrefab("FireballImpact");
        impact.AddComponent<PooledItemHandler>();
        EngineHost.RegisterPrefab("FireballImpact", impact);
        foreach (var name in new[] { "EmberSword", "OakShield" }) EngineHost.RegisterPrefab(name, EngineHost.NewPrefab(name));
        // A bag of loot: it shows the pickup of its kind (its mesh, which keeps the bag alive for its
        // life) and stays where it drops (the engine stand-in stops no body at the floor) until it is
        // collected, flying to the player.
        var lootBag = Pickup("LootBagPickup");
        var bag = lootBag.AddComponent<LootBagPickup>();
        bag.m_Entries = Enumerable.Range(0, (int)LootPickupDefinition.NUM_PICKUPS).Select(kind => new PickupEntry { m_GameObject = Shown(lootBag, ((LootPickupDefinition)kind).ToString()) }).ToArray();
        bag.m_CollectXZCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        bag.m_CollectYCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));
        EngineHost.RegisterPrefab("LootBagPickup", lootBag);
        // A hit's pickup (game asset 209), kept like the bag: a health orb that heals the player (module 4).
        var combatPickup = Pickup("CombatPickup");
        var orb = combatPickup.AddComponent<CombatPickup>();
        orb.m_Entries = new[] { new CombatPickupEntry { m_GameObject = Shown(combatPickup, "Health"), m_PickupType = CollectibleType.Health, m_ModuleID = 4, m_Weight = 1f } };
        orb.m_CollectXZCurve = bag.m_CollectXZCurve;
        orb.m_CollectYCurve = bag.m_CollectYCurve;
        EngineHost.RegisterPrefab("CombatPickup", combatPickup);
        // A patch of flames that abilities leave: it shows (its mesh) until it is removed; two at once.
        var flamePatch = EngineHost.NewPrefab("FlamePatch");
        flamePatch.AddComponent<MeshRenderer>();
        flamePatch.AddComponent<VFXHandler>();
        var patch = flamePatch.AddComponent<ModuleEffectObjectHandler>();
        patch.m_MaxInstances = 2;
        patch.m_Duration = 20;
        patch.m_MovementData = new ModuleEffectObjectHandler.MovementData();
        patch.m_IntervalData = new ModuleEffectObjectHandler.IntervalData();
        EngineHost.RegisterPrefab("FlamePatch", flamePatch);
        foreach (var name in new[] { "PlayerAnimator", "NPCAnimator" })
        {
            var controller = new RuntimeAnimatorController { name = name };
            controller.AddLayer("Upper Body");
            foreach (var state in new[] { "Idle", "WalkRun", "AbilityLoop", "Stunned" }) controller.AddState(state, new AnimationClip { name = state, length = 1f, isLooping = true });
            foreach (var state in new[] { "Spawn", "Death", "Alerted", "IdleExtra01", "IdleExtra02", "AttackLeft", "AttackRight", "AttackRight02", "ManualAttack", "ManualAttackLeft", "AbilityEnter", "AbilityExit", "JetpackEquipped", "JetpackUnequipped" })
                controller.AddState(state, new AnimationClip { name = state, length = 0.5f });
            EngineHost.RegisterPrefab(name, controller);
        }
    }

    /// <summary>A pickup's body, kept in its handler's pool.</summary>
    static GameObject Pickup(string name)
    {
        var pickup = EngineHost.NewPrefab(name);
        pickup.AddComponent<VFXHandler>();
        pickup.AddComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezePosition;
        pickup.AddComponent<CapsuleCollider>();
        return pickup;
    }

    /// <summary>A child that shows its mesh.</summary>
    static GameObject Shown(GameObject parent, string name)
    {
        var child = Child(parent, name);
        child.AddComponent<MeshRenderer>();
        return child;
    }

    /// <summary>What the player's gameplay object instantiates from Resources: its blob shadow, markers
    /// and direction indicator.</summary>
    static void RegisterPlayerMarkers()
    {
        var blobShadow = EngineHost.NewPrefab("CharacterBlobShadow");
        blobShadow.AddComponent<Projector>();
        EngineHost.RegisterPrefab("CharacterBlobShadow", blobShadow);
        var radiusMarker = EngineHost.NewPrefab("Target Mode Radius Marker");
        radiusMarker.AddComponent<WorldMarkerHandler>();
        EngineHost.RegisterPrefab("Target Mode Radius Marker", radiusMarker);
        var navTarget = EngineHost.NewPrefab("NavTargetHighlight");
        navTarget.AddComponent<Projector>().material = new Material(Shader.Find("Projector"));
        navTarget.AddComponent<NavTargetHandler>();
        EngineHost.RegisterPrefab("NavTargetHighlight", navTarget);
        EngineHost.RegisterPrefab("DirectionIndicator", EngineHost.NewPrefab("DirectionIndicator"));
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
        // A layout of buttons per DialogMode, each button named by the answer it gives: Ok; Cancel, Ok;
        // No, Yes; none; the one custom button; the two custom buttons. The custom buttons carry the
        // labels: the one button's m_ButtonText[0], the two buttons' [1] and [2].
        var layouts = new[] { new[] { "Ok" }, new[] { "Cancel", "Ok" }, new[] { "No", "Yes" }, new string[0], new[] { "Custom1" }, new[] { "Custom1", "Custom2" } };
        dialog.m_buttons = new GameObject[layouts.Length];
        for (int i = 0; i < layouts.Length; i++)
        {
            dialog.m_buttons[i] = Child(dialog.m_DialogCanvas, ((UIPopupDialog.DialogMode)i).ToString());
            foreach (var answer in layouts[i].Select(name => (UIPopupDialog.DialogResponse)Enum.Parse(typeof(UIPopupDialog.DialogResponse), name)))
                AnswerButton(dialog.m_buttons[i], answer).onClick.AddListener(() => dialog.OnClick((int)answer));
        }
        dialog.m_ButtonText = new[] { "Custom1/Custom1", "Custom2/Custom1", "Custom2/Custom2" }.Select(path => Child(dialog.m_DialogCanvas.transform.Find(path).gameObject, "Label").AddComponent<Text>()).ToArray();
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

    /// <summary>A dialog's button, named by the answer that it gives.</summary>
    static Button AnswerButton(GameObject layout, UIPopupDialog.DialogResponse answer)
    {
        return Child(layout, answer.ToString()).AddComponent<Button>();
    }

    /// <summary>The user's characters as the game server keeps them, and the characters of figures that
    /// no one has claimed (hasOwner false).</summary>
    public static readonly List<CharacterOverview> Characters = new List<CharacterOverview>();

    /// <summary>The toys (figures and accessories, by their id) that a test has marked genuine: the game
    /// server verifies, claims and links these and refuses every other toy. Nothing in the start marks one.</summary>
    public static readonly HashSet<FusableId> GenuineToys = new HashSet<FusableId>();

    static T Read<T>(NetworkReader reader) { return (T)NetworkInternal.DeserialiseObject(typeof(T), reader); }

    /// <summary>The sequence id of a new character name: one past the largest in use.</summary>
    static int NextSequenceId()
    {
        return Characters.Select(c => c.characterName.SequenceId).DefaultIfEmpty().Max() + 1;
    }

    /// <summary>The game server's answers on the way from the title to a character: the list, create and
    /// rename (refused for a name that the protocol's validation refuses), orphan, select, which spawns
    /// the character entity under the player, and a figure's character, its claim or link and its
    /// verification (each refused for a toy not marked genuine).</summary>
    public static void ServeCharacters(GameServer server)
    {
        Action<NetworkConnection> pushList = connection => server.SendRPC(connection, connection.networkEntity, "SetOwnedCharacterProfiles", null, Characters.Where(c => c.isClientOwner).ToList());
        server.OnRPC("GetOwnedCharacters", (connection, reader) => { pushList(connection); return null; });
        server.OnRPC("CreateDigitalCharacter", (connection, reader) =>
        {
            int type = Read<int>(reader);
            string baseName = Read<string>(reader);
            if (!DisplayName.IsValidDisplayName(baseName)) return CharacterActionReplyCode.FailedDefault;
            Characters.Add(new CharacterOverview { characterDatabaseID = type, characterName = new DisplayName(baseName, NextSequenceId()),
                figureId = FigureId.INVALID, hasOwner = true, isClientOwner = true, level = 1, lastSelectTime = DateTime.UtcNow.Ticks });
            pushList(connection);
            return CharacterActionReplyCode.Succeeded;
        }, typeof(CharacterActionReplyCode));
        server.OnRPC("ChangeCharacterName", (connection, reader) =>
        {
            var name = Read<DisplayName>(reader);
            var character = Characters.First(c => c.characterName == name);
            string baseName = Read<string>(reader);
            if (!DisplayName.IsValidDisplayName(baseName)) return CharacterActionReplyCode.FailedDefault;
            character.characterName = new DisplayName(baseName, character.characterName.SequenceId);
            pushList(connection);
            return CharacterActionReplyCode.Succeeded;
        }, typeof(CharacterActionReplyCode));
        server.OnRPC("OrphanCharacter", (connection, reader) =>
        {
            var name = Read<DisplayName>(reader);
            if (Characters.RemoveAll(c => c.characterName == name) == 0) return OrphanCharacterReplyCode.FailedNotFound;
            pushList(connection);
            return OrphanCharacterReplyCode.Succeeded;
        }, typeof(OrphanCharacterReplyCode));
        server.OnRPC("SelectCharacter", (connection, reader) =>
        {
            var name = Read<DisplayName>(reader);
            var overview = Characters.FirstOrDefault(c => c.characterName == name);
            if (overview == null) return null;
            overview.lastSelectTime = DateTime.UtcNow.Ticks;
            return CreateCharacter(server, connection, overview).GetComponent<CharacterClient>();
        }, typeof(CharacterClient));

        // A figure on the base: its character goes to the player's unowned list (AddUnownedCharacterProfile,
        // the reply's handler); a figure that the server keeps no character for gets no answer.
        server.OnRPC("GetCharacterByFigureId", (connection, reader) =>
        {
            var figure = Read<FigureId>(reader);
            var overview = Characters.FirstOrDefault(c => c.figureId == figure);
            if (overview != null) server.SendRPC(connection, connection.networkEntity, "AddUnownedCharacterProfile", null, overview);
            return null;
        });
        // A claim makes the figure's character the user's, under the name the client gives it; the first
        // claim of a figure's character is reported to the client's analytics.
        server.OnRPC("ClaimFigureLinkedCharacter", (connection, reader) =>
        {
            var figure = Read<FigureId>(reader);
            if (!GenuineToys.Contains(figure)) return CharacterActionReplyCode.FailedDefault;
            var character = Characters.First(c => c.figureId == figure);
            Read<byte[]>(reader);
            character.characterName = new DisplayName(Read<string>(reader), NextSequenceId());
            if (!character.hasOwner) server.SendRPC(connection, connection.networkEntity, "ClaimedToyForTheFirstTime", null, character.characterDatabaseID);
            character.hasOwner = character.isClientOwner = true;
            pushList(connection);
            return CharacterActionReplyCode.Succeeded;
        }, typeof(CharacterActionReplyCode));
        // A link gives the user's digital character the figure, in place of the figure's own character.
        server.OnRPC("LinkFigureToDigitalCharacter", (connection, reader) =>
        {
            var name = Read<DisplayName>(reader);
            var figure = Read<FigureId>(reader);
            if (!GenuineToys.Contains(figure)) return false;
            var figureCharacter = Characters.First(c => c.figureId == figure);
            Characters.Remove(figureCharacter);
            var character = Characters.First(c => c.characterName == name);
            character.figureId = figure;
            character.figureBonusStat = figureCharacter.figureBonusStat;
            pushList(connection);
            return true;
        }, typeof(bool));
        server.OnRPC("VerifyFusable", (connection, reader) => GenuineToys.Contains(Read<FusableId>(reader)), typeof(bool));
    }

    /// <summary>The game server's Character entity under the player: the character with the values
    /// that the server always sends.</summary>
    public static NetworkEntity CreateCharacter(GameServer server, NetworkConnection connection, CharacterOverview overview)
    {
        return server.CreateEntity(connection, (GameObject)Resources.Load("Character"), "Character", connection.networkEntity, entity =>
        {
            var character = entity.GetComponent<CharacterClient>();
            character.m_CharacterDatabaseID.Value = overview.characterDatabaseID;
            character.characterName.Value = overview.characterName;
            character.figureId.Value = overview.figureId;
            character.selectCount.Value++;
            var state = entity.GetComponent<PlayerStateClient>();
            Synced<SyncValueInt>(state, "playerLevel").Value = overview.level;
            state.m_ComboData.Value = new SyncableComboData();
            state.FigureBonusStats = new StatsArrayEntry();
            // Nothing held in the three attachment points (left hand, right hand, back); the three
            // armour slots (head, chest, legs) and the four trinket slots empty.
            var inventory = entity.GetComponent<PlayerInventoryClient>();
            Synced<SyncArrayInt>(inventory, "m_CurrentAttachmentIndices").Fill(() => -1, 3);
            Synced<SyncInventoryItemArray>(inventory, "m_ArmourItemInventory").Fill(() => new SyncableInventoryItem(), 3);
            Synced<SyncInventoryItemArray>(inventory, "m_TrinketItemInventory").Fill(() => new SyncableInventoryItem(), 4);
            // No gathering XP or skill yet in the six orders.
            var gathering = entity.GetComponent<GatheringSpawnPointHandlerClient>();
            Synced<SyncArrayInt>(gathering, "m_GatheringXP").Fill(() => 0, 6);
            Synced<SyncArrayInt>(gathering, "m_GatheringSkills").Fill(() => 0, 6);
            SetScreenState(state, overview);
            // The map's corner that spawn point positions are hashed from.
            foreach (var handler in new NetworkBehaviour[] { entity.GetComponent<NPCSpawnPointHandlerClient>(), entity.GetComponent<GatheringSpawnPointHandlerClient>() })
            {
                var mapMin = Synced<SyncArrayInt>(handler, "m_MapMin");
                foreach (int value in new[] { (int)MapMin.x, (int)MapMin.y, (int)MapMin.z }) mapMin.Add(value);
            }
        });
    }

    /// <summary>What the character's screens index, as the server first sends it: the talents of the
    /// character's three trees (the left secondary at 0, the primary at 8, the right secondary at 20,
    /// each filled to the top row, above the bottom row locked), the abilities on the control bar, the
    /// five empty combo slots, the maps visited (the zone), the recommended difficulty, and the zone's
    /// dungeon entrance and the items that a tap interacts with, active.</summary>
    static void SetScreenState(PlayerStateClient state, CharacterOverview overview)
    {
        var config = GameCore.CharacterDatabase.GetPlayer(overview.characterDatabaseID);
        var trees = new TalentBranch[] { config.m_SecondaryTalents1, config.m_PrimaryTalents, config.m_SecondaryTalents2 };
        for (int tree = 0; tree < trees.Length; tree++)
        {
            int firstTier = 6 - trees[tree].m_Talents.Length;
            for (int row = 0; row < trees[tree].m_Talents.Length; row++)
            {
                foreach (int talent in new[] { trees[tree].m_Talents[row].m_Talent1, trees[tree].m_Talents[row].m_Talent2 })
                {
                    state.Talents().Add(new SyncableTalent(tree, firstTier + row, talent, 0) { m_Locked = firstTier + row > 0 });
                }
            }
        }
        for (int i = 0; i < 5; i++) state.HudAbilities().Add(i < config.abilities.Length ? i : -1);
        for (int i = 0; i < 5; i++) state.AssignedCombos().Add(0);
        state.mapsVisited.Add(1);
        state.m_RecommendedDifficulty.Value = 1;
        var items = state.GetComponent<ImportantItemStateClient>();
        foreach (var item in Interactions.Keys.Append("DungeonEntrance")) items.states[ImportantItemState.StringToHash(item)] = ImportantItem.State.Active;
    }

    /// <summary>The game server puts the stone (0 for none) in the pet's stone slot.</summary>
    static void PetStone(GameServer server, NetworkConnection connection, int pet, int slot, int stone)
    {
        var profiles = connection.networkEntity.GetComponent<UserProfileClient>().PetProfiles();
        int index = Enumerable.Range(0, profiles.Count).First(i => profiles[i].m_CharacterID == pet);
        profiles[index].m_Corestones[slot] = stone;
        profiles.DirtyElement(index);
    }

    /// <summary>The dungeon wheel's rows as the game server fills them on a spin, and the row on the win
    /// line, drawn on the spin, which a nudge moves.</summary>
    public static readonly int[] DungeonWheelItems = { 1, 3, 10, 11, 2 }, DungeonWheelQuantities = { 50, 5, 1, 1, 10 };
    public static int DungeonWheelIndex;

    /// <summary>How many times the game server was told a dungeon was complete.</summary>
    public static int DungeonsCompleted;

    /// <summary>When the character last entered a dungeon, as the game server keeps it.</summary>
    static DateTime DungeonStart;

    /// <summary>The game server starts the run of the dungeon that the character enters, as the exit
    /// reads it: no time or XP yet, and the dungeon tokens that the user holds on entering.</summary>
    static void StartDungeon(NetworkConnection connection, PlayerStateClient state)
    {
        DungeonStart = DateTime.UtcNow;
        state.m_dungeonTimer.Value = 0f;
        state.m_dungeonXP.Value = 0f;
        state.DungeonTokenTotals().Clear();
        var currencies = connection.networkEntity.GetComponent<UserInventoryClient>().Currencies();
        foreach (int token in UIHelpers.GetCurrencies(CurrencyItem.Type.DungeonToken))
        {
            var held = currencies.FirstOrDefault(c => c.m_ID == token);
            state.DungeonTokenTotals().Add(token);
            state.DungeonTokenTotals().Add(held == null ? 0 : held.m_Count);
        }
    }

    /// <summary>The game server's player entity: the user's bag, with the 60 slots that the screens
    /// show, empty.</summary>
    public static void CreatePlayer(NetworkConnection connection, NetworkEntity player)
    {
        Synced<SyncInventoryItemArray>(player.GetComponent<UserInventoryClient>(), "m_BagItemInventory").Fill(() => new SyncableInventoryItem(), 60);
    }

    /// <summary>A synced field of the server's copy of a behaviour, which the client classes keep protected.</summary>
    public static T Synced<T>(NetworkBehaviour behaviour, string field)
    {
        for (var type = behaviour.GetType(); type != null; type = type.BaseType)
        {
            var info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (info != null) return (T)info.GetValue(behaviour);
        }
        return default(T);
    }

    /// <summary>The game server's answers for entering a zone: the character goes to the zone it asks
    /// for, or to map 1 when it asks for -1 (the zone it is in), which goes into its maps visited (a
    /// dungeon starts its run), and once its level is set up the server's NPCs and gathering points are
    /// ready. (Once the player is in it, ServeQuests' answer to "OnLevelReady" sends the zone's
    /// recommended difficulty.)</summary>
    public static void ServeZones(GameServer server)
    {
        server.OnRPC("TransitionToZone", (connection, reader) =>
        {
            int zone = reader.ReadInt32();
            if (zone == -1) zone = 1;
            var state = OnCharacter<PlayerStateClient>(connection);
            if (!state.mapsVisited.Contains(zone)) state.mapsVisited.Add(zone);
            if (GameCore.MapDatabase.GetMapDefinition(zone).IsDungeon()) StartDungeon(connection, state);
            server.UpdateEntities(connection, state.GetComponent<NetworkEntity>());
            return zone;
        }, typeof(int));
        server.OnRPC("OnLevelInitialise", (connection, reader) =>
        {
            server.SendRPC(connection, connection.networkEntity, "ServerNPCsReady", null);
            server.SendRPC(connection, connection.networkEntity, "ServerGatheringPointsReady", null);
            return null;
        });
    }

    /// <summary>The game server places its NPCs at map 1's spawn points, by their hashed positions: a
    /// level just loaded has all of them, so no killed one waits to come back.</summary>
    public static void SpawnNPCs(GameServer server, NetworkConnection connection)
    {
        KilledNPCs.Clear();
        NPCPlacements++;
        var spawns = NPCSpawnPoints.Select((position, i) => { var entry = new NPCSpawnListEntry(); entry.Set(HashPos.GenerateHash(MapMin, position), NPCSpawnIDs[i]); return entry; }).ToList();
        server.SendRPC(connection, connection.networkEntity, "SpawnNPCs", null, spawns);
    }

    /// <summary>The spawn points (by their hash) of the NPCs that the player killed, as the game server
    /// hears of them; it places an NPC there again after the point's respawn time.</summary>
    public static readonly List<int> KilledNPCs = new List<int>();

    /// <summary>How many times the game server has placed a level's NPCs.</summary>
    static int NPCPlacements;

    /// <summary>The spawn point data (its respawn time) of each of map 1's NPC spawn points.</summary>
    public static readonly int[] NPCSpawnPointIDs = { 1 };

    /// <summary>The game server's answers in combat: it hears of the NPCs that the player kills, counts
    /// each kill in the character's statistics, gives the NPC's XP, completes the achievements that the
    /// kills reach and places the NPC again after its spawn point's respawn time; it summons the pet that
    /// the player activates, with the pet's profile (a new pet starts at level 1), cancels it when
    /// dismissed and clears it when it is killed.</summary>
    public static void ServeCombat(GameServer server)
    {
        server.OnRPC("OnEnemyKilled", (connection, reader) =>
        {
            Read<Vector3>(reader);
            int npc = Read<int>(reader), point = Read<int>(reader);
            KilledNPCs.Add(point);
            var statistics = OnCharacter<QuestStatisticsClient>(connection);
            statistics.totalKills.Value++;
            int kills;
            statistics.characterKills.TryGetValue(npc, out kills);
            statistics.characterKills[npc] = kills + 1;
            AwardXP(server, connection, GameCore.CharacterDatabase.GetNPC(npc).XP);
            CompleteAchievements(server, connection);
            MonoSingleton<NetworkEventReceiver>.Instance.StartCoroutine(Respawn(server, connection, point, npc));
            return null;
        });
        server.OnRPC("ActivateStandardPet", (connection, reader) =>
        {
            int pet = Read<int>(reader);
            AddPet(connection, pet);
            server.UpdateEntities(connection, connection.networkEntity);
            var state = OnCharacter<PlayerStateClient>(connection);
            state.m_CurrentActivePetID.Value = pet;
            server.UpdateEntities(connection, state.GetComponent<NetworkEntity>());
            server.SendRPC(connection, state.GetComponent<NetworkEntity>(), "SummonPet", null, pet);
            return null;
        });
        server.OnRPC("DismissPet", (connection, reader) =>
        {
            var state = OnCharacter<PlayerStateClient>(connection);
            state.m_CurrentActivePetID.Value = 0;
            server.UpdateEntities(connection, state.GetComponent<NetworkEntity>());
            server.SendRPC(connection, state.GetComponent<NetworkEntity>(), "CancelCurrentPet", null);
            return null;
        });
        server.OnRPC("KillPet", (connection, reader) =>
        {
            var state = OnCharacter<PlayerStateClient>(connection);
            state.m_CurrentActivePetID.Value = 0;
            server.UpdateEntities(connection, state.GetComponent<NetworkEntity>());
            return null;
        });
    }

    /// <summary>After the spawn point's respawn time the game server places its NPC again, unless the
    /// player has left: the connection is gone or a level loaded since (which placed it).</summary>
    static IEnumerator Respawn(GameServer server, NetworkConnection connection, int point, int npc)
    {
        int index = Array.FindIndex(NPCSpawnPoints, position => HashPos.GenerateHash(MapMin, position) == point), placement = NPCPlacements;
        yield return new WaitForSeconds(GameCore.SpawnPointDatabase.GetNPCSpawnPoint(NPCSpawnPointIDs[index]).m_RespawnTime);
        if (placement != NPCPlacements || !KilledNPCs.Remove(point) || !connection.IsConnected) yield break;
        var entry = new NPCSpawnListEntry();
        entry.Set(point, npc);
        server.SendRPC(connection, connection.networkEntity, "SpawnNPCs", null, new List<NPCSpawnListEntry> { entry });
    }

    /// <summary>The game server gives the character the XP, with its hit mark: XP past the XP curve's
    /// need at the character's level raises the level (the rest carried), kept in its overview, and the
    /// player is told of each level reached.</summary>
    static void AwardXP(GameServer server, NetworkConnection connection, float xp)
    {
        var state = OnCharacter<PlayerStateClient>(connection);
        var playerXP = Synced<SyncValueFloat>(state, "playerXP");
        var level = Synced<SyncValueInt>(state, "playerLevel");
        int reached = level.Value;
        playerXP.Value += xp;
        while (level.Value < CombatData.m_XPCurve.Length && playerXP.Value >= CombatData.m_XPCurve[level.Value])
        {
            playerXP.Value -= CombatData.m_XPCurve[level.Value];
            level.Value++;
        }
        var character = OnCharacter<CharacterClient>(connection);
        Characters.First(c => c.characterName == character.characterName.Value).level = level.Value;
        server.UpdateEntities(connection, state.GetComponent<NetworkEntity>());
        server.SendRPC(connection, state.GetComponent<NetworkEntity>(), "XPAwarded", null, xp, character.m_CharacterDatabaseID.Value);
        while (reached < level.Value) server.SendRPC(connection, connection.networkEntity, "LevelAchieved", null, ++reached);
    }

    /// <summary>The game server completes each achievement that the player has not completed whose graph,
    /// run from its entry, reaches its exit with the character's statistics as they stand: the id goes
    /// into the player's completed achievements, the exit's XP to the character and the client is told.</summary>
    static void CompleteAchievements(GameServer server, NetworkConnection connection)
    {
        var achievements = connection.networkEntity.GetComponent<AchievementManagerClient>();
        var context = new QuestContext { statisticProvider = OnCharacter<QuestStatisticsClient>(connection) };
        foreach (int id in GameCore.QuestDatabase.Achievements.Where(id => !achievements.IsComplete(id)))
        {
            var graph = GameCore.QuestDatabase.Quest(id);
            QuestNode node = graph;
            while (node != null && !(node is QuestExitNode) && node.Execute(context) == QuestNode.Status.Complete) node = node.Advance(graph, context);
            var exit = node as QuestExitNode;
            if (exit == null) continue;
            achievements.completed.Add(id);
            server.UpdateEntities(connection, connection.networkEntity);
            AwardXP(server, connection, exit.xp);
            server.SendRPC(connection, connection.networkEntity, "Complete", null, id);
        }
    }

    /// <summary>The game server gives the user the pet, with a new pet's profile (level 1), unless the
    /// user has it.</summary>
    static void AddPet(NetworkConnection connection, int pet)
    {
        var profiles = connection.networkEntity.GetComponent<UserProfileClient>().PetProfiles();
        if (profiles.Any(profile => profile.m_CharacterID == pet)) return;
        var profile = new SyncablePetProfile();
        profile.SetPetProfile(pet);
        profiles.Add(profile);
    }

    /// <summary>The server's copy of a behaviour of the connection's character.</summary>
    public static T OnCharacter<T>(NetworkConnection connection) where T : Component
    {
        return connection.networkEntity.GetComponentsInChildren<T>(true).Last();
    }

    /// <summary>The game server's answers for control flow: a task that the client asks for runs its
    /// graph from the entry along the first links, handing the client the nodes that the client owns,
    /// giving the quests that it starts, rolling the loot that it spawns, marking its item Interacted
    /// and waiting out its delays; a tap on an item (the request's other form, owner first) marks the
    /// item Interacting and runs the graph of that interaction; item states change in the character's
    /// synced states; a loot bag that the player collects puts its loot in the user's currencies and
    /// bag (refused when the bag has too few free slots), and one that goes uncollected is dropped.</summary>
    public static void ServeControlFlow(GameServer server)
    {
        server.OnRPC("CreateTask", (connection, reader) =>
        {
            // The graph's form (int graph, string owner) has the owner's length after the first four bytes.
            var message = new byte[reader.dataSize - reader.Position];
            for (int i = 0; i < message.Length; i++) message[i] = reader.ReadByte();
            var form = new NetworkReader(message, message.Length);
            if (message.Length >= 6 && BitConverter.ToUInt16(message, 4) == message.Length - 6) RunTask(server, connection, Read<int>(form), Read<string>(form));
            else Interact(server, connection, Read<string>(form), Read<int>(form));
            return null;
        });
        server.OnRPC("CreateAutonomousTask", (connection, reader) => { RunTask(server, connection, Read<int>(reader), null); return null; });
        server.OnRPC("SetState", (connection, reader) => { ChangeState(server, connection, Read<int>(reader), Read<ImportantItem.State>(reader), true); return null; });
        server.OnRPC("ClearState", (connection, reader) => { ChangeState(server, connection, Read<int>(reader), Read<ImportantItem.State>(reader), false); return null; });
        server.OnRPC("OnLootBagCollected", (connection, reader) =>
        {
            int id = Read<int>(reader);
            var bag = UserInventory<SyncInventoryItemArray>(connection, "m_BagItemInventory");
            var loot = Loot[id];
            bool collected = loot.Count(item => !GameCore.ItemDatabase.GetItem(item.ItemID).IsCurrency()) <= bag.Count(item => item.IsEmpty);
            var state = OnCharacter<PlayerStateClient>(connection).GetComponent<NetworkEntity>();
            if (collected)
            {
                Loot.Remove(id);
                foreach (var item in loot)
                {
                    if (GameCore.ItemDatabase.GetItem(item.ItemID).IsCurrency()) AddCurrency(server, connection, item.ItemID, item.Count);
                    else bag[FreeSlot(bag)] = item;
                    server.SendRPC(connection, state, "ShowLootAwarded", null, item.ItemID, item.Count);
                }
                server.UpdateEntities(connection, connection.networkEntity);
            }
            server.SendRPC(connection, state, "LootbagCollected", null, id, collected);
            return null;
        });
        server.OnRPC("OnLootBagDestroyed", (connection, reader) => { Loot.Remove(Read<int>(reader)); return null; });
    }

    static void Interact(GameServer server, NetworkConnection connection, string owner, int interactID)
    {
        ChangeState(server, connection, ImportantItemState.StringToHash(owner), ImportantItem.State.Interacting, true);
        RunTask(server, connection, Interactions[owner][interactID], owner, interactID);
    }

    /// <summary>The game server runs the graph as a coroutine of the behaviour that receives its messages:
    /// at once up to a delay, and the rest on the frame that the delay ends.</summary>
    static void RunTask(GameServer server, NetworkConnection connection, int graphID, string owner, int interactID = -1)
    {
        var graph = (ControlFlowEntryNode)GameCore.ControlFlowDatabase.ControlFlow(graphID);
        MonoSingleton<NetworkEventReceiver>.Instance.StartCoroutine(RunNodes(server, connection, graph, owner, interactID));
    }

    /// <summary>The graph's run, from the entry along the first links.</summary>
    static IEnumerator RunNodes(GameServer server, NetworkConnection connection, ControlFlowEntryNode graph, string owner, int interactID)
    {
        for (ControlFlowNode node = graph; node != null; node = node.links.Count > 0 ? graph.Find(node.links[0]) : null)
        {
            if (node is ControlFlowDelayNode)
            {
                // The delay node counts its own time down, a frame at a time.
                var context = new ControlFlowContext();
                node.Enter(context);
                while (node.Execute(context) == ControlFlowNode.Status.Running) yield return null;
            }
            var command = node as ControlFlowCommandNode;
            if (command == null) continue;
            if (command.command is StartQuestCommand start) StartQuest(server, connection, start.quest, owner);
            else if (command.command is SL.InventoryAddCommand add) SpawnLoot(server, connection, add.dropTable, add.spawnAtPlayer ? null : owner);
            else if (command.command is SL.InteractSelfCommand) ChangeState(server, connection, ImportantItemState.StringToHash(owner), ImportantItem.State.Interacted, true);
            else if (command.command.serverOwned) continue;
            else if (owner == null) server.SendRPC(connection, connection.networkEntity, "ExecuteAutonomous", null, graph.id, node.id);
            else server.SendRPC(connection, connection.networkEntity, "Execute", null, owner, graph.id, interactID, node.id);
        }
    }

    /// <summary>The loot that the game server rolled and placed, by its id, until a bag is collected or gone.</summary>
    static readonly Dictionary<int, List<SyncableInventoryItem>> Loot = new Dictionary<int, List<SyncableInventoryItem>>();
    static int LastLootID;

    /// <summary>The game server's draws: the loot it rolls and the rows that its wheels land on.</summary>
    public static System.Random Draws = new System.Random();

    /// <summary>The game server rolls the drop table (each entry by its chance; a list's entry picked by
    /// weight; quantities within their range) and places the loot in a bag at the item, or at the player
    /// when there is no item, showing the first item's pickup.</summary>
    static void SpawnLoot(GameServer server, NetworkConnection connection, int dropTable, string owner)
    {
        var loot = new List<SyncableInventoryItem>();
        Action<LootDropItemType, int, MinMaxRange> add = (type, item, quantity) =>
        {
            if (type == LootDropItemType.Item) loot.Add(new SyncableInventoryItem(Draws.Next((int)quantity.m_Min, (int)quantity.m_Max + 1), item, 0));
        };
        foreach (var entry in GameCore.LootDatabase.GetDropTable(dropTable).array.entries)
        {
            if (Draws.NextDouble() >= entry.chanceToDrop) continue;
            if (entry.type != LootDropItemType.List) add(entry.type, entry.value, entry.quantityRange);
            else
            {
                var list = GameCore.LootDatabase.GetLootItemList(entry.value).array.entries;
                double draw = Draws.NextDouble() * list.Sum(e => e.weight);
                var picked = list.First(e => (draw -= e.weight) < 0);
                add(picked.type, picked.value, picked.quantityRange);
            }
        }
        if (loot.Count == 0) return;
        Loot[++LastLootID] = loot;
        int pickup = (int)GameCore.ItemDatabase.GetItem(loot[0].ItemID).m_LootPickupDefinition;
        var state = OnCharacter<PlayerStateClient>(connection).GetComponent<NetworkEntity>();
        if (owner == null) server.SendRPC(connection, state, "SpawnLoot", null, LastLootID, pickup);
        else server.SendRPC(connection, state, "SpawnLootAtItem", null, LastLootID, pickup, owner);
    }

    /// <summary>The game server gives the user the quest, held by the owner, unless it is active or
    /// complete, and runs its first node on the client.</summary>
    static void StartQuest(GameServer server, NetworkConnection connection, int id, string owner)
    {
        var quests = OnCharacter<QuestManagerClient>(connection);
        if (quests.IsActive(id) || quests.IsComplete(id)) return;
        quests.active.Add(new QuestManager.SyncableQuest { active = true, id = id, owner = owner });
        server.UpdateEntities(connection, quests.GetComponent<NetworkEntity>());
        server.SendRPC(connection, quests.GetComponent<NetworkEntity>(), "ExecuteQuest", null, owner, id, GameCore.QuestDatabase.Quest(id).links[0]);
    }

    static void ChangeState(GameServer server, NetworkConnection connection, int key, ImportantItem.State state, bool set)
    {
        var items = OnCharacter<ImportantItemStateClient>(connection);
        items.states[key] = set ? items.GetState(key) | state : items.GetState(key) & ~state;
        server.UpdateEntities(connection, items.GetComponent<NetworkEntity>());
    }

    /// <summary>The quest the user pinned, as the game server keeps it.</summary>
    public static int PinnedQuest;

    /// <summary>The game server's answers for quests: it keeps the pin; it takes the node that the client
    /// reports next (an accepted offer moves the quest to stage 0) and runs the quest from there; a chosen
    /// reward goes into the bag; once the client's level is ready it sends the recommended difficulty, has
    /// the zone's items registered, sends each active quest again (the client freed its quests before the
    /// load), tells the client its pin, then places its NPCs.</summary>
    public static void ServeQuests(GameServer server)
    {
        server.OnRPC("QuestPinned", (connection, reader) => { PinnedQuest = Read<int>(reader); return null; });
        server.OnRPC("QuestExecuted", (connection, reader) =>
        {
            var quest = OnCharacter<QuestManagerClient>(connection).active.Find(Read<int>(reader));
            int node = Read<int>(reader);
            if ((Read<QuestReplyFlag>(reader) & QuestReplyFlag.AcceptedQuest) != 0) SetStage(server, connection, quest, 0);
            RunQuest(server, connection, quest, node);
            return null;
        });
        server.OnRPC("AddQuestReward", (connection, reader) =>
        {
            int item = Read<int>(reader);
            UserInventory<SyncInventoryItemArray>(connection, "m_BagItemInventory").Add(new SyncableInventoryItem(Read<int>(reader), item, 0));
            server.UpdateEntities(connection, connection.networkEntity);
            return null;
        });
        server.OnRPC("OnLevelReady", (connection, reader) =>
        {
            // The zone's recommended difficulty (1), now that the player is in it.
            var state = OnCharacter<PlayerStateClient>(connection);
            state.m_RecommendedDifficulty.Value = 1;
            server.UpdateEntities(connection, state.GetComponent<NetworkEntity>());
            var quests = OnCharacter<QuestManagerClient>(connection);
            server.SendRPC(connection, quests.GetComponent<NetworkEntity>(), "InitialiseItems", null);
            foreach (var quest in quests.active) quests.active.Dirty(quest);
            server.UpdateEntities(connection, quests.GetComponent<NetworkEntity>());
            server.SendRPC(connection, quests.GetComponent<NetworkEntity>(), "LevelReady", null, PinnedQuest);
            SpawnNPCs(server, connection);
            return null;
        });
    }

    /// <summary>The game server runs the quest from the node: it sets the stage that an action node names
    /// and goes on along its first link; an exit completes the quest, with its XP; the client's node is
    /// handed to the client; with no node left (an offer declined) the quest is removed, to be offered
    /// again.</summary>
    static void RunQuest(GameServer server, NetworkConnection connection, QuestManager.SyncableQuest quest, int nodeID)
    {
        var quests = OnCharacter<QuestManagerClient>(connection);
        var graph = GameCore.QuestDatabase.Quest(quest.id);
        var node = graph.Find(nodeID);
        while (node is QuestActionNode action && action.command is QuestSetStateAction stage)
        {
            SetStage(server, connection, quest, stage.value);
            node = action.links.Count > 0 ? graph.Find(action.links[0]) : null;
        }
        quest.node = node != null ? node.id : -1;
        var exit = node as QuestExitNode;
        if (node == null || exit != null) quests.active.Remove(quest);
        else server.SendRPC(connection, quests.GetComponent<NetworkEntity>(), "ExecuteQuest", null, quest.owner, quest.id, node.id);
        if (exit != null) Synced<SyncSetInt>(quests, "completed").Add(quest.id);
        server.UpdateEntities(connection, quests.GetComponent<NetworkEntity>());
        if (exit != null) AwardXP(server, connection, exit.xp);
    }

    /// <summary>The game server moves the quest to the stage, telling the client of the change.</summary>
    static void SetStage(GameServer server, NetworkConnection connection, QuestManager.SyncableQuest quest, int stage)
    {
        if (quest.stage == stage) return;
        var quests = OnCharacter<QuestManagerClient>(connection);
        int oldStage = quest.stage;
        quest.stage = stage;
        quests.active.Dirty(quest);
        server.UpdateEntities(connection, quests.GetComponent<NetworkEntity>());
        server.SendRPC(connection, quests.GetComponent<NetworkEntity>(), "UpdateProgress", null, quest.id, oldStage, stage);
    }

    /// <summary>The day whose daily allowance the game server last reset.</summary>
    public static DateTime AllowanceDay = DateTime.UtcNow.Date;

    /// <summary>The rewards wheel's rows, as the game server fills them on a spin, and the row it lands on.</summary>
    public static readonly int[] WheelItems = { 2, 3, 1, 2, 3 }, WheelQuantities = { 5, 50, 100, 10, 20 };
    static int WheelIndex;

    /// <summary>The day whose daily token the game server last awarded, and the user's tokens awarded and
    /// place in the spin sequence (UserDailyRewards.spinSequence), as the server keeps them.</summary>
    public static DateTime TokenDay;
    static int TokensAwarded, SpinSequenceCtr;

    /// <summary>At login the game server awards the day's token when it is due (the token of the spin
    /// sequence's next spin: the second token for a high-value spin), sends the user's counts and the
    /// seconds until the next day's token.</summary>
    static void AwardDailyToken(GameServer server, NetworkConnection connection)
    {
        if (TokenDay != DateTime.UtcNow.Date)
        {
            bool highValue = UserDailyRewards.spinSequence[SpinSequenceCtr] == UserDailyRewards.DailyRewardSpinType.HighValue;
            AddCurrency(server, connection, UIHelpers.GetCurrencies(CurrencyItem.Type.DailyRewardToken)[highValue ? 1 : 0], 1);
            SpinSequenceCtr = (SpinSequenceCtr + 1) % UserDailyRewards.spinSequence.Length;
            TokensAwarded++;
            TokenDay = DateTime.UtcNow.Date;
        }
        var rewards = connection.networkEntity.GetComponent<UserDailyRewardsClient>();
        Synced<SyncValueInt>(rewards, "tokensAwarded").Value = TokensAwarded;
        Synced<SyncValueInt>(rewards, "spinSequenceCtr").Value = SpinSequenceCtr;
        server.UpdateEntities(connection, connection.networkEntity);
        server.SendRPC(connection, connection.networkEntity, "UpdateTokenEarnTimeRemaining", null, (int)(TokenDay.AddDays(1) - DateTime.UtcNow).TotalSeconds);
    }

    /// <summary>The game server's answers for daily and minigame rewards: claimed rewards go into the
    /// user's currencies and the daily allowance resets once a day; a token spins the rewards wheel to a
    /// row the server draws, and the claim pays out that row. (Each login awards the day's token, through
    /// the server's OnLoggedIn.)</summary>
    public static void ServeRewards(GameServer server)
    {
        server.OnRPC("ClaimOfflineReward", (connection, reader) => { AddCurrency(server, connection, Read<int>(reader), Read<int>(reader)); return null; });
        server.OnRPC("ResetDailyOfflineAllowance", (connection, reader) =>
        {
            if (AllowanceDay != DateTime.UtcNow.Date) server.SendRPC(connection, connection.networkEntity, "ResetDailyOfflineAllowance", null);
            AllowanceDay = DateTime.UtcNow.Date;
            return null;
        });
        server.OnRPC("SpinRewardsWheel", (connection, reader) =>
        {
            AddCurrency(server, connection, Read<int>(reader), -1);
            for (int i = 0; i < WheelItems.Length; i++)
            {
                UserInventory<SyncArrayInt>(connection, "m_RewardsLootTable").Add(WheelItems[i]);
                UserInventory<SyncArrayInt>(connection, "m_RewardsLootQuantities").Add(WheelQuantities[i]);
            }
            server.UpdateEntities(connection, connection.networkEntity);
            return WheelIndex = Draws.Next(WheelItems.Length);
        }, typeof(int));
        server.OnRPC("ClaimDailyReward", (connection, reader) =>
        {
            AddCurrency(server, connection, UserInventory<SyncArrayInt>(connection, "m_RewardsLootTable")[WheelIndex], UserInventory<SyncArrayInt>(connection, "m_RewardsLootQuantities")[WheelIndex]);
            UserInventory<SyncArrayInt>(connection, "m_RewardsLootTable").Clear();
            UserInventory<SyncArrayInt>(connection, "m_RewardsLootQuantities").Clear();
            server.UpdateEntities(connection, connection.networkEntity);
            return null;
        });
    }

    /// <summary>The game server's answer for tutorials: a tutorial shown goes into the character's
    /// completed set, and the first time, its name (from the tutorial data) to the analytics.</summary>
    public static void ServeTutorials(GameServer server)
    {
        var tutorials = TutorialDatabase.CreateFrom(TutorialDatabase.filename);
        server.OnRPC("SetTutorialComplete", (connection, reader) =>
        {
            var state = OnCharacter<PlayerStateClient>(connection);
            int tutorial = Read<int>(reader);
            bool completed = Synced<SyncSetInt>(state, "tutorialData").Add(tutorial);
            server.UpdateEntities(connection, state.GetComponent<NetworkEntity>());
            if (completed) server.SendRPC(connection, connection.networkEntity, "CompletedTutorial", null, tutorials.Tutorial(tutorial).name);
            return null;
        });
    }

    /// <summary>A synced list of the server's copy of the user's inventory.</summary>
    public static T UserInventory<T>(NetworkConnection connection, string field)
    {
        return Synced<T>(connection.networkEntity.GetComponent<UserInventoryClient>(), field);
    }

    /// <summary>The game server adds the amount to the user's currency and sends the change.</summary>
    public static void AddCurrency(GameServer server, NetworkConnection connection, int currencyID, int amount)
    {
        var currencies = connection.networkEntity.GetComponent<UserInventoryClient>().Currencies();
        var currency = currencies.FirstOrDefault(c => c.m_ID == currencyID);
        if (currency == null) currencies.Add(new SyncableCurrencyItem(currencyID, amount));
        else
        {
            currency.m_Count += amount;
            currencies.DirtyElement(currencies.IndexOf(currency));
        }
        server.UpdateEntities(connection, connection.networkEntity);
    }

    /// <summary>The game server's answers for a figure on its base: it hears when the figure connects,
    /// and holds an accessory put on the base in its slot
    /// (the character's attachment item for it, made the first time from the toy mapping's item, with
    /// no corestone, and reported to the client's analytics) or empties the slot when the accessory is
    /// taken off.</summary>
    public static void ServeFigures(GameServer server)
    {
        server.OnRPC("UpdateFigureConnectionStatus", (connection, reader) => null);
        server.OnRPC("FigureAccessoryChange", (connection, reader) =>
        {
            int slot = Read<int>(reader);
            var accessory = Read<AccessoryId>(reader);
            var inventory = server.GetNetworkEntitiesOfType<PlayerInventoryClient>().First(i => i.NetworkEntity.Connection == connection);
            var items = inventory.Attachments();
            int index = Enumerable.Range(0, items.Count).FirstOrDefault(i => items[i].m_AccessoryID == accessory, -1);
            int itemId;
            if (index == -1 && GameCore.ToyDatabase.TryGetItem(accessory, out itemId))
            {
                items.Add(new SyncableAttachmentItem(accessory, 1, itemId, 0));
                index = items.Count - 1;
                server.SendRPC(connection, connection.networkEntity, "AccessoryAttachedForTheFirstTime", null, accessory.FusableGroupId, accessory.FusableModelId);
            }
            Synced<SyncArrayInt>(inventory, "m_CurrentAttachmentIndices")[slot] = index;
            server.UpdateEntities(connection, inventory.NetworkEntity);
            return PlayerInventory.AccessoryChangeResult.Ok;
        }, typeof(PlayerInventory.AccessoryChangeResult));
    }

    /// <summary>The game server's answers for the character's screens: a level set, a talent bought
    /// with an unspent point and talents refunded, an ability put on a control-bar slot, a combo put in
    /// a slot, the settings' difficulty offset, auto-retaliate and loot notifications (a pause heard
    /// of) and a card reward's cooldown (an hour from the last activation on the login of a card with a
    /// reward of that type), a pet summoned or dismissed and a stone put on a pet or taken off, the dungeon's
    /// difficulty and completion (the run's time sent), and the dungeon wheel's spin (its rows sent
    /// before the reply, the row it lands on drawn), nudges (a Koin each) and claim.</summary>
    public static void ServeScreens(GameServer server)
    {
        // Requests that change the character's synced state, as the request asks, and send it.
        Action<string, Action<PlayerStateClient, NetworkReader>> onState = (rpc, change) => server.OnRPC(rpc, (connection, reader) =>
        {
            var state = OnCharacter<PlayerStateClient>(connection);
            change(state, reader);
            server.UpdateEntities(connection, state.GetComponent<NetworkEntity>());
            return null;
        });
        onState("SetLevel", (state, reader) => Synced<SyncValueInt>(state, "playerLevel").Value = Read<int>(reader));
        onState("RefundTalents", (state, reader) =>
        {
            foreach (var talent in state.Talents()) talent.m_PointsSpent = 0;
            state.Talents().DirtyElements(entry => true);
        });
        // The ability leaves the slot that held it, as the client rebuilds the bar in slot order.
        onState("SetHudAbility", (state, reader) =>
        {
            int slot = Read<int>(reader), ability = Read<int>(reader);
            for (int i = 0; i < state.HudAbilities().Count; i++) if (state.HudAbilities()[i] == ability) state.HudAbilities()[i] = -1;
            state.HudAbilities()[slot] = ability;
        });
        onState("AssignCombo", (state, reader) => state.AssignedCombos()[Read<int>(reader)] = Read<int>(reader));
        onState("SetDungeonDifficulty", (state, reader) => state.m_DungeonDifficulty.Value = Read<int>(reader));
        onState("SetNormalDifficultyOffset", (state, reader) => state.m_NormalDifficultyOffset.Value = Read<int>(reader));
        onState("SetAutoRetaliate", (state, reader) => state.m_AutoRetaliate.Value = Read<bool>(reader));
        onState("SetLootNotifications", (state, reader) => state.m_LootNotifications.Value = Read<bool>(reader));
        server.OnRPC("OnPauseStateChanged", (connection, reader) => null);
        server.OnRPC("BuyTalent", (connection, reader) =>
        {
            var state = OnCharacter<PlayerStateClient>(connection);
            int index = Read<int>(reader);
            if (state.GetUnspentTalentPoints() <= 0 || state.Talents()[index].m_Locked) return false;
            state.Talents()[index].m_PointsSpent++;
            state.Talents().DirtyElement(index);
            server.UpdateEntities(connection, state.GetComponent<NetworkEntity>());
            return true;
        }, typeof(bool));
        server.OnRPC("RequestRewardCooldown", (connection, reader) =>
        {
            DateTime activated;
            return RewardActivations.TryGetValue((connection, (RewardDefinition.Type)Read<int>(reader)), out activated) ? CooldownLeft(activated) : 0f;
        }, typeof(float));
        // A stone moves from the bag to the pet's slot for its type (spirit stones the second), and back
        // to the first free bag slot.
        server.OnRPC("EquipPetCorestone", (connection, reader) =>
        {
            var bag = UserInventory<SyncInventoryItemArray>(connection, "m_BagItemInventory");
            int entry = Read<int>(reader);
            var stone = (CorestoneItem)GameCore.ItemDatabase.GetItem(bag[entry].ItemID);
            PetStone(server, connection, Read<int>(reader), stone.m_CorestoneType == CorestoneItem.CorestoneType.SpiritStone ? 1 : 0, stone.id);
            bag[entry] = new SyncableInventoryItem();
            server.UpdateEntities(connection, connection.networkEntity);
            return null;
        });
        server.OnRPC("RemovePetCorestone", (connection, reader) =>
        {
            var bag = UserInventory<SyncInventoryItemArray>(connection, "m_BagItemInventory");
            int stone = Read<int>(reader), pet = Read<int>(reader);
            PetStone(server, connection, pet, Array.IndexOf(connection.networkEntity.GetComponent<UserProfileClient>().PetProfiles().First(p => p.m_CharacterID == pet).m_Corestones, stone), 0);
            bag[Enumerable.Range(0, bag.Count).First(i => bag[i].IsEmpty)] = new SyncableInventoryItem(1, stone, 0);
            server.UpdateEntities(connection, connection.networkEntity);
            return null;
        });
        onState("SetDungeonComplete", (state, reader) =>
        {
            DungeonsCompleted++;
            state.m_dungeonTimer.Value = (float)(DateTime.UtcNow - DungeonStart).TotalSeconds;
        });
        server.OnRPC("SpinWheel", (connection, reader) =>
        {
            AddCurrency(server, connection, Read<int>(reader), -1);
            for (int i = 0; i < DungeonWheelItems.Length; i++)
            {
                UserInventory<SyncArrayInt>(connection, "m_RewardsLootTable").Add(DungeonWheelItems[i]);
                UserInventory<SyncArrayInt>(connection, "m_RewardsLootQuantities").Add(DungeonWheelQuantities[i]);
            }
            server.UpdateEntities(connection, connection.networkEntity);
            return DungeonWheelIndex = Draws.Next(DungeonWheelItems.Length);
        }, typeof(int));
        Func<int, Func<NetworkConnection, NetworkReader, object>> nudge = step => (connection, reader) =>
        {
            AddCurrency(server, connection, GameCore.ItemDatabase.GetItemID("Koin"), -1);
            DungeonWheelIndex = (DungeonWheelIndex + step + DungeonWheelItems.Length) % DungeonWheelItems.Length;
            return true;
        };
        server.OnRPC("NudgeWheelUp", nudge(1), typeof(bool));
        server.OnRPC("NudgeWheelDown", nudge(-1), typeof(bool));
        // The claim pays the row on the win line: a currency to the user's currencies, an item to the
        // first free bag slot.
        server.OnRPC("ClaimReward", (connection, reader) =>
        {
            var items = UserInventory<SyncArrayInt>(connection, "m_RewardsLootTable");
            var quantities = UserInventory<SyncArrayInt>(connection, "m_RewardsLootQuantities");
            int item = items[DungeonWheelIndex], quantity = quantities[DungeonWheelIndex];
            if (GameCore.ItemDatabase.GetItem(item).IsCurrency()) AddCurrency(server, connection, item, quantity);
            else
            {
                var bag = UserInventory<SyncInventoryItemArray>(connection, "m_BagItemInventory");
                int slot = Enumerable.Range(0, bag.Count).First(i => bag[i].IsEmpty);
                bag[slot] = new SyncableInventoryItem(quantity, item, 0);
            }
            items.Clear();
            quantities.Clear();
            server.UpdateEntities(connection, connection.networkEntity);
            return null;
        });
    }

    /// <summary>The game server's answers for items, corestones and the shop: an item moves between the
    /// slots named (bag, armour, trinkets), swapping with what is there; a pet egg used gives its pet and
    /// a bundle its loot table's items; an item destroyed, an unclaimed item claimed into the bag, the bag
    /// packed to the front; a stone from the bag socketed (the one it replaces goes back to the bag) or
    /// taken out to the first free bag slot (refused when the bag is full); fragments spent on a stat of
    /// a generated stone, a stat unlocked for a charge stone, a stone reverted (its fragments and charge
    /// stones back) or recycled (the same, and it goes); an item
    /// bought at its price in its currency (gold unless it names one) into the first free bag slot, or
    /// refused when the currency is short, and an item sold from the bag at its sale price. Each sends
    /// the player and the character before its reply.</summary>
    public static void ServeItems(GameServer server)
    {
        Func<NetworkConnection, SyncInventoryItemArray> bag = connection => UserInventory<SyncInventoryItemArray>(connection, "m_BagItemInventory");
        Action<string, Func<NetworkConnection, NetworkReader, object>, Type> onItems = (rpc, change, replyType) => server.OnRPC(rpc, (connection, reader) =>
        {
            object reply = change(connection, reader);
            server.UpdateEntities(connection, connection.networkEntity, OnCharacter<PlayerInventoryClient>(connection).GetComponent<NetworkEntity>());
            return reply;
        }, replyType);
        onItems("MoveItem", (connection, reader) =>
        {
            var from = (InventorySlot)Read<int>(reader);
            int fromEntry = Read<int>(reader);
            var to = Read<InventorySlot>(reader);
            int toEntry = Read<int>(reader);
            var fromItems = ItemSlot(connection, from, ref fromEntry);
            var toItems = ItemSlot(connection, to, ref toEntry);
            var moved = fromItems[fromEntry];
            fromItems[fromEntry] = toItems[toEntry];
            toItems[toEntry] = moved;
            return null;
        }, null);
        onItems("UseItem", (connection, reader) =>
        {
            // The slot is the bag, where items are used.
            Read<int>(reader);
            int entry = Read<int>(reader);
            var items = bag(connection);
            var item = GameCore.ItemDatabase.GetItem(items[entry].ItemID);
            var bundle = item as ItemBundle;
            if (bundle == null) AddPet(connection, ((PeteggItem)item).m_PetCharacterID);
            else if (items.Count(i => i.IsEmpty) < bundle.requiredInventorySpace) return null;
            else foreach (int id in UIHelpers.CreateItemArrayFromLootTable(bundle.lootTable)) items[FreeSlot(items)] = new SyncableInventoryItem(1, id, 0);
            Take(items, entry, 1);
            return null;
        }, null);
        onItems("DestroyItem", (connection, reader) =>
        {
            var slot = (InventorySlot)Read<int>(reader);
            int entry = Read<int>(reader);
            Take(ItemSlot(connection, slot, ref entry), entry, Read<int>(reader));
            return null;
        }, null);
        onItems("ClaimUnclaimedItem", (connection, reader) =>
        {
            var unclaimed = UserInventory<SyncInventoryItemArray>(connection, "m_UnclaimedInventory");
            int entry = Read<int>(reader), slot = FreeSlot(bag(connection));
            if (slot == -1) return null;
            bag(connection)[slot] = unclaimed[entry];
            unclaimed.RemoveAt(entry);
            return null;
        }, null);
        onItems("PackBags", (connection, reader) =>
        {
            var items = bag(connection);
            for (int i = 0, next = 0; i < items.Count; i++)
            {
                if (items[i].IsEmpty) continue;
                if (i != next)
                {
                    items[next] = items[i];
                    items[i] = new SyncableInventoryItem();
                }
                next++;
            }
            return null;
        }, null);
        // The stone in the holder (an attachment, or an item of the slot named) swaps places with the bag
        // entry: a stone from the bag is socketed (the one it replaces goes back there), or the stone is
        // taken out to an empty entry.
        Func<NetworkConnection, InventorySlot, int, int, object> swapStone = (connection, slot, entry, bagEntry) =>
        {
            var attachments = OnCharacter<PlayerInventoryClient>(connection).Attachments();
            var items = slot == InventorySlot.Attachments ? null : ItemSlot(connection, slot, ref entry);
            SyncableInventoryItem holder = items == null ? attachments[entry] : items[entry];
            int replaced = holder.EquippedCorestoneID;
            holder.EquippedCorestoneID = bag(connection)[bagEntry].ItemID;
            bag(connection)[bagEntry] = replaced == 0 ? new SyncableInventoryItem() : new SyncableInventoryItem(1, replaced, 0);
            if (items == null) attachments.DirtyElement(entry);
            else items.DirtyElement(entry);
            return null;
        };
        onItems("EquipCorestone", (connection, reader) => swapStone(connection, (InventorySlot)Read<int>(reader), Read<int>(reader), Read<int>(reader)), null);
        onItems("RemoveCorestone", (connection, reader) =>
        {
            var slot = (InventorySlot)Read<int>(reader);
            int entry = Read<int>(reader), bagEntry = FreeSlot(bag(connection));
            return bagEntry == -1 ? null : swapStone(connection, slot, entry, bagEntry);
        }, null);
        // A stone back as it came: the fragments spent on it and the charge stones of the stats
        // unlocked above the first tier are returned.
        Action<NetworkConnection, CorestoneItem> revert = (connection, stone) =>
        {
            int fragments = stone.GetTotalFragmentsInCorestone(), charges = stone.GetTotalChargestonesInCorestone();
            if (fragments > 0) AddCurrency(server, connection, stone.GetCoreStoneCurrency(), fragments);
            if (charges > 0) AddCurrency(server, connection, GameCore.ItemDatabase.GetItemID("ChargeStone"), charges);
            for (int tier = 0; tier < stone.m_TierArray.m_Tiers.Count; tier++)
            {
                foreach (var stat in stone.m_TierArray.m_Tiers[tier].m_Stats)
                {
                    stat.m_PointsSpent = 0;
                    if (tier > 0 && stat.m_Status == CorestoneItem.StatStatus.Unlocked) stat.m_Status = CorestoneItem.StatStatus.Locked;
                }
            }
        };
        onItems("SpendFragments", (connection, reader) =>
        {
            int currency = Read<int>(reader), amount = Read<int>(reader), id = Read<int>(reader), tier = Read<int>(reader), stat = Read<int>(reader);
            if (!ChangeStone(connection, id, stone => stone.m_TierArray.m_Tiers[tier].m_Stats[stat].m_PointsSpent += amount)) return false;
            AddCurrency(server, connection, currency, -amount);
            return true;
        }, typeof(bool));
        onItems("UnlockCorestoneStat", (connection, reader) =>
        {
            int id = Read<int>(reader), tier = Read<int>(reader), stat = Read<int>(reader);
            if (!ChangeStone(connection, id, stone => stone.m_TierArray.m_Tiers[tier].m_Stats[stat].m_Status = CorestoneItem.StatStatus.Unlocked)) return false;
            AddCurrency(server, connection, GameCore.ItemDatabase.GetItemID("ChargeStone"), -1);
            return true;
        }, typeof(bool));
        onItems("RevertCorestone", (connection, reader) => ChangeStone(connection, Read<int>(reader), stone => revert(connection, stone)), typeof(bool));
        onItems("RecycleCorestone", (connection, reader) =>
        {
            int id = Read<int>(reader);
            ChangeStone(connection, id, stone => revert(connection, stone));
            foreach (var items in new[] { bag(connection), OnCharacter<PlayerInventoryClient>(connection).ArmourItems() })
            {
                for (int i = 0; i < items.Count; i++)
                {
                    if (items[i].ItemID == id) items[i] = new SyncableInventoryItem();
                    else if (items[i].EquippedCorestoneID == id)
                    {
                        items[i].EquippedCorestoneID = 0;
                        items.DirtyElement(i);
                    }
                }
            }
            return true;
        }, typeof(bool));
        onItems("PurchaseItem", (connection, reader) =>
        {
            var item = GameCore.ItemDatabase.GetItem(Read<int>(reader));
            int count = Read<int>(reader), price = item.costPrice * count, slot = FreeSlot(bag(connection));
            int currency = item.customCurrency != 0 ? item.customCurrency : GameCore.GoldItemID;
            var held = connection.networkEntity.GetComponent<UserInventoryClient>().Currencies().FirstOrDefault(c => c.m_ID == currency);
            if ((held == null ? 0 : held.m_Count) < price || (slot == -1 && !item.IsCurrency())) return null;
            AddCurrency(server, connection, currency, -price);
            if (item.IsCurrency()) AddCurrency(server, connection, item.id, count);
            else bag(connection)[slot] = new SyncableInventoryItem(count, item.id, 0);
            return null;
        }, null);
        onItems("SellItem", (connection, reader) =>
        {
            int slot = Read<int>(reader);
            var item = ServerItem(connection, Read<int>(reader));
            int count = Read<int>(reader);
            Take(bag(connection), slot, count);
            AddCurrency(server, connection, item.customCurrency != 0 ? item.customCurrency : GameCore.GoldItemID, item.salePrice * count);
            return null;
        }, null);
    }

    /// <summary>The server's copy of the items that the slot names: the bag, the armour (head, chest and
    /// legs, whose entry it gives) or the trinkets.</summary>
    static SyncInventoryItemArray ItemSlot(NetworkConnection connection, InventorySlot slot, ref int entry)
    {
        if (slot == InventorySlot.Bag) return UserInventory<SyncInventoryItemArray>(connection, "m_BagItemInventory");
        var inventory = OnCharacter<PlayerInventoryClient>(connection);
        if (slot == InventorySlot.Trinket) return inventory.TrinketItems();
        entry = slot - InventorySlot.Head;
        return inventory.ArmourItems();
    }

    /// <summary>The first empty slot of the items, or -1.</summary>
    static int FreeSlot(SyncInventoryItemArray items)
    {
        return Enumerable.Range(0, items.Count).FirstOrDefault(i => items[i].IsEmpty, -1);
    }

    /// <summary>The game server takes the count from the entry, emptying it when none are left.</summary>
    static void Take(SyncInventoryItemArray items, int entry, int count)
    {
        var item = items[entry];
        items[entry] = item.Count > count ? new SyncableInventoryItem(item.Count - count, item.ItemID, item.EquippedCorestoneID) : new SyncableInventoryItem();
    }

    /// <summary>An item as the game server knows it: a generated one (negative id) from the user's
    /// runtime items, else from the item data.</summary>
    static Item ServerItem(NetworkConnection connection, int id)
    {
        return id < 0 ? connection.networkEntity.GetComponent<RuntimeItemDatabaseClient>().ItemList().First(item => item.id == id) : GameCore.ItemDatabase.GetItem(id);
    }

    /// <summary>The game server changes the user's generated stone of that id, to be sent; false when
    /// the id names no generated item.</summary>
    static bool ChangeStone(NetworkConnection connection, int id, Action<CorestoneItem> change)
    {
        var items = connection.networkEntity.GetComponent<RuntimeItemDatabaseClient>().ItemList();
        int index = Enumerable.Range(0, items.Count).FirstOrDefault(i => items[i].id == id, -1);
        if (index == -1) return false;
        change((CorestoneItem)items[index]);
        items.DirtyElement(index);
        return true;
    }

    /// <summary>The account linking codes that the game server issued, with the time each expires.</summary>
    static readonly Dictionary<string, DateTime> LinkingCodes = new Dictionary<string, DateTime>();

    /// <summary>The seconds that a linking code lives, as the game server issues it.</summary>
    public static int LinkingCodeSeconds = 300;

    /// <summary>The game server's answers for account linking: a fresh eight-character code per request,
    /// with its lifetime; a consume that accepts only a code it issued and still alive, which it uses
    /// up; a link.</summary>
    public static void ServeAccountLinking(GameServer server)
    {
        server.OnRPC("CreateAccountLinkingCode", (connection, reader) =>
        {
            string code = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();
            LinkingCodes[code] = DateTime.UtcNow.AddSeconds(LinkingCodeSeconds);
            return new CreateAccountLinkingCodeReply(CreateAccountLinkingCodeReplyCode.Success, code, LinkingCodeSeconds);
        }, typeof(CreateAccountLinkingCodeReply));
        server.OnRPC("ConsumeAccountLinkingCode", (connection, reader) =>
        {
            string code = Read<string>(reader);
            DateTime expiry;
            bool alive = LinkingCodes.TryGetValue(code, out expiry) && expiry > DateTime.UtcNow;
            LinkingCodes.Remove(code);
            return new ConsumeAccountLinkingCodeReply(alive ? ConsumeAccountLinkingCodeReplyCode.Success : ConsumeAccountLinkingCodeReplyCode.FailedNotFound);
        }, typeof(ConsumeAccountLinkingCodeReply));
        server.OnRPC("LinkAccount", (connection, reader) => new LinkAccountReply(LinkAccountReplyCode.Success), typeof(LinkAccountReply));
    }

    /// <summary>Boots the program as the engine does: the boot scene holds GameLoader.</summary>
    public static bool Boot()
    {
        RegisterEngineParts();
        new GameObject("GameLoader").AddComponent<GameLoader>();
        bool booted = EngineHost.RunUntil(() => SceneManager.GetSceneByName("UIFrontend").isLoaded, 600);
        // The desktop bridge's host: where there is no Bluetooth, the toy base is reached over TCP.
        var table = FusionCoreBootStrap.Instance.FusionCoreTable;
        if (!table.IsBluetoothSupported()) table.AddFusionCoreApi(new FusionCoreApiTcp());
        return booted;
    }

    /// <summary>Starts the game-server stand-in on a free loopback port and points the client config at it.</summary>
    public static GameServer StartGameServer()
    {
        int port = FreePort();
        var server = new GameServer { PlayerPrefab = (GameObject)Resources.Load("Player") };
        server.Start(port);
        ClientConfig.Instance.staticConnectPort = port;
        server.OnPlayerCreated = CreatePlayer;
        server.OnLoggedIn = connection => AwardDailyToken(server, connection);
        ServeCharacters(server);
        ServeZones(server);
        ServeControlFlow(server);
        ServeQuests(server);
        ServeRewards(server);
        ServeFigures(server);
        ServeTutorials(server);
        ServeScreens(server);
        ServeCombat(server);
        ServeItems(server);
        ServeAccountLinking(server);
        ServeCards(server);
        return server;
    }

    /// <summary>The bug report form that the in-game settings open under the HUD, with its submit and
    /// close buttons.</summary>
    static void RegisterBugReporting()
    {
        var canvas = EngineHost.NewPrefab("BugReportCanvas");
        canvas.AddComponent<Canvas>();
        var form = Fill(canvas.AddComponent<BugReportingClient>());
        AddButton(canvas, "SubmitButton").onClick.AddListener(form.SubmitReport);
        AddButton(canvas, "CloseButton").onClick.AddListener(form.CloseWindow);
        EngineHost.RegisterPrefab("BugReportCanvas", canvas);
    }

    /// <summary>The account linking canvas that the front-end settings open: its texts, code field and
    /// spinner, and its button groups in the order Ok, CancelOk, NoYes, Custom1, Custom2, each button
    /// named by the answer that it gives (its button types are the popup's answers, in the same order);
    /// the two custom buttons carry the left and right labels.</summary>
    static void RegisterAccountLinking()
    {
        var canvas = EngineHost.NewPrefab("AccountLinkingCanvas");
        canvas.AddComponent<Canvas>();
        var linking = canvas.AddComponent<AccountLinkingUI>();
        var groups = new[] { new[] { "Ok" }, new[] { "Cancel", "Ok" }, new[] { "No", "Yes" }, new[] { "Custom1" }, new[] { "Custom1", "Custom2" } };
        linking.ButtonGroups = new[] { "Ok", "CancelOk", "NoYes", "Custom1", "Custom2" }.Select(name => Child(canvas, name)).ToArray();
        for (int i = 0; i < groups.Length; i++)
        {
            foreach (var answer in groups[i].Select(name => (UIPopupDialog.DialogResponse)Enum.Parse(typeof(UIPopupDialog.DialogResponse), name)))
                AnswerButton(linking.ButtonGroups[i], answer).onClick.AddListener(() => linking.OnClick((int)answer));
        }
        linking.LeftButtonText = Child(linking.ButtonGroups[4].transform.Find("Custom1").gameObject, "Label").AddComponent<Text>();
        linking.RightButtonText = Child(linking.ButtonGroups[4].transform.Find("Custom2").gameObject, "Label").AddComponent<Text>();
        Fill(linking);
        EngineHost.RegisterPrefab("AccountLinkingCanvas", canvas);
    }

    /// <summary>The card scanner's outside parts and assets: the recognition library and the camera
    /// plug-in stand-ins, the quad that shows the camera image ("OutputPlane"), the AR card model (game
    /// asset 202) and the "ARCamera" scene.</summary>
    static void RegisterAR()
    {
        FusionTagLibrary.Install(typeof(FusionTagClient).Assembly);
        FusionCamPlugin.Install();
        var outputPlane = EngineHost.NewPrefab("OutputPlane");
        outputPlane.AddComponent<MeshFilter>();
        outputPlane.AddComponent<MeshRenderer>();
        EngineHost.RegisterPrefab("OutputPlane", outputPlane);
        // A card: 2.56 by 3.7, flat in its x-z plane.
        var cardModel = EngineHost.NewPrefab("ARCardModel");
        cardModel.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, new Vector3(2.56f, 0.02f, 3.7f)) };
        cardModel.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
        EngineHost.RegisterPrefab("ARCardModel", cardModel);

        // The card carousel's rig (game asset 204): four card bones, the first in front; its animator (205)
        // turns the carousel on as it idles and plays each swipe, then idles again.
        var rig = EngineHost.NewPrefab("ARCardRig");
        rig.AddComponent<Animator>();
        var bones = new[] { new Vector3(0f, 0f, 0f), new Vector3(200f, 0f, -100f), new Vector3(0f, 0f, -200f), new Vector3(-200f, 0f, -100f) };
        for (int i = 0; i < 4; i++) Child(rig, "card0" + (i + 1)).transform.localPosition = bones[i];
        EngineHost.RegisterPrefab("ARCardRig", rig);
        var carousel = new RuntimeAnimatorController { name = "ARCardRigAnimator" };
        carousel.AddState("Idle").behaviours.Add(ScriptableObject.CreateInstance<TriggerCarouselActive>());
        foreach (var swipe in Enumerable.Range(1, 4).SelectMany(i => new[] { "SwipeLeft0" + i, "SwipeRight0" + i }))
        {
            carousel.AddState(swipe, new AnimationClip { name = swipe, length = 0.5f });
            carousel.AddTransition(swipe, "Idle");
        }
        EngineHost.RegisterPrefab("ARCardRigAnimator", carousel);
        EngineHost.RegisterScene("ARCamera", BuildARCamera);
    }

    /// <summary>A card face with the parts that it fills in: its name, tints, corners, the roots of each card
    /// type and the element and hero stat icons.</summary>
    static UI3DCard CardFace(GameObject face)
    {
        var card = face.AddComponent<UI3DCard>();
        card.m_NameBannerTinters = new UITintElements[0];
        card.m_CardNameText = new[] { Child(face, "Name").AddComponent<Text>() };
        card.m_CornersText = Enumerable.Range(0, 4).Select(i => Child(face, "CornerText" + i).AddComponent<Text>()).ToArray();
        card.m_CornerRoots = Enumerable.Range(0, 4).Select(i => Child(face, "Corner" + i)).ToArray();
        card.m_CornerShapes = Enumerable.Range(0, 8).Select(i => Child(face, "CornerShape" + i)).ToArray();
        card.m_PrimaryCardTypeRoots = Enum.GetNames(typeof(UI3DCard.PrimaryRoots)).Select(name => Child(face, name)).ToArray();
        card.m_SecondaryCardTypeRoots = Enum.GetNames(typeof(UI3DCard.SecondaryRoots)).Select(name => Child(face, name + "Icons")).ToArray();
        card.m_ElementsOdd = Enumerable.Range(0, 3).Select(i => Child(face, "ElementOdd" + i)).ToArray();
        card.m_ElementImagesOdd = card.m_ElementsOdd.Select(element => element.AddComponent<Image>()).ToArray();
        card.m_ElementsEven = Enumerable.Range(0, 4).Select(i => Child(face, "ElementEven" + i)).ToArray();
        card.m_ElementImagesEven = card.m_ElementsEven.Select(element => element.AddComponent<Image>()).ToArray();
        card.m_HeroStatGlows = Enumerable.Range(0, 3).Select(i => Child(face, "HeroStat" + i)).ToArray();
        card.m_HeroStatImages = card.m_HeroStatGlows.Select(stat => stat.AddComponent<Image>()).ToArray();
        card.m_HeroStatSurrounds = card.m_HeroStatGlows.Select(stat => Child(stat, "Surround").AddComponent<Image>()).ToArray();
        Fill(card).m_DescriptionText.m_rects = new GameObject[0];
        foreach (var tinter in new[] { card.m_CardTopTinter, card.m_CardBottomTinter, card.m_CornersTinter }) tinter.m_UIElements = new Graphic[0];
        return card;
    }

    /// <summary>The card scanner: the root with the integration and its listener (off until the scanner
    /// runs alone), the camera screen (its action, switch camera, close and card info tab buttons) and
    /// the AR overlay (the card info popup's close button), wired before the root wakes. The tribute dialog
    /// is its own root: the screen hides the dialog's object and the dialog shows its root again.</summary>
    static void BuildARCamera()
    {
        var root = new GameObject("ARCamera");
        root.SetActive(false);
        var integration = root.AddComponent<FusionTagClientIntegration>();
        root.AddComponent<AudioListener>().enabled = false;

        var cameraUI = Child(root, "CameraUI").AddComponent<CameraUI>();
        cameraUI.TributeCardScoreCurrency = 1;
        var tribute = Child(cameraUI.gameObject, "TributeCard").AddComponent<TributeUI>();
        tribute.gameObject.SetActive(false);
        tribute.DialogRoot = tribute.gameObject;
        tribute.m_roots = new[] { Child(tribute.gameObject, "ScansRemaining"), Child(tribute.gameObject, "DonationChart") };
        tribute.m_textobjs = Enumerable.Range(0, 5).Select(i => Child(tribute.gameObject, "Info" + i).AddComponent<Text>()).ToArray();
        tribute.m_ScansRemainingText = Enumerable.Range(0, 2).Select(i => Child(tribute.m_roots[0], "Text" + i).AddComponent<Text>()).ToArray();
        tribute.m_DonationChartText = new[] { Child(tribute.m_roots[1], "Text0").AddComponent<Text>() };
        tribute.DonationButtons = new[] { "100", "1000", "5000", "50000", "Cancel", "Donate" }.Select(name => Child(tribute.m_roots[1], name).AddComponent<Button>()).ToArray();
        cameraUI.tributeCardInterface = Fill(tribute);
        Fill(cameraUI);
        Child(cameraUI.actionButton, "Label").AddComponent<UIGameText>();
        cameraUI.cardInfoSlidein.AddComponent<Animator>();
        cameraUI.actionButton.AddComponent<Button>().onClick.AddListener(cameraUI.OnActionButton);
        cameraUI.switchCameraButton.AddComponent<Button>().onClick.AddListener(cameraUI.OnSwitchCameraButton);
        Child(cameraUI.gameObject, "CloseButton").AddComponent<Button>().onClick.AddListener(cameraUI.OnCloseButton);
        Child(cameraUI.cardInfoSlidein, "Tab").AddComponent<Button>().onClick.AddListener(cameraUI.OnInfoCardTab);

        var overlay = Child(root, "AROverlay").AddComponent<AROverlay>();
        overlay.cameraUI = cameraUI;
        overlay.cardBuilder = EngineHost.NewPrefab("CardBuilder");
        CardFace(overlay.cardBuilder);
        overlay.cardCarouselInfoPopup = Child(overlay.gameObject, "CardInfoPopup").AddComponent<CardCarouselInfoPopup>();
        overlay.cardCarouselInfoPopup.Card = CardFace(Child(overlay.cardCarouselInfoPopup.gameObject, "Card"));
        Fill(overlay.cardCarouselInfoPopup).gameObject.SetActive(false);
        Child(overlay.cardCarouselInfoPopup.gameObject, "Close").AddComponent<Button>().onClick.AddListener(overlay.cardCarouselInfoPopup.OnClose);
        Fill(overlay);

        integration.cameraInterface = cameraUI;
        integration.arOverlayInterface = overlay;
        root.SetActive(true);
    }

    /// <summary>The cards as the game server keeps them, by tag: what a query answers.</summary>
    public static readonly Dictionary<ulong, FusionTagProcessResult> Cards = new Dictionary<ulong, FusionTagProcessResult>();

    /// <summary>The ends of AR tracks that the client reported: the category and the milliseconds tracked.</summary>
    public static readonly List<KeyValuePair<string, int>> UntaggedTracks = new List<KeyValuePair<string, int>>();

    /// <summary>The seconds that an activated card, and the reward that it gives, stay on cooldown.</summary>
    public static float CardCooldown = 3600f;

    /// <summary>When each card was last activated, by its tag, and when a card's reward of each type was
    /// last had on each login, as the game server keeps them.</summary>
    static readonly Dictionary<ulong, DateTime> CardActivations = new Dictionary<ulong, DateTime>();
    static readonly Dictionary<(NetworkConnection, RewardDefinition.Type), DateTime> RewardActivations = new Dictionary<(NetworkConnection, RewardDefinition.Type), DateTime>();

    /// <summary>Whether the user has claimed a card, as the game server keeps it.</summary>
    static bool CardClaimed;

    /// <summary>The seconds of a cooldown that started at the time, left now.</summary>
    static float CooldownLeft(DateTime started)
    {
        return Math.Max(0f, CardCooldown - (float)(DateTime.UtcNow - started).TotalSeconds);
    }

    /// <summary>The game server's answers for scanned cards: a query answers the card as it stands, its
    /// cooldown counted down from its activation (an unknown tag is invalid data); processing claims a
    /// claimable card for the user (activatable from then on, one more of that card in the user's
    /// ownership; the user's first claim is sent to the analytics), activates an activatable one (it
    /// and its reward's type on cooldown from then), scans a scannable one and adds a contribution,
    /// taken from the user's currency 1, to a tribute card's score; the end of a track is recorded.</summary>
    public static void ServeCards(GameServer server)
    {
        server.OnRPC("QueryTag", (connection, reader) =>
        {
            ulong tag = Read<ulong>(reader);
            FusionTagProcessResult card;
            DateTime activated;
            if (!Cards.TryGetValue(tag, out card)) return new FusionTagProcessResult(FusionTagProcessResult.ResultCode.INVALID_DATA);
            if (CardActivations.TryGetValue(tag, out activated)) card.cooldownRemainingSeconds = CooldownLeft(activated);
            return card;
        }, typeof(FusionTagProcessResult));
        server.OnRPC("ProcessTag", (connection, reader) =>
        {
            ulong tag = Read<ulong>(reader);
            var card = Cards[tag];
            Read<string>(reader);
            long contribution = Read<long>(reader);
            var reply = Newtonsoft.Json.JsonConvert.DeserializeObject<FusionTagProcessResult>(Newtonsoft.Json.JsonConvert.SerializeObject(card));
            switch (card.resultCode)
            {
                case FusionTagProcessResult.ResultCode.CLAIMABLE:
                    reply.resultCode = FusionTagProcessResult.ResultCode.CLAIMED;
                    card.resultCode = FusionTagProcessResult.ResultCode.ACTIVATABLE;
                    var owned = connection.networkEntity.GetComponent<CardOwnershipClient>().cardOwnership;
                    int cardID = GameCore.CardDatabase.ID(GameCore.CardDatabase.CardDefinitionFromExternalID(card.externalId)), count;
                    owned.TryGetValue(cardID, out count);
                    owned[cardID] = count + 1;
                    server.UpdateEntities(connection, connection.networkEntity);
                    if (!CardClaimed) server.SendRPC(connection, connection.networkEntity, "ClaimedCardForTheFirstTime", null);
                    CardClaimed = true;
                    break;
                case FusionTagProcessResult.ResultCode.ACTIVATABLE:
                    reply.resultCode = FusionTagProcessResult.ResultCode.ACTIVATED;
                    var reward = GameCore.RewardsDatabase.Reward(GameCore.CardDatabase.CardDefinitionFromExternalID(card.externalId).reward);
                    CardActivations[tag] = RewardActivations[(connection, reward.type)] = DateTime.UtcNow;
                    break;
                case FusionTagProcessResult.ResultCode.SCANNABLE:
                    reply.resultCode = FusionTagProcessResult.ResultCode.SCANNED;
                    reply.scanCount = ++card.scanCount;
                    break;
                case FusionTagProcessResult.ResultCode.CONTRIBUTABLE:
                    AddCurrency(server, connection, 1, -(int)contribution);
                    reply.resultCode = FusionTagProcessResult.ResultCode.CONTRIBUTED;
                    reply.score = card.score += contribution;
                    break;
            }
            return reply;
        }, typeof(FusionTagProcessResult));
        server.OnRPC("UntaggedTrack", (connection, reader) =>
        {
            UntaggedTracks.Add(new KeyValuePair<string, int>(Read<string>(reader), Read<int>(reader)));
            return null;
        });
    }

    /// <summary>Starts a report listener on a free loopback port and points the client's bug and error
    /// report URLs at it.</summary>
    public static ReportListener StartReportListener()
    {
        var listener = new ReportListener(FreePort());
        ClientConfig.Instance.bugReportURL = listener.URL + "bug";
        ClientConfig.Instance.clientErrorReportURL = listener.URL + "error";
        return listener;
    }

    /// <summary>A port that is free on the loopback address.</summary>
    public static int FreePort()
    {
        var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start();
        int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }
}

/// <summary>Where the client's bug and error reports go: an HTTP listener on loopback that keeps what is
/// posted to it.</summary>
public class ReportListener
{
    readonly System.Net.HttpListener m_Listener = new System.Net.HttpListener();

    /// <summary>Each report's path ("bug" or "error") and its JSON text.</summary>
    public readonly System.Collections.Concurrent.ConcurrentQueue<KeyValuePair<string, string>> Reports = new System.Collections.Concurrent.ConcurrentQueue<KeyValuePair<string, string>>();

    public string URL { get; private set; }

    public ReportListener(int port)
    {
        URL = "http://127.0.0.1:" + port + "/";
        m_Listener.Prefixes.Add(URL);
        m_Listener.Start();
        Serve();
    }

    async void Serve()
    {
        while (m_Listener.IsListening)
        {
            try
            {
                var context = await m_Listener.GetContextAsync();
                using (var body = new System.IO.StreamReader(context.Request.InputStream))
                {
                    Reports.Enqueue(new KeyValuePair<string, string>(context.Request.Url.AbsolutePath.TrimStart('/'), body.ReadToEnd()));
                }
                context.Response.StatusCode = 202;
                context.Response.Close();
            }
            // Stopping ends the wait for a request; a client that goes away mid-request is dropped.
            catch (Exception) { }
        }
    }

    public void Stop()
    {
        m_Listener.Close();
    }
}

static class Program
{
    /// <summary>The user presses the shown button of that name on the screen.</summary>
    static void Press(Component screen, string name)
    {
        screen.GetComponentsInChildren<Button>().Single(button => button.name == name).onClick.Invoke();
    }

    static int Main()
    {
        Logging.OverrideLoggingLevel = LogType.Log;
        SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("Scene loaded: " + scene.name);

        bool started = Startup.Boot();
        var server = Startup.StartGameServer();
        var reports = Startup.StartReportListener();
        Console.WriteLine(started
            ? "Started: network bootstrapped, configs loaded (client available: " + ClientConfig.Instance.isAvailable + "), front end loaded, game server on port " + server.Port + "."
            : "The front end did not load.");

        // The player presses start: the front end logs in and shows the character list.
        EngineHost.RunUntil(() => NetworkClient.ActiveClient != null, 600, 1);
        UnityEngine.Object.FindObjectOfType<UIFrontend>().m_PressStartText.GetComponent<Button>().onClick.Invoke();
        var select = UnityEngine.Object.FindObjectOfType<UICharacterSelect>();
        bool listed = EngineHost.RunUntil(() => select.m_DialogCanvas.activeSelf, 5000, 1);
        Console.WriteLine("Login: " + (SystemClient.Instance.IsLoggedIn ? "logged in" : "failed") + "; character list " + (listed ? "shown with " + Startup.Characters.Count + " characters" : "not shown"));

        // With no character yet, the player picks the first race and creates one.
        if (listed && Startup.Characters.Count == 0)
        {
            select.m_contentroot2.transform.GetChild(0).GetComponent<Toggle>().isOn = true;
            select.m_CreateCharacterButton.onClick.Invoke();
            EngineHost.RunUntil(() => Startup.Characters.Count == 1 && select.m_PlayButton.interactable, 5000, 1);
            Console.WriteLine("Created: " + select.m_CharacterNameText.text);
        }

        // Play: the server spawns the character under the player and the client enters its zone.
        select.m_PlayButton.onClick.Invoke();
        bool entered = EngineHost.RunUntil(() => PlayerBase.Player != null && !GameCoreClient.isLoading && !GameCoreClient.LoadingScreen().m_canvas.activeSelf, 5000, 1);
        Console.WriteLine(entered
            ? "Playing " + GameCoreClient.CharacterClient.BaseCharacterName + " in " + SceneManager.GetActiveScene().name + ", player at " + PlayerBase.Player.transform.position + ", loading screen hidden."
            : "The zone did not load.");

        // From the in-game settings, opened from the side bar menu, the player sends a bug report.
        var sideBar = UnityEngine.Object.FindObjectOfType<UISideBarMenu>();
        Press(sideBar, "SettingsButton");
        Press(UnityEngine.Object.FindObjectOfType<UISettings>(), "BugReportButton");
        var bugReport = UnityEngine.Object.FindObjectOfType<BugReportingClient>();
        bugReport.ReportInput.text = "A bug report from the start";
        Press(bugReport, "SubmitButton");
        bool reported = EngineHost.RunUntil(() => reports.Reports.Any(r => r.Key == "bug"), 5000, 1);
        Console.WriteLine("Bug report: " + (reported ? "received by the report listener" : "not received"));
        Press(UnityEngine.Object.FindObjectOfType<UISettings>(), "CloseButton");

        // Quitting to the title from the side bar menu, and pressing start again.
        Press(sideBar, "ExitButton");
        Press(UnityEngine.Object.FindObjectOfType<UIPopupDialog>(), "Yes");
        bool quit = EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "UIFrontend" && !GameCoreClient.isLoading, 5000, 1);
        Console.WriteLine("Quit to title: " + SceneManager.GetActiveScene().name + ", logged in: " + SystemClient.Instance.IsLoggedIn);
        EngineHost.RunFrames(1);
        UnityEngine.Object.FindObjectOfType<UIFrontend>().m_PressStartText.GetComponent<Button>().onClick.Invoke();
        select = UnityEngine.Object.FindObjectOfType<UICharacterSelect>();
        bool listedAgain = EngineHost.RunUntil(() => select.m_DialogCanvas.activeSelf, 5000, 1);
        Console.WriteLine("Login again: character list " + (listedAgain ? "shown with " + Startup.Characters.Count + " characters" : "not shown"));
        Console.WriteLine("Client error reports received: " + reports.Reports.Count(r => r.Key == "error"));
        reports.Stop();
        server.Stop();
        return started && listed && entered && reported && quit && listedAgain ? 0 : 1;
    }
}
