/*
 * Displays one currency's icon, background and owned amount. When the amount is zero or less, the
 * icons turn black and white and the quantity is hidden; all three elements are hidden when the ID
 * does not resolve to a CurrencyItem. On enable the toggle joins the group given earlier through
 * SetToggleGroup. Turning the toggle on then goes either to the dungeon dialog, for dungeon
 * tokens, or to the inventory's current-currency selection. While the slot is enabled, every
 * inventory currency change redraws it.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICurrencySlot : MonoBehaviour
{
	[Item]
	public int m_CurrencyID = 0;
	public Image m_Icon;
	public Image m_IconBackground;
	public Text  m_Quantity;
	public Sprite m_FallBackSprite;
	public Toggle m_ToggleObject;
	/// <summary>
	/// Must be supplied through SetToggleGroup before OnEnable runs, since only OnEnable copies it
	/// onto the toggle.
	/// </summary>
	private ToggleGroup m_ToggleGroup;
	
	private void OnEnable()
	{
		if (m_ToggleObject != null)
		{
			m_ToggleObject.group = m_ToggleGroup;
			// The handler choice depends on the item database type at enable time; an ID that is
			// not a CurrencyItem gets the ordinary onToggle handler.
			bool bDungeonToken = false;
			CurrencyItem currency = GameCore.ItemDatabase.GetItem(m_CurrencyID) as CurrencyItem;
			if(currency != null && currency.currencytype == CurrencyItem.Type.DungeonToken)
			{
				bDungeonToken = true;
			}

			if (bDungeonToken)
			{
				m_ToggleObject.onValueChanged.AddListener(onToggleDungeonToken);
			}
			else
			{
				m_ToggleObject.onValueChanged.AddListener(onToggle);
			}
		}
		UpdateCurrencySlot();
		GameCoreClient.UserInventoryClient.AddCurrencyModifiedCallbacks(OnCurrencyChanged);
	}
	
	public void OnDisable()
	{
		if(GameCoreClient.UserInventoryClient != null)
		{
			GameCoreClient.UserInventoryClient.RemoveCurrencyModifiedCallbacks(OnCurrencyChanged);
		}
	}


	public void SetToggleGroup(ToggleGroup toggleGroup)
	{
		m_ToggleGroup = toggleGroup;
	}
	
	public void OnCurrencyChanged() { UpdateCurrencySlot(); }
	public void UpdateCurrencySlot()
	{
		// Returns without touching any element when no player or inventory client exists, so the
		// slot keeps its previous look.
		if (PlayerBase.Player == null || GameCoreClient.UserInventoryClient == null)
			return;
		
		CurrencyItem ci = GameCore.ItemDatabase.GetItem(m_CurrencyID) as CurrencyItem;
		
		if (ci != null)
		{
			m_Icon.sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(ci.icon);
			m_Icon.gameObject.SetActive(true);
			m_IconBackground.sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(ci.iconBackground);
			m_IconBackground.gameObject.SetActive(true);

			int nCurrencyAmount = GameCoreClient.UserInventoryClient.GetCurrencyAmount(m_CurrencyID);
			// A positive amount shows the number; zero or a negative amount shows no count at all.
			if (nCurrencyAmount > 0)
			{
				UIHelpers.SetUIElementBlackAndWhite(m_Icon, false);
				UIHelpers.SetUIElementBlackAndWhite(m_IconBackground, false);
				m_Quantity.text = nCurrencyAmount.ToString();
				m_Quantity.gameObject.SetActive(true);
			}
			else
			{
				UIHelpers.SetUIElementBlackAndWhite(m_Icon, true);
				UIHelpers.SetUIElementBlackAndWhite(m_IconBackground, true);
				m_Quantity.gameObject.SetActive(false);
			}
		}
		else
		{
			m_Icon.gameObject.SetActive(false);
			m_IconBackground.gameObject.SetActive(false);
			m_Quantity.gameObject.SetActive(false);
		}
		
		// If this is displayed as current slot, refresh that too.
		if(UIInventory.GetCurrentCurrency() == this)
			UIInventory.SetCurrentCurrency(this);
	}
	
	/// <summary>
	/// Bound in OnEnable only for currencies that are not dungeon tokens; the turn-off event is
	/// ignored.
	/// </summary>
	public void onToggle(bool bToggle)
	{
		if (bToggle)
		{
			UIInventory.SetCurrentCurrency(this);
		}
	}

	/// <summary>
	/// Bound instead of onToggle when the currency type is DungeonToken, passing the ID rather than
	/// this slot.
	/// </summary>
	public void onToggleDungeonToken(bool bToggle)
	{
		if (bToggle)
		{
			UIDungeonDialog.SetSelectedDungeonToken(m_CurrencyID);
		}
	}
}
