/*
 * Drives an inventory screen that lets the player select a bag or equipped slot, see its details
 * and stat-comparison arrows, and equip, unequip, use, destroy or recycle items, or add and remove
 * corestones. Slot widgets call the static methods, which forward to the instance stored in
 * m_Dialog by Start and do nothing before that. Selecting a slot stores it in m_currentitem,
 * refreshes comparisons, details and stats, and then sets up the action buttons. Every button
 * handler reads m_currentitem again when it runs, so a slot must be selected first. Tabs, currency
 * selection and unclaimed items keep their own separate state.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIInventory : MonoBehaviour 
{
    /// <summary>
    /// Indexed by bag slot. UpdateBagArrows and GetUIInventorySlotItem index it directly, so it
    /// needs at least 60 entries.
    /// </summary>
    public UIInventorySlot[] m_bagItems;
    /// <summary>
    /// Positional layout used by GetUIInventorySlotItem and DoEquippedArrows: 0 left hand, 1 right
    /// hand, 2 head, 3 chest, 4 legs, and 5 to 8 the trinket indices 0 to 3.
    /// </summary>
    public UIInventorySlot[] m_equippedItems;
    public UIUpdateInventoryItemDetails m_details;
    public UIInventoryStats m_inventorystats;
    public ToggleGroup m_toggleGroup;
    
	/// <summary>
	/// The single instance that the static methods forward to. It is set in Start and stays null
	/// until then, so static calls made earlier are silently ignored.
	/// </summary>
	private static UIInventory m_Dialog = null;

    public GameObject m_AddCorestoneDialog;
    public GameObject m_InventoryOverlayCanvas;

    public Button m_ButtonEquipItem;
    public Button m_ButtonUnEquipItem;
    public Button m_ButtonAddCorestone;
	public Button m_ButtonRemoveCorestone;
	public Button m_ButtonDestroyItem;
    public Button m_ButtonCompare;
    public Button m_ButtonUseItem;
    public Button m_ButtonRecycle;


	public Text m_PlayerNameText;
	public UI3DCharacter m_PlayerCharacter;
	
	// View dependent rendering
	public GameObject m_ItemDetailsFrame;
	public GameObject m_PlayerDetailsFrame;
	public GameObject m_StatsButton;
	public GameObject m_ItemsButton;
	public GameObject m_PlayerOverlay;
	public GameObject m_HeroItemsContainer;

    // Toggle interface
    public ToggleGroup m_TabToggleGroup;
    /// <summary>
    /// These three arrays are index-aligned: toggle i selects scroll view root i and detail root i
    /// through OnTabClicked(i).
    /// </summary>
    public UnityEngine.UI.Toggle[] m_TabsToggles;
    public GameObject[] m_TabScrollViewRoots;
    public GameObject[] m_TabDetailRoots;

	/// <summary>
	/// Index of the visible tab. It also picks the bit in the mask passed to UIHelpers.ShowObjects.
	/// </summary>
	int m_currenttab = 0;
	
	/// <summary>
	/// Selected inventory slot widget. Every action and Setup method reads it, and most dereference
	/// it without a null check.
	/// </summary>
	private UIInventorySlot m_currentitem;
	private UICurrencySlot m_currentcurrency;
    /// <summary>
    /// Kept apart from m_currentitem so that selecting an unclaimed item does not change the
    /// inventory selection, and the reverse.
    /// </summary>
    private UIInventorySlot m_currentunclaimeditem;
	

	void Start () 
    {
        // Registers this instance for the static entry points before any listener can fire.
        m_Dialog = this;

        // Setup Listeners
        m_ButtonRemoveCorestone.onClick.AddListener(() => { this.RemoveCorestone(); });
        m_ButtonUnEquipItem.onClick.AddListener(() => { this.UnequipItem(); });
        m_ButtonEquipItem.onClick.AddListener(() => { this.EquipItem(); });
        m_ButtonDestroyItem.onClick.AddListener(() => { this.ShowDestroyConfirmation(); });
        m_ButtonAddCorestone.onClick.AddListener(() => { this.AddCoreStone(); });
        m_ButtonUseItem.onClick.AddListener(() => { this.UseItem(); });
        m_ButtonRecycle.onClick.AddListener(() => { this.ShowRecycleConfirmation(); });

        for( int i = 0; i < m_TabsToggles.Length; i++ )
        {
            // The same handler serves every tab. It finds out which toggle is on through the
            // toggle group rather than from the event itself.
            m_TabsToggles[i].onValueChanged.AddListener(this.onToggleTab);
        }
        
        // Initialize
        OnTabClicked( 0 );
	}

    public void onToggleTab( bool bToggle )
    {
        // onValueChanged fires for the toggle turning off as well as the one turning on. Acting
        // only on true means a tab switch runs OnTabClicked once. If no toggle is active,
        // FirstOrDefault gives null, nothing matches in the loop and nothing happens.
        if( bToggle )
        {
            // Get active toggle
            UnityEngine.UI.Toggle toggle = m_TabToggleGroup.ActiveToggles().FirstOrDefault();

            // Get index for that toggle
            for( int i = 0; i < m_TabsToggles.Length; i++ )
            {
                if( toggle == m_TabsToggles[i] )
                {
                    OnTabClicked( i );
                }
            }
        }
    }

	public void OnTabClicked(int tabindex)
	{
		// Index 2 is the currency tab. Re-entering it clears the currency selection before the tab
		// is shown.
		if (tabindex == 2)
		{
			// The currency details show everytime user comes to currency tab
			_SetCurrentCurrency(null);
			UpdateCurrencyDetails();
		}
		
		m_currenttab = tabindex;
		
		// 1 << m_currenttab sets only the bit for the chosen tab. For example, tab 2 gives mask 4
		// (binary 100). Both root arrays get the same mask, so a tab's list and its detail pane
		// change together.
		UIHelpers.ShowObjects(m_TabScrollViewRoots , 1 << m_currenttab);
        UIHelpers.ShowObjects(m_TabDetailRoots, 1 << m_currenttab);
	}

	void OnEnable()
	{
        // The overlay canvas is shown here and hidden again in OnDisable, so it follows the
        // dialog's active state.
        UIHelpers.ShowGameObject(m_InventoryOverlayCanvas, true);

		UIHelpers.ShowGameObject(m_PlayerOverlay,true);
		UIHelpers.ShowGameObject(m_HeroItemsContainer, true);
		
		SetInventoryDetailsAsInitialState();

        CharacterClient player = PlayerBase.Player.GetCharacterClient();

		// The name label is left unchanged when there is no character client. The 3D character
		// below is still refreshed from the config id.
		if( player != null )
		{
	        m_PlayerNameText.text = player.BaseCharacterName;
		}

		m_PlayerCharacter.CharacterDatabaseID = PlayerBase.Player.m_CharacterConfig.id;
		m_PlayerCharacter.Refresh();

        // Current stats are recalculated before the comparison pass. The arrows drawn by
        // UpdateItemComparisons then reflect the player's present equipment.
        PlayerBase.Player.GetStatsComponent().CalculateCurrentStats();
        UpdateItemComparisons();

        // Added here and removed in OnDisable. Keeping them paired stops repeated enable and
        // disable cycles from stacking duplicate listeners.
        GameEventManager.OnInventoryChanged.AddListener(this.OnInventoryChanged);

        // The currency details show everytime user comes to currency tab
        _SetCurrentCurrency(null);
        UpdateCurrencyDetails();
	}

    void OnDisable()
    {
        UIHelpers.ShowGameObject( m_InventoryOverlayCanvas, false );

        GameEventManager.OnInventoryChanged.RemoveListener(this.OnInventoryChanged);
    }

    public void OnInventoryChanged(CharacterBase _CharacterBase)
    {
        // The event is raised for any character. Only changes to the local player's inventory
        // refresh the main menu tabs.
        if (PlayerBase.Player == _CharacterBase)
        {
            UIProxy._UpdateMainMenuTabs();
        }
    }

	/// <summary>
	/// Puts the detail side back to item details with the stats button offered. This undoes any
	/// switch to the player details frame made while the dialog was last open.
	/// </summary>
	public void SetInventoryDetailsAsInitialState()
	{
		UIHelpers.ShowGameObject(m_ItemDetailsFrame, true);
		UIHelpers.ShowGameObject(m_StatsButton, true);
		UIHelpers.ShowGameObject(m_PlayerDetailsFrame, false);
		UIHelpers.ShowGameObject(m_ItemsButton, false);
	}

	public void _SetCurrentItem(UIInventorySlot invitem)
	{
		// Unchecks the previous slot's toggle so that only one slot appears checked. Passing the
		// same widget again leaves its toggle alone. Passing null unchecks the old slot and clears
		// the selection.
		if (m_currentitem != null && m_currentitem != invitem)
		{
			// Uncheck the current item if it was different
			m_currentitem.m_ToggleObject.isOn = false;
		}
		
		m_currentitem = invitem;
	}
	
	public UIInventorySlot _GetCurrentItem()
	{
		return m_currentitem; 
	}

	public void _ItemDoubleClicked(UIInventorySlot invitem)
	{
		// A double-click acts only on the slot that is already selected, so the first click of a
		// pair must have gone through SetCurrentItem.
		if( m_currentitem == null || m_currentitem != invitem )
		{
			// Double Clicked Item has to be the same as selected one
			return;
		}

		InventorySlot slot = m_currentitem.m_InventorySlot;
		int slotindex = m_currentitem.m_SlotIndex;

		// Bag items are equipped only when they are armour or trinkets. Items in an equipment slot
		// are unequipped. Anything else, including hand slots, which IsEquipmentSlot excludes, is
		// ignored.
		if( slot == InventorySlot.Bag )
		{
			InventoryItem invitem2 = PlayerBase.Player.GetInventoryItem(slot, slotindex);
			if( !invitem2.IsEmpty )
			{
				if( invitem2.Item(GameCoreClient.UserInventoryClient).IsArmour() || invitem2.Item(GameCoreClient.UserInventoryClient).IsTrinket() )
				{
					EquipItem();
				}
			}
		}
		else
		{
			InventoryItem invitem2 = PlayerBase.Player.GetInventoryItem(slot, slotindex);
			if (!invitem2.IsEmpty)
			{
				if (IsEquipmentSlot(slot) )
				{
					UnequipItem();
                }
			}
        }
	}
	
	
	public void _SetCurrentCurrency(UICurrencySlot currency)
	{
		m_currentcurrency = currency; 
	}
	
	public UICurrencySlot _GetCurrentCurrency()
	{
		return m_currentcurrency; 
	}
	
	public void UpdateCurrencyDetails()
	{
		// -1 stands for no currency selected and is passed on unchanged to ShowCurrencyDetails.
		int currency = -1;
		
		if (m_currentcurrency != null)
		{
			currency = m_currentcurrency.m_CurrencyID;
		}
		
		m_details.ShowCurrencyDetails(currency);
	}

    public void UseItem()
    {
        InventorySlot slot = m_currentitem.m_InventorySlot;
        int slotindex = m_currentitem.m_SlotIndex;

        // SetupUseItemButton shows the button only for pet eggs and item bundles in the bag. The
        // inventory decides what using the item does.
        PlayerBase.Player.GetCharacterInventory().UseItem(slot, slotindex);
    }

	public void AddCoreStone()
    {
		CorestoneItem.CorestoneType corestoneType = GetCorestoneType();

		// The dialog is filtered to the corestone type that matches the selected item. It reports
		// the player's choice through EquipCoreStoneCallback.
		UIAddCorestone.ShowCorestoneDialog (corestoneType, EquipCoreStoneCallback);
    }

	public CorestoneItem.CorestoneType GetCorestoneType()
	{
		// The default covers every item that is not a one- or two-handed weapon, and also an empty
		// or missing slot. For example, a chest armour piece gives SpiritStone and a two-handed
		// weapon gives WarStone.
		CorestoneItem.CorestoneType corestoneType = CorestoneItem.CorestoneType.SpiritStone;
		
		InventorySlot slot = m_currentitem.m_InventorySlot;
		int slotindex = m_currentitem.m_SlotIndex;
		InventoryItem invitem = PlayerBase.Player.GetInventoryItem (slot, slotindex);

		if( invitem != null && !invitem.IsEmpty )
		{
			if( invitem.Item(GameCoreClient.UserInventoryClient).IsOneHandedWeapon() )
			{
				corestoneType = CorestoneItem.CorestoneType.BattleStone;
			}
			else if( invitem.Item(GameCoreClient.UserInventoryClient).IsTwoHandedWeapon() )
			{
				corestoneType = CorestoneItem.CorestoneType.WarStone;
			}
		}

		return corestoneType;
	}

	/// <summary>
	/// The corestone goes onto whatever is selected when the callback runs.
	/// </summary>
	public void EquipCoreStoneCallback(int bagindex)
	{
		// User selected a corestone, time to equip item
		if( bagindex != -1 )
		{
			InventorySlot slot = m_currentitem.m_InventorySlot;
			int slotindex = m_currentitem.m_SlotIndex;
			
			// A false return produces the rarity warning popup under the warning title. The Ok
			// dialog has no callback, so the flow ends there.
			if( !PlayerBase.Player.EquipCorestone(slot, slotindex, bagindex) )
			{
				string ok = GameCoreClient.TextDatabase.Text("PopupTitleWarning");
            	string msg = GameCoreClient.TextDatabase.Text("LightstoneRarityWarning");

				UIPopupDialog.ShowDialog(ok,msg,UIPopupDialog.DialogMode.Ok,null);
            	return;
			}
		}
	}

    public void ShowRecycleConfirmation()
    {
        InventorySlot slot = m_currentitem.m_InventorySlot;
        int slotindex = m_currentitem.m_SlotIndex;
        InventoryItem invitem = PlayerBase.Player.GetInventoryItem(slot, slotindex);

        // Only corestones get a recycle prompt. For any other item, or an empty slot, the button
        // does nothing. The item's name fills argument 0 of the localized message.
        if (!invitem.IsEmpty && invitem.Item(GameCoreClient.UserInventoryClient).IsCorestone())
        {
            string lightstone_name = invitem.Item(GameCoreClient.UserInventoryClient).name;
            string message = string.Format(GameCoreClient.TextDatabase.Text("RecycleLightstoneMessage"), lightstone_name);

            UIPopupDialog.ShowDialog(GameCoreClient.TextDatabase.Text("RecycleLightstone"),
                message, UIPopupDialog.DialogMode.NoYes, DoRecycleCorestone);
        }
    }

    public void DoRecycleCorestone(UIPopupDialog.DialogResponse response)
    {
        // Reads the selected slot again instead of trusting the check made when the prompt opened.
        // If the slot no longer holds a corestone by the time Yes is pressed, nothing is recycled.
        if (response == UIPopupDialog.DialogResponse.Yes)
        {
            InventorySlot slot = m_currentitem.m_InventorySlot;
            int slotindex = m_currentitem.m_SlotIndex;
            InventoryItem invitem = PlayerBase.Player.GetInventoryItem(slot, slotindex);

            if (!invitem.IsEmpty && invitem.Item(GameCoreClient.UserInventoryClient).IsCorestone())
            {
                // Recycling is requested by item id rather than by slot. The result arrives in
                // RecycleCallback.
                PlayerBase.Player.GetPlayerState().RecycleCorestone(invitem.m_ItemID, RecycleCallback);
            }
        }
    }

    public void RecycleCallback(bool bOk)
    {
        // A successful recycle only logs here. Any UI update has to come from inventory-change
        // events.
        if (bOk)
        {
            Debug.Log("Recycle Complete!");            
        }
    }



	public void ShowDestroyConfirmation()
	{
        string ok = GameCoreClient.TextDatabase.Text("PopupTitleWarning");
        string msg = GameCoreClient.TextDatabase.Text("DestroyItemWarning");
        // Stays empty and no dialog opens when the selected slot is empty.
        string itemname = string.Empty;
		
		InventorySlot slot = m_currentitem.m_InventorySlot;
		int slotindex = m_currentitem.m_SlotIndex;
		InventoryItem invitem = PlayerBase.Player.GetInventoryItem(slot, slotindex);
		if( !invitem.IsEmpty )
		{
			Item itembase = invitem.Item(GameCoreClient.UserInventoryClient);

			// Items with a positive id take their display name from the text database through
			// playerFacingName. Others fall back to their raw name.
			if( itembase.id > 0 )
            {
				itemname = GameCoreClient.TextDatabase.Text(itembase.playerFacingName);
            }
            else
            {
                itemname = itembase.name;
            }

            // The localized warning is used as a format string with the item name as argument 0.
            msg = string.Format (msg, itemname);

            UIPopupDialog.ShowDialog(ok,msg,UIPopupDialog.DialogMode.NoYes, DestroyConfirmationCallback);
		}
	}
	
	public void DestroyConfirmationCallback(UIPopupDialog.DialogResponse response)
	{
		// Any response other than Yes, including No, leaves the item untouched.
		if( response == UIPopupDialog.DialogResponse.Yes )
		{
			DestroyItem();
		}
	} 
	
	public void DestroyItem()
	{
		InventorySlot slot = m_currentitem.m_InventorySlot;
		int slotindex = m_currentitem.m_SlotIndex;
		
		PlayerBase.Player.GetCharacterInventory().DestroyItem(slot, slotindex);
	}
	
	public void EquipItem()
	{
		InventorySlot slot = m_currentitem.m_InventorySlot;
		int slotindex = m_currentitem.m_SlotIndex;
		
		// The target slot comes from the item itself, not from where it sits. Items that are
		// neither armour nor trinkets give None and are ignored.
		InventorySlot equipslot = GetItemEquipSlot();
		if( equipslot != InventorySlot.None )
		{
			// Armour always goes to index 0 of its slot. Trinkets carry their own slot index, so a
			// trinket with m_TrinketSlot 2 moves to trinket index 2.
			int equipslotindex = 0;
			if( equipslot == InventorySlot.Trinket )
			{
				TrinketItem trinket = GetSelectedTrinketItem();
				equipslotindex = (int)trinket.m_TrinketSlot;
			}
			
			CharacterRace race = PlayerBase.Player.Race();
			
			// The inventory's race-aware check runs before the move. An item the player cannot
			// wear is silently left in place.
			if( PlayerBase.Player.GetCharacterInventory().CanItemBeEquippedInSlot(slot, slotindex, equipslot, equipslotindex, race) )
			{
				PlayerBase.Player.GetCharacterInventory().MoveItem(slot, slotindex, equipslot, equipslotindex, 1);
			}
		}
	}
	
	/// <summary>
	/// Returns None for an empty slot, for items that are neither armour nor trinket, and when the
	/// cast to the expected subclass fails.
	/// </summary>
	InventorySlot GetItemEquipSlot()
	{
		InventorySlot slot = m_currentitem.m_InventorySlot;
		int slotindex = m_currentitem.m_SlotIndex;
		
		InventoryItem invitem = PlayerBase.Player.GetInventoryItem(slot, slotindex);
		if( !invitem.IsEmpty )
		{
			if( invitem.Item(GameCoreClient.UserInventoryClient).IsArmour() )
			{
				ArmourItem armouritem = (invitem.Item(GameCoreClient.UserInventoryClient) as ArmourItem);
				if( armouritem != null )
				{
					return armouritem.inventorySlot;
				}
			}
			else if( invitem.Item(GameCoreClient.UserInventoryClient).IsTrinket() )
			{
				TrinketItem trinketitem = (invitem.Item(GameCoreClient.UserInventoryClient) as TrinketItem); 
				if( trinketitem != null )
				{
					return trinketitem.inventorySlot;
				}
			}
		}

		return InventorySlot.None;
	}
	
	/// <summary>
	/// Returns null unless the selected slot holds a trinket.
	/// </summary>
	TrinketItem GetSelectedTrinketItem()
	{
		TrinketItem trinketitem = null;
		
		InventoryItem invitem = PlayerBase.Player.GetInventoryItem(m_currentitem.m_InventorySlot, m_currentitem.m_SlotIndex);
		
		if( !invitem.IsEmpty && invitem.Item(GameCoreClient.UserInventoryClient).IsTrinket() )
		{
			trinketitem = invitem.Item(GameCoreClient.UserInventoryClient) as TrinketItem; 
		}
		
		return trinketitem;
	}

	public void UnequipItem()
	{
		InventorySlot slot = m_currentitem.m_InventorySlot;
		int slotindex = m_currentitem.m_SlotIndex;
		
		InventorySlot dstslot = InventorySlot.Bag;
		// -1 means the bag has no free slot. The item then stays equipped and no message is shown.
		int dstslotindex = GetFreeBagSlot();

		if( dstslotindex != -1 )
		{
			PlayerBase.Player.GetCharacterInventory().MoveItem(slot, slotindex, dstslot, dstslotindex, 1);
		}
	}

	public int GetFreeBagSlot()
	{
		return PlayerBase.Player.GetCharacterInventory().GetFreeBagSlotIndex();
	}

    public void RemoveCorestone()
    {
        InventorySlot slot = m_currentitem.m_InventorySlot;
        int slotindex = m_currentitem.m_SlotIndex;
        InventoryItem invitem = PlayerBase.Player.GetInventoryItem(slot, slotindex);
        
		// An equipped corestone id of 0 means no corestone is fitted, so removal is skipped.
		if( invitem.m_EquippedCorestoneID != 0 )
		{
            PlayerBase.Player.RemoveCorestone(slot, slotindex);
		}
    }

    /// <summary>
    /// Each Setup method reads m_currentitem, so call this only after a slot has been selected.
    /// ShowItemDetails calls it last, after the details are refreshed.
    /// </summary>
    public void SetupButtons()
    {
        SetupEquipItemButton();
        SetupUnEquipItemButton();
        SetupAddCorestoneButton();
        SetupRemoveCorestoneButton();
        SetupDestroyItemButton();
        SetupUseItemButton();
    }

	public void SetupDestroyItemButton()
	{
		bool show = true;
        bool recycle_showshow = false;
		
		InventorySlot slot = m_currentitem.m_InventorySlot;
		
		// The None and RightHand slots never offer destroy, whatever item they hold.
		if( slot == InventorySlot.None || slot == InventorySlot.RightHand )
    	{
        	show = false;
    	}

        int slotindex = m_currentitem.m_SlotIndex;
        InventoryItem invitem = PlayerBase.Player.GetInventoryItem(slot, slotindex);
		if( invitem != null && !invitem.IsEmpty )
		{
			// Corestones swap destroy for recycle. A unique corestone therefore ends with destroy
			// hidden and recycle shown, because the uniqueness check only hides destroy.
			if( invitem.Item(GameCoreClient.UserInventoryClient).IsCorestone() )
			{
				show = false;
                recycle_showshow = true;
			}

			if (invitem.Item(GameCoreClient.UserInventoryClient).m_IsUnique )
			{
				show = false;
			}
		}

        UIHelpers.ShowGameObject(m_ButtonDestroyItem.gameObject, show);
        UIHelpers.ShowGameObject(m_ButtonRecycle.gameObject, recycle_showshow);
	}

    public void SetupRemoveCorestoneButton()
    {
        bool show = false;

        InventorySlot slot = m_currentitem.m_InventorySlot;
        int slotindex = m_currentitem.m_SlotIndex;

        InventoryItem invitem = PlayerBase.Player.GetInventoryItem(slot, slotindex);
        if (invitem != null && !invitem.IsEmpty)
        {
            // Shown only for items that can hold a corestone and already hold one. This is the
            // mirror of SetupAddCorestoneButton's condition.
            if (invitem.Item(GameCoreClient.UserInventoryClient).IsCorestoneEquippable &&
                invitem.IsCoreStoneEquipped())
            {
                show = true;
            }
        }

        UIHelpers.ShowGameObject(m_ButtonRemoveCorestone.gameObject, show);
    }

    public void SetupAddCorestoneButton()
    {
        bool show = false;

        InventorySlot slot = m_currentitem.m_InventorySlot;
        int slotindex = m_currentitem.m_SlotIndex;

        InventoryItem invitem = PlayerBase.Player.GetInventoryItem(slot, slotindex);
        if (invitem != null && !invitem.IsEmpty)
        {
            if (invitem.Item(GameCoreClient.UserInventoryClient).IsCorestoneEquippable &&
                !invitem.IsCoreStoneEquipped())
            {
                show = true;
            }
        }

        UIHelpers.ShowGameObject(m_ButtonAddCorestone.gameObject, show);

		CorestoneItem.CorestoneType corestoneType = GetCorestoneType();

		// Visibility and interactability are set separately. The button can be visible but
		// disabled when the player owns no corestone of the matching type. The enabled state is
		// set even while the button is hidden.
		if (UIAddCorestone.CountCorestones (corestoneType) == 0) 
		{
			UIHelpers.EnableButton(m_ButtonAddCorestone, false);
		} 
		else
		{
			UIHelpers.EnableButton(m_ButtonAddCorestone, true);
		}
    }

    public void SetupUseItemButton()
    {
        bool show = false;

        InventorySlot slot = m_currentitem.m_InventorySlot;
        int slotindex = m_currentitem.m_SlotIndex;

        InventoryItem invitem = PlayerBase.Player.GetInventoryItem(slot, slotindex);
        if (invitem != null && !invitem.IsEmpty)
        {
            if (slot == InventorySlot.Bag)
            {
                ItemType type = invitem.Item(GameCoreClient.UserInventoryClient).type;
                
                // Only these two item types, and only from the bag, offer Use.
                if (type == ItemType.PetEgg || type == ItemType.ItemBundle)
                {
                    show = true;
                }
            }
        }

        UIHelpers.ShowGameObject(m_ButtonUseItem.gameObject, show);
    }

    public void SetupEquipItemButton()
    {
        bool show = false;
        
        InventorySlot slot = m_currentitem.m_InventorySlot;
        int slotindex = m_currentitem.m_SlotIndex;
        
        InventoryItem invitem = PlayerBase.Player.GetInventoryItem(slot, slotindex);
        if (invitem != null && !invitem.IsEmpty)
        {
            if (slot == InventorySlot.Bag)
            {
                if (invitem.Item(GameCoreClient.UserInventoryClient).IsArmour() || invitem.Item(GameCoreClient.UserInventoryClient).IsTrinket())
                {
                    show = true;
                }
            }
        }

		// The equip button's enabled state is updated only when it is shown. When hidden, it keeps
		// whatever state it had last.
		if( show )
		{
			bool canequip = GameCoreClient.PlayerInventoryClient.CanPlayerEquipItem(slot, slotindex);
			UIHelpers.EnableButton(m_ButtonEquipItem, canequip);
		}

        UIHelpers.ShowGameObject(m_ButtonEquipItem.gameObject, show);
    }

    public void SetupUnEquipItemButton()
    {
        bool show = false;
        
        InventorySlot slot = m_currentitem.m_InventorySlot;
        int slotindex = m_currentitem.m_SlotIndex;
        
        InventoryItem invitem = PlayerBase.Player.GetInventoryItem(slot, slotindex);
        if (invitem != null && !invitem.IsEmpty)
        {
            // Hand slots fail IsEquipmentSlot, so items held in either hand never show an unequip
            // button.
            if (IsEquipmentSlot(slot))
            {
                show = true;
            }
        }

        UIHelpers.ShowGameObject(m_ButtonUnEquipItem.gameObject, show);
    }


	public bool IsEquipmentSlot(InventorySlot invslot)
	{
		// LeftHand, RightHand and Bag are deliberately absent. Double-click and the unequip button
		// both rely on this list.
		if( invslot == InventorySlot.Back || invslot == InventorySlot.Chest || invslot == InventorySlot.Head ||
		    invslot == InventorySlot.Legs || invslot == InventorySlot.Trinket )
		{
			return true;
		}

		return false;
	}

	public void DoEquippedArrows()
	{
        // With nothing selected, the slot defaults to Back with index 0. That is not Bag, so all
        // nine equipped slots get their arrows reset to None.
        InventorySlot inventorySlot = InventorySlot.Back;

        int slotindex = 0;
        if (m_currentitem != null)
        {
            inventorySlot = m_currentitem.m_InventorySlot;
            slotindex = m_currentitem.m_SlotIndex;
        }

        SyncableInventoryItem item = PlayerBase.Player.GetCharacterInventory().BagItems()[slotindex];
        // Comparison entry i belongs to the equipped slot chosen in the switch. For example, i = 7
        // maps to Trinket index 2, which GetUIInventorySlotItem resolves to m_equippedItems[5 +
        // 2], so i also equals the m_equippedItems position.
        for (int i = 0; i < 9; ++i)
        {
			UIInventorySlot.ArrowType itemarrow = UIInventorySlot.ArrowType.None;
			UIInventorySlot.ArrowType corestonearrow = UIInventorySlot.ArrowType.None;
            InventorySlot slot = InventorySlot.None;
            int equipSlotIndex = 0;

            switch( i )
            {
            	case 0:
            		slot = InventorySlot.LeftHand;
            		break;
				
				case 1:
            		slot = InventorySlot.RightHand;
            		break;
				
				case 2:
           			slot = InventorySlot.Head;
           			break;

				case 3:
           			slot = InventorySlot.Chest;
            		break;
				
				case 4:
           			slot = InventorySlot.Legs;
            		break;
					
				case 5:
				case 6:
				case 7:
				case 8:
            		slot = InventorySlot.Trinket;
            		equipSlotIndex = (i - 5);
            		break;
            }

			// Arrows are drawn only while a bag item is selected, showing how it compares with
			// each equipped slot. For any other selection, every slot receives None.
			if (inventorySlot == InventorySlot.Bag)
			{
				if ((item.m_StatComparison.m_StatComparisons[i].m_ComparisonStatus & StatComparison.ComparisonStatus.ItemUpgrade) != 0)
				{
					itemarrow = UIInventorySlot.ArrowType.MuchBetter;
				}

				// The best-upgrade flag is tested first, so a stone carrying both flags shows
				// MuchBetter rather than Better.
				if ((item.m_StatComparison.m_StatComparisons[i].m_ComparisonStatus & StatComparison.ComparisonStatus.CorestoneBestUpgrade) != 0)
				{
					corestonearrow = UIInventorySlot.ArrowType.MuchBetter;
				}
				else if ((item.m_StatComparison.m_StatComparisons[i].m_ComparisonStatus & StatComparison.ComparisonStatus.CorestoneUpgrade) != 0)
				{
					corestonearrow = UIInventorySlot.ArrowType.Better;
				}
			}

			SetArrowsOnSlot(slot, equipSlotIndex, itemarrow, corestonearrow);
        }
    }

	public void UpdateBagArrows()
	{
		// Covers bag indices 0 to 59, so BagItems() and m_bagItems must each have at least 60
		// entries. Empty slots still get called with None so that stale arrows are cleared.
		for( int i=0;i<60;i++ )
		{
			UIInventorySlot.ArrowType itemarrow = UIInventorySlot.ArrowType.None;
			UIInventorySlot.ArrowType corestonearrow = UIInventorySlot.ArrowType.None;
			SyncableInventoryItem item = PlayerBase.Player.GetCharacterInventory().BagItems()[i];
			if( !item.IsEmpty )
			{
				// An index of -1 means the comparison found no candidate. Testing it first avoids
				// indexing m_StatComparisons with -1.
				if ((item.m_StatComparison.m_ItemUpgradeIndex != -1 ) && (item.m_StatComparison.m_StatComparisons[item.m_StatComparison.m_ItemUpgradeIndex].m_ComparisonStatus & StatComparison.ComparisonStatus.ItemUpgrade) != 0)
				{
					itemarrow = UIInventorySlot.ArrowType.MuchBetter;
				}

				if ((item.m_StatComparison.m_BestCorestoneUpgradeIndex != -1 ) && (item.m_StatComparison.m_StatComparisons[item.m_StatComparison.m_BestCorestoneUpgradeIndex].m_ComparisonStatus & StatComparison.ComparisonStatus.CorestoneUpgrade) != 0)
				{
					corestonearrow = UIInventorySlot.ArrowType.MuchBetter;
				}
			}

			SetArrowsOnSlot(InventorySlot.Bag, i, itemarrow, corestonearrow);

		}
	}

	public void SetArrowsOnSlot(InventorySlot slot, int slotindex, UIInventorySlot.ArrowType itemArrow, UIInventorySlot.ArrowType corestoneArrow)
	{
		UIInventorySlot uiinventoryslot = GetUIInventorySlotItem (slot, slotindex);
		// Slots that GetUIInventorySlotItem does not map, such as Back, return null and are
		// skipped silently.
		if( uiinventoryslot != null )
		{
			uiinventoryslot.SetArrows(itemArrow, corestoneArrow);
		}
	}
	
	public UIInventorySlot GetUIInventorySlotItem(InventorySlot slot, int slotindex)
	{
		switch( slot )
		{
			case InventorySlot.Bag:
				return m_bagItems[slotindex];

			case InventorySlot.LeftHand:
				return m_equippedItems[0];

			case InventorySlot.RightHand:
				return m_equippedItems[1];

			case InventorySlot.Head:
				return m_equippedItems[2];

			case InventorySlot.Chest:
				return m_equippedItems[3];

			case InventorySlot.Legs:
				return m_equippedItems[4];

			case InventorySlot.Trinket:
				// Trinket slotindex is an offset past the five fixed slots. Index 3 gives
				// m_equippedItems[8], the last of the nine.
				return m_equippedItems[5 + slotindex];
		}

		return null;
	}

    public void UpdateItemComparisons()
    {
        // Comparison stats for all 60 bag items are computed first, because both arrow passes
        // below read the results.
        for (int i = 0; i < 60; ++i)
        {
            PlayerBase.Player.GetStatsComponent().CalculateItemComparisonStats(PlayerBase.Player.GetCharacterInventory().BagItems()[ i ]);
        }

		UpdateBagArrows ();

		DoEquippedArrows ();
    }

	
	public void _SetCurrentUnclaimedItem(UIInventorySlot invitem)
    {
        // Uses the same single-check rule as _SetCurrentItem, but on a separate toggle set.
        if (m_currentunclaimeditem != null && m_currentunclaimeditem != invitem)
        {
            // Uncheck the current item if it was different
            m_currentunclaimeditem.m_ToggleObject.isOn = false;
        }
        
        m_currentunclaimeditem = invitem;
    }

    public UIInventorySlot _GetCurrentUnclaimedItem()
    {
        return m_currentunclaimeditem;
    }

    public void ClaimUnclaimedItem()
    {
        if (m_currentunclaimeditem != null)
        {
            // Claims by slot index only. The slot type of the selected widget is not sent.
            GameCoreClient.UserInventoryClient.ClaimUnclaimedItem(m_currentunclaimeditem.m_SlotIndex);
        }
    }
	
	
	/////////////////////////////////////////////////////////////////////////////////
	// Static Methods
	////////////////////////////////////////////////////////////////////////////////
	public static void SetCurrentItem(UIInventorySlot invitem)
	{
		if( m_Dialog != null )
		{
			m_Dialog._SetCurrentItem(invitem);
			
			// invitem is dereferenced here, so callers must pass a real slot. To clear the
			// selection, call _SetCurrentItem on the instance instead.
			ShowItemDetails (invitem.m_InventorySlot, invitem.m_SlotIndex);
		}
	}
	
	public static UIInventorySlot GetCurrentItem()
	{
		UIInventorySlot invitem = null;
		
		if( m_Dialog != null )
		{
			invitem = m_Dialog._GetCurrentItem();
		}
		
		return invitem;
	}

	public static void ItemDoubleClicked(UIInventorySlot invitem)
	{
		if( m_Dialog != null )
		{
			m_Dialog._ItemDoubleClicked(invitem);
		}
	}

	public static void ShowItemDetails(InventorySlot inventorySlot, int slotIndex)
	{
		if( m_Dialog != null )
		{
            // Comparisons are refreshed before the details, stats and buttons, so all of them
            // reflect the current inventory. SetupButtons runs last because it depends on the new
            // selection.
            m_Dialog.UpdateItemComparisons();
			m_Dialog.m_details.UpdateDetails( inventorySlot,  slotIndex);
            m_Dialog.m_inventorystats.UpdateStatDetails();
            m_Dialog.SetupButtons();
		}
	}
	
	
	public static UICurrencySlot GetCurrentCurrency()
	{
		UICurrencySlot currency = null;
		
		if( m_Dialog != null )
		{
			currency = m_Dialog._GetCurrentCurrency();
		}
		
		return currency;
	}
	
	public static void SetCurrentCurrency(UICurrencySlot currency)
	{
		if( m_Dialog != null )
		{
			m_Dialog._SetCurrentCurrency(currency);
			
			// Keeps the details pane in step with the selection. Passing null shows the
			// no-currency state, -1.
			m_Dialog.UpdateCurrencyDetails();
		}
	}

    /////////////////////////////////////////////////////////////////////////////////
    // Static Methods
    ////////////////////////////////////////////////////////////////////////////////
    public static void SetCurrentUnclaimedItem(UIInventorySlot invitem)
    {
        if (m_Dialog != null)
        {
            m_Dialog._SetCurrentUnclaimedItem(invitem);
            // A null widget is allowed here and becomes slot None with index -1. The details pane
            // then shows the empty case.
            int slotIndex = -1;
            InventorySlot slot = InventorySlot.None;
            if (invitem != null)
            {
                slot = invitem.m_InventorySlot;
                slotIndex = invitem.m_SlotIndex;
            }

            ShowUnclaimedItemDetails(slot, slotIndex);
        }
    }

    public static UIInventorySlot GetCurrentUnclaimedItem()
    {
        UIInventorySlot invitem = null;

        if (m_Dialog != null)
        {
            invitem = m_Dialog._GetCurrentUnclaimedItem();
        }

        return invitem;
    }


	public static void ShowUnclaimedItemDetails(InventorySlot inventorySlot, int slotIndex)
	{
		if( m_Dialog != null )
		{
			// Unclaimed details skip the comparison and button refresh that ShowItemDetails does,
			// because no inventory actions apply to them.
			m_Dialog.m_details.UpdateUnclaimedDetails(inventorySlot, slotIndex);
		}
	}
}
