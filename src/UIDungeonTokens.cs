/*
 * Runs a token-spending reward wheel screen and the currency slots that list its tokens.
 * UIDungeonTokens keeps a Mode state machine: choosing a token moves it to TokenSelect, spending
 * one starts Spinning, FinishSpin moves to Nudgetime and then Claimtime, and claiming goes through
 * ClaimingItem and door-closing callbacks back to TokenSelect. Each SetMode call recomputes which
 * buttons are enabled and which click blockers are shown. The game stays paused while the screen
 * is enabled. Each UIDungeonTokenSlot shows one currency's icon and amount and plays a rotation
 * that is staggered by its sibling position.
 */
using Framework;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIDungeonTokenSlot : MonoBehaviour
{
	public Image m_Icon;

	public Image m_IconBackground;

	public Text m_Quantity;

	public Sprite m_FallBackSprite;

	public AnimationCurve rotcurve;

	public float m_rotdelay = 0.5f;

	/// <summary>
	/// Read only in OnEnable, so moving the slot among its siblings while it is enabled does not
	/// change its stagger until it is re-enabled.
	/// </summary>
	private int slotindex;

	private float m_time;

	private void OnEnable()
	{
		slotindex = base.transform.GetSiblingIndex();
	}

	public void OnDisable()
	{
	}

	public void Update()
	{
		m_time += Time.deltaTime;
		DoAnimation();
	}

	/// <summary>
	/// Each slot's animation is delayed by its index times m_rotdelay, and the curve is read over
	/// the clamped range 0..1 as a Y angle in degrees. For example, slot 2 with a delay of 0.5
	/// holds the curve's start value until m_time reaches 1.0, then follows the curve until m_time
	/// reaches 2.0.
	/// </summary>
	public void DoAnimation()
	{
		float time = m_time;
		time -= (float)slotindex * m_rotdelay;
		time = Mathf.Clamp(time, 0f, 1f);
		float y = rotcurve.Evaluate(time);
		Quaternion localRotation = Quaternion.Euler(0f, y, 0f);
		m_Icon.transform.localRotation = localRotation;
		m_IconBackground.transform.localRotation = localRotation;
		m_Quantity.transform.localRotation = localRotation;
	}

	public void UpdateCurrencySlot(int currencyID, int amount)
	{
		// Resetting the clock restarts the staggered rotation each time the slot is refreshed.
		m_time = 0f;
		CurrencyItem currencyItem = null;
		// An ID of 0 is treated as an empty slot and skips the database lookup; an ID whose item
		// is not a CurrencyItem is also shown as empty.
		if (currencyID != 0)
		{
			currencyItem = (GameCore.ItemDatabase.GetItem(currencyID) as CurrencyItem);
		}
		if (currencyItem != null)
		{
			m_Icon.sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(currencyItem.icon);
			m_IconBackground.sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(currencyItem.iconBackground);
			m_Icon.gameObject.SetActive(value: true);
			m_IconBackground.gameObject.SetActive(value: true);
			// A zero or negative amount still shows the icon, but greyed out and without a
			// quantity.
			if (amount > 0)
			{
				UIHelpers.SetUIElementBlackAndWhite(m_Icon, bFlag: false);
				UIHelpers.SetUIElementBlackAndWhite(m_IconBackground, bFlag: false);
				m_Quantity.text = amount.ToString();
				m_Quantity.gameObject.SetActive(value: true);
			}
			else
			{
				UIHelpers.SetUIElementBlackAndWhite(m_Icon, bFlag: true);
				UIHelpers.SetUIElementBlackAndWhite(m_IconBackground, bFlag: true);
				m_Quantity.gameObject.SetActive(value: false);
			}
		}
		else
		{
			m_Icon.gameObject.SetActive(value: false);
			m_IconBackground.gameObject.SetActive(value: false);
			m_Quantity.gameObject.SetActive(value: false);
		}
	}
}
public class UIDungeonTokens : MonoBehaviour
{
	public enum Mode
	{
		None,
		TokenSelect,
		Spinning,
		Nudgetime,
		Claimtime,
		ClaimingItem
	}

	/// <summary>
	/// Every change should go through SetMode so that button states and click blockers stay in step
	/// with the mode.
	/// </summary>
	public Mode m_Mode;

	public GameObject m_RootDialog;

	public Text m_currencytext;

	public Text m_currencydescription;

	public UIBanditWheel m_banditwheel;

	public UIBanditDoors m_banditdoors;

	public GameObject m_TokenClickBlocker;

	public GameObject m_BanditClickBlocker;

	public GameObject m_SecondaryCurrencyDivider;

