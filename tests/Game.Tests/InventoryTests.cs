using System.Linq;
using Framework;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class InventoryTests
{
    public static SyncInventoryItemArray Bag { get { return Startup.Synced<SyncInventoryItemArray>(InGame.ServerPlayer.GetComponent<UserInventoryClient>(), "m_BagItemInventory"); } }

    public static SyncInventoryItemArray Unclaimed { get { return Startup.Synced<SyncInventoryItemArray>(InGame.ServerPlayer.GetComponent<UserInventoryClient>(), "m_UnclaimedInventory"); } }

    public static SyncInventoryItemArray Armour { get { return Startup.Synced<SyncInventoryItemArray>(InGame.ServerCharacter.GetComponent<PlayerInventoryClient>(), "m_ArmourItemInventory"); } }

    /// <summary>The server generates an item: it goes into the player's runtime item database under a
    /// negative id.</summary>
    public static T Generate<T>(T item, int id) where T : Item
    {
        item.id = id;
        Startup.Synced<SyncRuntimeItemArray>(InGame.ServerPlayer.GetComponent<RuntimeItemDatabaseClient>(), "m_ItemList").Add(item);
        return item;
    }

    /// <summary>A corestone rolled from a template, with its first stat set.</summary>
    public static CorestoneItem Corestone(int template, int rarity, StatsComponent.Stat first)
    {
        var stone = new CorestoneItem((CorestoneItem)GameCore.ItemDatabase.GetItem(template), rarity);
        stone.m_TierArray.m_Tiers[0].m_Stats[0].m_Stat = first;
        return stone;
    }

    /// <summary>The main menu opened from the HUD, on its inventory tab, once the fade is over.</summary>
    public static UIInventory OpenInventory()
    {
        InGame.OpenMainMenu();
        var inventory = InGame.Screen<UIInventory>();
        Assert.True(inventory.gameObject.activeInHierarchy);
        return inventory;
    }

    static void Select(UIInventorySlot slot)
    {
        slot.m_ToggleObject.isOn = true;
        Assert.Same(slot, UIInventory.GetCurrentItem());
    }

    static void Click(Button button)
    {
        Assert.True(button.gameObject.activeSelf && button.interactable);
        button.onClick.Invoke();
    }

    /// <summary>The inventory on the main menu's first tab: generated items named by their stats, and
    /// each press on a selected slot sent to the server.</summary>
    [Fact]
    public void TheInventoryEquipsUsesDestroysRecyclesAndClaimsThroughTheServer()
    {
        ZoneTests.EnterZone();
        var dialog = Object.FindObjectOfType<UIPopupDialog>();
        var moves = InGame.Record("MoveItem", r => new object[] { r.ReadInt32(), r.ReadInt32(), InGame.Read<InventorySlot>(r), r.ReadInt32(), r.ReadInt32() });
        var uses = InGame.Record("UseItem", r => new[] { r.ReadInt32(), r.ReadInt32() });
        var destroys = InGame.Record("DestroyItem", r => new[] { r.ReadInt32(), r.ReadInt32(), r.ReadInt32() });
        var recycles = InGame.Record("RecycleCorestone", r => r.ReadInt32(), true, typeof(bool));
        var claims = InGame.Record("ClaimUnclaimedItem", r => r.ReadInt32());
        try
        {
            // The bag holds a tunic, a generated stone and tunic, and an egg; an amulet waits unclaimed.
            Bag[0] = new SyncableInventoryItem(1, 12, 0);
            var stone = Generate(Corestone(14, 1, StatsComponent.Stat.Attack), -1);
            Bag[1] = new SyncableInventoryItem(1, stone.id, 0);
            var tunic = new ArmourItem((ArmourItem)GameCore.ItemDatabase.GetItem(12), 3);
            tunic.m_Stats[1].m_Stat = StatsComponent.Stat.Dodge_Chance;
            Bag[2] = new SyncableInventoryItem(1, Generate(tunic, -2).id, 0);
            Bag[3] = new SyncableInventoryItem(2, 15, 0);
            Unclaimed.Add(new SyncableInventoryItem(1, 13, 0));
            InGame.Sync();
            Assert.True(Engine.RunUntil(() => GameCoreClient.UserInventoryClient.UnclaimedItems().Count == 1));

            // The generated items are named by their stats.
            Assert.Equal("Ember Battlestone of Strength", GameCoreClient.UserInventoryClient.GetItem(-1).name);
            Assert.Equal("Leather Tunic of Evasion", GameCoreClient.UserInventoryClient.GetItem(-2).name);

            var inventory = OpenInventory();
            Assert.True(inventory.m_bagItems[0].m_Icon.gameObject.activeSelf);
            Assert.Equal("2", inventory.m_bagItems[3].m_Quantity.text);
            Assert.False(inventory.m_bagItems[4].m_ToggleObject.interactable);

            // Select and equip the tunic: it moves to the chest.
            Select(inventory.m_bagItems[0]);
            Assert.Equal("Leather Tunic", inventory.m_details.m_ItemName.text);
            Assert.False(inventory.m_ButtonUseItem.gameObject.activeSelf);
            Click(inventory.m_ButtonEquipItem);
            Assert.True(Engine.RunUntil(() => moves.Count == 1));
            Assert.Equal(new object[] { (int)InventorySlot.Bag, 0, InventorySlot.Chest, 0, 1 }, moves[0]);

            // Use the egg.
            Select(inventory.m_bagItems[3]);
            Click(inventory.m_ButtonUseItem);
            Assert.True(Engine.RunUntil(() => uses.Count == 1));
            Assert.Equal(new[] { (int)InventorySlot.Bag, 3 }, uses[0]);

            // Destroy the generated tunic after its warning: No keeps it, Yes destroys it.
            Select(inventory.m_bagItems[2]);
            Assert.Equal("Leather Tunic of Evasion", inventory.m_details.m_ItemName.text);
            Click(inventory.m_ButtonDestroyItem);
            Assert.Equal(GameCoreClient.TextDatabase.Text("PopupTitleWarning"), dialog.m_HeadingText.text);
            Assert.Equal(string.Format(GameCoreClient.TextDatabase.Text("DestroyItemWarning"), "Leather Tunic of Evasion"), dialog.m_DialogText.text);
            dialog.OnClick((int)UIPopupDialog.DialogResponse.No);
            Click(inventory.m_ButtonDestroyItem);
            dialog.OnClick((int)UIPopupDialog.DialogResponse.Yes);
            Assert.True(Engine.RunUntil(() => destroys.Count == 1));
            Assert.Equal(new[] { (int)InventorySlot.Bag, 2, 1 }, destroys[0]);

            // The stone is recycled, not destroyed, after Yes; the server answers true.
            Select(inventory.m_bagItems[1]);
            Assert.False(inventory.m_ButtonDestroyItem.gameObject.activeSelf);
            Click(inventory.m_ButtonRecycle);
            Assert.Equal(string.Format(GameCoreClient.TextDatabase.Text("RecycleLightstoneMessage"), "Ember Battlestone of Strength"), dialog.m_DialogText.text);
            dialog.OnClick((int)UIPopupDialog.DialogResponse.Yes);
            Assert.True(Engine.RunUntil(() => recycles.Count == 1));
            Assert.Equal(-1, recycles[0]);

            // The unclaimed amulet: its tab, its details, and claiming it.
            inventory.m_TabsToggles[1].isOn = true;
            Assert.True(inventory.m_TabScrollViewRoots[1].activeSelf);
            Assert.False(inventory.m_TabScrollViewRoots[0].activeSelf);
            var unclaimed = inventory.m_TabScrollViewRoots[1].GetComponentsInChildren<UIInventorySlot>().First();
            unclaimed.m_ToggleObject.isOn = true;
            Assert.Equal("Amber Amulet", inventory.m_details.m_UnclaimedNameText.text);
            Assert.True(inventory.m_details.m_ClaimItemButton.interactable);
            inventory.ClaimUnclaimedItem();
            Assert.True(Engine.RunUntil(() => claims.Count == 1));
            Assert.Equal(0, claims[0]);
        }
        finally
        {
            InGame.Leave();
        }
    }

    /// <summary>Adding a stone to the armour in the chest through the picker: a stone rarer than the
    /// armour is refused on the client.</summary>
    [Fact]
    public void AStoneRarerThanTheArmourGivesTheWarningAndNoEquip()
    {
        ZoneTests.EnterZone();
        var dialog = Object.FindObjectOfType<UIPopupDialog>();
        var equips = InGame.Record("EquipCorestone", r => true);
        try
        {
            // The chest holds a rarity 1 tunic; the bag a rarity 2 spirit stone.
            Armour[1] = new SyncableInventoryItem(1, 12, 0);
            Bag[0] = new SyncableInventoryItem(1, Generate(Corestone(31, 2, StatsComponent.Stat.Vitality), -1).id, 0);
            InGame.Sync();
            Assert.True(Engine.RunUntil(() => GameCoreClient.UserInventoryClient.BagItems()[0].ItemID == -1));

            var inventory = OpenInventory();
            Select(inventory.m_equippedItems[3]);
            Assert.True(inventory.m_ButtonUnEquipItem.gameObject.activeSelf);
            Click(inventory.m_ButtonAddCorestone);
            var picker = InGame.Screen<UIAddCorestone>();
            Assert.True(picker.m_AddCorestoneDialog.activeSelf);
            Assert.True(picker.m_corestoneContentRoot.transform.GetChild(0).gameObject.activeSelf);
            picker.OnClickAddCoreStone();

            Assert.False(picker.m_AddCorestoneDialog.activeSelf);
            Assert.True(dialog.m_DialogCanvas.activeSelf);
            Assert.Equal(GameCoreClient.TextDatabase.Text("LightstoneRarityWarning"), dialog.m_DialogText.text);
            dialog.OnClick((int)UIPopupDialog.DialogResponse.Ok);
            EngineHost.RunFrames(20);
            Assert.Empty(equips);
        }
        finally
        {
            InGame.Leave();
        }
    }
}
