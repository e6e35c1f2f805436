using System;
using System.Linq;
using Framework;
using UnityEngine;
using Xunit;

public class RewardTests
{
    static readonly string[] s_RewardKeys = { "MG_UnclaimedGold", "MG_UnclaimedFragments", "MG_DailyGold", "MG_DailyFragments", "WhackAMole" };

    /// <summary>Online, a minigame's score earns gold up to the day's gold cap and a fragment each time
    /// the day's gold passes a multiple of 400, up to the day's fragment cap; what is earned is claimed
    /// from the server at once. The totals start as the test sets them: gold earned at the title, with
    /// no connection, stays unclaimed and goes with the next claim.</summary>
    [Fact]
    public void MinigameGoldFollowsTheScoreUpToTheDailyCapsAndIsClaimedAtOnce()
    {
        CharacterSelectTests.ShowList();
        var saved = s_RewardKeys.Where(PlayerPrefs.HasKey).ToDictionary(key => key, key => PlayerPrefs.GetInt(key));
        var rewards = GameCoreClient.MiniGameRewards;
        var whackAMole = GameCore.MapDatabase.GetMiniGameDefinition(3);
        var inventory = GameCoreClient.UserInventoryClient;
        int gold = inventory.GetCurrencyAmount(GameCore.GoldItemID);
        int fragments = inventory.GetCurrencyAmount(GameCore.FragmentItemID);
        try
        {
            Startup.AllowanceDay = DateTime.UtcNow.Date;
            rewards.UnclaimedGold = 0;
            rewards.UnclaimedFragments = 0;
            PlayerPrefs.DeleteKey("WhackAMole");

            // 1200 points a minute: 900 points earn 300 gold, and passing 400 gold in the day a fragment.
            rewards.DailyGold = 390;
            rewards.DailyFragments = 0;
            Assert.Equal(new[] { 300, 1 }, rewards.HandleRewards(whackAMole, 900));
            Assert.Equal(690, rewards.DailyGold);
            Assert.Equal(1, rewards.DailyFragments);
            Assert.Equal(0, rewards.UnclaimedGold);
            Assert.Equal(0, rewards.UnclaimedFragments);
            Assert.True(Engine.RunUntil(() => inventory.GetCurrencyAmount(GameCore.GoldItemID) == gold + 300
                && inventory.GetCurrencyAmount(GameCore.FragmentItemID) == fragments + 1));

            // Near the gold cap only the rest of the day's gold; at the fragment cap gold without
            // fragments; at both caps nothing.
            rewards.DailyGold = UserDailyRewards.MG_GOLD_LIMIT - 100;
            rewards.DailyFragments = 0;
            Assert.Equal(new[] { 100, 1 }, rewards.HandleRewards(whackAMole, 900));
            rewards.DailyGold = 390;
            rewards.DailyFragments = UserDailyRewards.MG_FRAGMENT_LIMIT;
            Assert.Equal(new[] { 300, 0 }, rewards.HandleRewards(whackAMole, 900));
            rewards.DailyGold = UserDailyRewards.MG_GOLD_LIMIT;
            Assert.Null(rewards.HandleRewards(whackAMole, 900));
            Assert.True(Engine.RunUntil(() => inventory.GetCurrencyAmount(GameCore.GoldItemID) == gold + 700
                && inventory.GetCurrencyAmount(GameCore.FragmentItemID) == fragments + 2));

            // Personal bests are kept per map.
            Assert.True(rewards.UpdatePersonalBestScore(whackAMole, 900));
            Assert.False(rewards.UpdatePersonalBestScore(whackAMole, 500));
            Assert.Equal(900, rewards.GetPersonalBest(whackAMole));

            // On a new day the server resets the daily allowance when the next reward is claimed.
            Startup.AllowanceDay = DateTime.UtcNow.Date.AddDays(-1);
            rewards.DailyGold = 0;
            rewards.DailyFragments = 0;
            Assert.Equal(new[] { 30, 0 }, rewards.HandleRewards(whackAMole, 90));
            Assert.Equal(30, rewards.DailyGold);
            Assert.True(Engine.RunUntil(() => rewards.DailyGold == 0));
        }
        finally
        {
            Startup.AllowanceDay = DateTime.UtcNow.Date;
            foreach (var key in s_RewardKeys)
            {
                if (saved.ContainsKey(key)) PlayerPrefs.SetInt(key, saved[key]);
                else PlayerPrefs.DeleteKey(key);
            }
        }
    }

