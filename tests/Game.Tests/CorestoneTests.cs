using System.Linq;
using Framework;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CorestoneTests
{
    /// <summary>The corestone screen on its main menu tab: a rarity 2 battlestone in the bag, five
    /// mountain fragments and a charge stone; fragments spent, a stat unlocked, then the stone
    /// reverted and recycled, each after the start's server answers.</summary>
    [Fact]
    public void TheCorestoneScreenSpendsFragmentsUnlocksRevertsAndRecycles()
    {
        ZoneTests.EnterZone();
        var dialog = Object.FindObjectOfType<UIPopupDialog>();
        var stone = InventoryTests.Corestone(14, 2, StatsComponent.Stat.Attack);
        stone.m_TierArray.m_Tiers[1].m_Stats[0].m_Stat = StatsComponent.Stat.Haste;
        stone.m_TierArray.m_Tiers[1].m_Stats[1].m_Stat = StatsComponent.Stat.Crit_Rating;
        InventoryTests.Generate(stone, -1);
        try
        {
            InventoryTests.Bag[0] = new SyncableInventoryItem(1, stone.id, 0);
            var currencies = Startup.Synced<SyncCurrencyItemArray>(InGame.ServerPlayer.GetComponent<UserInventoryClient>(), "m_CurrencyInventory");
            currencies.Add(new SyncableCurrencyItem(4, 5));
            currencies.Add(new SyncableCurrencyItem(30, 1));
            InGame.Sync();
            Assert.True(Engine.RunUntil(() => GameCoreClient.UserInventoryClient.GetCurrencyAmount(30) == 1));

            // The corestone tab is on offer with a stone about; it shows the screen.
            InventoryTests.OpenInventory();
            var proxy = InGame.Screen<UIProxy>();
            Assert.True(proxy.m_MainMenuTabs[3].interactable);
            proxy.m_MainMenuTabs[3].isOn = true;
            var corestones = InGame.Screen<UICorestones>();
            Assert.True(corestones.gameObject.activeInHierarchy);
            Assert.False(InGame.Screen<UIInventory>().gameObject.activeSelf);
            Assert.True(corestones.m_corestoneHelpRoot.activeSelf);

            // Pick the stone: its overview.
            var item = corestones.m_corestoneContentRoot.GetComponentsInChildren<UICorestoneItem>().Single();
            Assert.Equal(-1, item.m_ItemID);
            item.GetComponent<Toggle>().isOn = true;
            Assert.True(corestones.m_corestoneOverviewRoot.activeSelf);
            Assert.Equal("Ember Battlestone of the Swift Eye", corestones.m_overviewCorestonename.text);
            Assert.Equal("2", corestones.m_overviewOtherStrings[0].text);
            Assert.True(corestones.m_progressTier2Available.activeSelf);
            Assert.False(corestones.m_progressTier3Available.activeSelf);
            Assert.False(corestones.m_revertButton.interactable);

            // The unlocked first stat takes fragments: one at a time only, with five in hand.
            int power = stone.m_TierArray.m_Tiers[0].m_Stats[0].m_BaseValue;
            corestones.m_progressToggles1[0].isOn = true;
            Assert.True(corestones.m_corestoneDetailsRoot.activeSelf);
            Assert.Equal(power.ToString(), corestones.m_detailsPowerValue.text);
            Assert.False(corestones.m_detailsAddFragmentsButton10.interactable);
            Engine.Press(corestones.m_detailsAddFragmentsButton);
            Assert.True(Engine.RunUntil(() => corestones.m_detailsPowerValue.text == (power + 1).ToString()));
            Assert.Equal(4, GameCoreClient.UserInventoryClient.GetCurrencyAmount(4));
            Assert.True(corestones.m_revertButton.interactable);

            // The second tier's first stat is locked: a charge stone unlocks it.
            corestones.m_progressToggles1[1].isOn = true;
            Assert.True(corestones.m_corestoneUnlockRoot.activeSelf);
            Engine.Press(corestones.m_unlockUnlockStatButton);
            Assert.True(Engine.RunUntil(() => corestones.m_corestoneDetailsRoot.activeSelf));
            Assert.Equal(0, GameCoreClient.UserInventoryClient.GetCurrencyAmount(30));
            Assert.False(corestones.m_progressLocks[1].activeSelf);

            // Revert after Yes: the fragment and the charge stone come back. Recycle after Yes: the stone goes.
            Engine.Press(corestones.m_revertButton);
            Assert.Equal(string.Format(GameCoreClient.TextDatabase.Text("RevertLightstoneMessage"), "Ember Battlestone of the Swift Eye"), dialog.m_DialogText.text);
            Engine.Answer(dialog, UIPopupDialog.DialogResponse.Yes);
            Assert.True(Engine.RunUntil(() => !corestones.m_revertButton.interactable));
            Assert.Equal(5, GameCoreClient.UserInventoryClient.GetCurrencyAmount(4));
            Assert.Equal(1, GameCoreClient.UserInventoryClient.GetCurrencyAmount(30));
            Engine.Press(corestones.m_recycleButton);
            Engine.Answer(dialog, UIPopupDialog.DialogResponse.Yes);
            Assert.True(Engine.RunUntil(() => corestones.m_corestoneHelpRoot.activeSelf));
            Assert.Empty(corestones.m_corestoneContentRoot.GetComponentsInChildren<UICorestoneItem>());
        }
        finally
        {
            InGame.Leave();
        }
    }

    /// <summary>A stone with a chance-to stat in the held sword gives that hand's auto attacks the
    /// stat's chance once the player fights; a sword without a stone in that hand then has none.</summary>
    [Fact]
    public void AChanceToStoneInTheSwordGivesItsHandTheChanceUntilASwordWithoutOneIsHeld()
    {
        ZoneTests.EnterZone();
        var stone = InventoryTests.Corestone(14, 1, StatsComponent.Stat.Chance_To_Buff);
        stone.m_TierArray.m_Tiers[0].m_Stats[0].m_ChanceToModuleID = 4;
        InventoryTests.Generate(stone, -1);
        InGame.Sync();
        CombatTests.Equip(10, 1, -1);
        var hands = PlayerBase.Player.PlayerCombatHandler().AutoAttackHandler();

        // The fireball's press targets the bandit and the sword's auto attack takes up the stone.
        CombatTests.GoTo(106f);
        Assert.True(Engine.RunUntil(() => CombatTests.Button(1).interactable));
        CombatTests.Button(1).onClick.Invoke();
        Assert.True(Engine.RunUntil(() => hands.ChanceToStat(1) == StatsComponent.Stat.Chance_To_Buff1));

        CombatTests.Equip(10, 1);
        Assert.Equal(StatsComponent.Stat.None, hands.ChanceToStat(1));
        ZoneTests.QuitToTitle();
    }
}