	public UIPlayerCurrency m_SecondaryCurrency;

	public GameObject m_ClaimVFX;

	public GameObject m_ItemRoot;

	public Text m_ItemName;

	public Text m_ItemDescription;

	public UISplineSprite m_ItemIcon;

	public UISplineSprite m_ItemIconBackground;

	public UIStatView m_statview;

	public Button[] m_buttons;

	public GameObject m_dungeonStatsRoot;

	public GameObject m_dungeonHelpRoot;

	public GameObject m_testdungeonenterexitroot;

	public GameObject m_testbg1;

	public GameObject m_newroot;

	private System.Action m_ExitTokenScreenCallback;

	/// <summary>
	/// Holds -1 when no valid token is chosen; RefreshButtons tests for this before it allows
	/// spending.
	/// </summary>
	private int m_selectedTokenID;

	/// <summary>
	/// Enables the button at index 1 in RefreshButtons. UpdateItemDetails overwrites it, so None,
	/// TokenSelect and Spinning clear it, while Nudgetime and Claimtime keep whatever the last item
	/// update set.
	/// </summary>
	private bool m_isWinLine;

	private int m_koincurrencyID;

	/// <summary>
	/// The Koin ID is cached here because ShowSecondaryCurrency compares against it to decide when
	/// the secondary currency display is hidden.
	/// </summary>
	public void OnEnable()
	{
		GameCoreClient.PauseGame(Pause: true);
		m_koincurrencyID = GameCore.ItemDatabase.GetItemID("Koin");
		ShowSecondaryCurrency(m_koincurrencyID);
		m_isWinLine = false;
		m_selectedTokenID = -1;
		m_currencytext.text = string.Empty;
		m_currencydescription.text = string.Empty;
		UIHelpers.ShowGameObject(m_ClaimVFX, bFlag: false);
		ShowHelpText(bShow: true);
		SetMode(Mode.None);
		UIHelpers.ShowGameObject(m_testdungeonenterexitroot, bFlag: false);
		UIHelpers.ShowGameObject(m_testbg1, bFlag: false);
		UIHelpers.ShowGameObject(m_newroot, bFlag: true);
		UIDebug.HudEnabled = false;
	}

	public void OnDisable()
	{
		UIHelpers.ShowGameObject(m_testbg1, bFlag: true);
		UIHelpers.ShowGameObject(m_newroot, bFlag: false);
		UIDebug.HudEnabled = true;
		GameCoreClient.PauseGame(Pause: false);
	}

	public void ShowHelpText(bool bShow)
	{
		UIHelpers.ShowGameObject(m_dungeonHelpRoot, bShow);
		UIHelpers.ShowGameObject(m_dungeonStatsRoot, !bShow);
	}

	public void ShowDialog(System.Action TokenScreenExitCallback)
	{
		m_ExitTokenScreenCallback = TokenScreenExitCallback;
		Show(bShow: true);
	}

	/// <summary>
	/// Leaving is allowed only before a spin starts; in any later mode a reward is pending, so the
	/// screen stays open and a popup is shown instead.
	/// </summary>
	public void Hide()
	{
		if (m_Mode == Mode.None || m_Mode == Mode.TokenSelect)
		{
			if (m_ExitTokenScreenCallback != null)
			{
				m_ExitTokenScreenCallback();
			}
			Show(bShow: false);
		}
		else
		{
			UIPopupDialog.ShowDialog("Info", "Please claim your reward before exiting...", UIPopupDialog.DialogMode.Ok, null);
		}
	}

	public void ShowMenuTutorial()
	{
		UITutorialController.ShowMenuTutorial(7);
	}

	public void SpendToken()
	{
		ShowSecondaryCurrency(m_koincurrencyID);
		// The free bag slot check comes before the spend, so no token is used when there is no
		// room for the reward.
		if (GameCoreClient.UserInventoryClient.GetNumFreeBagSlots() > 0)
		{
			// The mode changes only when the wheel accepts the spend.
			if (m_banditwheel.SpendToken(m_selectedTokenID))
			{
				SetMode(Mode.Spinning);
			}
		}
		else
		{
			UIPopupDialog.ShowDialog("ERROR!", "No free inventory space for rewards...", UIPopupDialog.DialogMode.Ok, null);
		}
	}

	public void NudgeUp()
	{
		// The wheel moves only after the inventory client reports success through the callback, so
		// a failed nudge leaves the wheel where it was.
		GameCoreClient.UserInventoryClient.NudgeWheelUp(NudgeUpCallback);
	}