    [Fact]
    public void ADailyRewardTokenOpensAChestWhoseRewardIsClaimed()
    {
        // The title's daily rewards button: the chest's scene signs in by itself, and the login awards the
        // day's token, now due; with the token the chest comes up.
        Startup.TokenDay = DateTime.UtcNow.Date.AddDays(-1);
        AudioTests.ShowTitle();
        Engine.Press(UnityEngine.Object.FindObjectOfType<UIFrontend>().m_LoginDialog, "MainMenu/DailyRewards");
        Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<UIDailyRewardSimple>() != null && GameCoreClient.UserInventoryClient != null));
        var chest = UnityEngine.Object.FindObjectOfType<UIDailyRewardSimple>();
        var inventory = GameCoreClient.UserInventoryClient;
        int bronzeToken = UIHelpers.GetCurrencies(CurrencyItem.Type.DailyRewardToken)[0];
        Assert.True(Engine.RunUntil(() => inventory.CanAfford(bronzeToken, 1)));

        // Opening the chest spends the token, shows the row that the wheel landed on and claims it.
        Assert.True(Engine.RunUntil(() => chest.m_ChestButton.activeSelf));
        Assert.True(chest.m_ChestObjects[0].activeSelf);
        Engine.Press(chest.m_ChestButton.GetComponent<UnityEngine.UI.Button>());
        Assert.True(Engine.RunUntil(() => chest.m_RewardOverlay.activeSelf));
        Assert.False(inventory.CanAfford(bronzeToken, 1));
        var quantities = inventory.RewardsLootQuantities();
        int row = Enumerable.Range(0, quantities.Count).Single(i => quantities[i] == chest.m_WinningItemQuantity.Val);
        int item = inventory.RewardsLootTable()[row], held = inventory.GetCurrencyAmount(item);
        Assert.Equal(GameCoreClient.TextDatabase.Text(GameCore.ItemDatabase.GetItem(item).playerFacingName), chest.m_WinningItemName.text);
        Assert.True(Engine.RunUntil(() => chest.m_ContinueButton.activeSelf));
        Assert.Equal(held + chest.m_WinningItemQuantity.Val, inventory.GetCurrencyAmount(item));

        // With no token left, the timer counts down to the next day's token.
        Engine.Press(chest.m_ContinueButton.GetComponent<UnityEngine.UI.Button>());
        var untilTomorrow = DateTime.UtcNow.Date.AddDays(1) - DateTime.UtcNow;
        Assert.InRange(TimeSpan.Parse(chest.m_TimerText.text), untilTomorrow.Add(TimeSpan.FromSeconds(-5)), untilTomorrow.Add(TimeSpan.FromSeconds(5)));

        // Back to the title by the scene's back button; logging in again the same day awards no token.
        Engine.Press(chest.transform.parent.gameObject, "BackButton");
        Assert.True(Engine.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "UIFrontend" && !GameCoreClient.isLoading));
        CharacterSelectTests.ShowList();
        Assert.True(Engine.RunUntil(() => GameCoreClient.UserDailyRewards.TokenEarnTimeRemaining > 0));
        Assert.Empty(UIHelpers.GetCurrencies(CurrencyItem.Type.DailyRewardToken).Where(token => GameCoreClient.UserInventoryClient.CanAfford(token, 1)));
    }
}
