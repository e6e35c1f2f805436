using System.Linq;

using UnityEngine;
using UnityEngine.UI;

public class UIShop : MonoBehaviour
{
    /// <summary>
    /// Fixed vendor pool size; any shop items past this count are never shown or buyable.
    /// </summary>
    private const int MaxShopItems = 64;
    static private UIShop m_Dialog = null;

    public GameObject m_DialogCanvas = null;                // Root gameobject of the Shop.
    public GameObject m_playerContentRoot = null;           // Player inventory item root gameobject.
    public GameObject m_vendorContentRoot = null;           // Vendor item root gameobject.
    public GameObject m_vendorItemPrefab = null;            // Vendor item prefab.
    public GameObject m_inventoryItemPrefab = null;         // Player inventory item prefab.
    public Slider m_QuantitySlider = null;                  // Quantity slider

    public GameObject m_QuantitySliderRoot = null;          // For showing/hiding the quantity slider.
    public Text m_QuantityText = null;                      // Text above slider displaying current slider value.

    public ToggleGroup m_togglegroup = null;                // The toggle group for the current list. (Only one can be selected.)
    public Button m_BuyButton = null;                       // Buy Button
    public Button m_SellButton = null;                      // Sell Button
    public UIShopSelectedItem m_SelectedItem = null;
    public UIPlayerCurrency m_DisplayedCurrency = null;

    private int m_selectedBuyItem = -1;                     // The currently selected purchase item. 
    private int m_selectedSellItem = -1;                    // The currently selected sell item. 

    // Array of UI objects that we re-use for the display of the vendor's items.
    private GameObject[] m_vendorObjects;

    // Array of UI objects that we re-use for the display of the player's inventory items.
    private GameObject[] m_playerinventoryObjects;

    // List of items the Shop may purchase.
    private int[] m_itemIDs;

    void Start()
    {
        m_Dialog = this;

        // Create Player and Vendor items.
        CreateRewardsPool();
        CreatePlayerInventoryItems();
    }

    public void OnEnable()
    {
        // Setup gameobjects so they are disabled and contain valid values the next time we open this page.
        UIHelpers.ShowGameObject(m_QuantitySliderRoot, false);
        m_QuantityText.text = "1";
    }

    // Cleanup
    void OnDestroy()
    {
        m_Dialog = null;
    }

    /// <summary>
    /// Show or hide Dialog.
    /// </summary>
    /// <param name="bFlag"></param>
    public void _Show(bool bFlag)
    {
        UIHelpers.ShowGameObject(m_DialogCanvas, bFlag);
        UIHelpers.EnableButton(m_BuyButton, false);
        UIHelpers.EnableButton(m_SellButton, false);
    }

    public void CloseDialog()
    {
        UIHelpers.ShowGameObject(m_DialogCanvas, false);
        GameCoreClient.PauseGame(false);
    }

    /// <summary>
    /// If the user clicks the Tutorial button, call our global tutorial function with the correct ID for this dialog.
    /// </summary>
    /// 
    public void ShowMenuTutorial()
    {
        UITutorialController.ShowMenuTutorial(MenuTutorial.Shop);
    }

    /// <summary>
    /// Method attached to Buy Requisition button. If an item is selected to buy, it tell the playerstate to initiate the sequence.
    /// </summary>
    public void DoTransactionBuy()
    {
        if (m_selectedBuyItem != -1)
        {
            int selecteditemid = m_itemIDs[m_selectedBuyItem];
            int quantity = 1;
            Item item = GameCoreClient.UserInventoryClient.GetItem(selecteditemid);
            if (item != null)
            {
                bool buy = false;
                if (item.IsCurrency())
                {
                    buy = true;
                }
                else if (GameCoreClient.UserInventoryClient.GetNumFreeBagSlots() > 0)
                {
                    buy = true;
                }

                if (!buy)
                {
                    string title = GameCoreClient.TextDatabase.Text("PopupTitleWarning");
                    string message = GameCoreClient.TextDatabase.Text("InventoryFullWarning");
                    UIPopupDialog.ShowDialog(title, message, UIPopupDialog.DialogMode.Ok, null);
                    return;
                }
            }
            // When the item is not found locally the purchase is still sent without the bag check.
            PlayerBase.Player.GetPlayerState().PurchaseItem(selecteditemid, quantity);
        }
    }

