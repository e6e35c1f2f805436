/*
 * Checks that booting loads the reference data: items, characters, maps, abilities and control
 * flows on the shared core, text and the loading screen on the client, and what lookups of unknown
 * ids give. Every test calls Engine.Boot first, which boots only once, so the tests share one
 * program.
 */
using UnityEngine;
using Xunit;

public class DataTests
{
    [Fact]
    public void GameCoreLoadsTheSharedReferenceData()
    {
        Engine.Boot();
        int goldId = GameCore.ItemDatabase.GetItemID("Gold");
        Assert.Equal(goldId, GameCore.GoldItemID);
        Assert.Equal("Gold", GameCore.ItemDatabase.GetItem(goldId).name);
        // Lookup by id and by name must yield the same item instance.
        Assert.Same(GameCore.ItemDatabase.GetItem(goldId), GameCore.ItemDatabase.GetItem("Gold"));
        Assert.NotNull(GameCore.CharacterDatabase.GetPlayer(1));
        Assert.NotNull(GameCore.MapDatabase.GetMapDefinition(1));
        Assert.NotNull(GameCore.AbilityDatabase.GetAbility(1));
        Assert.NotNull(GameCore.ControlFlowDatabase.ControlFlow(1));
    }

    [Fact]
    public void UnknownIdsGiveWhatTheLoadersDefine()
    {
        Engine.Boot();
        Assert.Null(GameCore.ItemDatabase.GetItem(0));
        Assert.Null(GameCore.ItemDatabase.GetItem(999999));
        Assert.Null(GameCore.MapDatabase.GetMapDefinition(999999));
        // Missing text gives a message string, not null.
        Assert.StartsWith("Text not found", GameCoreClient.TextDatabase.Text(999999));
    }

    [Fact]
    public void GameCoreClientLoadsTheClientReferenceData()
    {
        Engine.Boot();
        Assert.Equal("Cancel", GameCoreClient.TextDatabase.Text("Cancel"));
        Assert.NotNull(GameCoreClient.LoadingScreen());
    }
}
