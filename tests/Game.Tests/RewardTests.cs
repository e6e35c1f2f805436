using System;
using System.Linq;
using Framework;
using UnityEngine;
using Xunit;

public class RewardTests
{
    static NetworkConnection Connection { get { return Engine.Server.Connections.Last(); } }

    static readonly string[] s_RewardKeys = { "MG_UnclaimedGold", "MG_UnclaimedFragments", "MG_DailyGold", "MG_DailyFragments", "WhackAMole" };

    [Fact]
    public void ADailyRewardTokenOpensAChestWhoseRewardIsClaimed()
    {
        CharacterSelectTests.ShowList();
        var inventory = GameCoreClient.UserInventoryClient;
        int bronzeToken = UIHelpers.GetCurrencies(CurrencyItem.Type.DailyRewardToken)[0];
        int gold = inventory.GetCurrencyAmount(GameCore.GoldItemID);
        Startup.AddCurrency(Engine.Server, Connection, bronzeToken, 1);
        Assert.True(Engine.RunUntil(() => inventory.CanAfford(bronzeToken, 1)));

        // From the title to the daily rewards: with a token the chest comes up; opening it spends the
        // token, shows the wheel's winning row and claims it.
        UnityEngine.Object.FindObjectOfType<UIFrontend>().LoadDailyRewardsScene();
        Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<UIDailyRewardSimple>() != null));
        var chest = UnityEngine.Object.FindObjectOfType<UIDailyRewardSimple>();
        Assert.True(Engine.RunUntil(() => chest.m_ChestButton.activeSelf));
        Assert.True(chest.m_ChestObjects[0].activeSelf);
        chest.OnChestClicked();
        Assert.True(Engine.RunUntil(() => chest.m_RewardOverlay.activeSelf));
        Assert.False(inventory.CanAfford(bronzeToken, 1));
        Assert.Equal(GameCoreClient.TextDatabase.Text(GameCore.ItemDatabase.GetItem(GameCore.GoldItemID).playerFacingName), chest.m_WinningItemName.text);
        Assert.Equal(100, chest.m_WinningItemQuantity.Val);
        Assert.True(Engine.RunUntil(() => chest.m_ContinueButton.activeSelf));
        Assert.Equal(gold + 100, inventory.GetCurrencyAmount(GameCore.GoldItemID));

        // Back to the title.
        UIHelpers.QuitToFrontend();
        Assert.True(Engine.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "UIFrontend" && !GameCoreClient.isLoading));
    }
}
