/*
 * Client half of a player's equipment inventory. It creates the synced armour, trinket and
 * attachment arrays as receivers, turns their changes into game events and figure LED updates, and
 * forwards inventory requests to the server as named RPCs. It registers itself on GameCoreClient
 * while enabled. The attachment index array maps three attachment points to entries of the
 * attachment inventory, with -1 for empty; replacing an index raises OnItemAttached or
 * OnItemDetached and refreshes the accessory LEDs. Inventory change events fire only after
 * Initialise has found the PlayerBase.
 */
using UnityEngine;
using Framework;

[NetworkSyncId("PlayerInv")]
public class PlayerInventoryClient : PlayerInventory
{
    private PlayerBase m_PlayerBase;

    private void OnEnable()
    {
        GameCoreClient.PlayerInventoryClient = this;
        m_PlayerState = GetComponent<PlayerStateClient>();
    }

    public void Start()
    {
        m_UserInventory = GetComponentInParent<UserInventoryClient>();
    }

    private void OnDisable()
    {
        GameCoreClient.PlayerInventoryClient = null;
    }

    public override void NetworkInitialise()
    {
        m_ArmourItemInventory = new SyncInventoryItemArray(false);
        // All three arrays route whole-array changes to the same handler, which raises the passive
        // recalculation and inventory-changed events.
        m_ArmourItemInventory.OnModified += InvokeInventoryChangedEvent;

        m_TrinketItemInventory = new SyncInventoryItemArray(false);
        m_TrinketItemInventory.OnModified += InvokeInventoryChangedEvent;

        m_AttachmentInventory = new SyncAttachmentItemArray(false);
        m_AttachmentInventory.OnModified += InvokeInventoryChangedEvent;
        m_AttachmentInventory.OnElementModified += (int idx, SyncableAttachmentItem element) =>
        {
            // Refreshes the LED only when the modified entry is currently attached at some point;
            // changes to stored but unattached items are ignored here.
            if (m_CurrentAttachmentIndices.Contains(idx))
            {
                var AttachmentItem = m_AttachmentInventory[idx];
                UpdateFigureAccessoryCoreStone(AttachmentItem);
            }
        };

        // Element i is attachment point i + 1 in CharacterBase.AttachmentPoint; each value is an
        // index into m_AttachmentInventory or -1.
        m_CurrentAttachmentIndices = new SyncArrayInt(false, 3, false);
        m_CurrentAttachmentIndices.OnElementReplaced += (int idx, int oldVal, int newVal) =>
        {
            if (newVal == -1)
            {
                GameEventManager.OnItemDetached.Invoke((CharacterBase.AttachmentPoint)(idx + 1));
            }
            else
            {
                var AttachmentItem = m_AttachmentInventory[newVal];
                UpdateFigureAccessoryCoreStone(AttachmentItem);

                bool HasAccessory = false;

                // While the game is paused, the attach event reports no accessory even if the item
                // carries one.
                if (GameCoreClient.IsGamePaused() == false)
                {
                    HasAccessory = AttachmentItem.m_AccessoryID != AccessoryId.INVALID;
                }

                GameEventManager.OnItemAttached.Invoke(newVal, (CharacterBase.AttachmentPoint)(idx + 1), HasAccessory);
            }
        };
    }

    public void Initialise()
    {
        m_PlayerBase = GetComponentInChildren<PlayerBase>(true);
    }

    public void InitialiseAttachments()
    {
        for (int i = 0; i < m_CurrentAttachmentIndices.Count; ++i)
        {
            if (m_CurrentAttachmentIndices[i] != -1)
            {
                // Replays attach events for points that are already occupied, always with no
                // accessory; empty points raise nothing.
                GameEventManager.OnItemAttached.Invoke(m_CurrentAttachmentIndices[i], (CharacterBase.AttachmentPoint)(i + 1), false);
            }
        }
    }

    public void MoveItem(InventorySlot FromSlot, int FromEntry, InventorySlot ToSlot, int ToEntry, int Count = 1)
    {
        // No local state changes here; the server is asked to act through the named RPC.
        NetworkRPC("MoveItem", new object[] { (int)FromSlot, FromEntry, ToSlot, ToEntry, Count });
    }

    public bool EquipCorestone(InventorySlot Slot, int Entry, int BagEntry)
    {
        // The local check gates the request: false means nothing was sent, and true only means the
        // request went out.
        if (CanEquipCorestone(m_PlayerState, Slot, Entry, BagEntry) == true)
        {
            NetworkRPC("EquipCorestone", new object[] { (int)Slot, Entry, BagEntry });
            return true;
        }

        return false;
    }

    public void EquipPetCorestone(int BagEntry, int PetCharacterID)
    {
        NetworkRPC("EquipPetCorestone", new object[] { BagEntry, PetCharacterID });
    }

    public void RemovePetCorestone(int CorestoneID, int PetCharacterID)
    {
        NetworkRPC("RemovePetCorestone", new object[] { CorestoneID, PetCharacterID });
    }

    public void RemoveCorestone(InventorySlot Slot, int Entry)
    {
        NetworkRPC("RemoveCorestone", new object[] { (int)Slot, Entry });
    }

    public void UpdateFigureAccessoryCoreStone(AccessorySlot slot)
    {
        // The AccessorySlot value is used directly as the attachment point index.
        int Index = m_CurrentAttachmentIndices[(int)slot];

        if (Index != -1)
        {
            UpdateFigureAccessoryCoreStone(m_AttachmentInventory[Index]);
        }
    }

