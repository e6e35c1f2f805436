/*
 * Fills an inventory details panel for one slot: item name, description and icons, a stat list,
 * the equipped corestone, a weapon element icon and a damage/defence/recovery comparison.
 * UpdateDetails handles a new selection: if the slot holds a different item than the one last
 * drawn, it resets the Item/Corestone toggles, then calls _UpdateDetails. The toggle listeners
 * call _UpdateDetails too, to redraw the same slot in another view. The flags m_bItemonly and
 * m_bCorestoneonly are shared state read by both the stat list and the comparison breakdown.
 * Separate entry points fill the currency and unclaimed-item panels, each swapping a help text
 * with its details.
 */
using Framework;
using UnityEngine;
using UnityEngine.UI;


public class UIUpdateInventoryItemDetails : MonoBehaviour
{
	public Color m_statPositiveCol;
	public Color m_statNegativeCol;
	public Color m_statNeutralCol;
	public GameObject m_DamageDefenseRecoveryRoot;
	public Text[] m_DamageDefenseRecoveryText;
	public Text m_ItemName;
	public Text m_ItemDescription;
	public Image m_ItemImage;
	public Image m_ItemBackgroundImage;
	public Image m_CorestoneImage;
	public Image m_CorestoneBackgroundImage;
	public Text m_CorestoneName;
	public Text m_CorestoneDescription;

	public GameObject m_InventoryHelpText;
	public GameObject[] m_HelpTextInventoryItems;

	public GameObject m_CraftingHelpText;
	public GameObject m_CraftingDetailsContainer;

	public Image m_CurrencyImage;
	public Image m_CurrencyBackgroundImage;
	public Text m_CurrencyNameText;
	public Text m_CurrencyDescriptionText;
	public Text m_CurrenctAmountText;

	public GameObject m_UnclaimedHelpText;
	public GameObject m_UnclaimedDetailsContainer;
	public GameObject m_UnclaimedButtonsContainer;
	public Image m_UnclaimedImage;
	public Image m_UnclaimedBackgroundImage;
	public Text m_UnclaimedNameText;
	public Text m_UnclaimedDescriptionText;
	public Button m_ClaimItemButton;

	public UIStatView m_StatView;
	public Image m_WeaponElementImage;

	public ToggleGroup m_SelectionToggleGroup;
	public Toggle m_ItemToggle;
	public Toggle m_CorestoneToggle;

    public Sprite m_FallBackSprite;

    /// <summary>
    /// Set in OnEnable; the update methods dereference it, so they need the panel to have been
    /// enabled first.
    /// </summary>
    PlayerBase m_Player;
    InventorySlot m_InventorySlot = InventorySlot.Bag;
    /// <summary>
    /// -1 means nothing has been selected yet, so OnEnable skips the redraw. Otherwise the toggle
    /// handlers redraw this stored slot.
    /// </summary>
    int m_SlotIndex = -1;
    /// <summary>
    /// The item last drawn; UpdateDetails compares the slot's current item with it to decide
    /// whether to reset the toggles. UpdateUnclaimedDetails also overwrites it.
    /// </summary>
    InventoryItem m_InventoryItem;
	/// <summary>
	/// At most one of the two flags is true at a time; both false means the combined view.
	/// </summary>
	bool m_bItemonly = false;
	bool m_bCorestoneonly = false;

    /// <summary>
    /// Re-reads the player each time the panel is enabled and clears the stat view, then redraws
    /// the remembered slot so the previous selection reappears.
    /// </summary>
    private void OnEnable()
    {
        m_Player = PlayerBase.Player;
       
        m_StatView.ClearStats();     

        if (m_SlotIndex != -1)
            UpdateDetails(m_InventorySlot, m_SlotIndex);
    }
	
	// Set up Toggle Menu Item change Listeners
	void Start()
	{
		// Every change of either toggle, on or off, ends in a full redraw through its handler.
		m_ItemToggle.onValueChanged.AddListener(delegate{OnToggleItem(m_ItemToggle.isOn);});	// Item is ON
		m_CorestoneToggle.onValueChanged.AddListener(delegate{OnToggleCorestone(m_CorestoneToggle.isOn);});// Corestone is ON
	}
	
