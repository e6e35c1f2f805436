using UnityEngine;
using UnityEngine.UI;

public class UIInventorySlot : MonoBehaviour
{
    public enum ArrowType
    {
        None = 0,
        MuchBetter = 1,
        Better = 2
    };

    public InventorySlot		m_InventorySlot;			// Which inventory slot (hero, belt, bag)
    public int					m_SlotIndex;				// Which slot index we are in the inventory (specifically here, the bag inventory)
	public Image				m_Icon;						// Item Icon
	public Image				m_IconBackground;			// Item Icon background
    public Text					m_Quantity;					// Used when we have more than 1 of something (like potions)
    public Sprite				m_FallBackSprite;			// Fallback if we fail to load the icon/background
    public Toggle				m_ToggleObject;				// The toggle component that this uiiventory slot uses
    public GameObject[]			m_Arrows;                   // Arrow images that show whether this item is stonger/weaker than the current equipped one
    public PlayerBase			m_Player;					// Which player we show in the inventory
    public string				m_ToggleGroupObjectName = "Hero Container"; // The name of which toggle group we use

	/// <summary>
	/// Packs both arrows into one bitmask passed to UIHelpers.ShowObjects: bits 1 and 2 hold the
	/// item arrow (much better, better), bits 4 and 8 the core stone arrow. Much better item with
	/// better core stone gives 1 | 8 = 9. ArrowType.None sets no bit, so that arrow stays hidden.
	/// </summary>
	public void SetArrows(ArrowType itemarrow, ArrowType corestonearrow)
    {
        // Starts at zero so that if both arguments are None, no arrow object is selected.
        int bitmask = 0;
        // Set the item bit
        if (itemarrow == ArrowType.MuchBetter)
        {
            bitmask = 1;
        }
        else if (itemarrow == ArrowType.Better)
        {
            bitmask = 2;
        }

		// Set the core stone bit
        if (corestonearrow == ArrowType.MuchBetter)
        {
            bitmask |= 4;
        }
        else if (corestonearrow == ArrowType.Better)
        {
            bitmask |= 8;    
        }      

        UIHelpers.ShowObjects(m_Arrows, bitmask);
    }

    // Make sure to add the double click callback - where we equip the item
    public void Start()
    {
        UIHelpers.AddDoubleClickComponent(this.gameObject, DoubleClickCallback);    
    }

    private void OnEnable()
	{
        // Get the player base that this inventoryslot represents.
		m_Player = PlayerBase.Player;

        // Only bag slots take their index from their place in the hierarchy. Every other slot
        // keeps the m_SlotIndex set on the component, so reordering bag children changes which
        // item each slot shows.
        if (m_InventorySlot == InventorySlot.Bag)
        {
            // Find the sibling index of this gameobject - this will give us the index in the inventory of what
            // we're showing
            m_SlotIndex = this.gameObject.transform.GetSiblingIndex();
        }

        // The inventory spawns before the toggle group does.  Have to find in the scene.
        ToggleGroup toggleGroup = GameObject.Find(m_ToggleGroupObjectName).gameObject.GetComponent<ToggleGroup>();
        if (m_ToggleObject != null)
        {
            m_ToggleObject.group = toggleGroup;
            // Listeners added here are never removed in OnDisable, so each disable and enable
            // cycle adds one more onToggle listener to the same toggle.
            m_ToggleObject.onValueChanged.AddListener(onToggle);
        }

		// Update the contents of this inventory slot
		UpdateInventorySlot();
		// Listen out for an inventory change event.  This is used for on death, on respawn - forcing an inventory refresh
		GameEventManager.OnInventoryChanged.AddListener(OnInventoryChanged);
		
	}

	// Make sure to remove the listener before we disable this gameobject - reacting to the event after we're gone is bad times.
	public void OnDisable()
	{
		GameEventManager.OnInventoryChanged.RemoveListener(OnInventoryChanged);
	}
	
    // On inventory changed, we want to update the contents of the slot.  The character base passed in keeps track of which
    // player was changed, since it can now be any player.  This function will still be called for a character base that 
    // we're not participating in however, so check.
	public void OnInventoryChanged(CharacterBase _CharacterBase)
	{
		// The event fires for any character, so slots ignore changes that belong to another
		// character.
		if (m_Player == _CharacterBase)
		{
			UpdateInventorySlot();
		}
	}