	public void NudgeUpCallback(bool bOk)
	{
		if (bOk)
		{
			m_banditwheel.NudgeUp();
		}
	}

	public void NudgeDown()
	{
		GameCoreClient.UserInventoryClient.NudgeWheelDown(NudgeDownCallback);
	}

	public void NudgeDownCallback(bool bOk)
	{
		if (bOk)
		{
			m_banditwheel.NudgeDown();
		}
	}

	/// <summary>
	/// Starts the claim sequence: doors half-close, then DoorsHalfClosedCallback shows the VFX and
	/// waits 0.2 seconds before the doors close fully, and DoorsClosedCallback then clears the
	/// wheel and returns to TokenSelect.
	/// </summary>
	public void ClaimItem()
	{
		m_banditdoors.HalfCloseDoors(DoorsHalfClosedCallback);
		m_banditwheel.HighlightWinningItem();
		GameCoreClient.UserInventoryClient.ClaimReward();
		SetMode(Mode.ClaimingItem);
	}

	public void DoorsHalfClosedCallback()
	{
		UIHelpers.ShowGameObject(m_ClaimVFX, bFlag: true);
		StartCoroutine(ExecuteAfterTime(0.2f));
	}

	private IEnumerator ExecuteAfterTime(float time)
	{
		yield return new WaitForSeconds(time);
		m_banditdoors.CloseDoors(DoorsClosedCallback);
	}

	public void DoorsClosedCallback()
	{
		// Clearing the slot items here keeps the last reward from showing when the next token is
		// chosen.
		m_banditwheel.SetSlotItems(0, null, null);
		SetMode(Mode.TokenSelect);
	}

	public void SetSelectedCurrencyText(int currencyID)
	{
		ShowSecondaryCurrency(m_koincurrencyID);
		bool showHelp = false;
		m_banditwheel.SetSlotItems(0, null, null);
		CurrencyItem currencyItem = GameCore.ItemDatabase.GetItem(currencyID) as CurrencyItem;
		if (currencyItem != null)
		{
			// An affordable token goes to TokenSelect and shows the stats panel. An unaffordable
			// token stays selected but goes to None and shows the help panel, and RefreshButtons
			// also blocks the spend through its own CanAfford check.
			if (!GameCoreClient.UserInventoryClient.CanAfford(currencyID, 1))
			{
				showHelp = true;
			}
			m_selectedTokenID = currencyID;
			m_currencytext.text = GameCoreClient.TextDatabase.Text(currencyItem.playerFacingName);
			m_currencydescription.text = GameCoreClient.TextDatabase.Text(currencyItem.description);
		}
		else
		{
			showHelp = true;
			m_selectedTokenID = -1;
			m_currencytext.text = string.Empty;
			m_currencydescription.text = string.Empty;
		}
		if (!showHelp)
		{
			SetMode(Mode.TokenSelect);
		}
		else
		{
			SetMode(Mode.None);
		}
		ShowHelpText(showHelp);
	}

	private void Show(bool bShow)
	{
		UIHelpers.ShowGameObject(m_RootDialog, bShow);
		UIHelpers.ShowGameObject(base.gameObject, bShow);
	}

	/// <summary>
	/// Nudging needs Nudgetime and at least one Koin. Spending needs TokenSelect, a selected token
	/// and enough of that token to pay one.
	/// </summary>
	public void RefreshButtons()
	{
		bool enableNudge = false;
		bool enableSpend = false;
		int koinID = GameCore.ItemDatabase.GetItemID("Koin");
		if (m_Mode == Mode.Nudgetime && GameCoreClient.UserInventoryClient.CanAfford(koinID, 1))
		{
			enableNudge = true;
		}
		if (m_Mode == Mode.TokenSelect && m_selectedTokenID != -1 && GameCoreClient.UserInventoryClient.CanAfford(m_selectedTokenID, 1))
		{
			enableSpend = true;
		}
		UIHelpers.EnableButton(m_buttons[0], enableSpend);
		UIHelpers.EnableButton(m_buttons[2], enableNudge);
		UIHelpers.EnableButton(m_buttons[3], enableNudge);
		bool bEnable = true;
		// The button at index 1 stays disabled while a claim is in progress and whenever the
		// current item is not a win line.
		if (m_Mode == Mode.ClaimingItem || !m_isWinLine)
		{
			bEnable = false;
		}
		UIHelpers.EnableButton(m_buttons[1], bEnable);
	}

	public void FinishSpin(bool isnudge)
	{
		if (!isnudge)
		{
			SetMode(Mode.Nudgetime);
		}
		else
		{
			SetMode(Mode.Claimtime);
		}
	}

