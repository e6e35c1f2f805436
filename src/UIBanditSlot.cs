/*
 * Draws one slot of a bandit wheel. SetItemIndex loads the item id and quantity that the wheel
 * holds at an index, and UpdateFill drives either a door fill or an alpha fade on the icon.
 * Clicking a slot whose toggle is on asks the wheel to show that slot's details.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class UIBanditSlot : MonoBehaviour
{
    [HideInInspector]
    public int m_ItemIndex;
    public Sprite m_FallbackSprite;

    public Text m_Text;
	public Image m_Icon;
	public Image m_IconBackground;
    public Image m_DoorImage;

	public UISplineSprite m_Icon2;
	public UISplineSprite m_IconBackground2;
	public UISplineSprite m_DoorImage2;

    public UIBanditWheel m_wheel;
    public Toggle m_toggle;

    public bool isWinLineTop;
    public bool isWinLine;
    public bool isWinLineBottom;

    public void SetItemIndex(UIBanditWheel wheel, int index)
    {
        if (GameCoreClient.UserInventoryClient == null)
        {
            return;
        }
        m_ItemIndex = index;
        // An id of 0, or one the inventory client can't resolve, shows fallback sprites and no
        // text.
        Item item = null;
        int lItemID = wheel.GetItem(index);
        int quantity = (int)wheel.GetQuantity(index);
        if (lItemID != 0)
        {
            item = GameCoreClient.UserInventoryClient.GetItem(lItemID);
        }
        if (item == null)
        {
            m_Text.text = String.Empty;

			// Both icon sets, Image and UISplineSprite, are optional and are filled only when
			// assigned.
			if (m_Icon != null) {
				m_Icon.sprite = m_FallbackSprite;
			}
			if (m_IconBackground) {
				m_IconBackground.sprite = m_FallbackSprite;
			}


			if (m_Icon2 != null) {
				m_Icon2.sprite = m_FallbackSprite;
			}
			if (m_IconBackground2) {
				m_IconBackground2.sprite = m_FallbackSprite;
			}
        }
        else
        {
            m_Text.text = String.Empty;
            // Quantity appears only above 1, so a single item shows no number.
            if (quantity > 1)
            {
                m_Text.text = quantity.ToString();
            }

			if (m_Icon != null) {
				m_Icon.sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(item.icon);
			}
			if (m_IconBackground != null) {
				m_IconBackground.sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(item.iconBackground);
			}


			if (m_Icon2 != null) {
				m_Icon2.sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(item.icon);
			}
			if (m_IconBackground2 != null) {
				m_IconBackground2.sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(item.iconBackground);
			}
        }
    }

    public void OnBanditSlotClicked()
    {
        bool bToggle = m_toggle.isOn;//We control the toggles by script, not ui

        if (bToggle)
        {
            m_wheel.UpdateItemDetails(this);
        }
    }

	public void UpdateFill( float t)
	{


		// For doors
		if (m_DoorImage != null) {
			m_DoorImage.fillAmount = t;
		} else // For the icon fade effect while spinning
        {
			// Alpha is 1 - t, clamped; for example, t of 0.25 gives alpha 0.75 on the icon, the
			// background and the text.
			t = Mathf.Clamp01(1.0f - t);
			if (m_Icon2 != null) {
				Color c = m_Icon2.color;
				c.a = t;
				m_Icon2.color = c;
			}
			if (m_IconBackground2 != null) {
				Color c = m_IconBackground2.color;
				c.a = t;
				m_IconBackground2.color = c;

			}


			if (m_Text != null) {
				Color c = m_Text.color;
				c.a = t;
				m_Text.color = c;
			}

			// Any fade below full alpha deselects this slot and turns off the whole toggle group.
			if (t < 1f && m_toggle.isOn) {
				m_toggle.isOn = false;
				m_toggle.group.SetAllTogglesOff ();
			}
        }
	}
}
