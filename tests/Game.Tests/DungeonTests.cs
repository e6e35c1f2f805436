/*
 * Drives the client through a dungeon run against the in-process server: in through the enter
 * dialog at one above the recommended difficulty, out through the exit portal's results, and
 * spending dungeon tokens on the reward wheel. The helpers change server-side state (bag slots,
 * currencies), push it with UpdateEntities, and wait with Engine.RunUntil until the client mirrors
 * it, so later checks see synced values. The tokens dialog is followed through its TokenSelect,
 * Spinning, Nudgetime and Claimtime modes, and each test ends by quitting to the title.
 */
using System.Linq;
using Framework;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class DungeonTests
{
    /// <summary>
    /// Currency ID of the dungeon's token, matched against UICurrencySlot.m_CurrencyID when picking
    /// it.
    /// </summary>
    const int EmberToken = 7;

    /// <summary>
    /// The server's most recent connection, read again on each access and taken as the test
    /// client's.
    /// </summary>
    static NetworkConnection Connection { get { return Engine.Server.Connections.Last(); } }

    static string Text(int id) { return GameCoreClient.TextDatabase.Text(id); }

    static int Koin { get { return GameCore.ItemDatabase.GetItemID("Koin"); } }

    /// <summary>
    /// The server-side bag of that connection, looked up by field name on each access.
    /// </summary>
    static SyncInventoryItemArray Bag { get { return Startup.UserInventory<SyncInventoryItemArray>(Connection, "m_BagItemInventory"); } }

    /// <summary>The game server fills the user's free bag slots, or gives the bag one free slot.</summary>
    static void SetFreeBagSlots(bool free)
    {
        var bag = Bag;
        // Every empty slot gets an item so that no slot is left free; with free set, one empty
        // item is then appended, giving exactly one free slot.
        for (int i = 0; i < bag.Count; i++)
        {
            if (bag[i].IsEmpty) bag[i] = new SyncableInventoryItem(1, 17, 0);
        }
        if (free) bag.Add(new SyncableInventoryItem());
        // Without this push the client's free-slot count never changes and the wait below times
        // out.
        Engine.Server.UpdateEntities(Connection, Connection.networkEntity);
        Assert.True(Engine.RunUntil(() => GameCoreClient.UserInventoryClient.GetNumFreeBagSlots() == (free ? 1 : 0)));
    }

    /// <summary>Taps the toggle of the token's slot in its dungeon's row of the tokens dialog.</summary>
    static void PickToken(UIDungeonTokens tokensDialog)
    {
        // Single fails the test if the dialog shows no slot, or more than one, for the token.
        InGame.Tap(tokensDialog.GetComponentsInChildren<UICurrencySlot>().Single(slot => slot.m_CurrencyID == EmberToken).m_ToggleObject);
    }

    /// <summary>The popup's text, answered Ok.</summary>
    static string PopupText()
    {
        var popup = Object.FindObjectOfType<UIPopupDialog>();
        Assert.True(popup.m_DialogCanvas.activeSelf);
        string text = popup.m_DialogText.text;
        // Answering Ok closes the popup so the following presses reach the dialog behind it.
        Engine.Answer(popup, UIPopupDialog.DialogResponse.Ok);
        return text;
    }

    /// <summary>From the zone into the dungeon through its enter dialog, one above the recommended difficulty.</summary>
    static void EnterDungeon()
    {
        GameCoreClient.TransitionToZone(2);
        var enter = Object.FindObjectOfType<UIDungeonDialog>().m_EnterDialog;
        // Transitioning to zone 2 brings up the dungeon's enter dialog, which appears
        // asynchronously.
        Assert.True(Engine.RunUntil(() => enter.gameObject.activeSelf));
        Assert.Equal("1", enter.m_MinimumDifficultyText.text);
        Assert.Equal("1", enter.m_RecommendedDifficultyText.text);
        Assert.Equal("1", enter.m_SelectedDifficultyText.text);
        Assert.True(enter.m_faces[5].activeSelf);

        // One up: its bonuses from the combat tables, its face, and the server's dungeon difficulty.
        InGame.Press(enter, "DifficultyUpButton");
        Assert.Equal("2", enter.m_SelectedDifficultyText.text);
        // Pressing up also reaches the server, whose dungeon difficulty is awaited before the
        // bonuses are read.
        Assert.True(Engine.RunUntil(() => CombatManager.DungeonDifficulty == 2));
        // Bonus percent is (1 + recommended bonus) times (1 + offset) minus one, times 100,
        // rounded up; with a bonus of 0.1 and an offset of 0.2 that is (1.1 × 1.2 − 1) × 100 = 32,
        // shown as "32%".
        int loot = Mathf.CeilToInt(((1f + CombatData.m_RewardRecommendedDifficultyBonus[0]) * (1f + CombatData.m_RewardDifficultyOffset[50]) - 1f) * 100);
        int xp = Mathf.CeilToInt(((1f + CombatData.m_XPRecommendedDifficultyBonus[0]) * (1f + CombatData.m_XPDifficultyOffset[50]) - 1f) * 100);
        Assert.Equal(loot + "%", enter.m_LootBonusText.text);
        Assert.Equal(xp + "%", enter.m_XPBonusText.text);
        Assert.True(enter.m_faces[6].activeSelf);
        Assert.False(enter.m_faces[5].activeSelf);

        Engine.Press(enter.m_EnterDungeonButton);
        // The scene name alone is not enough: the player must exist and loading, including its
        // screen, must be over.
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Z02-D03" && PlayerBase.Player != null && !GameCoreClient.isLoading
            && !GameCoreClient.LoadingScreen().m_canvas.activeSelf));
        Assert.True(GameCoreClient.PlayerStateClient.IsDungeon);
        Assert.Equal(2, GameCoreClient.PlayerStateClient.DungeonMapID);
    }

    [Fact]
    public void ADungeonIsEnteredAtItsDifficultyAndLeftThroughItsResultsAndTokens()
    {
        ZoneTests.EnterZone();
        // Started before entering, this bounds the server's run time from above; inDungeon,
        // started after, bounds it from below.
        var sinceEntering = System.Diagnostics.Stopwatch.StartNew();
        EnterDungeon();
        var inDungeon = System.Diagnostics.Stopwatch.StartNew();
        var dialogs = Object.FindObjectOfType<UIDungeonDialog>();
        var inventory = GameCoreClient.UserInventoryClient;
        var state = GameCoreClient.PlayerStateClient;
        int completed = Startup.DungeonsCompleted;

        // A second and more into the run, with two tokens more than on entering.
        int tokens = inventory.GetCurrencyAmount(EmberToken);
        Startup.AddCurrency(Engine.Server, Connection, EmberToken, 2);
        Startup.AddCurrency(Engine.Server, Connection, Koin, 1);
        // Waiting for at least a second as well leaves the run time a measurable amount above
        // zero.
        Assert.True(Engine.RunUntil(() => inventory.GetCurrencyAmount(EmberToken) == tokens + 2 && inDungeon.Elapsed.TotalSeconds >= 1));
        double ran = inDungeon.Elapsed.TotalSeconds;

        // A tap on the dungeon's exit runs its "ui" command: the results, and the server hears the dungeon is complete and sends the run's time.
        ZoneTests.Interact("ExitPortal");
        var exit = dialogs.m_ExitDialog;
        // The exit dialog, the server's completion count and the timer arrive separately, so all
        // three are awaited together.
        Assert.True(Engine.RunUntil(() => exit.gameObject.activeSelf && Startup.DungeonsCompleted == completed + 1 && state.m_dungeonTimer.Value >= ran));
        Assert.InRange(state.m_dungeonTimer.Value, ran, sinceEntering.Elapsed.TotalSeconds);
        Assert.Equal(Text(5202), exit.m_DungeonNameText.text);
        // The time is shown in whole seconds through TimeSpan formatting: a timer of 3.7 reads
        // "00:00:03".
        Assert.Equal(System.TimeSpan.FromSeconds((int)state.m_dungeonTimer.Value).ToString(), exit.m_DungeonTimeText.text);
        Assert.Equal("0", exit.m_DungeonXPText.text);
        Assert.Equal("2", exit.m_DungeonDifficultyText.text);
        Assert.True(exit.m_faces[6].activeSelf);
        // The first token slot shows the two tokens added during the run; the second shows no
        // count.
        Assert.Equal("2", exit.m_DungeonTokens[0].m_Quantity.text);
        Assert.False(exit.m_DungeonTokens[1].m_Quantity.gameObject.activeSelf);

        // The tokens: the dungeon's row shows its token and count; the token picked, spending it spins
        // the wheel to the server's row, a nudge moves it on.
        Engine.Press(dialogs.m_buttons[2]);
        var tokensDialog = dialogs.m_TokensDialog;
        Assert.True(tokensDialog.gameObject.activeSelf);
        var dungeonRow = tokensDialog.GetComponentInChildren<UIPopulateDungeonCurrencies>();
        Assert.Equal(Text(5202), dungeonRow.m_DungeonName.text);
        Assert.Equal((tokens + 2).ToString(), dungeonRow.GetComponentInChildren<UICurrencySlot>().m_Quantity.text);
        Assert.False(tokensDialog.m_buttons[0].interactable);
        PickToken(tokensDialog);
        Assert.Equal(Text(5107), tokensDialog.m_currencytext.text);
        Assert.Equal(UIDungeonTokens.Mode.TokenSelect, tokensDialog.m_Mode);
        Assert.True(tokensDialog.m_buttons[0].interactable);
        // Spending a token needs a free bag slot, as the second test shows, so one is made before
        // pressing spend.
        SetFreeBagSlots(true);
        Engine.Press(tokensDialog.m_buttons[0]);
        Assert.Equal(UIDungeonTokens.Mode.Spinning, tokensDialog.m_Mode);
        Assert.True(Engine.RunUntil(() => tokensDialog.m_Mode == UIDungeonTokens.Mode.Nudgetime));
        // The spin has taken one token of those held.
        Assert.Equal(tokens + 1, inventory.GetCurrencyAmount(EmberToken));
        var wheel = tokensDialog.m_banditwheel;
        int row = wheel.GetWinningItemIndex();
        Assert.Equal(Text(GameCore.ItemDatabase.GetItem(wheel.GetItem(row)).playerFacingName), tokensDialog.m_ItemName.text);
        Assert.True(tokensDialog.m_buttons[1].interactable);
        Engine.Press(tokensDialog.m_buttons[2]);
        Assert.True(Engine.RunUntil(() => tokensDialog.m_Mode == UIDungeonTokens.Mode.Claimtime));
        // A nudge moves the winning row on by one and wraps: with eight wheel items, row 7 becomes
        // row 0.
        row = (row + 1) % Startup.DungeonWheelItems.Length;
        Assert.Equal(row, wheel.GetWinningItemIndex());
        Assert.Equal(Text(GameCore.ItemDatabase.GetItem(wheel.GetItem(row)).playerFacingName), tokensDialog.m_ItemName.text);
        // The one Koin added during the run is gone after the nudge.
        Assert.Equal(0, inventory.GetCurrencyAmount(Koin));

        // The claim pays that row (an item into the free bag slot) and the doors close on the next token.
        int item = wheel.GetItem(row), total = inventory.ItemCount(item) + inventory.GetCurrencyAmount(item) + wheel.GetQuantity(row);
        Engine.Press(tokensDialog.m_buttons[1]);
        Assert.True(Engine.RunUntil(() => tokensDialog.m_Mode == UIDungeonTokens.Mode.TokenSelect && inventory.ItemCount(item) + inventory.GetCurrencyAmount(item) == total));

        // Closing the tokens leaves the dungeon for the zone, at the dungeon's way out.
        InGame.Press(tokensDialog, "CloseButton");
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "UIGameScene" && PlayerBase.Player != null && !GameCoreClient.isLoading
            && !GameCoreClient.LoadingScreen().m_canvas.activeSelf));
        Assert.False(GameCoreClient.PlayerStateClient.IsDungeon);
        // Positions are compared with Y set to zero, so only the horizontal placement at the exit
        // counts.
        Assert.Equal(GameObject.Find("DungeonExit").transform.position.WithY(0f), PlayerBase.Player.transform.position.WithY(0f));
        Assert.False(GameCoreClient.IsGamePaused());
        ZoneTests.QuitToTitle();
    }

    [Fact]
    public void ATokenNeedsAFreeBagSlotAndTheRewardMustBeClaimedBeforeLeaving()
    {
        ZoneTests.EnterZone();
        EnterDungeon();
        var tokensDialog = Object.FindObjectOfType<UIDungeonDialog>().m_TokensDialog;
        Startup.AddCurrency(Engine.Server, Connection, EmberToken, 1);
        Assert.True(Engine.RunUntil(() => GameCoreClient.UserInventoryClient.CanAfford(EmberToken, 1)));
        // Opens the tokens dialog directly, without going through the exit results.
        Assert.True(UIDungeonDialog.ShowDungeonTokensDialog(null));
        PickToken(tokensDialog);

        // With the bag full nothing is spent.
        SetFreeBagSlots(false);
        // With no free slot the spend is refused by a popup and the mode stays at TokenSelect.
        Engine.Press(tokensDialog.m_buttons[0]);
        Assert.Equal("No free inventory space for rewards...", PopupText());
        Assert.Equal(UIDungeonTokens.Mode.TokenSelect, tokensDialog.m_Mode);

        // Mid-spin the screen stays until the reward is claimed.
        SetFreeBagSlots(true);
        Engine.Press(tokensDialog.m_buttons[0]);
        // Closing while the wheel spins is refused with a popup and the dialog stays open.
        InGame.Press(tokensDialog, "CloseButton");
        Assert.Equal("Please claim your reward before exiting...", PopupText());
        Assert.True(tokensDialog.gameObject.activeSelf);
        Assert.True(Engine.RunUntil(() => tokensDialog.m_Mode == UIDungeonTokens.Mode.Nudgetime));
        // Claiming in Nudgetime returns the dialog to TokenSelect, after which closing is allowed.
        Engine.Press(tokensDialog.m_buttons[1]);
        Assert.True(Engine.RunUntil(() => tokensDialog.m_Mode == UIDungeonTokens.Mode.TokenSelect));
        InGame.Press(tokensDialog, "CloseButton");
        Assert.False(tokensDialog.gameObject.activeSelf);
        ZoneTests.QuitToTitle();
    }
}
