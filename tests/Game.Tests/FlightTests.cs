using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class FlightTests
{
    /// <summary>From the title's minigame picker, the flight map in the picker's entry loads into the
    /// flight scene.</summary>
    static MiniGameManager Load(int entryIndex, string name)
    {
        AudioTests.ShowTitle();
        var frontend = Object.FindObjectOfType<UIFrontend>();
        Engine.Press(frontend.m_LoginDialog, "MainMenu/Minigames");
        var picker = frontend.m_MinigameRoot.GetComponent<UIFrontendMinigames>();
        var entry = picker.m_Minigames[entryIndex];
        Assert.Equal(name, entry.m_MinigameNameText.text);
        entry.m_Toggle.isOn = true;
        Engine.Press(picker.m_PlayButton);
        Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<MiniGameManager>() != null && !GameCoreClient.isLoading));
        Assert.Equal("FlightMiniGame", SceneManager.GetActiveScene().name);
        return MiniGameManager.Instance;
    }

    static bool IsPlaying(FlightMiniGamePlayerControl player, string state)
    {
        return player.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(state);
    }

    /// <summary>A quit button, confirmed, fades back to the title.</summary>
    static void Quit(Button quitButton)
    {
        Engine.Press(quitButton);
        Engine.Press(Object.FindObjectOfType<UIPopupDialog>().m_DialogCanvas, "NoYes/Yes");
        Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<UIFrontend>() != null && !GameCoreClient.isLoading));
    }

    /// <summary>Coin Chase from the title's minigame picker, played on the device: Play fades into the
    /// flight scene, where the player connect screen waits for a figure; playing on the device spawns
    /// Tyrax on the loop in full screen; the 3-2-1 countdown holds him for 3 seconds, then he flies the
    /// loop; passing the start releases the waves: a ring of ten coins, a score buff, a bomb and two
    /// enemies; the reticle locks onto the enemy ahead, and the bomb, used from the item button, downs
    /// it; the second is downed by the bullets fired while the fire button is held; the tenth coin
    /// ends the chase, and 5 seconds on the results show the coin and time bonus,
    /// the stars, the personal best and the gold.</summary>
    [Fact]
    public void CoinChaseFromThePickerCollectsEveryCoinAndEndsWithResults()
    {
        var map = GameCore.MapDatabase.GetMiniGameDefinition(1301);
        int best = PlayerPrefs.GetInt(map.name, 0);
        PlayerPrefs.DeleteKey(map.name);
        try
        {
            var manager = Load(1, "Coin Chase");
            var hud = manager.m_HudController;
            Assert.True(EngineHost.RunUntil(() => hud.m_PlayerConnect.activeSelf, 600));
            Assert.Equal(MiniGameManager.StartMode.Toys, manager.m_StartMode);
            Assert.True(manager.IsCoinCollect);
            Assert.Equal(0, manager.NumRegisteredPlayers());

            // Playing on the device: Tyrax, alone, with the whole screen.
            hud.m_PlayerConnect.transform.Find("PlayOnDevice").GetComponent<Button>().onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => manager.PlayerTargets()[0] != null && hud.m_321Go.activeSelf, 600));
            var player = manager.PlayerTargets()[0];
            Assert.True(player.PlayingOnDevice);
            Assert.Equal(1, manager.PlayersInGame);
            Assert.Equal(CharacterRace.Tyrax, GameCore.CharacterDatabase.GetPlayer(manager.m_OnDevicePlayers[0]).race);
            Assert.Equal(1f, manager.m_PlayerCameras[0].Camera().rect.width);
            Assert.False(manager.m_PlayerCameras[1].gameObject.activeSelf);
            Assert.True(hud.m_Player1UseItem.interactable);

            // The countdown holds the flyer at the start for its 3 seconds.
            var start = player.transform.position;
            float counting = Time.time;
            Assert.True(EngineHost.RunUntil(() => !hud.Is321TimerActive, 600));
            Assert.InRange(Time.time - counting, 2.9f, 3.1f);
            Assert.Equal(start, player.transform.position);
            EngineHost.RunFrames(30);
            Assert.True(player.CurrentTPos() > 0.03f);

            // Passing the start released every wave: ten coins, the buff, the bomb and the enemies, one
            // halfway round and one three quarters round, further along -x.
            Assert.Equal(12, Object.FindObjectsOfType<FlightMiniGamePickupControl>().Length);
            var enemies = Object.FindObjectsOfType<FlightMiniGameEnemyControl>().OrderBy(e => e.transform.position.x).ToArray();
            Assert.Equal(2, enemies.Length);
            var enemy = enemies[1];
            var second = enemies[0];

            // The score buff is worth 500, the bomb 50, each ten times over.
            Assert.True(EngineHost.RunUntil(() => player.PickupHandler().CurrentItem() == FlightMiniGameItemType.Bomb, 1200));
            Assert.Equal((500 + 50) * manager.SCORE_MULTIPLIER, player.Score());
            int coins = player.PickupHandler().CurrentSpeedUpgrade();
            Assert.InRange(coins, 1, 9);

            // Ahead, the reticle locks onto the enemy and turns to its targeted colour and scale; within
            // range, the bomb from the item button downs it: 100 more points.
            var reticle = Object.FindObjectOfType<FlightMiniGameReticleHandler>();
            Assert.Equal(reticle.m_UntargetedColour, reticle.m_ReticleImage.color);
            Assert.True(EngineHost.RunUntil(() => player.EnemyTarget() == enemy, 1200));
            Assert.True(EngineHost.RunUntil(() => (enemy.TargetPoint().position - player.transform.position).magnitude < 30f, 1200));
            var colour = reticle.m_ReticleImage.color;
            Assert.True(Mathf.Abs(colour.r - reticle.m_TargetedColour.r) + Mathf.Abs(colour.g - reticle.m_TargetedColour.g) + Mathf.Abs(colour.b - reticle.m_TargetedColour.b) < 0.01f);
            Assert.True(Vector3.Distance(Vector3.one * reticle.m_TargetedScale, reticle.m_ReticleTransform.localScale) < 0.01f);
            hud.m_Player1UseItem.onClick.Invoke();
            Assert.Equal(FlightMiniGameItemType.None, player.PickupHandler().CurrentItem());
            Assert.True(EngineHost.RunUntil(() => !enemy.gameObject.activeInHierarchy, 60));
            Assert.True(second.gameObject.activeInHierarchy);
            Assert.Equal((500 + 50 + 100) * manager.SCORE_MULTIPLIER, player.Score());

            // The reticle locks onto the second enemy; while the fire button (on the device, the left
            // mouse button) is held, bullets fly at it and down it: 100 more points.
            Assert.True(EngineHost.RunUntil(() => player.EnemyTarget() == second, 1200));
            Input.mouseButtons = new[] { true };
            try
            {
                EngineHost.RunFrames(1);
                Assert.Equal(1301, Object.FindObjectOfType<ProjectileHandler>().Projectile().m_ID);
                Assert.True(EngineHost.RunUntil(() => !second.gameObject.activeInHierarchy, 120));
            }
            finally
            {
                Input.mouseButtons = null;
            }
            Assert.Equal((500 + 50 + 100 + 100) * manager.SCORE_MULTIPLIER, player.Score());

            // The tenth coin, back at the start, ends the chase.
            Assert.True(EngineHost.RunUntil(() => player.PickupHandler().CurrentSpeedUpgrade() == manager.MAX_SPEED_UPGRADES, 1200));
            EngineHost.RunFrames(1);
            Assert.True(manager.RaceFinished);
            Assert.True(IsPlaying(player, "Win"));
            float time = player.RaceTime;
            float finished = Time.time;
            Assert.False(hud.m_GameComplete.gameObject.activeSelf);

            int dailyGold = GameCoreClient.MiniGameRewards.DailyGold;
            Assert.True(EngineHost.RunUntil(() => hud.m_GameComplete.gameObject.activeSelf, 600));
            Assert.InRange(Time.time - finished, 4.9f, 5.1f);
            Assert.Equal(time, player.RaceTime);
            var rewards = hud.m_GameComplete;
            int timeBonus = (int)((map.m_Countdown - time) * 100f);
            int score = 1000 + timeBonus;
            Assert.Equal(1000, rewards.m_StatTextValueP1[0].Val);
            Assert.Equal(timeBonus, rewards.m_StatTextValueP1[1].Val);
            Assert.Equal(score, rewards.m_FinalScoreTextValue.Val);
            Assert.Equal(1 + map.m_1PlayerStarThresholds.Count(threshold => score > threshold), rewards.m_StarRoots.Count(star => star.activeSelf));
            Assert.Equal(score, PlayerPrefs.GetInt(map.name, 0));
            Assert.True(rewards.m_PersonalBestRoots[1].activeSelf);
            Assert.Equal(score, rewards.m_PersonalBestValue.Val);
            // 6000 points a minute earn 24000 gold an hour: a point is worth a fifteenth of a gold.
            Assert.Equal(score / 15, rewards.m_GoldRewardTextValue.Val);
            Assert.Equal(dailyGold + score / 15, GameCoreClient.MiniGameRewards.DailyGold);

            Quit(rewards.m_Buttons[0]);
        }
        finally
        {
            PlayerPrefs.SetInt(map.name, best);
        }
    }

    /// <summary>A two-player jetpack race (the keyboard start): both flyers count down, then race
    /// once round the loop, Mako from a little ahead; she finishes first and wins, while Tyrax flies
    /// on: the race is not over until he finishes too, and as the second to finish he loses. 5 seconds
    /// on, the results show both times, Mako's as the winning time and the personal best; restarting
    /// puts two new flyers on the start.</summary>
    [Fact]
    public void InATwoPlayerRaceOnlyTheFirstFinisherWins()
    {
        var map = GameCore.MapDatabase.GetMiniGameDefinition(1302);
        bool hadBest = PlayerPrefs.HasKey(map.name);
        int best = PlayerPrefs.GetInt(map.name, 0);
        PlayerPrefs.DeleteKey(map.name);
        UnityEngine.Events.UnityAction<Scene, LoadSceneMode> keyboard = (scene, mode) =>
        {
            if (scene.name == "FlightMiniGame") MiniGameManager.Instance.m_StartMode = MiniGameManager.StartMode.TwoPlayerKeyboard;
        };
        SceneManager.sceneLoaded += keyboard;
        try
        {
            var manager = Load(2, "Jetpack Race");
            SceneManager.sceneLoaded -= keyboard;
            var hud = manager.m_HudController;
            Assert.True(EngineHost.RunUntil(() => manager.NumRegisteredPlayers() == 2 && hud.m_321Go.activeSelf, 600));
            Assert.True(manager.IsRaceGame);
            Assert.True(GameCoreClient.IsSplitScreen);
            Assert.False(hud.m_PlayerConnect.activeSelf);
            var tyrax = manager.PlayerTargets()[0];
            var mako = manager.PlayerTargets()[1];
            Assert.True(EngineHost.RunUntil(() => !hud.Is321TimerActive, 600));

            // Mako crosses the line first: she wins, and Tyrax races on.
            Assert.True(EngineHost.RunUntil(() => mako.CurrentLap > manager.NumLaps || tyrax.CurrentLap > manager.NumLaps, 3000));
            EngineHost.RunFrames(1);
            Assert.True(IsPlaying(mako, "Win"));
            Assert.False(manager.RaceFinished);
            float makoTime = mako.RaceTime;
            float tyraxSoFar = tyrax.RaceTime;
            EngineHost.RunFrames(10);
            Assert.Equal(makoTime, mako.RaceTime);
            Assert.True(tyrax.RaceTime > tyraxSoFar);
            Assert.False(IsPlaying(tyrax, "Win") || IsPlaying(tyrax, "Lose"));

            // Tyrax finishes second: he loses, and the race is over.
            Assert.True(EngineHost.RunUntil(() => manager.RaceFinished, 600));
            EngineHost.RunFrames(1);
            Assert.True(IsPlaying(tyrax, "Lose"));
            float tyraxTime = tyrax.RaceTime;
            Assert.True(tyraxTime > makoTime);
            float finished = Time.time;
            Assert.True(EngineHost.RunUntil(() => hud.m_GameComplete.gameObject.activeSelf, 600));
            Assert.InRange(Time.time - finished, 4.9f, 5.1f);

            var rewards = hud.m_GameComplete;
            Assert.Equal((int)(tyraxTime * 1000f), rewards.m_ScoreTextValueP1.Val);
            Assert.Equal((int)(makoTime * 1000f), rewards.m_ScoreTextValueP2.Val);
            Assert.Equal("PLAYER 2 WINS!", rewards.m_FinalScoreText.text);
            Assert.Equal((int)(makoTime * 1000f), rewards.m_FinalScoreTextValue.Val);
            Assert.Equal(1 + map.m_1PlayerStarThresholds.Count(threshold => makoTime < threshold), rewards.m_StarRoots.Count(star => star.activeSelf));
            Assert.Equal((int)(makoTime * 1000f), PlayerPrefs.GetInt(map.name, 0));
            Assert.True(rewards.m_PersonalBestRoots[1].activeSelf);

            // Restart, confirmed: two new flyers back at the start, counting down again.
            Engine.Press(rewards.m_Buttons[1]);
            Engine.Press(Object.FindObjectOfType<UIPopupDialog>().m_DialogCanvas, "NoYes/Yes");
            Assert.True(EngineHost.RunUntil(() => !manager.PlayerTargets().Contains(tyrax) && manager.NumRegisteredPlayers() == 2, 600));
            Assert.DoesNotContain(mako, manager.PlayerTargets());
            Assert.True(hud.Is321TimerActive);
            Assert.False(rewards.gameObject.activeSelf);
            Assert.False(manager.RaceFinished);
            Assert.All(manager.PlayerTargets(), player => Assert.Equal(0f, player.RaceTime));

            Quit(hud.m_Menu.transform.Find("Quit").GetComponent<Button>());
        }
        finally
        {
            SceneManager.sceneLoaded -= keyboard;
            // Nothing turns split screen off once a two-player game has turned it on.
            GameCoreClient.IsSplitScreen = false;
            if (hadBest) PlayerPrefs.SetInt(map.name, best);
            else PlayerPrefs.DeleteKey(map.name);
        }
    }
}
