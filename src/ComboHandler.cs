/*
 * Tracks the player's combo special: how much charge it holds, a damage-style multiplier, and a
 * random element or order the player must match. WeaponSpecial stores current and maximum charge
 * and clamps gains at the maximum. It reports changes through
 * GameEventManager.OnWeaponSpecialHUDUpdated, and for the ComboAndManualAttack type it also
 * mirrors charge into PlayerStateClient. ComboHandler owns a WeaponSpecial and shuffles the
 * assigned combo IDs into a queue, taking the front one as the current combo. Update must be
 * called regularly: it trickles charge in, decays the multiplier out of combat, and in combat
 * rerolls the target element when its timer expires.
 */
using System;
using System.Collections.Generic;
using Framework;
using UnityEngine;

[Serializable]
public class WeaponSpecial
{
	public enum UpdateType
	{
		Reset,
		IncreaseCharge,
		IncreaseShieldCharge,
		SetCharge,
		ActivateButton,
		DeactivateButton,
		AbilityUsed,
		ElementChanged,
		MultiplierChanged,
		Refresh
	}

	private float m_MaxCharge;

	private float m_CurrentCharge;

	private AbilityButton.ButtonType m_SpecialType;

	private bool m_IsShield;

	public WeaponSpecial(AbilityButton.ButtonType SpecialType)
	{
		m_CurrentCharge = 0f;
		// A maximum of -1 makes IncreaseCharge and Refresh do nothing until Reset or SetMaxCharge
		// supplies a positive value.
		m_MaxCharge = -1f;
		m_SpecialType = SpecialType;
	}

	public float CurrentCharge()
	{
		return m_CurrentCharge;
	}

	public void SetCharge(float Value)
	{
		m_CurrentCharge = Value;
	}

	public void SetMaxCharge(float Value)
	{
		m_MaxCharge = Value;
	}

	public bool IsShield()
	{
		return m_IsShield;
	}

	public void Reset(float MaxCharge, bool IsShield = false)
	{
		m_IsShield = IsShield;
		m_MaxCharge = MaxCharge;
		ClearCharge();
	}

	public void ClearCharge()
	{
		m_CurrentCharge = 0f;
		if (m_SpecialType == AbilityButton.ButtonType.ComboAndManualAttack && GameCoreClient.PlayerStateClient != null)
		{
			GameCoreClient.PlayerStateClient.SetComboData(-1, 0f, -1);
		}
	}

	/// <summary>
	/// Charge stops at the maximum, so ActivateButton fires only on the call that reaches it; later
	/// calls fail the outer check. Example: max 10, current 8, amount 5 gives 13, which is clamped
	/// to 10 and the button is activated. FastSpecialGain scales gains by 100 for the combo type
	/// and by 5 for others.
	/// </summary>
	public void IncreaseCharge(float Amount)
	{
		if (m_MaxCharge <= 0f)
		{
			return;
		}
		if (CombatManager.FastSpecialGain)
		{
			Amount *= ((m_SpecialType != AbilityButton.ButtonType.ComboAndManualAttack) ? 5f : 100f);
		}
		if (m_CurrentCharge < m_MaxCharge)
		{
			m_CurrentCharge += Amount;
			if (m_CurrentCharge >= m_MaxCharge)
			{
				m_CurrentCharge = m_MaxCharge;
				GameEventManager.OnWeaponSpecialHUDUpdated.Invoke(m_SpecialType, UpdateType.ActivateButton, 0f, 1);
			}
			if (m_SpecialType == AbilityButton.ButtonType.ComboAndManualAttack)
			{
				GameEventManager.OnWeaponSpecialHUDUpdated.Invoke(m_SpecialType, UpdateType.SetCharge, m_CurrentCharge / m_MaxCharge, 0);
				GameCoreClient.PlayerStateClient.SetComboData(-1, m_CurrentCharge, -1);
			}
		}
	}