    /// <summary>
    /// Method attached to Sell Requisition button. If an item is selected to sell, tell the playerstate to initiate the sequence.
    /// </summary>
    public void DoTransactionSell()
    {
        if (m_selectedSellItem != -1)
        {
            int selecteditemid = 0;
            // The sell index is the bag slot; an empty slot or unknown item is sent with item id
            // 0.
            InventoryItem invitem = PlayerBase.Player.GetInventoryItem(InventorySlot.Bag, m_selectedSellItem);
            if (invitem != null && invitem.Item(GameCoreClient.UserInventoryClient) != null)
            {
                selecteditemid = invitem.Item(GameCoreClient.UserInventoryClient).id;
            }
            PlayerBase.Player.GetPlayerState().SellItem(m_selectedSellItem, selecteditemid, 1);
        }
    }

    /// <summary>
    /// Clean the UI so that no items can be sold or bought.
    /// </summary>
    public void InitShopWindow()
    {
        m_togglegroup.SetAllTogglesOff();
        // The ScrollRect is looked for two levels above the vendor content root; a normalized
        // position of one scrolls the list to its top.
        ScrollRect scroll = m_vendorContentRoot.transform.parent.parent.GetComponent<ScrollRect>();
        if (scroll != null)
        {
            scroll.normalizedPosition = Vector2.one;
        }

        // NO item
        m_SelectedItem.PopulateItemNoStats(null, false);
        SetDisplayedCurrency(null);
        UIHelpers.EnableButton(m_BuyButton, false);
        UIHelpers.EnableButton(m_SellButton, false);
    }

    public void SetDisplayedCurrency(Item item)
    {
        int currencytype = 0;
        if (item != null)
        {
            currencytype = item.customCurrency;
        }

        if (currencytype == 0)
        {
            m_DisplayedCurrency.Show(false);
            return;
        }

        m_DisplayedCurrency.SetCurrency(currencytype);
        m_DisplayedCurrency.Show(true);
    }

    /// <summary>
    /// Fills in the GameObjects that will display the vendor's items.
    /// </summary>
    /// <param name="items"></param>
    public void SetShopItems(int[] items)
    {
        // store all the IDs of the shop items so that we can request them to purchase
        m_itemIDs = items;

        // Entries past MaxShopItems are kept in m_itemIDs but get no display object.
        int clampCount = Mathf.Clamp(items.Length, 0, MaxShopItems);

        for (int i = 0; i < clampCount; i++)
        {
            UIHelpers.ShowGameObject(m_vendorObjects[i], true);
            Item item = GameCoreClient.UserInventoryClient.GetItem(items[i]);
            PopulateVendorItem(i, item);
        }

        // Pool objects not needed by this vendor are hidden so items from a previous shop do not
        // linger.
        for (int i = clampCount; i < MaxShopItems; i++)
        {
            UIHelpers.ShowGameObject(m_vendorObjects[i], false);
        }

        InitShopWindow();
    }

    /// <summary>
    /// Create the player's inventory pool that we reuse.
    /// </summary>
    private void CreatePlayerInventoryItems()
    {
        // The bag display pool holds 60 slots, each slot index matching the bag index it shows.
        m_playerinventoryObjects = new GameObject[60];

        for (int i = 0; i < 60; i++)
        {
            GameObject go = Object.Instantiate(m_inventoryItemPrefab);
            go.transform.SetParent(m_playerContentRoot.transform);

            go.transform.localScale = Vector3.one;

            go.name = "PlayerItem" + i;

            // set up toggle
            Toggle tog = go.GetComponent<Toggle>();
            UIShopInventoryItem iitem = go.GetComponent<UIShopInventoryItem>();
            iitem.m_SlotIndex = i;
            // Vendor and bag toggles share one group, so selecting a bag item clears any vendor
            // selection and the reverse.
            tog.onValueChanged.AddListener(onToggleSell);
            tog.group = m_togglegroup;
            go.SetActive(true);

            m_playerinventoryObjects[i] = go;
        }
    }

