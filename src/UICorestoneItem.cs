/*
 * Shows the icon and icon background for inventory item m_ItemID, reloading them from the asset
 * database each time the object is enabled.
 */
using UnityEngine;

using UnityEngine.UI;

using Newtonsoft.Json.Linq;

public class UICorestoneItem : MonoBehaviour
{
	public int 				m_ItemID;
	public Image			m_Icon;
	public Image            m_IconBackground;
	public Sprite			m_FallBackSprite;
	public Toggle			m_ToggleObject;

	void OnEnable()
	{
		UpdateInventorySlot();
	}

	public void OnDisable()
	{
		
	}

	//----------------------------------------------------------
	public void UpdateInventorySlot()
	{
		// An ID of 0 skips the refresh, leaving the sprites and their active state unchanged.
		if (m_ItemID == 0)
		{
			return;
		}

		Item item = GameCoreClient.UserInventoryClient.GetItem(m_ItemID);
		m_Icon.sprite           = GameCoreClient.GameAssetDatabase.Load<Sprite>(item.icon);
		m_IconBackground.sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(item.iconBackground);

		// Only the main icon is checked. When it fails to load, both images get the fallback
		// sprite, even if the background loaded.
		if(m_Icon.sprite == null)
		{
			m_Icon.sprite = m_FallBackSprite;
			m_IconBackground.sprite = m_FallBackSprite;
		}

		m_Icon.gameObject.SetActive(true);
		m_IconBackground.gameObject.SetActive(true);
	}
}