	/// <summary>
	/// Re-sends the HUD state without adding charge; it only clamps charge that sits at or above
	/// the maximum.
	/// </summary>
	public void Refresh()
	{
		if (!(m_MaxCharge <= 0f))
		{
			if (m_CurrentCharge >= m_MaxCharge)
			{
				m_CurrentCharge = m_MaxCharge;
				GameEventManager.OnWeaponSpecialHUDUpdated.Invoke(m_SpecialType, UpdateType.ActivateButton, 0f, 0);
			}
			if (m_SpecialType == AbilityButton.ButtonType.ComboAndManualAttack)
			{
				GameEventManager.OnWeaponSpecialHUDUpdated.Invoke(m_SpecialType, UpdateType.SetCharge, m_CurrentCharge / m_MaxCharge, 0);
			}
		}
	}
}
public class ComboHandler
{
	private float OUT_OF_COMBAT_REDUCTION_DELAY = 3f;

	private float ELEMENT_CHANGE_DELAY = 10f;

	private PlayerCombatHandler m_CombatHandler;

	/// <summary>
	/// Starts at 1. CheckMultiplierIncrease caps it at 50, and DecreaseMultiplier never takes it
	/// below 1.
	/// </summary>
	private int m_CurrentMultiplier = 1;

	public WeaponSpecial m_WeaponSpecial;

	private Timer m_ElementChangeTimer = new Timer();

	private Timer m_OutOfCombatTimer = new Timer();

	private Timer m_TrickleTimer = new Timer();

	private Combo m_CurrentCombo;

	private int m_CurrentElementOrOrder;

	/// <summary>
	/// Holds the assigned IDs that exist in the database. m_FightCombos is the shuffled queue that
	/// SetNewCombo consumes from the front, and m_TempFightCombos is scratch space for the shuffle.
	/// </summary>
	private List<int> m_AvailableCombos = new List<int>(8);

	private List<int> m_TempFightCombos = new List<int>(8);

	private List<int> m_FightCombos = new List<int>(8);

	private bool m_ElementUsed;

	public ComboHandler(WeaponSpecial _WeaponSpecial, PlayerCombatHandler _CombatHandler)
	{
		m_CurrentCombo = null;
		m_WeaponSpecial = _WeaponSpecial;
		m_CombatHandler = _CombatHandler;
		m_TrickleTimer.Start(1f, false);
	}

	public int CurrentMultiplier()
	{
		return m_CurrentMultiplier;
	}

	public int CurrentElementOrOrder()
	{
		return m_CurrentElementOrOrder;
	}

	public List<int> AvailableCombos()
	{
		return m_AvailableCombos;
	}

	public void OnDisable()
	{
		m_ElementChangeTimer.Stop();
		m_OutOfCombatTimer.Stop();
		m_TrickleTimer.Stop();
	}

	public Combo CurrentCombo()
	{
		return m_CurrentCombo;
	}

	public int CurrentComboID()
	{
		return (m_CurrentCombo == null) ? 0 : m_CurrentCombo.m_ID;
	}

	/// <summary>
	/// Skips empty (zero) slots and IDs the combo database returns null for, and keeps the slot
	/// order.
	/// </summary>
	public void SetAvailableComboList()
	{
		SyncArrayInt syncArrayInt = GameCoreClient.PlayerStateClient.AssignedCombos();
		m_AvailableCombos.Clear();
		int count = syncArrayInt.Count;
		for (int i = 0; i < count; i++)
		{
			if (syncArrayInt[i] != 0)
			{
				Combo combo = GameCore.ComboDatabase.Combo(syncArrayInt[i]);
				if (combo != null)
				{
					m_AvailableCombos.Add(syncArrayInt[i]);
				}
			}
		}
	}

	/// <summary>
	/// An empty queue resets to ID 0 with charge cleared; otherwise the front ID is removed and
	/// becomes current.
	/// </summary>
	public void SetNewCombo(bool ClearPower)
	{
		if (m_FightCombos.Count == 0)
		{
			m_FightCombos.Clear();
			Reset(0, true);
		}
		else
		{
			Reset(m_FightCombos[0], ClearPower);
			m_FightCombos.RemoveAt(0);
		}
	}

