/*
 * Shows one slot of the local player's inventory as an icon, background, name and stack count. It
 * binds to PlayerBase.Player on enable and refreshes on enable and on each inventory-change event
 * raised for that same player. UIShop sets m_SlotIndex when it builds its pool of bag slots.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIShopInventoryItem : MonoBehaviour
{
    public InventorySlot m_InventorySlot = InventorySlot.Bag;
    public int m_SlotIndex = 0;

    public Image m_Icon = null;
    public Image m_IconBackground = null;
    public Text m_Quantity = null;
    public Text m_ItemName = null;
    public Sprite m_FallBackSprite = null;

    public Toggle m_ToggleObject = null;    
    public PlayerBase m_Player = null;      

    void OnEnable()
    {
        // The player is bound before the first refresh, and UpdateInventorySlot returns early
        // while it or its inventory is null.
        m_Player = PlayerBase.Player;
        UpdateInventorySlot();
        GameEventManager.OnInventoryChanged.AddListener(OnInventoryChanged);
    }

    public void OnDisable()
    {
        GameEventManager.OnInventoryChanged.RemoveListener(OnInventoryChanged);
    }

    public void OnInventoryChanged(CharacterBase _CharacterBase)
    {
        // Inventory changes of other characters are ignored.
        if (m_Player == _CharacterBase)
        {
            UpdateInventorySlot();
        }
    }

    public void UpdateInventorySlot()
    {
        if (m_Player == null || m_Player.GetCharacterInventory() == null)
        {
            return;
        }

        InventoryItem _Item = m_Player.GetInventoryItem(m_InventorySlot, m_SlotIndex);
        // A null slot leaves the previous display unchanged, whereas an empty slot hides the icons
        // and shows "Empty".
        if (_Item != null)
        {
            if (!_Item.IsEmpty)
            {
                Item item = _Item.Item(GameCoreClient.UserInventoryClient);
                m_Icon.sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(item.icon);
                m_IconBackground.sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(item.iconBackground);

                // When the icon fails to load, both the icon and its background use the fallback
                // sprite, even if the background loaded.
                if (m_Icon.sprite == null)
                {
                    m_Icon.sprite = m_FallBackSprite;
                    m_IconBackground.sprite = m_FallBackSprite;
                }
                if (m_ItemName != null)
                {
                    m_ItemName.text = item.name;
                }

                m_Icon.gameObject.SetActive(true);
                m_IconBackground.gameObject.SetActive(true);

                // The quantity text appears only for stacks of 2 or more.
                if (_Item.m_Count > 1)
                {
                    m_Quantity.text = _Item.m_Count.ToString();
                    m_Quantity.gameObject.SetActive(true);
                }
                else
                {
                    m_Quantity.gameObject.SetActive(false);
                }
            }
            else
            {
                m_Icon.gameObject.SetActive(false);
                m_IconBackground.gameObject.SetActive(false);
                if (m_ItemName != null)
                {
                    m_ItemName.text = "Empty";
                }
                m_Quantity.gameObject.SetActive(false);
            }
        }
    }
}