    // Updates the contents of this inventory slot based on the current player base and the item index we
    // are
    public void UpdateInventorySlot()
    {
		// m_Player must be set first, which OnEnable does, otherwise this call throws on a null
		// player.
		InventoryItem inventoryItem = m_Player.GetInventoryItem(m_InventorySlot, m_SlotIndex);
		if (inventoryItem != null)
		{
			if (!inventoryItem.IsEmpty)
			{
				Item item = inventoryItem.Item(GameCoreClient.UserInventoryClient);

				// Load the item icon used for the item
				m_Icon.sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(item.icon);
				m_IconBackground.sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(item.iconBackground);
                // fallback
                if (m_Icon.sprite == null)
                {
                    m_Icon.sprite = m_FallBackSprite;
                    m_IconBackground.sprite = m_FallBackSprite;
                }

				// enable the image
				m_Icon.gameObject.SetActive(true);
                m_IconBackground.gameObject.SetActive(true);

                // Counts of 0 or 1 hide the quantity label, so single items show no number.
                if (inventoryItem.m_Count > 1)
                {
                    // set the image to the quantity
                    m_Quantity.text = inventoryItem.m_Count.ToString();
                    m_Quantity.gameObject.SetActive(true);
                }
                else
                {
                    // turn off the quantity
                    m_Quantity.gameObject.SetActive(false);
                }
				
				// Turn the toggle on
				m_ToggleObject.interactable = true;
			}
			else // empty
            {
                // Disable the icon
                m_IconBackground.gameObject.SetActive(false);
                m_Icon.gameObject.SetActive(false);
                m_Quantity.gameObject.SetActive(false);

                // reset the ui
                if (m_ToggleObject.isOn)
                {
                    m_ToggleObject.group.SetAllTogglesOff();
                    m_ToggleObject.isOn = false;
                }
				// Turn off the toggle
				m_ToggleObject.interactable = false;
            }

			// When this slot is the current selection, setting it again makes UIInventory re-read
			// the changed contents. Unclaimed slots use a separate selection from hero, belt and
			// bag slots.
			if (m_InventorySlot != InventorySlot.Unclaimed)
			{
				// If the changed item was equipped - update UIInventory to find the new equipped item that was changed
				if (UIInventory.GetCurrentItem() == this)
				{
					UIInventory.SetCurrentItem(this);
				}
			}
			else // We changed an unclaimed item
			{
				if (UIInventory.GetCurrentUnclaimedItem() == this)
				{
					UIInventory.SetCurrentUnclaimedItem(this);
				}
			}
            
		}
		else // This shouldn't happen
		{
            // Disable the icon
            m_IconBackground.gameObject.SetActive(false);
            m_Icon.gameObject.SetActive(false);
            m_Quantity.gameObject.SetActive(false);

			// reset the ui
            if (m_ToggleObject.isOn)
            {
                m_ToggleObject.group.SetAllTogglesOff();
                m_ToggleObject.isOn = false;
            }
			// Turn off the toggle
			m_ToggleObject.interactable = false;
			// Update current unclaimed item
			if (UIInventory.GetCurrentUnclaimedItem() == this)
			{
				// With no inventory item behind the slot, the unclaimed selection is dropped
				// instead of refreshed.
				UIInventory.SetCurrentUnclaimedItem(null);
			}
		}
    }

	public void onToggle(bool bToggle)
	{
		// Deselection events are ignored here. Selection changes only when another slot turns on.
		if (bToggle)
		{
			if (m_InventorySlot != InventorySlot.Unclaimed)
			{
				UIInventory.SetCurrentItem(this);
			}
			else
			{
				UIInventory.SetCurrentUnclaimedItem(this);
			}
		}
	}

    private void DoubleClickCallback(GameObject obj)
    {
        // Unclaimed items can't be equipped by double click.
        if (m_InventorySlot != InventorySlot.Unclaimed)
        {
            UIInventory.ItemDoubleClicked(this);
        }
    }
}