	public void ReadyComboList(bool ClearCurrentCombo)
	{
		if (ClearCurrentCombo)
		{
			m_CurrentCombo = null;
		}
		m_TempFightCombos.Clear();
		int count = m_AvailableCombos.Count;
		for (int i = 0; i < count; i++)
		{
			m_TempFightCombos.Add(m_AvailableCombos[i]);
		}
		m_FightCombos.Clear();
		for (int j = 0; j < count; j++)
		{
			// Entries are drawn at random without replacement. The current combo's ID is inserted
			// at the front so SetNewCombo keeps it. Example: available [4,7,9] with 7 current
			// gives 7 first, then 4 and 9 in random order.
			int index = RandomNumber.Range(0, m_TempFightCombos.Count - 1);
			if (CurrentComboID() != m_TempFightCombos[index])
			{
				m_FightCombos.Add(m_TempFightCombos[index]);
			}
			else
			{
				m_FightCombos.Insert(0, m_TempFightCombos[index]);
			}
			m_TempFightCombos.RemoveAt(index);
		}
		// Charge is cleared only when no combo is current, for instance after
		// ReadyComboList(true).
		SetNewCombo(CurrentComboID() == 0);
	}

	/// <summary>
	/// The combo is made current before ReadyComboList so it stays at the queue front. Through
	/// SetNewCombo and Reset that also sets the maximum charge, so the following IncreaseCharge
	/// fills to max and activates the button.
	/// </summary>
	public void ReadyComboListWithNewlyScannedCombo(int NewComboID)
	{
		if (m_AvailableCombos.Contains(NewComboID))
		{
			Combo combo = GameCore.ComboDatabase.Combo(NewComboID);
			if (combo != null)
			{
				m_CurrentCombo = combo;
				m_WeaponSpecial.SetCharge(0f);
				ReadyComboList(false);
				m_WeaponSpecial.IncreaseCharge(m_CurrentCombo.m_MaxCharge);
				GameCoreClient.PlayerStateClient.SetComboData(m_CurrentCombo.m_ID, m_CurrentCombo.m_MaxCharge, m_CurrentMultiplier);
			}
		}
	}

	/// <summary>
	/// Charge and multiplier are restored before Reset, so Reset (with power kept) carries them
	/// over. The element is then always rerolled.
	/// </summary>
	public void SetComboFromSaveGame()
	{
		m_WeaponSpecial.SetCharge(GameCoreClient.PlayerStateClient.m_ComboData.Value.m_CurrentCharge);
		m_CurrentMultiplier = GameCoreClient.PlayerStateClient.m_ComboData.Value.m_CurrentMultiplier;
		Reset(GameCoreClient.PlayerStateClient.m_ComboData.Value.m_ComboID, false);
		PickRandomElement();
	}