	public void SetMode(Mode mode)
	{
		m_Mode = mode;
		// Buttons are refreshed before UpdateItemDetails runs below, and UpdateItemDetails
		// refreshes them again after it clears m_isWinLine.
		RefreshButtons();
		if (mode == Mode.None)
		{
			UIHelpers.ShowGameObject(m_TokenClickBlocker, bFlag: false);
			UIHelpers.ShowGameObject(m_BanditClickBlocker, bFlag: true);
			int show_mask = 13;
			UIHelpers.ShowButtons(m_buttons, show_mask);
			UpdateItemDetails(null, isWinLine: false);
		}
		else if (mode == Mode.TokenSelect)
		{
			UIHelpers.ShowGameObject(m_TokenClickBlocker, bFlag: false);
			UIHelpers.ShowGameObject(m_BanditClickBlocker, bFlag: true);
			int show_mask = 13;
			UIHelpers.ShowButtons(m_buttons, show_mask);
			UpdateItemDetails(null, isWinLine: false);
		}
		else if (mode == Mode.Spinning)
		{
			UIHelpers.ShowGameObject(m_TokenClickBlocker, bFlag: true);
			UIHelpers.ShowGameObject(m_BanditClickBlocker, bFlag: true);
			int show_mask = 13;
			UIHelpers.ShowButtons(m_buttons, show_mask);
			UpdateItemDetails(null, isWinLine: false);
		}
		else if (mode == Mode.Nudgetime)
		{
			UIHelpers.ShowGameObject(m_TokenClickBlocker, bFlag: true);
			UIHelpers.ShowGameObject(m_BanditClickBlocker, bFlag: false);
			int show_mask = 14;
			UIHelpers.ShowButtons(m_buttons, show_mask);
		}
		else if (mode == Mode.Claimtime)
		{
			UIHelpers.ShowGameObject(m_TokenClickBlocker, bFlag: true);
			UIHelpers.ShowGameObject(m_BanditClickBlocker, bFlag: false);
			int show_mask = 14;
			UIHelpers.ShowButtons(m_buttons, show_mask);
		}
		else if (mode == Mode.ClaimingItem)
		{
			UIHelpers.ShowGameObject(m_TokenClickBlocker, bFlag: true);
			UIHelpers.ShowGameObject(m_BanditClickBlocker, bFlag: true);
		}
	}

	/// <summary>
	/// A null item hides the item panel. A currency item makes the secondary display show that
	/// currency, while any other item falls back to the Koin ID, which hides it.
	/// </summary>
	public void UpdateItemDetails(Item item, bool isWinLine)
	{
		int secondaryCurrencyID = m_koincurrencyID;
		m_isWinLine = isWinLine;
		RefreshButtons();
		if (item == null)
		{
			UIHelpers.ShowGameObject(m_ItemRoot, bFlag: false);
			ShowSecondaryCurrency(secondaryCurrencyID);
			return;
		}
		if (item.IsCurrency())
		{
			secondaryCurrencyID = item.id;
		}
		ShowSecondaryCurrency(secondaryCurrencyID);
		UIHelpers.ShowGameObject(m_ItemRoot, bFlag: true);
		m_ItemIcon.sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(item.icon);
		if (m_ItemIconBackground != null)
		{
			m_ItemIconBackground.sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(item.iconBackground);
		}
		m_ItemDescription.text = UITextHelpers.GetItemDescription(item);
		// Items with a negative ID use their raw name instead of a text database lookup.
		if (item.id < 0)
		{
			m_ItemName.text = item.name;
		}
		else
		{
			m_ItemName.text = GameCoreClient.TextDatabase.Text(item.playerFacingName);
		}
		StatsArray statsArray = null;
		statsArray = GameCore.ItemManager.GenerateItemStatList(item);
		m_statview.PopulateStats(statsArray);
	}

	/// <summary>
	/// Koin is never shown as the secondary currency; passing its ID hides both the divider and the
	/// display.
	/// </summary>
	public void ShowSecondaryCurrency(int currencyID)
	{
		if (currencyID == m_koincurrencyID)
		{
			UIHelpers.ShowGameObject(m_SecondaryCurrencyDivider, bFlag: false);
			UIHelpers.ShowGameObject(m_SecondaryCurrency.gameObject, bFlag: false);
			return;
		}
		m_SecondaryCurrency.SetCurrency(currencyID);
		UIHelpers.ShowGameObject(m_SecondaryCurrencyDivider, bFlag: true);
		UIHelpers.ShowGameObject(m_SecondaryCurrency.gameObject, bFlag: true);
	}
}
