/*
 * Fills the shop's detail panel for the selected item: icon, name, buy or sell price, currency
 * icon, description and, for some item types, a stat list. It keeps the last icon, name key, price
 * and currency it applied and rewrites a field only when its value differs. A null item resets
 * that record and shows the help text in place of the details, closing the stats foldout.
 * PopulateItemWithStats and PopulateItemNoStats both end in PopulateItem and differ only in the
 * stats part.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIShopSelectedItem : MonoBehaviour
{
    public UISplineSprite m_Icon = null;
    public UISplineSprite m_IconBackground = null;
    public Text m_ItemName = null;
    public Text m_ItemPrice = null;
    public Text m_ItemDescription = null;
    public Image m_CurrencyImage = null;
    public GameObject m_ObjectDetails = null;
    public GameObject m_HelpText = null;

    public UIStatView m_statview = null;
    public Toggle m_statstoggle = null;
    public UIGeneralFoldOut m_foldout = null;

    private Sprite m_currenticon = null;
    /// <summary>
    /// -1 means nothing has been shown, so the first real item always writes its name and price.
    /// </summary>
    private int m_currentname = -1;
    private int m_currentprice = -1;
    private int m_currentcurrency = -1;

    void Awake()
    {
        m_currentname = -1;
        m_currentprice = -1;
        m_currentprice = -1;
        m_currenticon = null;
    }

    public void PopulateItemWithStats(InventoryItem invitem, Item item, bool bSell)
    {
        bool bItemHasStats = false;
        // invitem is read before any null check, so it must not be null. Stats appear only for
        // Armour, Trinket and Corestone items.
        if (!invitem.IsEmpty && (item != null))
        {
            if (item.type == ItemType.Armour || item.type == ItemType.Trinket || item.type == ItemType.Corestone)
            {
                bItemHasStats = true;
            }
        }

        if (bItemHasStats)
        {
            StatsArray statarray = null;
            statarray = GameCore.ItemManager.GenerateItemStatList(invitem, false);
            m_statview.PopulateStats(statarray);
            ShowToggle(true);
        }
        else
        {
            m_statview.PopulateStats(null);
            CloseStats();
            ShowToggle(false);
        }
        PopulateItem(item, bSell);
    }

    public void PopulateItemNoStats(Item item, bool bSell)
    {
        PopulateItem(item, bSell);
        m_statview.PopulateStats(null);
        CloseStats();
        ShowToggle(false);
    }

    /// <summary>
    /// bSell picks salePrice over costPrice. The currency is the item named "Gold" unless
    /// customCurrency is nonzero.
    /// </summary>
    public void PopulateItem(Item item, bool bSell)
    {
        if (item != null)
        {
            ShowHelpText(false);
            Sprite icon = GameCoreClient.GameAssetDatabase.Load<Sprite>(item.icon);
            Sprite iconbg = GameCoreClient.GameAssetDatabase.Load<Sprite>(item.iconBackground);

            int textID = item.playerFacingName;
            int displayPrice = item.costPrice;
            if (bSell)
            {
                displayPrice = item.salePrice;
            }

            int currencyID = GameCore.ItemDatabase.GetItemID("Gold");
            if (item.customCurrency != 0)
            {
                currencyID = item.customCurrency;
            }

            if (m_currenticon != icon)
            {
                m_currenticon = icon;
                m_Icon.sprite = icon;
            }

            // The background is compared against the sprite already on the component rather than a
            // stored value.
            if (m_IconBackground.sprite != iconbg)
            {
                m_IconBackground.sprite = iconbg;
            }

            // For a negative id, item.name is shown and the id becomes the name key, so changing
            // between two such items still updates the name.
            if (item.id < 0)
            {
                textID = item.id;
            }

            if (m_currentname != textID)
            {
                m_currentname = textID;
                if (item.id < 0)
                {
                    m_ItemName.text = item.name;
                }
                else
                {
                    m_ItemName.text = GameCoreClient.TextDatabase.Text(textID);
                }
            }

            if (m_currentprice != displayPrice)
            {
                m_currentprice = displayPrice;
                m_ItemPrice.text = displayPrice.ToString();
            }

            // The currency icon is optional, and its cached id changes only when an image is
            // present to update.
            if (m_currentcurrency != currencyID && m_CurrencyImage != null)
            {
                m_currentcurrency = currencyID;
                CurrencyItem currencyitem = (GameCore.ItemDatabase.GetItem(currencyID)) as CurrencyItem;
                m_CurrencyImage.sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(currencyitem.GetHudIcon());
            }

            if (m_ItemDescription != null)
            {
                m_ItemDescription.text = UITextHelpers.GetItemDescription(item);
            }
        }
        else
        {
            ShowNullItem();
        }
    }

    private void ShowNullItem()
    {
        // Clearing the stored values makes the next non-null item rewrite every field.
        m_currenticon = null;
        m_currentname = -1;
        m_currentprice = -1;
        m_currentcurrency = -1;

        ShowHelpText(true);
    }

    private void ShowHelpText(bool bShow)
    {
        UIHelpers.ShowGameObject(m_HelpText, bShow);
        UIHelpers.ShowGameObject(m_ObjectDetails, !bShow);
        // Showing help text also force-closes the foldout, whereas CloseStats only switches the
        // toggle off.
        if (bShow)
        {
            ForceCloseStats();
        }
    }

    private void ForceCloseStats()
    {
        if (m_statstoggle.isOn)
        {
            m_statstoggle.isOn = false;
        }
        m_foldout._ForceClosed();
    }

    private void CloseStats()
    {
        if (m_statstoggle.isOn)
        {
            m_statstoggle.isOn = false;
        }
    }

    private void ShowToggle(bool bShow)
    {
        UIHelpers.ShowGameObject(m_statstoggle.gameObject, bShow);
    }
}