	// If we're going from Core to Item, we don't want to change the active state, 
	// therefore we don't look at the actions only on state that's chosen.
	void OnToggleItem(bool toggle)
	{
		// Switching either toggle off clears both flags. When the group moves the selection
		// between the two toggles, the final view is set by whichever handler runs last, and the
		// panel may redraw twice.
		if(toggle == true)
		{
			m_bItemonly = true;
			m_bCorestoneonly = false;
		}
		else
		{
			m_bItemonly = false;
			m_bCorestoneonly = false;
		}
		
		// Force Refresh
		_UpdateDetails(m_InventorySlot, m_SlotIndex);
	}
	
	void OnToggleCorestone(bool toggle)
	{
		if(toggle == true)
		{
			m_bItemonly = false;
			m_bCorestoneonly = true;
		}
		else
		{
			m_bItemonly = false;
			m_bCorestoneonly = false;
		}
		
		// Force Refresh
		_UpdateDetails(m_InventorySlot, m_SlotIndex);		
	}

	/// <summary>
	/// The slot is stored before the toggles are reset. Any redraws triggered by switching them off
	/// therefore already target the new slot. Selecting the same item again keeps the chosen view.
	/// </summary>
	public void UpdateDetails(InventorySlot inventorySlot, int slotIndex)
    {
        m_InventorySlot = inventorySlot;
        m_SlotIndex = slotIndex;

		InventoryItem newItem = m_Player.GetInventoryItem(inventorySlot, slotIndex);
		if(newItem != m_InventoryItem)
		{
			m_SelectionToggleGroup.SetAllTogglesOff();
            m_ItemToggle.isOn = false;
            m_CorestoneToggle.isOn = false;
            m_bItemonly = false;
            m_bCorestoneonly = false;
        }

		_UpdateDetails(inventorySlot, slotIndex);
    }
	
