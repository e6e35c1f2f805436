/*
 * Drives a slot-machine style daily reward screen through the Mode state machine. SpendToken hands
 * a token to the bandit wheel and, if accepted, enters Spinning. FinishSpin moves to Nudgetime, or
 * claims right away when called for a nudge. ClaimItem closes the doors in two timed steps, and
 * DoorsClosedCallback clears the wheel and returns to TokenSelect. SetMode and RefreshButtons
 * decide which of m_buttons (spin, claim, nudge up, nudge down) are shown and enabled. Nudges are
 * sent to the inventory client first, and the wheel moves only on success. With no affordable
 * token, a coroutine shows a countdown until one arrives.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIDailyRewards : MonoBehaviour
{
	public enum Mode
	{
		None,
		TokenSelect,
		Spinning,
		Nudgetime,
		Claimtime,
		ClaimingItem,
	}
	
	/// <summary>
	/// Public, but changes go through SetMode so that button visibility and enable states follow
	/// the mode.
	/// </summary>
	public Mode				m_Mode;
	public UIDailyRewardItem[] m_RewardItems;
	public GameObject m_RootDialog;
	public UIBanditWheel	m_banditwheel;
	public UIBanditDoors	m_banditdoors;
	public GameObject		m_BanditClickBlocker;
	public GameObject m_SecondaryCurrencyDivider;
	public UIPlayerCurrency m_SecondaryCurrency;
	public GameObject m_ClaimVFX;
	public GameObject m_ItemRoot;
	public GameObject[] m_Overlays;
	public UIConnectingStandalone     m_ConnectingStandalone;
	public Text                         m_TimerText;
	public Button[]						m_buttons; // 0:spin, 1:claim, 2:nudgeup, 3:nudgedown.
	public UICameraBlender				m_CameraBlender;

	/// <summary>
	/// Stored by UpdateItemDetails; when true the prize goes to the middle row.
	/// </summary>
	bool m_isWinLine = false;
	private int m_koincurrencyID;
	private UserDailyRewardsClient m_userDailyRewardsClient;
	private int m_tokenID1;
	private int m_tokenID2;

	public void OnEnable()
	{
		m_userDailyRewardsClient = GameCoreClient.UserClient.GetComponent<UserDailyRewardsClient>();

		m_koincurrencyID = GameCore.ItemDatabase.GetItemID("Koin");
		ShowSecondaryCurrency(m_koincurrencyID);
		
		m_isWinLine = false;
		UIHelpers.ShowGameObject(m_ClaimVFX, false);
		
		// The first two DailyRewardToken currencies are required; GetTokenID prefers the second.
		m_tokenID1 = UIHelpers.GetCurrencies(CurrencyItem.Type.DailyRewardToken)[0];
		m_tokenID2 = UIHelpers.GetCurrencies(CurrencyItem.Type.DailyRewardToken)[1];

		SetSelectedCurrencyText();
		
		ShowRewardOverlay();
		GameCoreClient.UserInventoryClient.AddCurrencyModifiedCallbacks(OnCurrencyModified);
		
		if (m_CameraBlender != null)
		{
			m_CameraBlender.SnapToCamera(1);
		}
	}

	public void OnDisable()
	{
		m_banditwheel.SetSlotItems(0, null, null);
		var inventory = GameCoreClient.UserInventoryClient;
		if (inventory != null)
		{
			inventory.RemoveCurrencyModifiedCallbacks(OnCurrencyModified);
		}

		StopAllCoroutines();
	}
	
	
	/// <summary>
	/// Calls ClaimDailyReward before returning to the frontend, so leaving during Nudgetime still
	/// sends the claim.
	/// </summary>
	public void ExitScreen()
	{
		var inventory = GameCoreClient.UserInventoryClient;
		if (inventory != null)
		{
			inventory.ClaimDailyReward();
		}
		
		m_ConnectingStandalone.ExitToFrontend();
	}

	public void ShowRewardOverlay()
	{
		int tokencheck = GetTokenID();
		if(tokencheck == -1)
		{
			StartCoroutine(UpdateTimeRemaining());
			// Overlay bits 0 and 1 show the countdown view; bits 0 and 2 (mask 5) show the
			// token-ready view.
			UIHelpers.ShowObjects(m_Overlays, (1 << 0) | (1 << 1));
		}
		else
		{
			UIHelpers.ShowObjects(m_Overlays, (1 << 0) | (1 << 2));
		}

		if (m_CameraBlender != null)
		{
			m_CameraBlender.BlendToCamera(1, 0.5f);
		}
	}

	IEnumerator UpdateTimeRemaining()
	{
		if (m_userDailyRewardsClient != null)
		{
			while (true)
			{
				int time = m_userDailyRewardsClient.TokenEarnTimeRemaining;
				int hours = Mathf.FloorToInt(time/3600.0f);
				int minutes = Mathf.FloorToInt((time/60.0f)%60);
				int seconds = Mathf.FloorToInt(time%60);
				// Example: 59 seconds left reads "Next Reward: 00:00:59". The loop polls every 0.5
				// s and switches to the ready overlay once a token is affordable.
				m_TimerText.text = string.Format("Next Reward: {0:D2}:{1:D2}:{2:D2}", hours, minutes, seconds);
				if (GetTokenID() != -1)
					break;
				yield return new WaitForSeconds(0.5f);
			}
			UIHelpers.ShowObjects(m_Overlays, (1 << 0) | (1 << 2));
		}
	}

	/// <summary>
	/// Only enables spin, and only in TokenSelect; it never disables the button when tokens run
	/// out.
	/// </summary>
	public void OnCurrencyModified()
	{
		if (m_Mode == Mode.TokenSelect)
		{
			if(GetTokenID() != -1)
			{
				UIHelpers.EnableButton(m_buttons[0], true);
			}
		}
	}

	int GetTokenID()
	{
		int tokencheck = -1;
		var inventory = GameCoreClient.UserInventoryClient;
		if (inventory != null)
		{
			if (inventory.CanAfford(m_tokenID1,1))
				tokencheck = m_tokenID1;
			if (inventory.CanAfford(m_tokenID2,1))
				tokencheck = m_tokenID2;
		}
		return tokencheck;
	}

	public void ShowHelpText(bool bShow)
	{
	}

	public void ShowMenuTutorial()
	{
		UITutorialController.ShowMenuTutorial(7);
	}

	public void SpendToken()
	{
		ShowSecondaryCurrency(m_koincurrencyID);

		if (GetTokenID() != -1)
		{
			if (m_CameraBlender != null)
			{
				m_CameraBlender.BlendToCamera(0, 0.5f);
			}

			// The mode changes only if the wheel accepts the spend; otherwise the camera has
			// blended to camera 0 but the mode stays as it was.
			if (m_banditwheel.SpendToken(GetTokenID()))
			{
				SetMode(Mode.Spinning);
			}
		}
	}

	public void NudgeUp()
	{
		GameCoreClient.UserInventoryClient.NudgeRewardsWheelUp(NudgeUpCallback);
	}

	public void NudgeUpCallback(bool bOk)
	{
		if(bOk)
		{
			m_banditwheel.NudgeUp();
		}
	}

	public void NudgeDown()
	{
		GameCoreClient.UserInventoryClient.NudgeRewardsWheelDown(NudgeDownCallback);
	}

	public void NudgeDownCallback(bool bOk)
	{
		if(bOk)
		{
			m_banditwheel.NudgeDown();
		}
	}

	/// <summary>
	/// Starts the close chain: half-closed doors show the claim VFX, then after 1 s the doors close
	/// fully and DoorsClosedCallback resets the wheel. ClaimingItem raises the click blocker during
	/// this time.
	/// </summary>
	public void ClaimItem()
	{
		m_banditdoors.HalfCloseDoors(DoorsHalfClosedCallback);
		m_banditwheel.HighlightWinningItem();
		GameCoreClient.UserInventoryClient.ClaimDailyReward();
		SetMode(Mode.ClaimingItem);
	}

	public void DoorsHalfClosedCallback()
	{
		UIHelpers.ShowGameObject(m_ClaimVFX, true);
		StartCoroutine(ExecuteAfterTime(1.0f));
	}

	IEnumerator ExecuteAfterTime(float time)
	{
		yield return new WaitForSeconds(time);
		m_banditdoors.CloseDoors(DoorsClosedCallback);
	}
	
	public void DoorsClosedCallback()
	{
		m_banditwheel.SetSlotItems(0, null, null);
		SetMode(Mode.TokenSelect);
		ShowRewardOverlay();
	}

	public void SetSelectedCurrencyText()
	{
		ShowSecondaryCurrency(m_koincurrencyID);

		m_banditwheel.SetSlotItems(0, null, null);
		SetMode(Mode.TokenSelect);
	}
	
	public void RefreshButtons()
	{
		bool bNudgetime = false;
		bool bTokentime = false;
		int koinid = GameCore.ItemDatabase.GetItemID("Koin");

		// Nudges need Nudgetime and at least one Koin; spin needs None or TokenSelect plus an
		// affordable token.
		if (m_Mode == Mode.Nudgetime && GameCoreClient.UserInventoryClient.CanAfford(koinid, 1))
		{
			bNudgetime = true;
		}
		
		if(m_Mode == Mode.None || m_Mode == Mode.TokenSelect)
		{
			if(GetTokenID() != -1)
			{
				bTokentime = true;
			}
		}
		
		UIHelpers.EnableButton(m_buttons[0], bTokentime);
        UIHelpers.EnableButton(m_buttons[2], bNudgetime);
		UIHelpers.EnableButton(m_buttons[3], bNudgetime);
		// Claim is enabled only in Nudgetime.
		bool bClaimtime = true;
		if (m_Mode != Mode.Nudgetime)
		{
			bClaimtime = false;
		}
		UIHelpers.EnableButton(m_buttons[1], bClaimtime);
	}

	public void FinishSpin(bool isnudge)
	{
		if (!isnudge)
		{
			SetMode(Mode.Nudgetime);
		}
		else
		{
			ClaimItem();
		}
	}
	
	public void SetMode(Mode mode)
	{
		m_Mode = mode;
		// RefreshButtons runs before the mode block, so any enable set inside the block (claim off
		// in Spinning, on in Nudgetime) overrides it.
		RefreshButtons();

		if (mode == Mode.None)
		{
			UIHelpers.ShowGameObject(m_BanditClickBlocker, true);
			// 0 << 0 is 0, so every button is hidden while waiting for a token.
			int buttonBits = 0 << 0;
			UIHelpers.ShowButtons(m_buttons, buttonBits);
			UpdateItemDetails(null, false, false, false);
		}
		else if (mode == Mode.TokenSelect)
		{
			UIHelpers.ShowGameObject(m_BanditClickBlocker, true);
			int buttonBits = 0 << 0;
			UIHelpers.ShowButtons(m_buttons, buttonBits);
			UpdateItemDetails(null, false, false, false);
		}
		else if (mode == Mode.Spinning)
		{
			UIHelpers.ShowGameObject(m_BanditClickBlocker, true);
			// Mask 14 shows claim and both nudges while hiding spin; claim stays disabled until
			// Nudgetime.
			int buttonBits = (1 << 1) | (1 << 2) | (1 << 3);
			UIHelpers.EnableButton(m_buttons[1], false);
			UIHelpers.ShowButtons(m_buttons, buttonBits);
			UpdateItemDetails(null, false, false, false);
		}
		else if (mode == Mode.Nudgetime)
		{
			UIHelpers.ShowGameObject(m_BanditClickBlocker, false);
			int buttonBits = (1 << 1) | (1 << 2) | (1 << 3);
			UIHelpers.ShowButtons(m_buttons, buttonBits);
			UIHelpers.EnableButton(m_buttons[1], true);
		}
		else if (mode == Mode.Claimtime)
		{
			UIHelpers.ShowGameObject(m_BanditClickBlocker, false);
			int buttonBits = (1 << 1) | (1 << 2) | (1 << 3);
			UIHelpers.ShowButtons(m_buttons, buttonBits);
		}
		else if (mode == Mode.ClaimingItem)
		{
			UIHelpers.ShowGameObject(m_BanditClickBlocker, true);
		}
	}
	
    public void UpdateItemDetails(Item item, bool isWinLine, bool isWinLineTop, bool isWinLineBottom)
    {
		// Defaults to Koin, so a null item or a non-currency prize hides the secondary currency
		// display.
		int currencyID = m_koincurrencyID;
		m_isWinLine = isWinLine;

		RefreshButtons();

		if (item == null)
		{
			UIHelpers.ShowGameObject(m_ItemRoot, false);
			ShowSecondaryCurrency(currencyID);
            return;
        }
		
		if (item.IsCurrency())
		{
			currencyID = item.id;
		}
	
		ShowSecondaryCurrency(currencyID);
		UIHelpers.ShowGameObject(m_ItemRoot, true);
		
		// Precedence runs middle row, then top, then bottom. If all three flags are false, the
		// rows keep what they last showed even though the item root is visible.
		if(m_isWinLine)
		{
			m_RewardItems[0].UpdateItemDetails(null);
			m_RewardItems[1].UpdateItemDetails(item);
			m_RewardItems[2].UpdateItemDetails(null);
		}
		else if(isWinLineTop)
		{
			m_RewardItems[0].UpdateItemDetails(item);
			m_RewardItems[1].UpdateItemDetails(null);
			m_RewardItems[2].UpdateItemDetails(null);
		}
		else if(isWinLineBottom)
		{
			m_RewardItems[0].UpdateItemDetails(null);
			m_RewardItems[1].UpdateItemDetails(null);
			m_RewardItems[2].UpdateItemDetails(item);
		}
	}
	
	public void ShowSecondaryCurrency(int currencyID)
	{
		// Koin is the primary currency, so only other currencies get the divider and the second
		// display.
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
}
