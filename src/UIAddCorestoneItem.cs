/*
 * Shows the icon, name and description of the item in one inventory slot, chosen by
 * m_InventorySlot and m_SlotIndex, and redraws it on each inventory change of the local player
 * while the component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIAddCorestoneItem : MonoBehaviour
{
    public InventorySlot m_InventorySlot;
    public int m_SlotIndex = 0;

    public UISplineSprite m_Icon = null;
    public UISplineSprite m_IconBackground = null;
    public Text m_ItemDescription = null;
    public Text m_ItemName = null;
    public Sprite m_FallBackSprite = null;

    public Toggle m_ToggleObject;

    private PlayerBase m_Player;

    private void OnEnable()
    {
        // The player is cached on enable, so change events are matched against whichever player
        // was current at that moment.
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

        InventoryItem index = m_Player.GetInventoryItem(m_InventorySlot, m_SlotIndex);
        // An empty slot leaves the previous icon and texts in place.
        if (index != null && !index.IsEmpty)
        {
            Item lItem = index.Item(GameCoreClient.UserInventoryClient);
            m_Icon.sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(lItem.icon);
            m_IconBackground.sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(lItem.iconBackground);
            // If the icon fails to load, both icon and background use the fallback sprite, even
            // when the background loaded.
            if (m_Icon.sprite == null)
            {
                m_Icon.sprite = m_FallBackSprite;
                m_IconBackground.sprite = m_FallBackSprite;

            }
            // The name text is optional; the description text is assumed to be assigned.
            if(m_ItemName!= null)
            {
                m_ItemName.text = lItem.name;
            }
            m_Icon.gameObject.SetActive(true);
            m_IconBackground.gameObject.SetActive(true);
            m_ItemDescription.text = UITextHelpers.GetItemDescription(lItem);
        }
    }
}