	/// <summary>
	/// Redraws the whole panel from the current flags. An empty or null slot only switches to the
	/// help text; the previous item's fields are not cleared.
	/// </summary>
	public void _UpdateDetails(InventorySlot inventorySlot, int slotIndex)
	{
        m_InventorySlot = inventorySlot;
        m_SlotIndex = slotIndex;

        m_InventoryItem = m_Player.GetInventoryItem(inventorySlot, slotIndex);   

        if (m_InventoryItem != null && !m_InventoryItem.IsEmpty)
        {	
			StatsArray stats = null;
			
			// A corestone-only view with no corestone equipped falls through to the item stat
			// list, with m_bItemonly false, so it shows the combined stats.
			if(m_bCorestoneonly && m_InventoryItem.IsCoreStoneEquipped())
            {	
				stats = GameCore.ItemManager.GenerateCorestoneStatList(m_InventoryItem.m_EquippedCorestoneID, PlayerBase.Player.CharacterLevel());
            }
            else
            {
                stats = GameCore.ItemManager.GenerateItemStatList(m_InventoryItem, m_bItemonly);
            }

            m_StatView.PopulateStats(stats);

            DisplayHelpTextInventory(false);

            Item item = m_InventoryItem.Item(GameCoreClient.UserInventoryClient);
            // A positive id looks the name up in the text database. An id of 0 or below shows the
            // raw item name instead.
            if (item.id > 0)
                m_ItemName.text = GameCoreClient.TextDatabase.Text(item.playerFacingName);
            else
                m_ItemName.text = item.name;

			m_ItemDescription.text = UITextHelpers.GetItemDescription(item);
            m_ItemImage.sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(item.icon);
            m_ItemBackgroundImage.sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(item.iconBackground);

            // Only the icon is tested. If it failed to load, both the icon and the background get
            // the fallback, even when the background itself loaded.
            if (m_ItemImage.sprite == null)
            {
                m_ItemImage.sprite = m_FallBackSprite;
                m_ItemBackgroundImage.sprite = m_FallBackSprite;
            }

			// Corestone
			if(m_InventoryItem.m_EquippedCorestoneID == 0)
			{
				m_CorestoneToggle.interactable = false;
				m_CorestoneName.text = "No Lightstone Equipped";
				m_CorestoneDescription.text = string.Empty;
				m_CorestoneImage.gameObject.SetActive(false);
				m_CorestoneBackgroundImage.gameObject.SetActive(false);
			}
			else
			{
				m_CorestoneToggle.interactable = true;
				// The cast yields null for any other item type under this ID, and the corestone
				// details are then left as they were.
				CorestoneItem corestoneItem = GameCoreClient.UserInventoryClient.GetItem(m_InventoryItem.m_EquippedCorestoneID) as CorestoneItem; 
				if (corestoneItem != null)
				{
					m_CorestoneName.text = corestoneItem.name;
					m_CorestoneDescription.text = string.Format("Rarity: {0}", corestoneItem.m_Rarity);
					m_CorestoneImage.sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(corestoneItem.icon);
					m_CorestoneBackgroundImage.sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(corestoneItem.iconBackground);
					
					if (m_CorestoneImage.sprite == null)
		            {
		                m_CorestoneImage.sprite = m_FallBackSprite;
		                m_CorestoneBackgroundImage.sprite = m_FallBackSprite;
		            }
					
					m_CorestoneImage.gameObject.SetActive(true);
					m_CorestoneBackgroundImage.gameObject.SetActive(true);
				}
			}

			// Toggle Item/Corestone Visibility, Will Be Empty, but not Reset on First Click.
			if(m_InventoryItem.Item(GameCoreClient.UserInventoryClient).IsCorestoneEquippable)
				m_CorestoneImage.gameObject.transform.parent.parent.gameObject.SetActive(true);
			else
				m_CorestoneImage.gameObject.transform.parent.parent.gameObject.SetActive(false);

			m_ItemImage.gameObject.SetActive(true);
			m_ItemBackgroundImage.gameObject.SetActive(true);
			// Weapon Element
            bool bEnableElement = false;
			// Only weapons shown from the bag or the right hand get an element icon. An equipped
			// corestone whose element is not None overrides the weapon's own element.
			if ((inventorySlot == InventorySlot.Bag || inventorySlot == InventorySlot.RightHand) 
				&& !m_InventoryItem.IsEmpty 
				&& item.IsWeapon())
			{
				WeaponItem weaponItem = item as WeaponItem;
				// Get element for weapon
                Element element = weaponItem.m_Element;

                if (m_InventoryItem.m_EquippedCorestoneID != 0)
                {
                    CorestoneItem corestoneItem =  GameCoreClient.UserInventoryClient.GetItem(m_InventoryItem.m_EquippedCorestoneID) as CorestoneItem; 
                    if (corestoneItem != null && corestoneItem.m_Element != Element.None)
                        element = corestoneItem.m_Element;
                }

                m_WeaponElementImage.sprite = UIHelpers.GetElementIcon(element);
                bEnableElement = true;
			}

            // Hidden in every other case, so an earlier weapon's icon does not stay on screen.
            UIHelpers.ShowGameObject(m_WeaponElementImage.gameObject, bEnableElement);

			// Runs last because it reads the slot stored at the start of this method.
			ShowDamageDefenseRecoveryDetails();
        }
        else
		{
			DisplayHelpTextInventory(true);		
		}
	}
	
	/// <summary>
	/// The help text and the listed detail objects are always shown in opposite states. The
	/// comparison block is only hidden here; ShowDamageDefenseRecoveryDetails decides when to show
	/// it.
	/// </summary>
	public void DisplayHelpTextInventory(bool display)
	{
		m_InventoryHelpText.SetActive(display);
		for (int i = 0; i < m_HelpTextInventoryItems.Length; i++) 
		{
				m_HelpTextInventoryItems[i].gameObject.SetActive(!display);
		}

		if (display) {
			UIHelpers.ShowGameObject (m_DamageDefenseRecoveryRoot, false);
		}
	}

