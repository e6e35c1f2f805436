/*
 * Shared inventory model for a player. InventoryItem is a slot entry holding an item ID, a stack
 * count and an equipped corestone ID. The abstract PlayerInventory holds the auto-synced armour,
 * trinket and attachment arrays plus the three current attachment indices. Queries resolve slot
 * and entry pairs to entries through GetInventoryItem, and turn item IDs into item definitions
 * through the user inventory, which also owns the bag, the unclaimed items and the currencies. On
 * top of these sit the wield checks, the equip rules for slot, level, race and corestone rarity,
 * and the item counters. A derived class must create the synced arrays and set m_PlayerState and
 * m_UserInventory before these queries run.
 */
using UnityEngine;
using Framework;
using Newtonsoft.Json;

using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[System.Serializable]
public class InventoryItem
{
    /// <summary>
    /// A zero count with a zero item ID is the cleared state; an item ID of 0 is what marks the
    /// entry as empty.
    /// </summary>
    public int m_Count;
    public int m_ItemID;
    /// <summary>
    /// 0 means no corestone is socketed; any other value is an ID looked up in the user inventory.
    /// </summary>
    public int m_EquippedCorestoneID;

    public ArmourItemSaveData m_ArmourSaveData;
    public CorestoneItemSaveData m_CorestoneSaveData;

    public InventoryItem()
    {
        Clear();
    }

    /// <summary>
    /// Excluded from JSON, so only the stored fields are saved.
    /// </summary>
    [JsonIgnore]
    public bool IsEmpty
    {
        get { return (m_ItemID == 0); }
    }

    public Item Item(UserInventory _UserInventory)
    {
        return _UserInventory.GetItem(m_ItemID);
    }

