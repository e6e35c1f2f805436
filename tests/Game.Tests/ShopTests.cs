using System.Linq;
using Framework;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ShopTests
{
    /// <summary>The server runs the vendor's control flow on the player: its "ui" command opens the
    /// shop on the village vendor's table (10). The player buys, sells, and with a full bag is told
    /// so, except for a currency.</summary>
    [Fact]
    public void TheControlFlowOpensTheShopWhichBuysSellsAndRefusesAFullBag()
    {
        ZoneTests.EnterZone();
        var dialog = Object.FindObjectOfType<UIPopupDialog>();
        var purchases = InGame.Record("PurchaseItem", r => new[] { r.ReadInt32(), r.ReadInt32() });
        var sales = InGame.Record("SellItem", r => new[] { r.ReadInt32(), r.ReadInt32(), r.ReadInt32() });
        var shop = InGame.Screen<UIShop>();
        try
        {
            InventoryTests.Bag[0] = new SyncableInventoryItem(1, 12, 0);
            InGame.Sync();
            Engine.Server.SendRPC(InGame.Connection, InGame.ServerPlayer, "ExecuteAutonomous", null, 10, 1001);
            Assert.True(Engine.RunUntil(() => shop.m_DialogCanvas.activeSelf));
            Assert.True(GameCoreClient.IsGamePaused());
            var vendor = shop.m_vendorContentRoot.GetComponentsInChildren<UIShopVendorItem>();
            Assert.Equal(new[] { "Ember Sword", "Leather Tunic", "Ember Battlestone", "Koin" }, vendor.Select(v => v.m_ItemName.text));
            Assert.Equal("300", vendor[1].m_ItemPrice.text);
            Assert.False(shop.m_BuyButton.interactable);

            // Buy the tunic.
            vendor[1].GetComponent<Toggle>().isOn = true;
            Assert.Equal("Leather Tunic", shop.m_SelectedItem.m_ItemName.text);
            Assert.True(shop.m_BuyButton.interactable);
            shop.DoTransactionBuy();
            Assert.True(Engine.RunUntil(() => purchases.Count == 1));
            Assert.Equal(new[] { 12, 1 }, purchases[0]);

            // Sell the tunic in the bag's first slot, at its sale price.
            var bag = shop.m_playerContentRoot.GetComponentsInChildren<UIShopInventoryItem>();
            Assert.Equal(60, bag.Length);
            bag[0].GetComponent<Toggle>().isOn = true;
            Assert.Equal("60", shop.m_SelectedItem.m_ItemPrice.text);
            Assert.True(shop.m_SellButton.interactable);
            Assert.False(shop.m_BuyButton.interactable);
            shop.DoTransactionSell();
            Assert.True(Engine.RunUntil(() => sales.Count == 1));
            Assert.Equal(new[] { 0, 12, 1 }, sales[0]);

            // With the bag full the tunic is refused with a warning; Koin, a currency, is still bought.
            for (int i = 0; i < InventoryTests.Bag.Count; i++) InventoryTests.Bag[i] = new SyncableInventoryItem(1, 15, 0);
            InGame.Sync();
            Assert.True(Engine.RunUntil(() => GameCoreClient.UserInventoryClient.GetNumFreeBagSlots() == 0));
            vendor[1].GetComponent<Toggle>().isOn = true;
            shop.DoTransactionBuy();
            Assert.True(dialog.m_DialogCanvas.activeSelf);
            Assert.Equal(GameCoreClient.TextDatabase.Text("InventoryFullWarning"), dialog.m_DialogText.text);
            dialog.OnClick((int)UIPopupDialog.DialogResponse.Ok);
            vendor[3].GetComponent<Toggle>().isOn = true;
            shop.DoTransactionBuy();
            Assert.True(Engine.RunUntil(() => purchases.Count == 2));
            Assert.Equal(new[] { 3, 1 }, purchases[1]);

            shop.CloseDialog();
            Assert.False(shop.m_DialogCanvas.activeSelf);
            Assert.False(GameCoreClient.IsGamePaused());
        }
        finally
        {
            InGame.Leave();
        }
    }
}