    /// <summary>
    /// The comparison block appears only for bag slots holding armour, a trinket or a corestone; it
    /// is hidden for every other slot. The numbers come from the stat comparison already stored on
    /// the bag item, looked up by the same slot index.
    /// </summary>
    public void ShowDamageDefenseRecoveryDetails()
    {
        bool showDDR = false;

        InventorySlot inventorySlot = m_InventorySlot;
        int slotIndex = m_SlotIndex;
        if (inventorySlot == InventorySlot.Bag)
        {
            InventoryItem inventoryItem = PlayerBase.Player.GetInventoryItem(inventorySlot, slotIndex);
            if (!inventoryItem.IsEmpty)
            {
                Item currentItem = inventoryItem.Item(GameCoreClient.UserInventoryClient);
                if (currentItem.IsArmour() || currentItem.IsTrinket() || currentItem.IsCorestone())
                {
                    showDDR = true;
                }
            }
        }

        if (showDDR)
        {
            SyncableInventoryItem invItem = PlayerBase.Player.GetCharacterInventory().BagItems()[slotIndex];

            // Stat Breakdown
            int itemUpgradeIndex = invItem.m_StatComparison.m_ItemUpgradeIndex;
            int bestCorestoneUpgradeIndex = invItem.m_StatComparison.m_BestCorestoneUpgradeIndex;

            // -1 in both indices means no upgrade exists, so all three values show a dash in the
            // neutral colour.
            if (itemUpgradeIndex != -1 || bestCorestoneUpgradeIndex != -1)
            {
                int profileIndex = 0;
                int dmg = 0;
                int def = 0;
                int rec = 0;

                // An item upgrade takes precedence over a corestone upgrade. The profile picks an
                // entry of m_DDRStats: 2 for the combined view, 0 for item-only, 1 for
                // corestone-only. For example, with the Corestone toggle on, entry 1 is read.
                if (itemUpgradeIndex != -1)
                {
                    // We can upgrade with this item so show it's DDR breakdown and compare
                    profileIndex = 2;
                    if (m_bItemonly)
                        profileIndex = 0;
                    else if (m_bCorestoneonly)
                        profileIndex = 1;

                    dmg = invItem.m_StatComparison.m_StatComparisons[itemUpgradeIndex].m_DDRStats[profileIndex].m_Damage.RoundProperlyToInt();
                    def = invItem.m_StatComparison.m_StatComparisons[itemUpgradeIndex].m_DDRStats[profileIndex].m_Defence.RoundProperlyToInt();
                    rec = invItem.m_StatComparison.m_StatComparisons[itemUpgradeIndex].m_DDRStats[profileIndex].m_Recovery.RoundProperlyToInt();
                }
                else if (bestCorestoneUpgradeIndex != -1)
                {
                    // We can upgrade with CoreStone so show DDR breakdown and compare
                    dmg = invItem.m_StatComparison.m_StatComparisons[bestCorestoneUpgradeIndex].m_DDRStats[1].m_Damage.RoundProperlyToInt();
                    def = invItem.m_StatComparison.m_StatComparisons[bestCorestoneUpgradeIndex].m_DDRStats[1].m_Defence.RoundProperlyToInt();
                    rec = invItem.m_StatComparison.m_StatComparisons[bestCorestoneUpgradeIndex].m_DDRStats[1].m_Recovery.RoundProperlyToInt();
                }

                SetDDRStat(0, dmg);
                SetDDRStat(1, def);
                SetDDRStat(2, rec);
            }
            else
            {
                m_DamageDefenseRecoveryText[0].text = "-";
                m_DamageDefenseRecoveryText[0].color = m_statNeutralCol;

                m_DamageDefenseRecoveryText[1].text = "-";
                m_DamageDefenseRecoveryText[1].color = m_statNeutralCol;

                m_DamageDefenseRecoveryText[2].text = "-";
                m_DamageDefenseRecoveryText[2].color = m_statNeutralCol;
            }
        }

        UIHelpers.ShowGameObject(m_DamageDefenseRecoveryRoot, showDDR);
    }

