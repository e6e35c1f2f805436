/*
 * Fills one vendor row in the shop with an item's icon, name, price, currency icon and optional
 * description. It keeps the last values it applied and rewrites a field only when the new value
 * differs, so repeat calls for the same item change nothing. A null item leaves the row exactly as
 * it was.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIShopVendorItem : MonoBehaviour
{
    public UISplineSprite m_Icon = null;
    public UISplineSprite m_IconBackground = null;
    public Text m_ItemName = null;
    public Text m_ItemPrice = null;
    public Text m_ItemDescription = null;
    public Image m_CurrencyImage = null;

    private Sprite m_currenticon = null;
    private int m_currentname = -1;
    private int m_currentprice = -1;
    private int m_currentcurrency = -1;

    void Awake()
    {
        m_currentname = -1;
        m_currentprice = -1;
        m_currentcurrency = -1;
        m_currenticon = null;
    }

    public void PopulateItem(Item item, bool bSell)
    {
        if (item != null)
        {
            Sprite icon = GameCoreClient.GameAssetDatabase.Load<Sprite>(item.icon);
            Sprite iconbg = GameCoreClient.GameAssetDatabase.Load<Sprite>(item.iconBackground);

            int textID = item.playerFacingName;
            // bSell selects salePrice. UIShop passes false, so vendor rows show costPrice.
            int displayPrice = item.costPrice;
            if (bSell)
            {
                displayPrice = item.salePrice;
            }

            // Prices are shown in the item named "Gold" unless the item has a nonzero
            // customCurrency.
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

            if (m_IconBackground.sprite != iconbg)
            {
                m_IconBackground.sprite = iconbg;
            }

            // Negative-id items show item.name, and the id itself is used as the name key so that
            // it can change between such items.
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

            // The currency id is remembered only when the optional image exists, so a row without
            // one never loads currency icons.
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
    }
}