	/// <summary>
	/// Unless ClearPower is set, keeps the existing charge under the new combo. With kept charge
	/// above zero, the HUD gets the element, fill fraction and, when full, the button. With none, a
	/// new element is picked instead. An ID the database doesn't know resets the combat handler and
	/// HUD to zero. Player state is synced in every case.
	/// </summary>
	public void Reset(int ComboID, bool ClearPower)
	{
		m_CurrentCombo = GameCore.ComboDatabase.Combo(ComboID);
		if (m_CurrentCombo != null)
		{
			float num = (!ClearPower) ? m_WeaponSpecial.CurrentCharge() : 0f;
			m_WeaponSpecial.SetMaxCharge(m_CurrentCombo.m_MaxCharge);
			m_CombatHandler.ResetComboSpecial(m_CurrentCombo.m_MaxCharge, ComboID);
			GameEventManager.OnWeaponSpecialHUDUpdated.Invoke(AbilityButton.ButtonType.ComboAndManualAttack, WeaponSpecial.UpdateType.Reset, m_CurrentCombo.m_MaxCharge, ComboID);
			if (num > 0f)
			{
				GameEventManager.OnWeaponSpecialHUDUpdated.Invoke(AbilityButton.ButtonType.ComboAndManualAttack, WeaponSpecial.UpdateType.ElementChanged, 0f, CurrentElementOrOrder());
				GameEventManager.OnWeaponSpecialHUDUpdated.Invoke(AbilityButton.ButtonType.ComboAndManualAttack, WeaponSpecial.UpdateType.SetCharge, num / m_CurrentCombo.m_MaxCharge, 0);
				if (num >= m_CurrentCombo.m_MaxCharge)
				{
					GameEventManager.OnWeaponSpecialHUDUpdated.Invoke(AbilityButton.ButtonType.ComboAndManualAttack, WeaponSpecial.UpdateType.ActivateButton, 0f, 0);
				}
				m_WeaponSpecial.SetCharge(num);
			}
			else
			{
				PickRandomElement();
			}
			GameEventManager.OnWeaponSpecialHUDUpdated.Invoke(AbilityButton.ButtonType.ComboAndManualAttack, WeaponSpecial.UpdateType.MultiplierChanged, 0f, m_CurrentMultiplier);
		}
		else
		{
			m_CombatHandler.ResetComboSpecial(0f, 0);
			GameEventManager.OnWeaponSpecialHUDUpdated.Invoke(AbilityButton.ButtonType.ComboAndManualAttack, WeaponSpecial.UpdateType.Reset, 0f, 0);
		}
		if (GameCoreClient.PlayerStateClient != null)
		{
			GameCoreClient.PlayerStateClient.SetComboData(CurrentComboID(), m_WeaponSpecial.CurrentCharge(), m_CurrentMultiplier);
		}
	}

	/// <summary>
	/// Picks from the orders array for cross-order combos and from the elements array otherwise. It
	/// restarts the element timer and clears m_ElementUsed, which opens a new matching window.
	/// </summary>
	private void PickRandomElement()
	{
		if (m_CurrentCombo != null)
		{
			if (m_CurrentCombo.m_CrossOrderCombo)
			{
				m_CurrentElementOrOrder = (int)m_CurrentCombo.m_Orders[RandomNumber.Range(0, m_CurrentCombo.m_Orders.Length - 1)];
			}
			else
			{
				m_CurrentElementOrOrder = (int)m_CurrentCombo.m_Elements[RandomNumber.Range(0, m_CurrentCombo.m_Elements.Length - 1)];
			}
			m_ElementChangeTimer.Start(ELEMENT_CHANGE_DELAY, false);
			GameEventManager.OnWeaponSpecialHUDUpdated.Invoke(AbilityButton.ButtonType.ComboAndManualAttack, WeaponSpecial.UpdateType.ElementChanged, 0f, m_CurrentElementOrOrder);
			m_ElementUsed = false;
		}
	}

	/// <summary>
	/// Both branches reshuffle the queue while keeping the current combo. Entering combat resumes a
	/// paused element timer or starts a fresh one. Leaving combat pauses it and starts decay only
	/// if the multiplier exceeds 1.
	/// </summary>
	public void SetCombatState(bool InCombat)
	{
		if (InCombat)
		{
			ReadyComboList(false);
			m_OutOfCombatTimer.Stop();
			if (m_ElementChangeTimer.IsPaused())
			{
				m_ElementChangeTimer.Resume(true);
			}
			else
			{
				m_ElementChangeTimer.Start(ELEMENT_CHANGE_DELAY, false);
			}
		}
		else
		{
			m_CombatHandler.Character().CancelStopMovementForAbility();
			ReadyComboList(false);
			if (m_CurrentMultiplier > 1)
			{
				m_OutOfCombatTimer.Start(OUT_OF_COMBAT_REDUCTION_DELAY, false);
			}
			m_ElementChangeTimer.Pause(true);
		}
	}

	private bool IsFullyCharged()
	{
		return m_WeaponSpecial.CurrentCharge() >= m_CurrentCombo.m_MaxCharge;
	}

