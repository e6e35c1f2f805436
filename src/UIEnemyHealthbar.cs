/*
 * Shows a health bar above the NPC on this object's parent while the player targets it, or while
 * it is in combat with health left, and hides the bar otherwise. While the bar shows, each frame
 * updates its fill, height, scale and draw order. The name frame shows only for the player's
 * current target.
 */
using Framework;
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIEnemyHealthbar : MonoBehaviour
{
	private NPCBase m_NPC;

	public GameObject m_HealthBarRoot;

	public UISplineSprite m_HealthBar;

	public GameObject m_NameFrame;

	public Text m_NameText;

	public Canvas m_Canvas;

	private void OnEnable()
	{
		// The parent must carry an NPCBase; the name text comes from that NPC's GameObject name.
		m_NPC = base.transform.parent.GetComponent<NPCBase>();
		m_NameText.text = m_NPC.gameObject.name;
		ShowHealthBar(bFlag: false);
	}

	private void Update()
	{
		if (!(m_NPC != null) || m_NPC.IsInvisible() || !(PlayerBase.Player != null))
		{
			return;
		}
		ControllableCharacterBase currentTarget = PlayerBase.Player.CombatHandler().CurrentTarget();
		if (m_NPC == currentTarget || (m_NPC.CombatHandler().IsInCombat() && m_NPC.GetStatsComponent().m_CurrentHealth > 0f))
		{
			ShowHealthBar(bFlag: true);
			ShowNameFrame(m_NPC == currentTarget);
			// The current target draws at sorting order 11, above other bars at 10.
			int sortVal = 10;
			if (m_NPC == currentTarget)
			{
				sortVal = 11;
			}
			SetCanvasSortValue(sortVal);
			// Inverts the NPC's scale so the bar keeps its own size; an NPC scaled 2 gives this
			// 0.5.
			Vector3 localScale = m_NPC.gameObject.transform.localScale;
			localScale.x = 1f / localScale.x;
			localScale.y = 1f / localScale.y;
			localScale.z = 1f / localScale.z;
			base.transform.localScale = localScale;
			m_HealthBarRoot.transform.localPosition = m_HealthBarRoot.transform.localPosition.WithY(m_NPC.CharacterController().CapsuleTop().y + 0.4f);
			// Fraction of health left: 30 of 120 gives 0.25, and fillAmount clamps it to 0..1.
			float fillAmount = m_NPC.GetStatsComponent().m_CurrentHealth / m_NPC.GetStatsComponent().MaxHealth();
			m_HealthBar.fillAmount = fillAmount;
		}
		else
		{
			ShowHealthBar(bFlag: false);
		}
	}

	private void SetCanvasSortValue(int sortVal)
	{
		if (m_Canvas != null && m_Canvas.sortingOrder != sortVal)
		{
			m_Canvas.sortingOrder = sortVal;
		}
	}

	private void ShowHealthBar(bool bFlag)
	{
		if (m_HealthBarRoot != null)
		{
			if (bFlag)
			{
				if (!m_HealthBarRoot.activeInHierarchy)
				{
					m_HealthBarRoot.SetActive(value: true);
				}
			}
			else if (m_HealthBarRoot.activeInHierarchy)
			{
				m_HealthBarRoot.SetActive(value: false);
			}
		}
	}

	private void ShowNameFrame(bool bFlag)
	{
		if (!(m_NameFrame != null))
		{
			return;
		}
		if (bFlag)
		{
			if (!m_NameFrame.activeInHierarchy)
			{
				m_NameFrame.SetActive(value: true);
				m_NameText.text = m_NPC.gameObject.name;
			}
		}
		else if (m_NameFrame.activeInHierarchy)
		{
			m_NameFrame.SetActive(value: false);
		}
	}
}
