using System.Linq;
using UnityEngine;
using Xunit;

public class TalentTests
{
    /// <summary>The main menu opened from the HUD and the tab tapped: the page it shows.</summary>
    public static T ShowPage<T>(int tab) where T : Component
    {
        InGame.OpenMainMenu();
        InGame.Tap(InGame.Screen<UIProxy>().m_MainMenuTabs[tab]);
        var page = InGame.Screen<T>();
        Assert.True(page.gameObject.activeInHierarchy);
        return page;
    }

    [Fact]
    public void TheTalentsPageShowsThePrimaryTreeAndATalentIsBoughtAndRefunded()
    {
        ZoneTests.EnterZone();
        var state = GameCoreClient.PlayerStateClient;
        state.SetLevel(12);
        Assert.True(Engine.RunUntil(() => state.PlayerLevel == 12));
        Assert.Equal(28, state.Talents().Count);

        var talents = ShowPage<UITalents>(2);
        try
        {
            // The primary tree is open; without a figure the secondary trees are not; 12 - 9 points.
            Assert.True(talents.m_ElementToggles[1].isOn);
            Assert.False(talents.m_ElementToggles[0].interactable);
            Assert.Equal("3", talents.m_UnspentPointsText.text);
            var first = talents.m_Talents[0];
            Assert.True(first.gameObject.activeSelf);
            Assert.Equal(8, first.GetTalentIndex());
            Assert.Equal("0", first.m_PointsText.text);
            Assert.False(talents.m_Talents[1].gameObject.activeSelf);

            // The talent of the next row is locked: picked, it says so, and the server refuses it a point.
            var locked = talents.m_Talents[2];
            Assert.True(locked.m_LockImage.activeSelf);
            locked.m_Toggle.isOn = true;
            Assert.True(talents.m_LockedHelpPanel.activeSelf);
            Assert.Equal("This talent hasn’t been unlocked yet.", talents.m_LockedText.text);
            Engine.Press(talents.m_PlusButton);

            // Picking the first talent shows its description; plus buys a point, refund gives them back.
            first.m_Toggle.isOn = true;
            Assert.False(talents.m_HelpPanel.activeSelf);
            Assert.Equal(GameCoreClient.TextDatabase.Text(4005), talents.m_TalentNameText.text);
            Assert.Equal("0/5", talents.m_TalentPointsText.text);
            Engine.Press(talents.m_PlusButton);
            Assert.True(Engine.RunUntil(() => state.Talents()[8].m_PointsSpent == 1));
            Assert.Equal(0, state.Talents()[locked.GetTalentIndex()].m_PointsSpent);
            Assert.Equal("1", first.m_PointsText.text);
            Assert.Equal("1/5", talents.m_TalentPointsText.text);
            Assert.Equal("2", talents.m_UnspentPointsText.text);

            InGame.Press(talents, "RefundButton");
            Assert.True(Engine.RunUntil(() => state.GetTotalTalentPointsSpent() == 0));
            Assert.Equal("0", first.m_PointsText.text);
            Assert.Equal("3", talents.m_UnspentPointsText.text);
        }
        finally
        {
            InGame.Leave();
        }
    }

    [Fact]
    public void ThePowersPageMovesAnAbilityToAnotherControlBarSlot()
    {
        ZoneTests.EnterZone();
        var state = GameCoreClient.PlayerStateClient;
        var combat = PlayerBase.Player.PlayerCombatHandler();
        state.SetLevel(2);
        Assert.True(Engine.RunUntil(() => state.PlayerLevel == 2));
        var powers = ShowPage<UIPower>(1);
        try
        {
            // One row per ability of the character; the first ability is on slot 0.
            var rows = powers.m_contentroot1.GetComponentsInChildren<UIAbilityEntry>();
            Assert.Equal(PlayerBase.Player.m_CharacterConfig.abilities.Length, rows.Length);
            Assert.Equal(GameCoreClient.TextDatabase.Text(4001), rows[0].m_AbilityName.text);
            Assert.Same(combat.UsedAbilityHandler(0), combat.GetAbilityHandlerByIndex(0));

            // Slot 0, then the second ability (open from level 2): it moves to the lower slot, shows
            // there, and slot 1 empties.
            powers.m_HUDAbilities[0].m_Toggle.isOn = true;
            rows[1].GetToggle().isOn = true;
            Assert.True(Engine.RunUntil(() => state.HudAbilities()[0] == 1));
            Assert.Equal(new[] { 1, -1, 2, -1, -1 }, state.HudAbilities().ToArray());
            Assert.Same(combat.GetAbilityHandlerByIndex(1), combat.UsedAbilityHandler(0));
            Assert.Null(combat.UsedAbilityHandler(1));
            Assert.True(powers.m_HUDAbilities[0].m_Frame.gameObject.activeSelf);
            Assert.False(powers.m_HUDAbilities[1].m_Frame.gameObject.activeSelf);
            Assert.False(powers.m_HUDAbilities[0].m_Toggle.isOn);
        }
        finally
        {
            InGame.Leave();
        }
    }
}
