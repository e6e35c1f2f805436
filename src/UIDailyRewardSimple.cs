/*
 * Runs a single-chest daily reward screen. With a daily reward token affordable, a chest spawns;
 * clicking it spends one token through SpinRewardsWheel. The callback's loot index fills the
 * winning item panel, opens the chest and starts a timed coroutine that calls ClaimDailyReward and
 * despawns the chest. Without a token, a countdown and progress ticks are polled every half second
 * until one becomes affordable, and then the chest spawns. ChestIndex selects which of two chests
 * and animators is used, by token type. m_SecondaryCurrencyID carries a won currency from the spin
 * callback into the coroutine.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIDailyRewardSimple : MonoBehaviour
{
	public GameObject m_SecondaryCurrencyDivider;
	public UIPlayerCurrency m_SecondaryCurrency;

	public GameObject[] m_RewardProgressTicks;

	public GameObject		m_WinningItem;
	public UISplineSprite	m_WinningItemBackground;
	public UISplineSprite	m_WinningItemImage;
	public UIValueText		m_WinningItemQuantity;
	public Text				m_WinningItemName;
	public Text				m_WinningItemDescription;

	public GameObject[]	m_ChestObjects;
	public Animator[]	m_ChestAnimator;
	public GameObject   m_RewardOverlay;
	public GameObject   m_ContinueButton;

	private int m_koincurrencyID;
	private UserDailyRewardsClient m_userDailyRewardsClient;
	private int m_tokenID1;
	private int m_tokenID2;
	private int ChestIndex;
	/// <summary>
	/// Tick masks indexed by TokensAwarded % 5. Index 1 gives 0x01 (one tick), 2 gives 0x03 and 4
	/// gives 0x0F. Index 0 gives 0x1F, which is five ticks, so every fifth token shows the full
	/// row.
	/// </summary>
	private static int[] tickflags = {0x1f, 0x01, 0x03, 0x07, 0x0F};


	public Text                         m_TimerText;
	public GameObject                   m_ChestButton;
    public GameObject                   m_ChestVFXRoot;


	public GameObject[]					m_Overlays;

	[SFX] public int SpendTokenSFX;
	[SFX] public int RewardSFX;

	/// <summary>
	/// Raised by the token-awarded callback and consumed once by UpdateTimeRemaining, which then
	/// redraws the ticks.
	/// </summary>
	private bool tokenawarded = false;
	private int m_SecondaryCurrencyID;

	public void Start()
	{
		GameCoreClient.AudioManager.PlayMusic("Title Music", 1, 0.5f, false, false);
	}

	public void OnTokenAwarded(int val)
	{
		tokenawarded = true;
	}

	public void OnEnable()
	{
		m_userDailyRewardsClient = GameCoreClient.UserClient.GetComponent<UserDailyRewardsClient>();
		if (m_userDailyRewardsClient != null)
		{
			m_userDailyRewardsClient.AddTokenAwardedCallback(OnTokenAwarded);
		}

		m_koincurrencyID = GameCore.ItemDatabase.GetItemID("Koin");
		ShowSecondaryCurrency(m_koincurrencyID);

		// Takes the first two DailyRewardToken currencies, so at least two must exist; token 2
		// backs the second chest.
		m_tokenID1 = UIHelpers.GetCurrencies(CurrencyItem.Type.DailyRewardToken)[0];
		m_tokenID2 = UIHelpers.GetCurrencies(CurrencyItem.Type.DailyRewardToken)[1];

		SetSelectedCurrencyText();

		ShowRewardOverlay();
		GameCoreClient.UserInventoryClient.AddCurrencyModifiedCallbacks(OnCurrencyModified);
	}

	public void OnDisable()
	{
		if (m_userDailyRewardsClient != null)
		{
			m_userDailyRewardsClient.RemoveTokenAwardedCallback(OnTokenAwarded);
		}

		var inventory = GameCoreClient.UserInventoryClient;
		if (inventory != null)
		{
			inventory.RemoveCurrencyModifiedCallbacks(OnCurrencyModified);
		}

		StopAllCoroutines();
	}

	public void SetSelectedCurrencyText()
	{
		ShowSecondaryCurrency(m_koincurrencyID);
	}

	public void SpendToken()
	{
		ShowSecondaryCurrency(m_koincurrencyID);

		// GetTokenID already requires an affordable token, so the sound plays only when a spend is
		// possible.
		int tokenid = GetTokenID();
		if (tokenid != -1)
		{
			GameCoreClient.AudioManager.PlaySFX2D(SpendTokenSFX);
			if (GameCoreClient.UserInventoryClient.CanAfford(tokenid, 1))
			{
				GameCoreClient.UserInventoryClient.SpinRewardsWheel(tokenid, SpinCallback);
			}
		}
	}

	public void SpinCallback(int lootindex)
	{
		// Reset to Koin first, so a non-currency prize or an empty result leaves the secondary
		// display hidden in DoClaiming.
		m_SecondaryCurrencyID = m_koincurrencyID;
		
		// A negative loot index skips the panel, the chest and the claim.
		if (lootindex >= 0)
		{
			// Cleared up front so that a prize with zero quantity shows 0 instead of the previous
			// win's count.
			m_WinningItemQuantity.Val = 0;
			var table = GameCoreClient.UserInventoryClient.RewardsLootTable();
			var quantities = GameCoreClient.UserInventoryClient.RewardsLootQuantities();
			Item item = null;
			int itemid = table[lootindex];
			int quantity = quantities[lootindex];
			
			// An item ID of 0 means no lookup, and the panel text and sprites are not rewritten.
			if (itemid != 0)
			{
				item = GameCoreClient.UserInventoryClient.GetItem(itemid);
			}
			if (item != null)
			{
				if (item.IsCurrency())
				{
					m_SecondaryCurrencyID = item.id;
				}

				m_WinningItemName.text = GameCoreClient.TextDatabase.Text(item.playerFacingName);
				m_WinningItemDescription.text = UITextHelpers.GetItemDescription(item);
				m_WinningItemBackground.sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(item.iconBackground);
				m_WinningItemImage.sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(item.icon);
				
				if (quantity > 0)
				{
					m_WinningItemQuantity.Val = quantity;
				}
			}

			OpenChest();
			StartCoroutine(DoClaiming());
		}
	}

	/// <summary>
	/// Timeline: the continue button hides, then 1.4 s later the reward sound, overlay and won
	/// currency appear. After 0.6 s the claim is sent. After 0.7 s more the display returns to Koin
	/// and the chest despawns. After 1.3 s the continue button shows again, 4.0 s in total. If the
	/// rewards client or inventory is missing, the sequence stops after the overlay.
	/// </summary>
	IEnumerator DoClaiming()
	{
		UIHelpers.ShowGameObject(m_ContinueButton, false);
		yield return new WaitForSeconds(1.4f);
		GameCoreClient.AudioManager.PlaySFX2D(RewardSFX);
		UIHelpers.ShowGameObject(m_RewardOverlay, true);
		ShowSecondaryCurrency(m_SecondaryCurrencyID);
		yield return new WaitForSeconds(0.6f);

		if (m_userDailyRewardsClient != null)
		{
			var inventory = GameCoreClient.UserInventoryClient;
			if (inventory != null)
			{
				inventory.ClaimDailyReward();
				yield return new WaitForSeconds(0.7f);
				ShowSecondaryCurrency(m_koincurrencyID);
				m_ChestAnimator[ChestIndex].Play("Despawn");
				yield return new WaitForSeconds(1.3f);
				UIHelpers.ShowGameObject(m_ContinueButton, true);
			}
		}
	}

	public void OnContinuePressed()
	{
		ShowRewardOverlay();
	}


	public void OpenChest()
	{
		m_ChestAnimator[ChestIndex].Play("Open");
	}

	public void ShowSecondaryCurrency(int currencyID)
	{
		if(currencyID == m_koincurrencyID)
		{
			UIHelpers.ShowGameObject(m_SecondaryCurrencyDivider, false);
			UIHelpers.ShowGameObject(m_SecondaryCurrency.gameObject, false);
			return;
		}

		m_SecondaryCurrency.SetCurrency(currencyID);
		
		UIHelpers.ShowGameObject(m_SecondaryCurrencyDivider, true);
		UIHelpers.ShowGameObject(m_SecondaryCurrency.gameObject, true);
	}

	/// <summary>
	/// Checks token 1 and then token 2, so token 2 wins when both are affordable; -1 means neither
	/// is. For example, holding both returns m_tokenID2.
	/// </summary>
	int GetTokenID()
	{
		int tokenid = -1;
		var inventory = GameCoreClient.UserInventoryClient;
		if (inventory != null)
		{
			if (inventory.CanAfford(m_tokenID1,1))
				tokenid = m_tokenID1;
			if (inventory.CanAfford(m_tokenID2,1))
				tokenid = m_tokenID2;
		}
		return tokenid;
	}


	public void ShowRewardOverlay()
	{
		UIHelpers.ShowGameObject(m_RewardOverlay, false);

		int tokencheck = GetTokenID();
		if (tokencheck == -1)
		{
			StartCoroutine(UpdateTimeRemaining());
			// Same tick mask as the countdown uses, drawn immediately so the row is correct before
			// the first poll.
			UIHelpers.ShowObjects(m_RewardProgressTicks, tickflags[m_userDailyRewardsClient.TokensAwarded % 5]);
			// Overlay bits 0 and 1 (mask 3) show the waiting view.
			UIHelpers.ShowObjects(m_Overlays, (1 << 0) | (1 << 1));
		}
		else
		{
			// 0 << 1 is 0, which hides every overlay before the chest spawns.
			UIHelpers.ShowObjects(m_Overlays, 0 << 1);
			OnGoClicked();
		}
	}

	IEnumerator UpdateTimeRemaining()
	{
		if (m_userDailyRewardsClient != null)
		{
			while (true)
			{
				if (m_userDailyRewardsClient != null)
				{
					int time = m_userDailyRewardsClient.TokenEarnTimeRemaining;
					// Example: 3725 seconds gives 1 hour, floor(62.08 % 60) = 2 minutes and 5
					// seconds, so the text reads 01:02:05.
					int hours = Mathf.FloorToInt(time/3600.0f);
					int minutes = Mathf.FloorToInt((time/60.0f)%60);
					int seconds = Mathf.FloorToInt(time%60);
					m_TimerText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", hours, minutes, seconds);
					if(tokenawarded)
					{
						tokenawarded = false;
						UIHelpers.ShowObjects(m_RewardProgressTicks, tickflags[m_userDailyRewardsClient.TokensAwarded % 5]);
					}
				}

				// The loop exits once a token is affordable, then hides the overlays and spawns
				// the chest, the same path as when a token is already held.
				if (GetTokenID() != -1)
					break;

				yield return new WaitForSeconds(0.5f);
			}
			UIHelpers.ShowObjects(m_Overlays, 0 << 1);
			OnGoClicked();
		}
	}

	public void OnCurrencyModified()
	{
	}
	
	public void OnGoClicked()
	{
		EnableChestObject();
		m_ChestAnimator[ChestIndex].Play("Spawn");
		// Invoke looks the method up by string, so renaming EnableChestButton breaks this without
		// a compile error. The button appears 1 s after the spawn animation starts.
		Invoke("EnableChestButton", 1.0f);
	}

	public void EnableChestButton()
	{
		UIHelpers.ShowGameObject(m_ChestButton, true);
	}
	
	public void HideChestButton()
	{
		UIHelpers.ShowGameObject(m_ChestButton, false);
	}

	public void OnChestClicked()
	{
		HideChestButton();
		SpendToken();
	}

	public void DEBUG_SkipDay()
	{
	}

	void EnableChestObject()
	{
		int index = 0;
		// Chest 1 only when the spendable token is token 2; token 1 and -1 both give chest 0.
		int tokenid = GetTokenID();
		if (tokenid == m_tokenID2)
			index = 1;
		SetChestIndex(index);
	}
	void SetChestIndex(int index)
	{
		// The clamp keeps the index on the two chests, and 1 << index shows only that one.
		index = Mathf.Clamp(index,0,1);
		ChestIndex = index;
		UIHelpers.ShowObjects(m_ChestObjects, 1 << index);
	}
}