    public bool IsCoreStoneEquipped()
    {
        if (m_EquippedCorestoneID != 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Copies the three numeric fields only; the armour and corestone save data references are left
    /// as they were.
    /// </summary>
    public void Copy(InventoryItem From)
    {
        m_Count = From.m_Count;
        m_ItemID = From.m_ItemID;
        m_EquippedCorestoneID = From.m_EquippedCorestoneID;
    }

    /// <summary>
    /// Also leaves the save data references untouched.
    /// </summary>
    public void Clear()
    {
        m_Count = 0;
        m_ItemID = 0;
        m_EquippedCorestoneID = 0;
    }
}

public abstract class PlayerInventory : NetworkBehaviour
{
    public enum AccessoryChangeResult
    {
        Ok,
        Superceded,
        LockedByOther,
        Error
    }

    [SyncAuto]
    [SerializeField]
    protected SyncInventoryItemArray m_ArmourItemInventory;

    [SyncAuto]
    [SerializeField]
    protected SyncInventoryItemArray m_TrinketItemInventory;

    [SyncAuto]
    [SerializeField]
    protected SyncAttachmentItemArray m_AttachmentInventory;

    /// <summary>
    /// Three entries: 0 for the left hand, 1 for the right hand and 2 for the back. Each is an
    /// index into m_AttachmentInventory, or -1 when nothing is attached.
    /// </summary>
    [SyncAuto]
    [SerializeField]
    protected SyncArrayInt m_CurrentAttachmentIndices;

    protected PlayerState m_PlayerState;

    protected UserInventory m_UserInventory;


    public Item GetItem(int ID)
    {
        return m_UserInventory.GetItem(ID);
    }

    public SyncCurrencyItemArray Currencies()
    {
        return m_UserInventory.Currencies();
    }

    public SyncInventoryItemArray BagItems()
    {
        return m_UserInventory.BagItems();
    }

    public SyncInventoryItemArray UnclaimedItems()
    {
        return m_UserInventory.UnclaimedItems();
    }

    public SyncInventoryItemArray ArmourItems()
    {
        return m_ArmourItemInventory;
    }

    public SyncInventoryItemArray TrinketItems()
    {
        return m_TrinketItemInventory;
    }

    public SyncAttachmentItemArray Attachments()
    {
        return m_AttachmentInventory;
    }

    /***
    * Returns which hand the item type is in.
    *   Return:
    *       >=0: found in the correct hand.
    *       -1: Not found in that hand.
    */
    public int IsWielding(ConditionalData.WieldType Type, bool IsGraphConditon = false)
    {
        // Check the Item in the current hands.
        for (int i = 0; i < 3; i++)
        {
            // Points are checked in the order left hand, right hand, back, and the first match
            // wins, so with two matching weapons the lower index is returned. Example: with the
            // left hand empty and the right hand holding a two-handed melee weapon, MeleeTwoHanded
            // returns 1.
            if (m_CurrentAttachmentIndices[i] == -1)
            {
                continue;
            }
            
            InventoryItem _InventoryItem = GetInventoryItem(InventorySlot.Attachments, m_CurrentAttachmentIndices[i]);

            Item _Item = _InventoryItem != null ? _InventoryItem.Item(m_UserInventory) : null;

            if (_Item != null)
            {
                if (IsGraphConditon)
                {
                    // The loop index is cast straight to InventorySlot, which relies on the hand
                    // and back slots having the values 0, 1 and 2 that match the index array.
                    // Points whose attachment has no accessory are skipped.
                    SyncableAttachmentItem aItem = GetAttachmentInventoryItem((InventorySlot)(i));
                    if (aItem.m_AccessoryID == AccessoryId.INVALID)
                    {
                        continue;
                    }
                }
                
                switch (Type)
                {
                    case ConditionalData.WieldType.Melee:
                        {
                            if (_Item.IsMeleeWeapon() == true)
                            {
                                return i;
                            }
                        }
                        break;

                    case ConditionalData.WieldType.MeleeOneHanded:
                        {
                            if (_Item.IsM1HWeapon() == true)
                            {
                                return i;
                            }
                        }
                        break;

                    case ConditionalData.WieldType.MeleeTwoHanded:
                        {
                            if (_Item.IsM2HWeapon() == true)
                            {
                                return i;
                            }
                        }
                        break;

                    case ConditionalData.WieldType.Ranged:
                        {
                            // The ranged checks exclude jetpacks, while the Jetpack case matches
                            // only them.
                            if (_Item.IsRangedWeapon() == true && _Item.IsJetpack() == false)
                            {
                                return i;
                            }
                        }
                        break;

                    case ConditionalData.WieldType.RangedOneHanded:
                        {
                            if (_Item.IsR1HWeapon() == true && _Item.IsJetpack() == false)
                            {
                                return i;
                            }
                        }
                        break;

                    case ConditionalData.WieldType.RangedTwoHanded:
                        {
                            if (_Item.IsR2HWeapon() == true && _Item.IsJetpack() == false)
                            {
                                return i;
                            }
                        }
                        break;


                    case ConditionalData.WieldType.OneHanded:
                        {
                            if (_Item.IsOneHandedWeapon() == true)
                            {
                                return i;
                            }
                        }
                        break;

                    case ConditionalData.WieldType.TwoHanded:
                        {
                            if (_Item.IsTwoHandedWeapon() == true)
                            {
                                return i;
                            }
                        }
                        break;

                    case ConditionalData.WieldType.Shield:
                        {
                            if (_Item.IsShield() == true)
                            {
                                return i;
                            }
                        }
                        break;
                    case ConditionalData.WieldType.Jetpack:
                        {
                            if (_Item.IsJetpack() == true)
                            {
                                return i;
                            }
                        }
                        break;
                    case ConditionalData.WieldType.Slashing:
                        {
                            if (_Item.IsSlashingWeapon() == true)
                            {
                                return i;
                            }
                        }
                        break;
                        
                    case ConditionalData.WieldType.Crushing:
                        {
                            if (_Item.IsCrushingWeapon() == true)
                            {
                                return i;
                            }
                        }
                        break;
                    
                }
            }
        }

        return -1;
    }

    // Returns if the itemID is currently wielded
    public bool IsWielding(int itemID)
    {
        // Check the Item in the current hands.
        for (int i = 0; i < 3; i++)
        {
            if (m_CurrentAttachmentIndices[i] == -1)
            {
                continue;
            }

            InventoryItem _InventoryItem = GetInventoryItem(InventorySlot.Attachments, m_CurrentAttachmentIndices[i]);

            Item _Item = _InventoryItem.Item(m_UserInventory);

            if (_Item != null)
            {
                // Matches on the definition's id, so an item with that ID equipped at any of the
                // three points counts.
                if (_Item.id == itemID)
                {
                    return true;
                }
            }
        }

        return false;
    }


    /***
    * Checks if an item can be equipped in the specified slot.
    *   FromSlot, FromEntry : Slot we are moving from
    *   ToSlot, ToEntry : Slot we are moving to
    *   CharacterRace : To check the race specific trinket slots
    *   Return:
    *       true = can be equipped, false = cannot be equipped
    */
    public bool CanItemBeEquippedInSlot(InventorySlot FromSlot, int FromEntry, InventorySlot ToSlot, int ToEntry, CharacterRace CharacterRace)
    {
        // Moving within the same slot type is always allowed, without looking at the item.
        if (FromSlot == ToSlot)
        {
            return true;
        }

        var InventoryItem = GetInventoryItem(FromSlot, FromEntry);
        var Item = GetItem(InventoryItem.m_ItemID);

        if (Item.IsTrinket() == true && ToSlot == InventorySlot.Trinket)
        {
            var TrinketItem = (TrinketItem)Item;
                        
            // A trinket may only go into the trinket entry whose index equals its own TrinketSlot
            // value; for example, a RaceSpecific1 trinket fits only entry
            // (int)TrinketSlot.RaceSpecific1. Race specific trinkets also need the given race.
            if (ToEntry != (int)TrinketItem.m_TrinketSlot)
            {
                return false;
            }
            
            if (TrinketItem.m_TrinketSlot == TrinketSlot.RaceSpecific1 || TrinketItem.m_TrinketSlot == TrinketSlot.RaceSpecific2)
            {
                // If a trinket is race specific then make sure the character is the race
                if (TrinketItem.m_Race != CharacterRace)
                {
                    return false;
                }
            }
        }

        // Corestones can only be moved into the bag
        if (Item.IsCorestone() == true && ToSlot != InventorySlot.Bag)
        {
            return false;
        }

        // Every other combination passes this check.
        return true;
    }

    public bool CanPlayerEquipItem(Item item, int playerLevel, CharacterRace playerRace)
    {
        var ret = true;
        var reqLevel = 0;
        CharacterRace reqRace = CharacterRace.None;
        // A null item has no restrictions and is always allowed.
        if (item != null)
        {
            reqLevel = item.GetItemLevelRestriction();
            reqRace = item.GetItemRaceRestriction();
        }

        // None means any race and 0 means no level requirement. Example: a required level of 10
        // fails for a player at level 8, while a required level of 8 passes.
        if (reqRace != CharacterRace.None && reqRace != playerRace)
        {
            ret = false;
        }

        if (reqLevel > 0 && reqLevel > playerLevel)
        {
            ret = false;
        }

        return ret;
    }

    public bool CanEquipCorestone(PlayerState playerstate, InventorySlot Slot, int Entry, int BagEntry)
    {
        // Attachment slots accept any corestone without further checks.
        if (Slot == InventorySlot.Attachments)
        {
            return true;
        }

        if (playerstate != null)
        {
            var fromItem = GetInventoryItem(Slot, Entry);
            var toItem = GetInventoryItem(InventorySlot.Bag, BagEntry);

            if (fromItem != null && toItem != null)
            {
                var fromArmourItem = fromItem.Item(m_UserInventory) as ArmourItem;
                var toCorestoneItem = toItem.Item(m_UserInventory) as CorestoneItem;

                if (fromArmourItem != null && toCorestoneItem != null)
                {
                    // Otherwise the source must be armour, the bag entry must be a corestone, and
                    // the corestone's rarity must be no higher than the armour's. A rarity 2 stone
                    // fits rarity 2 armour and a rarity 3 stone does not. A null player state
                    // always fails.
                    if (toCorestoneItem.m_Rarity <= fromArmourItem.m_Rarity)
                    {
                        return true;
                    }
                }
            }
        }


        return false;
    }

    public void DirtyAttachmentInventoryItem(InventorySlot Slot)
    {
        // Only the two hand slots are handled; the back slot, any other slot and empty hands do
        // nothing.
        if (Slot == InventorySlot.LeftHand)
        {
            if (m_CurrentAttachmentIndices[0] != -1)
            {
                m_AttachmentInventory.DirtyElement(m_CurrentAttachmentIndices[0]);
            }
        }
        else if (Slot == InventorySlot.RightHand)
        {
            if (m_CurrentAttachmentIndices[1] != -1)
            {
                m_AttachmentInventory.DirtyElement(m_CurrentAttachmentIndices[1]);
            }
        }
    }

    public SyncableAttachmentItem GetAttachmentInventoryItem(InventorySlot Slot)
    {
        // Returns null for an empty point and for any slot other than the two hands and the back.
        if (Slot == InventorySlot.LeftHand)
        {
            if (m_CurrentAttachmentIndices[0] == -1)
            {
                return null;
            }
                
            return m_AttachmentInventory[m_CurrentAttachmentIndices[0]];
            
        }
        else if (Slot == InventorySlot.RightHand)
        {
            if (m_CurrentAttachmentIndices[1] == -1)
            {
                return null;
            }
                
            return m_AttachmentInventory[m_CurrentAttachmentIndices[1]];
            
        }
        else if (Slot == InventorySlot.Back)
        {
            if (m_CurrentAttachmentIndices[2] == -1)
            {
                return null;
            }
                
            return m_AttachmentInventory[m_CurrentAttachmentIndices[2]];
        }

        return null;
    }

    public InventoryItem GetInventoryItem(InventorySlot Slot, int Entry = 0)
    {
        if (Slot == InventorySlot.Head || Slot == InventorySlot.Chest || Slot == InventorySlot.Legs)
        {
            // Armour entries are indexed by subtracting 3 from the slot's enum value, so these
            // three slots map to entries 0 to 2 only if their values are 3 to 5.
            return m_ArmourItemInventory[(int)Slot - 3].m_Item;
        }
        else if (Slot == InventorySlot.Trinket)
        {
            // Trinket, bag and attachment entries are indexed without a bounds check; only an
            // unclaimed entry past the end of its list gives null.
            return m_TrinketItemInventory[Entry].m_Item;
        }
        else if (Slot == InventorySlot.Bag)
        {
            return BagItems()[Entry].m_Item;
        }
        else if (Slot == InventorySlot.Attachments)
        {
            return m_AttachmentInventory[Entry].m_Item;
        }
        else if (Slot == InventorySlot.Unclaimed)
        {
            if(Entry < UnclaimedItems().Count)
                return UnclaimedItems()[Entry].m_Item;
            
            return null;
        }
        else if (Slot == InventorySlot.LeftHand)
        {
            // Hand and back slots return null when empty, and so does any unlisted slot.
            if (m_CurrentAttachmentIndices[0] != -1)
            {
                return m_AttachmentInventory[m_CurrentAttachmentIndices[0]].m_Item;
            }
        }
        else if (Slot == InventorySlot.RightHand)
        {
            if (m_CurrentAttachmentIndices[1] != -1)
            {
                return m_AttachmentInventory[m_CurrentAttachmentIndices[1]].m_Item;
            }
        }
        else if (Slot == InventorySlot.Back)
        {
            if (m_CurrentAttachmentIndices[2] != -1)
            {
                return m_AttachmentInventory[m_CurrentAttachmentIndices[2]].m_Item;
            }
        }

        return null;
    }

    public int GetFreeBagSlotIndex()
    { 
        var count = BagItems().Count;
        for (int i = 0; i < count; ++i)
        {
            // Returns the first empty bag entry, or -1 when the bag is full.
            if (BagItems()[i].IsEmpty == true)
            {
                return i;
            }
        }

        return -1;
    }

    public int ItemCount(int ItemID)
    {
        int NumItems = 0;

        //Bag
        var count = BagItems().Count;
        for (int i = 0; i < count; ++i)
        {
            // Bag and currency matches add their stack counts, while each matching armour or
            // trinket entry adds one.
            if (BagItems()[i].ItemID == ItemID)
            {
                NumItems += BagItems()[i].Count;
            }
        }

        //Armor
        count = m_ArmourItemInventory.Count;
        for (int i = 0; i < count; ++i)
        {
            if (m_ArmourItemInventory[i].ItemID == ItemID)
            {
                ++NumItems;
            }
        }

        //Trinkets
        count = m_TrinketItemInventory.Count;
        for (int i = 0; i < count; ++i)
        {
            if (m_TrinketItemInventory[i].ItemID == ItemID)
            {
                ++NumItems;
            }
        }

        //Currencies
        count = Currencies().Count;
        for (int i = 0; i < count; ++i)
        {
            if (Currencies()[i].m_ID == ItemID)
            {
                NumItems += Currencies()[i].m_Count;
            }
        }

        return NumItems;
    }

    private bool IsItemOfType(int ID, ItemType _Type)
    {
        var Item = GetItem(ID);
        return (Item.type == _Type);
    }

    public int ItemCountOfType(ItemType _Type)
    {
        int NumItems = 0;

        //Bag
        var count = BagItems().Count;
        for (int i = 0; i < count; ++i)
        {
            // Empty entries are skipped, so their item ID 0 is never looked up.
            if (BagItems()[i].IsEmpty == false)
            {
                if (IsItemOfType(BagItems()[i].ItemID, _Type) == true)
                {
                    NumItems += BagItems()[i].Count;
                }

                // When counting corestones, each corestone socketed in a bag item, armour piece or
                // attachment adds one on top of any stacked corestones. Example: 3 corestones
                // stacked in the bag plus a sword with one socketed stone gives 4.
                if (BagItems()[i].EquippedCorestoneID != 0 && _Type == ItemType.Corestone)
                {
                    NumItems++; // A corestone counts as a corestone even if it's not in the bag
                }
            }
        }

        //Armor
        count = m_ArmourItemInventory.Count;
        for (int i = 0; i < count; ++i)
        {
            if (m_ArmourItemInventory[i].IsEmpty == false)
            {
                if (IsItemOfType(m_ArmourItemInventory[i].ItemID, _Type) == true)
                {
                    ++NumItems;
                }

                if (m_ArmourItemInventory[i].EquippedCorestoneID != 0 && _Type == ItemType.Corestone)
                {
                    NumItems++; // A corestone counts as a corestone even if it's not in the bag
                }
            }
        }

        // Trinket slots count by position: each non-empty trinket entry adds one without its type
        // being checked, and only when counting trinkets.
        if (_Type == ItemType.Trinket)
        {
            //Trinkets
            count = m_TrinketItemInventory.Count;
            for (int i = 0; i < count; ++i)
            {
                if (m_TrinketItemInventory[i].IsEmpty == false)
                {
                    ++NumItems;
                }
            }
        }

        // Wielded items
        if (_Type == ItemType.Corestone)
        {
            // Wielded attachments add only their socketed corestones, not themselves, and every
            // attachment entry is scanned, whether attached or not.
            count = m_AttachmentInventory.Count;

            for (int i = 0; i < count; ++i)
            {
                if (m_AttachmentInventory[i].EquippedCorestoneID != 0)
                {
                    ++NumItems;
                }
            }
        }

        return NumItems;
    }
}
