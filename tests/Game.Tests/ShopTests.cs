using System.Linq;
using Framework;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ShopTests
{
    /// <summary>A tap on the vendor runs its control flow: its "ui" command opens the shop on the
    /// village vendor's table (10). The player buys with gold, is refused what is too dear, sells, and
    /// with a full bag is told so, except for a currency.</summary>
    [Fact]
    public void ATapOnTheVendorOpensTheShopWhichBuysSellsAndRefusesAFullBag()
    {
        ZoneTests.EnterZone();
        var dialog = Object.FindObjectOfType<UIPopupDialog>();
        var inventory = GameCoreClient.UserInventoryClient;
        var shop = InGame.Screen<UIShop>();
        try
        {
            InventoryTests.Bag[0] = new SyncableInventoryItem(1, 12, 0);
            Startup.AddCurrency(Engine.Server, InGame.Connection, GameCore.GoldItemID, 350);
            ZoneTests.Interact("Vendor");
            Assert.True(Engine.RunUntil(() => shop.m_DialogCanvas.activeSelf && inventory.GetCurrencyAmount(GameCore.GoldItemID) == 350));
            Assert.True(GameCoreClient.IsGamePaused());
            var vendor = shop.m_vendorContentRoot.GetComponentsInChildren<UIShopVendorItem>();
            Assert.Equal(new[] { "Ember Sword", "Leather Tunic", "Ember Battlestone", "Koin" }, vendor.Select(v => v.m_ItemName.text));
            Assert.Equal("300", vendor[1].m_ItemPrice.text);
            Assert.False(shop.m_BuyButton.interactable);

            // Buy the tunic: it shows in the first free bag slot and its 300 gold is taken.
            var bag = shop.m_playerContentRoot.GetComponentsInChildren<UIShopInventoryItem>();
            Assert.Equal(60, bag.Length);
            Assert.False(bag[1].m_Icon.gameObject.activeSelf);
            vendor[1].GetComponent<Toggle>().isOn = true;
            Assert.Equal("Leather Tunic", shop.m_SelectedItem.m_ItemName.text);
            Engine.Press(shop.m_BuyButton);
            Assert.True(Engine.RunUntil(() => bag[1].m_Icon.gameObject.activeSelf));
            Assert.Equal(50, inventory.GetCurrencyAmount(GameCore.GoldItemID));

            // A second is too dear: nothing changes.
            Engine.Press(shop.m_BuyButton);
            EngineHost.RunFrames(20);
            Assert.False(bag[2].m_Icon.gameObject.activeSelf);
            Assert.Equal(50, inventory.GetCurrencyAmount(GameCore.GoldItemID));

            // Sell the tunic in the bag's first slot, at its sale price.
            bag[0].GetComponent<Toggle>().isOn = true;
            Assert.Equal("60", shop.m_SelectedItem.m_ItemPrice.text);
            Assert.False(shop.m_BuyButton.interactable);
            Engine.Press(shop.m_SellButton);
            Assert.True(Engine.RunUntil(() => !bag[0].m_Icon.gameObject.activeSelf));
            Assert.Equal(110, inventory.GetCurrencyAmount(GameCore.GoldItemID));

            // With the bag full the tunic is refused with a warning; Koin, a currency, is still bought.
            for (int i = 0; i < InventoryTests.Bag.Count; i++) InventoryTests.Bag[i] = new SyncableInventoryItem(1, 15, 0);
            InGame.Sync();
            Assert.True(Engine.RunUntil(() => inventory.GetNumFreeBagSlots() == 0));
            vendor[1].GetComponent<Toggle>().isOn = true;
            Engine.Press(shop.m_BuyButton);
            Assert.True(dialog.m_DialogCanvas.activeSelf);
            Assert.Equal(GameCoreClient.TextDatabase.Text("InventoryFullWarning"), dialog.m_DialogText.text);
            Engine.Answer(dialog, UIPopupDialog.DialogResponse.Ok);
            int koin = GameCore.ItemDatabase.GetItemID("Koin");
            vendor[3].GetComponent<Toggle>().isOn = true;
            Engine.Press(shop.m_BuyButton);
            Assert.True(Engine.RunUntil(() => inventory.GetCurrencyAmount(koin) == 1));

            InGame.Press(shop.m_DialogCanvas.transform, "CloseButton");
            Assert.False(shop.m_DialogCanvas.activeSelf);
            Assert.False(GameCoreClient.IsGamePaused());
        }
        finally
        {
            InGame.Leave();
        }
    }
}