    /// <summary>
    /// Create a pool of GameObjcts that we reuse to display the Vendor's items that he sells.
    /// </summary>
    private void CreateRewardsPool()
    {
        m_vendorObjects = new GameObject[MaxShopItems];

        for (int i = 0; i < MaxShopItems; i++)
        {
            GameObject go = Object.Instantiate(m_vendorItemPrefab);
            go.transform.SetParent(m_vendorContentRoot.transform);

            go.transform.localScale = Vector3.one;

            go.name = "VendorItem" + i;

            // set up toggle
            Toggle tog = go.GetComponent<Toggle>();
            tog.onValueChanged.AddListener(onToggleBuy);
            tog.group = m_togglegroup;
            go.SetActive(false);

            m_vendorObjects[i] = go;
        }
    }

    /// <summary>
    /// Refreshes the information on a particular Vendor Item that we are displaying.
    /// </summary>
    /// <param name="index"></param>
    /// <param name="item"></param>
    private void PopulateVendorItem(int index, Item item)
    {
        m_vendorObjects[index].GetComponent<UIShopVendorItem>().PopulateItem(item, false);
    }

    /// <summary>
    /// Callback that handles when a Vendor Item is selected: remembers it as the item to buy and shows its details.
    /// </summary>
    /// <param name="bToggle"></param>
    public void onToggleBuy(bool bToggle)
    {
        if (bToggle)
        {
            // The group's active toggle is used rather than the sender, since the callback gets
            // only the new state.
            Toggle currentToggle = m_togglegroup.ActiveToggles().FirstOrDefault();
            if (currentToggle != null)
            {
                // The loop has no break, but only one pooled object can match the active toggle.
                for (int i = 0; i < m_vendorObjects.Length; ++i)
                {
                    if (currentToggle.gameObject == m_vendorObjects[i])
                    {
                        m_selectedBuyItem = i;
                        // The index i must be below m_itemIDs.Length; only the shown pool objects
                        // can be selected, and those match the stored ids.
                        Item it = GameCoreClient.UserInventoryClient.GetItem(m_itemIDs[i]);
                        m_SelectedItem.PopulateItemNoStats(it, false);
                        SetDisplayedCurrency(it);
                    }
                }
            }
            UIHelpers.EnableButton(m_BuyButton, true);
            UIHelpers.EnableButton(m_SellButton, false);
        }
    }

    /// <summary>
    /// Callback that handles when a Player Inventory Item is selected: remembers it as the item to sell and shows its details.
    /// </summary>
    /// <param name="bToggle"></param>
    public void onToggleSell(bool bToggle)
    {
        bool canSell = false;
        if (bToggle)
        {
            Toggle currentToggle = m_togglegroup.ActiveToggles().FirstOrDefault();
            if (currentToggle != null)
            {
                for (int i = 0; i < m_playerinventoryObjects.Length; ++i)
                {
                    if (currentToggle.gameObject == m_playerinventoryObjects[i])
                    {
                        m_selectedSellItem = i;
                        int invitemid = 0;
                        InventoryItem invitem = PlayerBase.Player.GetInventoryItem(InventorySlot.Bag, i);
                        if (invitem != null && invitem.Item(GameCoreClient.UserInventoryClient) != null)
                        {
                            invitemid = invitem.Item(GameCoreClient.UserInventoryClient).id;
                        }
                        Item it = GameCoreClient.UserInventoryClient.GetItem(invitemid);
                        m_SelectedItem.PopulateItemWithStats(invitem, it, true);
                        SetDisplayedCurrency(it);
                        if (it != null)
                        {
                            canSell = true;
                        }
                        break;
                    }
                }
            }
            UIHelpers.EnableButton(m_BuyButton, false);
            // Sell is enabled only when the selected slot resolves to an item, so empty bag slots
            // cannot be sold.
            UIHelpers.EnableButton(m_SellButton, canSell);
        }
    }

    /// <summary>
    /// Shows the dialog, fills it with the items from the given loot table and pauses the game.
    /// </summary>
    /// <param name="lootTableID"></param>
    public static void ShowShopDialog(int lootTableID)
    {
        // m_Dialog is set in Start, so the shop must have started once before this can show it.
        if (m_Dialog != null)
        {
            m_Dialog._Show(true);
            m_Dialog.SetShopItems(UIHelpers.CreateItemArrayFromLootTable(lootTableID));
            GameCoreClient.PauseGame(true);
        }
        else
        {
            Debug.LogError("Shop Dialog not found...");
        }
    }
}
