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

    /// <summary>The inventory on the main menu's first tab: generated items named by their stats, and
    /// each press on a selected slot answered by the start's server.</summary>
    [Fact]
    public void TheInventoryEquipsUsesDestroysRecyclesAndClaimsThroughTheServer()
    {
        ZoneTests.EnterZone();
        var dialog = Object.FindObjectOfType<UIPopupDialog>();
        try
        {
            // The bag holds a tunic, a generated stone and tunic, and two eggs; an amulet waits unclaimed.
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

            // Select and equip the tunic: it shows in the chest slot and leaves the bag.
            Select(inventory.m_bagItems[0]);
            Assert.Equal("Leather Tunic", inventory.m_details.m_ItemName.text);
            Assert.False(inventory.m_ButtonUseItem.gameObject.activeSelf);
            Assert.False(inventory.m_equippedItems[3].m_Icon.gameObject.activeSelf);
            Engine.Press(inventory.m_ButtonEquipItem);
            Assert.True(Engine.RunUntil(() => inventory.m_equippedItems[3].m_Icon.gameObject.activeSelf && !inventory.m_bagItems[0].m_Icon.gameObject.activeSelf));
            Assert.Equal(12, Armour[1].ItemID);

            // Use an egg: one is left, and its pet is the user's.
            Select(inventory.m_bagItems[3]);
            Engine.Press(inventory.m_ButtonUseItem);
            Assert.True(Engine.RunUntil(() => !inventory.m_bagItems[3].m_Quantity.gameObject.activeSelf));
            Assert.Equal(103, GameCoreClient.UserProfile.PetProfiles().Single().m_CharacterID);

            // Destroy the generated tunic after its warning: No keeps it, Yes destroys it.
            Select(inventory.m_bagItems[2]);
            Assert.Equal("Leather Tunic of Evasion", inventory.m_details.m_ItemName.text);
            Engine.Press(inventory.m_ButtonDestroyItem);
            Assert.Equal(GameCoreClient.TextDatabase.Text("PopupTitleWarning"), dialog.m_HeadingText.text);
            Assert.Equal(string.Format(GameCoreClient.TextDatabase.Text("DestroyItemWarning"), "Leather Tunic of Evasion"), dialog.m_DialogText.text);
            Engine.Answer(dialog, UIPopupDialog.DialogResponse.No);
            EngineHost.RunFrames(20);
            Assert.True(inventory.m_bagItems[2].m_Icon.gameObject.activeSelf);
            Engine.Press(inventory.m_ButtonDestroyItem);
            Engine.Answer(dialog, UIPopupDialog.DialogResponse.Yes);
            Assert.True(Engine.RunUntil(() => !inventory.m_bagItems[2].m_Icon.gameObject.activeSelf));

            // The stone is recycled, not destroyed, after Yes: it leaves the bag.
            Select(inventory.m_bagItems[1]);
            Assert.False(inventory.m_ButtonDestroyItem.gameObject.activeSelf);
            Engine.Press(inventory.m_ButtonRecycle);
            Assert.Equal(string.Format(GameCoreClient.TextDatabase.Text("RecycleLightstoneMessage"), "Ember Battlestone of Strength"), dialog.m_DialogText.text);
            Engine.Answer(dialog, UIPopupDialog.DialogResponse.Yes);
            Assert.True(Engine.RunUntil(() => !inventory.m_bagItems[1].m_Icon.gameObject.activeSelf));

            // A stone generated while the inventory is open, sent with its bag entry in one update, shows in the bag.
            Bag[4] = new SyncableInventoryItem(1, Generate(Corestone(31, 1, StatsComponent.Stat.Vitality), -3).id, 0);
            InGame.Sync();
            Assert.True(Engine.RunUntil(() => inventory.m_bagItems[4].m_ToggleObject.interactable));

            // The unclaimed amulet: its tab, its details, and claiming it into the first free bag slot.
            inventory.m_TabsToggles[1].isOn = true;
            Assert.True(inventory.m_TabScrollViewRoots[1].activeSelf);
            Assert.False(inventory.m_TabScrollViewRoots[0].activeSelf);
            var unclaimed = inventory.m_TabScrollViewRoots[1].GetComponentsInChildren<UIInventorySlot>().First();
            unclaimed.m_ToggleObject.isOn = true;
            Assert.Equal("Amber Amulet", inventory.m_details.m_UnclaimedNameText.text);
            Engine.Press(inventory.m_details.m_ClaimItemButton);
            Assert.True(Engine.RunUntil(() => GameCoreClient.UserInventoryClient.UnclaimedItems().Count == 0));
            Assert.Equal(13, PlayerBase.Player.GetInventoryItem(InventorySlot.Bag, 0).m_ItemID);
        }
        finally
        {
            InGame.Leave();
        }
    }

    /// <summary>Adding a stone to the armour in the chest through the picker: a stone rarer than the
    /// armour is refused on the client; one as rare is socketed.</summary>
    [Fact]
    public void AStoneIsSocketedInTheArmourAndOneRarerThanItGivesTheWarning()
    {
        ZoneTests.EnterZone();
        var dialog = Object.FindObjectOfType<UIPopupDialog>();
        try
        {
            // The chest holds a rarity 1 tunic; the bag a rarity 2 and a rarity 1 spirit stone.
            Armour[1] = new SyncableInventoryItem(1, 12, 0);
            Bag[0] = new SyncableInventoryItem(1, Generate(Corestone(31, 2, StatsComponent.Stat.Vitality), -1).id, 0);
            Bag[1] = new SyncableInventoryItem(1, Generate(Corestone(31, 1, StatsComponent.Stat.Vitality), -2).id, 0);
            InGame.Sync();
            Assert.True(Engine.RunUntil(() => GameCoreClient.UserInventoryClient.BagItems()[1].ItemID == -2));

            var inventory = OpenInventory();
            Select(inventory.m_equippedItems[3]);
            Assert.True(inventory.m_ButtonUnEquipItem.gameObject.activeSelf);
            Engine.Press(inventory.m_ButtonAddCorestone);
            var picker = InGame.Screen<UIAddCorestone>();
            Assert.True(picker.m_AddCorestoneDialog.activeSelf);
            Assert.True(picker.m_corestoneContentRoot.transform.GetChild(0).gameObject.activeSelf);
            Engine.Press(picker.m_AddCorestonebutton);

            Assert.False(picker.m_AddCorestoneDialog.activeSelf);
            Assert.True(dialog.m_DialogCanvas.activeSelf);
            Assert.Equal(GameCoreClient.TextDatabase.Text("LightstoneRarityWarning"), dialog.m_DialogText.text);
            Engine.Answer(dialog, UIPopupDialog.DialogResponse.Ok);
            EngineHost.RunFrames(20);
            Assert.Equal(0, Armour[1].EquippedCorestoneID);

            // The rarity 1 stone goes into the tunic and leaves the bag.
            Engine.Press(inventory.m_ButtonAddCorestone);
            picker.m_corestoneContentRoot.transform.GetChild(1).GetComponent<Toggle>().isOn = true;
            Engine.Press(picker.m_AddCorestonebutton);
            Assert.True(Engine.RunUntil(() => !inventory.m_bagItems[1].m_Icon.gameObject.activeSelf));
            Assert.Equal(-2, PlayerBase.Player.GetInventoryItem(InventorySlot.Chest).m_EquippedCorestoneID);
            Assert.True(inventory.m_bagItems[0].m_Icon.gameObject.activeSelf);

            // Removed, it goes back to the first free bag slot and the tunic's socket empties.
            Engine.Press(inventory.m_ButtonRemoveCorestone);
            Assert.True(Engine.RunUntil(() => PlayerBase.Player.GetInventoryItem(InventorySlot.Chest).m_EquippedCorestoneID == 0));
            Assert.Equal(-2, GameCoreClient.UserInventoryClient.BagItems()[1].ItemID);
        }
        finally
        {
            InGame.Leave();
        }
    }
}