    /// <summary>
    /// The format adds a plus sign to positive values and writes zero as "0": 12 gives "+12%", -3
    /// gives "-3%", 0 gives "0%". The colour follows the sign, with neutral for zero.
    /// </summary>
    public void SetDDRStat(int index, int value)
    {
        string changedString = string.Format("{0}%", value.ToString("+#;-#;0"));

        m_DamageDefenseRecoveryText[index].text = changedString;
        if (value == 0)
        {
            m_DamageDefenseRecoveryText[index].color = m_statNeutralCol;
        }
        else
        {
            m_DamageDefenseRecoveryText[index].color = value < 0 ? m_statNegativeCol : m_statPositiveCol;
        }
    }

	/// <summary>
	/// A CurrencyID of -1, a missing PlayerInventoryClient, or an id that is not a CurrencyItem
	/// leaves the help text showing instead of details.
	/// </summary>
	public void ShowCurrencyDetails(int CurrencyID)
	{
        bool displayHelpText = true;

		if (GameCoreClient.PlayerInventoryClient != null && CurrencyID != -1)	
		{
			CurrencyItem currencyItem = GameCore.ItemDatabase.GetItem(CurrencyID) as CurrencyItem;
			int currencyAmount = GameCoreClient.UserInventoryClient.GetCurrencyAmount(CurrencyID);

			if (currencyItem != null)
			{
				m_CurrencyImage.sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(currencyItem.icon);
				m_CurrencyBackgroundImage.sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(currencyItem.iconBackground);
				m_CurrencyNameText.text = GameCoreClient.TextDatabase.Text(currencyItem.playerFacingName);
				m_CurrencyDescriptionText.text = GameCoreClient.TextDatabase.Text(currencyItem.description);
				m_CurrenctAmountText.text = currencyAmount.ToString();
                displayHelpText = false;
			}
			
		}

        DisplayHelpTextCurrencies(displayHelpText);
    }

    public void DisplayHelpTextCurrencies(bool display)
    {
        m_CraftingHelpText.SetActive(display);
        m_CraftingDetailsContainer.SetActive(!display);
    }

	/// <summary>
	/// Unlike UpdateDetails, this stores no slot, but it does replace m_InventoryItem. A following
	/// UpdateDetails call therefore compares against the unclaimed item.
	/// </summary>
	public void UpdateUnclaimedDetails(InventorySlot inventorySlot, int slotIndex)
	{
		bool showHelpText = true;
		m_InventoryItem = m_Player.GetInventoryItem(inventorySlot, slotIndex);

		if (m_InventoryItem != null && !m_InventoryItem.IsEmpty)
		{
            Item item = m_InventoryItem.Item(GameCoreClient.UserInventoryClient);
            if (item != null)
            {
                showHelpText = false;
                m_UnclaimedImage.sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(item.icon);
                m_UnclaimedBackgroundImage.sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(item.iconBackground);
                m_UnclaimedNameText.text = GameCoreClient.TextDatabase.Text(item.playerFacingName);
                m_UnclaimedDescriptionText.text = UITextHelpers.GetItemDescription(item);

                // Claiming needs a free bag slot unless the item is a currency. A currency can
                // still be claimed with a full bag.
                bool enableClaimButton = GameCoreClient.UserInventoryClient.GetNumFreeBagSlots() > 0 || (item.IsCurrency() == true);
                UIHelpers.EnableButton(m_ClaimItemButton, enableClaimButton);
            }
		}
	
		DisplayHelpTextUnclaimedItem(showHelpText);
	}

	/// <summary>
	/// The help text is shown in the opposite state to both the details container and the buttons
	/// container.
	/// </summary>
	public void DisplayHelpTextUnclaimedItem (bool display)
	{
		m_UnclaimedHelpText.SetActive(display);
		m_UnclaimedDetailsContainer.SetActive(!display);
		m_UnclaimedButtonsContainer.SetActive(!display);
	}
}
