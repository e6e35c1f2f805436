/*
 * Runs the first stage of the crafting menu. When a root toggle turns on, the toggle's array index
 * is mapped to a CraftingItems value, and a bitmask is picked whose bit positions are Stage1Frames
 * values. That mask goes to UIHelpers.ShowObjects with m_Stage1Frames. SelectedItemToCraft
 * remembers the current choice, so a repeated turn-on of the same toggle does nothing. On enable
 * the mask is root plus help text, and every toggle is reset and rebound.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UICrafting : MonoBehaviour
{
	// enums
	public enum Stage1Frames
	{
		Root,
		HelpText,
		SelectRarity,
		Lightstone,
		Fragment,
		Pets,
	}
	public enum Stage2Frames
	{
		Root,
		EnchantsWieldable,
		EnchantsCorestone,
	}
	public enum Stage3Frames
	{
		Root,
		Cost,
		Details,
	}
	public enum CraftingItems
	{
		None = -1,
		Head,
		Body,
		Legs,
		Ring,
		Amulet,
		Trinket1,
		Trinket2,
		Fragments,
		SpiritStone,
		BattleStone,
		WarStone,
		Upgrade,
		Pets
	}

	// inspector
	public GameObject[] m_Stage1Frames;
	public GameObject[] m_Stage2Frames;
	public GameObject[] m_Stage3Frames;
	public ToggleGroup m_CraftingItemToggleGroup;
	/// <summary>
	/// Order must follow CraftingItems from Head = 0, because onToggleItemToCraft casts the index
	/// straight to the enum; for example, index 3 selects Ring.
	/// </summary>
	public Toggle[] m_RootItemToggles;
	public UIStatView m_statview;

	// privates
	CraftingItems SelectedItemToCraft = CraftingItems.None;

	// methods
	public void OnEnable()
	{
		UIHelpers.ShowObjects(m_Stage1Frames, (1 << (int)Stage1Frames.Root) | (1 << (int)Stage1Frames.HelpText));
		InitToggles();
	}

	public void OnDisable()
	{
	}

	public void CloseCraftingMenu()
	{
		UIProxy._ShowCraftingMenu(false);
	}

	public void InitToggles()
	{
		for (int i = 0; i < m_RootItemToggles.Length; ++i)
		{
			// Listeners are cleared first so that repeated enables do not stack a second handler
			// on each toggle.
			m_RootItemToggles[i].onValueChanged.RemoveAllListeners();
		}

		SelectedItemToCraft = CraftingItems.None;
		// This runs while the toggles have no listeners, so switching them off fires no
		// onToggleItemToCraft.
		m_CraftingItemToggleGroup.SetAllTogglesOff();

		for (int i = 0; i < m_RootItemToggles.Length; ++i)
		{
			m_RootItemToggles[i].isOn = false;
			m_RootItemToggles[i].onValueChanged.AddListener(onToggleItemToCraft);
		}
	}

	public void onToggleItemToCraft(bool bToggle)
	{
		if (bToggle)
		{
			// The callback gets only the bool, so the group is asked which toggle is active; the
			// matching turn-off of the previous toggle is ignored by the bToggle check.
			Toggle toggle = m_CraftingItemToggleGroup.ActiveToggles().FirstOrDefault();
			if (toggle != null)
			{
				for (int i = 0; i < m_RootItemToggles.Length; ++i)
				{
					if (toggle == m_RootItemToggles[i] && SelectedItemToCraft != (CraftingItems)i)
					{
						SelectItemToCraft((CraftingItems)i);
					}
				}
			}
		}
	}

	public void SelectItemToCraft(CraftingItems item)
	{
		SelectedItemToCraft = item;
		// The default mask is bits 0 and 1 (value 3), root plus help text, kept for None. Pets
		// gives 1 | 32 = 33.
		int stage1 = (1 << (int)Stage1Frames.Root) | (1 << (int)Stage1Frames.HelpText);
		if (HasRaritySelection(item))
		{
			stage1 = (1 << (int)Stage1Frames.Root) | (1 << (int)Stage1Frames.SelectRarity);
		}
		else if (item == CraftingItems.Upgrade || item == CraftingItems.BattleStone || item == CraftingItems.SpiritStone || item == CraftingItems.WarStone)
		{
			stage1 = (1 << (int)Stage1Frames.Root) | (1 << (int)Stage1Frames.Lightstone);
		}
		else if (item == CraftingItems.Fragments)
		{
			stage1 = (1 << (int)Stage1Frames.Root) | (1 << (int)Stage1Frames.Fragment);
		}
		else if (item == CraftingItems.Pets)
		{
			stage1 = (1 << (int)Stage1Frames.Root) | (1 << (int)Stage1Frames.Pets);
		}
		UIHelpers.ShowObjects(m_Stage1Frames, stage1);
	}

	/// <summary>
	/// True only for the seven equipment slots, Head through Trinket2.
	/// </summary>
	private bool HasRaritySelection(CraftingItems item)
	{
		if (item == CraftingItems.Head || item == CraftingItems.Body || item == CraftingItems.Legs || item == CraftingItems.Ring || item == CraftingItems.Amulet || item == CraftingItems.Trinket1 || item == CraftingItems.Trinket2)
		{
			return true;
		}
		return false;
	}
}
