using System.Collections.Generic;
using System.Linq;
using Framework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class HudTests
{
    /// <summary>The HUD hub in a zone: the main menu and the map, opened by their buttons, refused in
    /// combat, then opened after their fade with the game paused and closed by their close buttons,
    /// crafting at once; the tab rules; the HUD buttons following the game's events; the bars following
    /// the synced values.</summary>
    [Fact]
    public void TheMainMenuMapAndCraftingOpenPausedAndTheHudFollowsTheGame()
    {
        ZoneTests.EnterZone();
        var proxy = InGame.Screen<UIProxy>();
        var sideBar = InGame.Screen<UISideBarMenu>();
        var log = InGame.Screen<UIGameLog>();
        var pauses = InGame.Record("OnPauseStateChanged", reader => reader.ReadBoolean());
        try
        {
            // An egg in the bag's second slot, the first empty.
            InventoryTests.Bag[1] = new SyncableInventoryItem(1, 15, 0);
            InGame.Sync();
            Assert.True(Engine.RunUntil(() => GameCoreClient.UserInventoryClient.BagItems()[1].ItemID == 15));

            // In combat (entered as an attack on the player enters it) the main menu and the map are
            // refused with a line in the game log.
            PlayerBase.Player.CombatHandler().EnterCombat(PlayerBase.Player);
            InGame.Press(sideBar, "MainMenuButton");
            Engine.Press(proxy.m_MapButton);
            EngineHost.RunFrames(30);
            Assert.False(proxy.m_MainMenuRoot.activeSelf);
            Assert.False(proxy.m_MapRoot.activeSelf);
            Assert.Equal("You can't do that while in combat!", log.m_TextLines.Single(t => t.gameObject.activeSelf).text);
            Assert.Equal(15, GameCoreClient.UserInventoryClient.BagItems()[1].ItemID);
            PlayerBase.Player.CombatHandler().LeaveCombat();

            // Out of combat the bags are packed, and after the fade the menu is up and the game paused;
            // the corestone, pet and talent tabs stay off (no stones, no pets, level 5).
            InGame.Press(sideBar, "MainMenuButton");
            Assert.False(proxy.m_MainMenuRoot.activeSelf);
            Assert.True(Engine.RunUntil(() => proxy.m_MainMenuRoot.activeSelf && GameCoreClient.UserInventoryClient.BagItems()[0].ItemID == 15));
            Assert.True(proxy.m_MainMenuCanvas.activeSelf);
            Assert.False(proxy.m_GameHudRoot.activeSelf);
            Assert.True(GameCoreClient.IsGamePaused());
            Assert.True(Engine.RunUntil(() => pauses.SequenceEqual(new[] { true })));
            Assert.True(proxy.m_MainMenuTabs[0].interactable);
            Assert.False(proxy.m_MainMenuTabs[2].interactable);
            Assert.False(proxy.m_MainMenuTabs[3].interactable);
            Assert.False(proxy.m_MainMenuTabs[5].interactable);
            InGame.Press(proxy.m_MainMenuCanvas.transform, "CloseButton");
            Assert.True(Engine.RunUntil(() => !proxy.m_MainMenuRoot.activeSelf && proxy.m_GameHudRoot.activeSelf));
            Assert.False(GameCoreClient.IsGamePaused());

            // The map opens in the main menu root after its fade; crafting at once.
            Engine.Press(proxy.m_MapButton);
            Assert.True(Engine.RunUntil(() => proxy.m_MapRoot.activeSelf && proxy.m_MainMenuRoot.activeSelf));
            Assert.True(GameCoreClient.IsGamePaused());
            InGame.Press(proxy.m_MapRoot.transform, "CloseButton");
            Assert.True(Engine.RunUntil(() => !proxy.m_MapRoot.activeSelf && proxy.m_GameHudRoot.activeSelf));
            UIProxy._ShowCraftingMenu(true);
            Assert.True(proxy.m_CraftingMenuRoot.activeSelf);
            Assert.False(proxy.m_GameHudRoot.activeSelf);
            UIProxy._ShowCraftingMenu(false);
            Assert.False(GameCoreClient.IsGamePaused());
            Assert.True(Engine.RunUntil(() => pauses.SequenceEqual(new[] { true, false, true, false, true, false })));

            // The weapon special buttons light up when their charge is full, and the jetpack hides the
            // ability buttons' holders.
            var left = proxy.m_WeaponSpecialButtons[0];
            var button = left.GetComponent<UnityEngine.UI.Button>();
            GameEventManager.OnWeaponSpecialHUDUpdated.Invoke(AbilityButton.ButtonType.LeftSpecial, WeaponSpecial.UpdateType.ActivateButton, 0f, 0);
            Assert.True(button.interactable);
            GameEventManager.OnWeaponSpecialHUDUpdated.Invoke(AbilityButton.ButtonType.LeftSpecial, WeaponSpecial.UpdateType.Reset, 0f, 0);
            Assert.False(button.interactable);
            GameEventManager.OnJetpackStateChanged.Invoke(true);
            Assert.False(proxy.m_AbilityButtons[0].transform.parent.gameObject.activeSelf);
            GameEventManager.OnJetpackStateChanged.Invoke(false);
            Assert.True(proxy.m_AbilityButtons[0].transform.parent.gameObject.activeSelf);

            // The level, XP and gold bars follow what the server syncs.
            var character = InGame.ServerCharacter.GetComponent<PlayerStateClient>();
            var level = InGame.Screen<UIPlayerLevel>();
            var xp = InGame.Screen<UIPlayerXP>();
            var gold = InGame.Screen<UIPlayerCurrency>();
            Startup.Synced<SyncValueInt>(character, "playerLevel").Value = 6;
            InGame.Sync();
            Assert.True(Engine.RunUntil(() => level.m_levelText.text == "6"));
            Startup.Synced<SyncValueFloat>(character, "playerXP").Value = CombatData.m_XPCurve[6] / 4;
            Startup.Synced<SyncCurrencyItemArray>(InGame.ServerPlayer.GetComponent<UserInventoryClient>(), "m_CurrencyInventory").Add(new SyncableCurrencyItem(1, 250));
            InGame.Sync();
            Assert.True(Engine.RunUntil(() => xp.m_xpbar.windowX == 0.25f));
            Assert.True(Engine.RunUntil(() => gold.m_cashText.text == "250"));

            // A level-up sent with its XP in one update: the bar shows the new level's fraction.
            Startup.Synced<SyncValueInt>(character, "playerLevel").Value = 7;
            Startup.Synced<SyncValueFloat>(character, "playerXP").Value = CombatData.m_XPCurve[7] / 2;
            InGame.Sync();
            Assert.True(Engine.RunUntil(() => level.m_levelText.text == "7"));
            Assert.Equal(0.5f, xp.m_xpbar.windowX);
        }
        finally
        {
            InGame.Leave();
        }
    }
}