	/// <summary>
	/// Cross-order combos compare the element's order, not the element itself.
	/// </summary>
	public bool DoesElementMatchCurrentElement(Element _Element)
	{
		if (m_CurrentCombo == null)
		{
			return false;
		}
		bool result = false;
		if (m_CurrentCombo.m_CrossOrderCombo)
		{
			result = (int)CombatData.GetOrderFromElement(_Element) == m_CurrentElementOrOrder;
		}
		else
		{
			result = (int)_Element == m_CurrentElementOrOrder;
		}
		return result;
	}

	/// <summary>
	/// A match while not fully charged marks the element used and raises the multiplier by one, up
	/// to 50; Max(...,2) means a multiplier of 1 becomes 2.
	/// </summary>
	public void CheckMultiplierIncrease(Element _Element)
	{
		if (m_CurrentCombo == null)
		{
			return;
		}
		if (IsFullyCharged())
		{
			return;
		}
		if (DoesElementMatchCurrentElement(_Element))
		{
			m_ElementUsed = true;
			if (m_CurrentMultiplier < 50)
			{
				m_CurrentMultiplier = Mathf.Max(m_CurrentMultiplier + 1, 2);
				GameEventManager.OnWeaponSpecialHUDUpdated.Invoke(AbilityButton.ButtonType.ComboAndManualAttack, WeaponSpecial.UpdateType.MultiplierChanged, 0f, m_CurrentMultiplier);
				GameCoreClient.PlayerStateClient.SetComboData(-1, -1f, m_CurrentMultiplier);
			}
		}
	}

	/// <summary>
	/// Decays unless a combo exists, it is fully charged and the handler is in combat; a full
	/// charge in combat holds the multiplier.
	/// </summary>
	private void DecreaseMultiplier()
	{
		if (m_CurrentCombo == null || !IsFullyCharged() || !m_CombatHandler.IsInCombat())
		{
			if (m_CurrentMultiplier > 1)
			{
				m_CurrentMultiplier--;
				GameEventManager.OnWeaponSpecialHUDUpdated.Invoke(AbilityButton.ButtonType.ComboAndManualAttack, WeaponSpecial.UpdateType.MultiplierChanged, 0f, m_CurrentMultiplier);
				GameCoreClient.PlayerStateClient.SetComboData(-1, -1f, m_CurrentMultiplier);
			}
		}
	}

	public void Update(PlayerCombatHandler _CombatHandler)
	{
		// Trickle charge is added each time the trickle timer finishes, then the timer restarts.
		if (m_TrickleTimer.IsFinished())
		{
			m_WeaponSpecial.IncreaseCharge(CombatManager.ComboTricklePerSecond);
			m_TrickleTimer.Start(1f, false);
		}
		if (!_CombatHandler.IsInCombat())
		{
			// Out of combat, acts only when the decay timer is running and finished. It restarts
			// while the multiplier is above 1, so 4 steps down to 1 over three expiries and then
			// the timer stops.
			if (!m_OutOfCombatTimer.IsRunning() || !m_OutOfCombatTimer.IsFinished())
			{
				return;
			}
			DecreaseMultiplier();
			if (m_CurrentMultiplier > 1)
			{
				m_OutOfCombatTimer.Start(OUT_OF_COMBAT_REDUCTION_DELAY, false);
			}
			else
			{
				m_OutOfCombatTimer.Stop();
			}
		}
		else
		{
			if (m_CurrentCombo == null)
			{
				return;
			}
			// A full charge freezes the element timer, so the target element does not change while
			// the special is ready.
			if (IsFullyCharged())
			{
				m_ElementChangeTimer.Pause(true);
				return;
			}
			m_ElementChangeTimer.Resume(true);
			if (m_ElementChangeTimer.IsFinished())
			{
				// A window that expired without a matching hit costs one multiplier step before
				// the next element is drawn.
				if (!m_ElementUsed)
				{
					DecreaseMultiplier();
				}
				PickRandomElement();
			}
		}
	}
}
