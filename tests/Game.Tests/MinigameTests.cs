using System.Linq;
using Framework;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MinigameTests
{
    /// <summary>The prize wheel as its screen holds it: ten slots on a reel, each with its toggle in
    /// the wheel's group, and the doors over them.</summary>
    static UIBanditWheel BuildWheel()
    {
        var root = new GameObject("BanditWheel");
        root.SetActive(false);
        var wheel = root.AddComponent<UIBanditWheel>();
        wheel.m_ItemToggleGroup = root.AddComponent<ToggleGroup>();
        wheel.m_ItemToggleGroup.allowSwitchOff = true;
        wheel.m_newrotroot = Startup.Child(root, "Reel");
        wheel.m_newslots = new UIBanditSlot[10];
        for (int i = 0; i < wheel.m_newslots.Length; i++)
        {
            var slot = Startup.Fill(Startup.Child(wheel.m_newrotroot, "Slot" + i).AddComponent<UIBanditSlot>());
            slot.m_wheel = wheel;
            slot.m_toggle.group = wheel.m_ItemToggleGroup;
            wheel.m_newslots[i] = slot;
        }
        wheel.m_Doors = Startup.Child(root, "Doors").AddComponent<UIBanditDoors>();
        wheel.m_Doors.m_Wheel = wheel;
        root.SetActive(true);
        return wheel;
    }

    /// <summary>Logged in, with a bronze token and a koin, the player spends the token: the server
    /// picks the prize, the doors open and the wheel winds down onto it; a nudge moves it on one, and
    /// the prize on the win line is claimed.</summary>
    [Fact]
    public void ThePrizeWheelSpinsToTheServersPrizeNudgesAndClaims()
    {
        CharacterSelectTests.ShowList();
        var server = Engine.Server;
        var connection = server.Connections.Last();
        int bronze = GameCore.ItemDatabase.GetItemID("Bronze Token");
        int koin = GameCore.ItemDatabase.GetItemID("Koin");
        int[] prizes = { 1, 2, 3, 10, 11, 12, 13, 14, 15, 17 };
        var serverInventory = connection.networkEntity.GetComponent<UserInventoryClient>();
        serverInventory.Currencies().Add(new SyncableCurrencyItem(bronze, 1));
        serverInventory.Currencies().Add(new SyncableCurrencyItem(koin, 1));
        foreach (var prize in prizes)
        {
            serverInventory.RewardsLootTable().Add(prize);
            serverInventory.RewardsLootQuantities().Add(prize < 10 ? 50 : 1);
        }
        server.UpdateEntities(connection, connection.networkEntity);
        int spent = 0;
        bool claimed = false;
        server.OnRPC("SpinWheel", (c, reader) => { spent = reader.ReadInt32(); return 7; }, typeof(int));
        server.OnRPC("NudgeWheelUp", (c, reader) => true, typeof(bool));
        server.OnRPC("ClaimReward", (c, reader) => { claimed = true; return null; });
        var inventory = GameCoreClient.UserInventoryClient;
        Assert.True(Engine.RunUntil(() => inventory.CanAfford(bronze, 1) && inventory.RewardsLootTable().Count == prizes.Length));

        var wheel = BuildWheel();
        try
        {
            EngineHost.RunFrames(1);
            Assert.True(wheel.SpendToken(bronze));
            Assert.True(Engine.RunUntil(() => wheel.busy));
            Assert.Equal(bronze, spent);
            Assert.Equal(UIBanditDoors.DoorState.Open, wheel.m_Doors.m_doorstate);
            // Nine tenths of the way through, the wheel is a quarter slot short of the prize.
            EngineHost.RunUntil(() => wheel.curspintime >= 0.9f * wheel.spintime, 600);
            Assert.InRange(wheel.wheelpos, 6.5f, 7.5f);
            Assert.True(EngineHost.RunUntil(() => !wheel.busy, 600));
            Assert.Equal(7f, wheel.wheelpos);
            Assert.Equal(7, wheel.GetWinningItemIndex());
            var winLine = wheel.m_newslots[wheel.m_winlineindex];
            Assert.True(winLine.m_toggle.isOn);
            Assert.Equal(string.Empty, winLine.m_Text.text);

            // A nudge up, paid for with the koin, moves the wheel on one prize.
            inventory.NudgeWheelUp(ok => { if (ok) wheel.NudgeUp(); });
            Assert.True(Engine.RunUntil(() => wheel.busy));
            Assert.True(EngineHost.RunUntil(() => !wheel.busy, 600));
            Assert.Equal(8, wheel.GetWinningItemIndex());
            Assert.Equal(prizes[8], wheel.GetItem(wheel.GetWinningItemIndex()));

            // Claiming: the doors half close over the highlighted prize and the server is told.
            wheel.m_Doors.HalfCloseDoors(null);
            wheel.HighlightWinningItem();
            inventory.ClaimReward();
            Assert.True(Engine.RunUntil(() => claimed && wheel.m_Doors.m_doorstate == UIBanditDoors.DoorState.HalfOpen));
            Assert.True(winLine.m_toggle.isOn);
        }
        finally
        {
            Object.Destroy(wheel.gameObject);
            Startup.ServeScreens(server);
        }
    }

    /// <summary>A slot machine of three reels: each reel is a tube of sixteen icon faces, and a
    /// jackpot spins all three, one after the other, down onto the bar.</summary>
    [Fact]
    public void TheSlotMachinesReelsAreBuiltAndLandOnTheJackpot()
    {
        Engine.Boot();
        var machine = new GameObject("SlotMachine");
        machine.SetActive(false);
        var bandit = machine.AddComponent<Bandit>();
        bandit.m_wheels = Enumerable.Range(0, 3).Select(i =>
        {
            var reel = Startup.Child(machine, "Reel" + i);
            reel.AddComponent<MeshFilter>();
            reel.AddComponent<MeshRenderer>();
            return reel.AddComponent<BanditWheelMesh>();
        }).ToArray();
        machine.SetActive(true);
        try
        {
            EngineHost.RunFrames(1);
            // 16 faces of 8 strips each, every quad with its own 4 corners.
            var mesh = bandit.m_wheels[0].GetComponent<MeshFilter>().sharedMesh;
            Assert.Equal(16 * 8 * 4, mesh.vertexCount);
            Assert.Equal(new Vector4(0.25f, 0.5f, 0.49f, 0.74f), bandit.m_wheels[0].GetFruitUV((int)BanditWheelMesh.BanditIcons.Bar));

            bandit.JackpotSpin();
            EngineHost.RunFrames(1);
            Assert.True(bandit.m_wheels[0].busy);
            Assert.True(EngineHost.RunUntil(() => bandit.m_wheels.All(reel => !reel.busy), 600));
            foreach (var reel in bandit.m_wheels)
            {
                Assert.Equal(BanditWheelMesh.BanditIcons.Bar, reel.GetFruitAtPosition(reel.m_wheelpos));
                Assert.InRange(reel.m_wheelpos, 40f, 60f);
            }
        }
        finally
        {
            Object.Destroy(machine);
        }
    }

    /// <summary>From the title's minigame picker the player plays whack-a-mole by touch: Play fades
    /// into the game's scene; one player as Tyrax starts the 3-2-1 countdown, after which slimes come
    /// up; hitting one that is up scores it; after the map's minute the game is over, with the stars,
    /// the personal best and the rewards for the score; Continue goes back to the game's own front
    /// end, and exit to the title.</summary>
    [Fact]
    public void WhackAMoleFromThePickerScoresHitsAndEndsWithStarsAndRewards()
    {
        AudioTests.ShowTitle();
        var frontend = Object.FindObjectOfType<UIFrontend>();
        int best = PlayerPrefs.GetInt("WhackAMole", 0);
        PlayerPrefs.DeleteKey("WhackAMole");
        try
        {
            // Back returns to the title's menu; the picker opens again.
            Engine.Press(frontend.m_LoginDialog, "MainMenu/Minigames");
            Engine.Press(frontend.m_MinigameRoot, "Back");
            Assert.False(frontend.m_MinigameRoot.activeSelf);
            Engine.Press(frontend.m_LoginDialog, "MainMenu/Minigames");
            var picker = frontend.m_MinigameRoot.GetComponent<UIFrontendMinigames>();
            var entry = picker.m_Minigames[0];
            Assert.Equal("Whack-a-Mole", entry.m_MinigameNameText.text);
            Assert.Equal(GameCoreClient.TextDatabase.Text(picker.m_helptextID), picker.m_descriptionText.text);
            Assert.False(picker.m_PlayButton.interactable);
            entry.m_Toggle.isOn = true;
            Assert.True(picker.m_PlayButton.interactable);
            Assert.Equal(GameCoreClient.TextDatabase.Text(entry.m_MinigameDesciption), picker.m_descriptionText.text);

            Engine.Press(picker.m_PlayButton);
            Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<WackaMoleGame>() != null && !GameCoreClient.isLoading));
            var game = Object.FindObjectOfType<WackaMoleGame>();
            EngineHost.RunFrames(1);
            Assert.Equal("WhackAMole", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Equal(GameCoreClient.AudioDatabase.GetAudioDefinitionID("SlimeAttackMusic"), GameCoreClient.AudioManager.CurrentMusic().AudioDefinition().m_ID);
            Assert.True(game.m_FrontendCanvas.activeSelf);

            // One player, by touch, as Tyrax: the countdown holds the round back for its 3 seconds.
            Engine.Press(game.m_FrontendCanvas, "OnePlayer");
            Assert.True(game.m_OnePlayerUI.activeSelf);
            Engine.Press(game.m_OnePlayerUI, "Tyrax");
            Assert.True(game.m_CountdownUI.activeSelf);
            Assert.True(WackaMoleGame.IsPaused);
            var arm = game.m_Characters1;
            Assert.Equal(CharacterRace.Tyrax, arm.m_race);
            float started = Time.time;
            Assert.True(Engine.RunUntil(() => game.IsInGame()));
            Assert.InRange(Time.time - started, 2.9f, 3.1f);
            Assert.False(WackaMoleGame.IsPaused);

            // The right arm's first attack reaches its first hole: a hit on a slime that is up.
            var slime = arm.m_slimes[0];
            Assert.True(EngineHost.RunUntil(() => slime.m_ColliderObj.activeSelf, 1200));
            int points = slime.GetSlimeScore();
            Engine.Press(game.m_InputCanvas[0], "RightAttack01");
            EngineHost.RunFrames(30);
            Assert.Equal(System.Math.Max(0, points), arm.GetScore());
            Assert.Equal(arm.GetScore().ToString(), arm.m_ScoreText.text);
            Assert.Equal(points > 0 ? points : 0, arm.GetEvilScore());
            Assert.False(slime.m_ColliderObj.activeSelf);

            // A minute after the countdown the game is over.
            int dailyGold = GameCoreClient.MiniGameRewards.DailyGold;
            Assert.True(EngineHost.RunUntil(() => game.m_GameOverRoot.activeSelf, 5000));
            Assert.InRange(Time.time - started, 62.9f, 63.1f);
            Assert.Equal("00:00:00", game.m_TimerText.text);
            var rewards = game.m_GameOverRoot.GetComponent<UIWackaGameOver>().m_Rewards;
            int score = arm.GetScore();
            Assert.True(rewards.gameObject.activeSelf);
            Assert.Equal(score, rewards.m_FinalScoreTextValue.Val);
            Assert.Equal(1 + new[] { 100, 200, 300, 400 }.Count(threshold => score >= threshold), rewards.m_StarRoots.Count(star => star.activeSelf));
            Assert.Equal(score, PlayerPrefs.GetInt("WhackAMole", 0));
            Assert.Equal(score > 0, rewards.m_PersonalBestRoots[1].activeSelf);
            // 1200 points a minute earn 24000 gold an hour: a point is worth a third of a gold.
            Assert.Equal(score / 3, rewards.m_GoldRewardTextValue.Val);
            Assert.Equal(dailyGold + score / 3, GameCoreClient.MiniGameRewards.DailyGold);

            Engine.Press(rewards.m_Buttons[2]);
            Assert.False(rewards.gameObject.activeSelf);
            Assert.True(game.m_FrontendCanvas.activeSelf);
            Assert.False(game.m_GameOverRoot.activeSelf);
            Engine.Press(game.m_FrontendCanvas, "Exit");
            Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<UIFrontend>() != null && !GameCoreClient.isLoading));
        }
        finally
        {
            PlayerPrefs.SetInt("WhackAMole", best);
        }
    }

    /// <summary>A Simon Says game as a scene holds it (no code loads one): the HUD, two players each
    /// with a Tyrax and a Mako figure and four arrow buttons that flash and press, and their
    /// cameras.</summary>
    static SimonSaysGame BuildSimonSays()
    {
        var root = new GameObject("SimonSays");
        root.SetActive(false);
        var game = root.AddComponent<SimonSaysGame>();
        var figures = new RuntimeAnimatorController { name = "SimonSaysFigure" };
        foreach (var pose in new[] { "Idle", "Up", "Down", "Left", "Right", "Success", "Fail" }) figures.AddState(pose, new AnimationClip { name = pose, length = 1f, isLooping = pose == "Idle" });
        var arrows = new RuntimeAnimatorController { name = "SimonSaysArrow" };
        arrows.AddState("Idle", new AnimationClip { name = "Idle", length = 1f, isLooping = true });
        arrows.AddState("Flash", new AnimationClip { name = "Flash", length = 0.3f });
        arrows.AddState("Pressed", new AnimationClip { name = "Pressed", length = 0.2f });
        arrows.AddTransition("Flash", "Idle");
        arrows.AddTransition("Pressed", "Idle");
        System.Func<string, SimonSaysPlayerController> player = name =>
        {
            var controller = Startup.Child(root, name).AddComponent<SimonSaysPlayerController>();
            controller.m_MiniGame = game;
            controller.m_Characters = new[] { CharacterRace.Tyrax, CharacterRace.Mako }.Select(race =>
            {
                var character = Startup.Child(controller.gameObject, race.ToString());
                Startup.Child(character, "Model").AddComponent<Animator>().runtimeAnimatorController = figures;
                return new SimonSaysPlayerController.MiniGameCharacter { m_Character = character, m_Race = race };
            }).ToArray();
            return controller;
        };
        System.Func<string, GameObject[]> arrowButtons = name => new[] { "Up", "Down", "Left", "Right" }.Select(direction =>
        {
            var arrow = Startup.Child(root, name + direction);
            arrow.AddComponent<Animator>().runtimeAnimatorController = arrows;
            arrow.AddComponent<Button>();
            return arrow;
        }).ToArray();
        game.m_Player1Controller = player("Player1");
        game.m_Player2Controller = player("Player2");
        game.m_Player1Arrows = arrowButtons("Player1");
        game.m_Player2Arrows = arrowButtons("Player2");
        game.m_HUDPlayer1Score = Startup.Child(root, "Player1Score");
        Startup.Child(game.m_HUDPlayer1Score, "ScoreText").AddComponent<Text>();
        game.m_HUDPlayer2Score = Startup.Child(root, "Player2Score");
        Startup.Child(game.m_HUDPlayer2Score, "ScoreText").AddComponent<Text>();
        game.m_SinglePlayerConnectingRoots = new[] { Startup.Child(root, "Connecting"), Startup.Child(root, "Start") };
        game.m_TwoPlayerConnectingRoots = Enumerable.Range(0, 6).Select(i => Startup.Child(root, "TwoPlayerConnecting" + i)).ToArray();
        game.m_TwoPlayerToyConnectedText = new[] { Startup.Child(root, "Player1Toy").AddComponent<Text>(), Startup.Child(root, "Player2Toy").AddComponent<Text>() };
        game.m_ToyConnector = Startup.Child(root, "ToyConnector").AddComponent<MiniGameFigureConnector>();
        Startup.Fill(game);
        root.SetActive(true);
        return game;
    }

    /// <summary>The arrows that flash while the game shows its sequence, in order, until the player's
    /// arrows are live.</summary>
    static System.Collections.Generic.List<int> WatchSequence(SimonSaysGame game)
    {
        var seen = new System.Collections.Generic.List<int>();
        var flashing = new bool[4];
        var buttons = game.m_Player1Arrows.Select(arrow => arrow.GetComponent<Button>()).ToArray();
        Assert.True(EngineHost.RunUntil(() =>
        {
            for (int i = 0; i < 4; i++)
            {
                bool flash = game.m_Player1Arrows[i].GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Flash");
                if (flash && !flashing[i]) seen.Add(i);
                flashing[i] = flash;
            }
            return buttons[0].interactable;
        }, 1200));
        return seen;
    }

    static void Tap(SimonSaysPlayerController player, int move)
    {
        if (move == 0) player.OnClickUp();
        else if (move == 1) player.OnClickDown();
        else if (move == 2) player.OnClickLeft();
        else player.OnClickRight();
        EngineHost.RunFrames(15);
    }

    /// <summary>One player plays Simon Says by touch: the game flashes four arrows; tapping them back
    /// scores 10 a tap and 100 for the sequence; the next round adds a fifth; a wrong tap fails it,
    /// and the same sequence is shown again.</summary>
    [Fact]
    public void SimonSaysScoresARepeatedSequenceAndReplaysAFailedOne()
    {
        AudioTests.ShowTitle();
        var game = BuildSimonSays();
        try
        {
            EngineHost.RunFrames(1);
            var score = game.m_HUDPlayer1Score.transform.Find("ScoreText").GetComponent<Text>();
            var player = game.m_Player1Controller;
            game.OnClickOnePlayer();
            game.StartSinglePlayerAsTyrax();
            Assert.True(game.m_Player1Controller.m_Characters[0].m_Character.activeSelf);
            Assert.False(game.m_Player1Controller.m_Characters[1].m_Character.activeSelf);

            var moves = WatchSequence(game);
            Assert.Equal(4, moves.Count);
            foreach (var move in moves) Tap(player, move);
            Assert.Equal("140", score.text);
            Assert.True(EngineHost.RunUntil(() => game.m_HUDFeedbackContentP1.activeSelf, 120));
            Assert.Equal("AMAZING!", game.m_HUDFeedbackTextP1.text);

            // The next round: the same four and one more; the first tap is wrong.
            var longer = WatchSequence(game);
            Assert.Equal(5, longer.Count);
            Assert.Equal(moves, longer.Take(4));
            Tap(player, (longer[0] + 1) % 4);
            Assert.Equal("140", score.text);
            Assert.True(EngineHost.RunUntil(() => game.m_HUDFeedbackContentP1.activeSelf, 120));
            Assert.Equal("DOH! UNLUCKY", game.m_HUDFeedbackTextP1.text);
            Assert.Equal(longer, WatchSequence(game));
        }
        finally
        {
            Object.Destroy(game.gameObject);
        }
    }
}