    private void UpdateFigureAccessoryCoreStone(SyncableAttachmentItem item)
    {
        // Items without an accessory have no LEDs to update.
        if (item.m_AccessoryID == AccessoryId.INVALID)
        {
            return;
        }

        Figure AvailableFigure = GetComponent<CharacterClient>().AvailableFigure;
        FigureAccessory Accessory;

        if (AvailableFigure != null && AvailableFigure.TryGetAccessory(item.m_AccessoryID, out Accessory))
        {
            // An accessory with no corestone equipped is shown black.
            if (item.m_Item.IsCoreStoneEquipped() == false)
            {
                Accessory.UpdateLedState((Color32)Color.black, 1f);
                return;
            }

            // Colour precedence is the corestone's element first, then the base weapon's element,
            // then black. An element of 0 counts as none.
            var Corestone = GameCoreClient.UserInventoryClient.GetItem(item.EquippedCorestoneID) as CorestoneItem;

            Color32? LedColour = null;

            if (Corestone != null && Corestone.m_Element != 0)
            {
                LedColour = (Color32)CombatData.m_OrderColours[(int)CombatData.GetOrderFromElement(Corestone.m_Element)];
            }

            if (LedColour.HasValue == false)
            {
                var BaseItem = GameCore.ItemDatabase.GetItem(item.m_Item.m_ItemID);

                if (BaseItem is WeaponItem)
                {
                    var Weapon = (WeaponItem)BaseItem;

                    if (Weapon.m_Element != 0)
                    {
                        LedColour = (Color32)CombatData.m_OrderColours[(int)CombatData.GetOrderFromElement(Weapon.m_Element)];
                    }
                }
            }

            if (LedColour.HasValue == false)
            {
                LedColour = (Color32)Color.black;
            }

            Led.LedFlag Flags = Led.LedFlag.None;

            // Rarity lights LEDs cumulatively: rarity 1 lights Led1, rarity 2 lights Led1 and
            // Led2, rarity 3 or more lights all three, and rarity 0 lights none.
            if (Corestone.m_Rarity > 0)
            {
                Flags |= Led.LedFlag.Led1;
            }

            if (Corestone.m_Rarity > 1)
            {
                Flags |= Led.LedFlag.Led2;
            }

            if (Corestone.m_Rarity > 2)
            {
                Flags |= Led.LedFlag.Led3;
            }

            Accessory.UpdateLedState(Flags, LedColour.Value, 1f);
        }
    }

    public void AddItem(int ItemID, int Count)
    {
        // Sends the AddQuestReward RPC with the item ID and count.
        NetworkRPC("AddQuestReward", new object[] { ItemID, Count });
    }

    public void RemoveItem(InventorySlot Slot, int Entry, int RemoveCount = 1)
    {
        NetworkRPC("RemoveItem", new object[] { (int)Slot, Entry, RemoveCount });
    }

    public void DestroyItem(InventorySlot Slot, int Entry)
    {
        // Always asks the server to destroy a count of 1.
        NetworkRPC("DestroyItem", new object[] { (int)Slot, Entry, 1 });
    }

    public void UseItem(InventorySlot Slot, int Entry)
    {
        NetworkRPC("UseItem", new object[] { (int)Slot, Entry });
    }

    public void CycleItems()
    {
        NetworkRPC("CycleItems", new object[0]);
    }

    private void InvokeInventoryChangedEvent()
    {
        // Changes that arrive before Initialise has set m_PlayerBase raise no events.
        if (m_PlayerBase != null)
        {
            GameEventManager.OnRecalculatePlayerPassives.Invoke();
            GameEventManager.OnInventoryChanged.Invoke(m_PlayerBase);
        }
    }

    public bool CanPlayerEquipItem(InventorySlot Slot, int Entry)
    {
        var InventoryItem = GetInventoryItem(Slot, Entry);
        var Item = InventoryItem.Item(m_UserInventory);
        int PlayerLevel = m_PlayerState.PlayerLevel;
        // Level and race come from the player state; the rules themselves are in the base
        // overload.
        CharacterRace PlayerRace = m_PlayerState.GetPlayerConfig().race;

        return CanPlayerEquipItem(Item, PlayerLevel, PlayerRace);
    }

    private void AddEquipmentPassive(SyncableInventoryItem InventoryItem, AbilityEffectHandler _AbilityEffectHandler)
    {
        if (InventoryItem.IsEmpty == false)
        {
            // Only items that resolve to an ArmourItem with a non-zero passive module add
            // anything, so a trinket contributes only if its item is an ArmourItem.
            var Armour = m_UserInventory.GetItem(InventoryItem.ItemID) as ArmourItem;

            if (Armour != null && Armour.m_PassiveModule != 0)
            {
                _AbilityEffectHandler.AddModuleExternal(null, _AbilityEffectHandler.CharacterBase(), Vector3.zero, Quaternion.identity, Armour.m_PassiveModule, null, -1);
            }
        }
    }

    public void AddEquipmentPassives(AbilityEffectHandler _AbilityEffectHandler)
    {
        var count = m_ArmourItemInventory.Count;
        for (int i = 0; i < count; ++i)
        {
            AddEquipmentPassive(m_ArmourItemInventory[i], _AbilityEffectHandler);
        }

        count = m_TrinketItemInventory.Count;
        for (int i = 0; i < count; ++i)
        {
            AddEquipmentPassive(m_TrinketItemInventory[i], _AbilityEffectHandler);
        }
    }
}
