/*
 * Holds combat and item-stat tables and the rules that roll stats onto items. LoadSpreadsheetData
 * fills static arrays from data files, and small accessors turn 1-based levels, difficulties and
 * element values into indices into them. Formula methods compute base stat values for corestones
 * and armour. The stat-roll methods build candidate lists in the shared s_GeneratedStatList and
 * filter them by item kind and by the stats already on the item. They resolve category
 * placeholders for order resistance, order affinity and elemental affinity into concrete stats of
 * one order, while GetElementalStats maps an element to its stats through a lazily built
 * dictionary.
 */
using System.Collections.Generic;
using Framework;
using UnityEngine;

public static class CombatData
{
	/// <summary>
	/// Groups the stats tied to one element: the affinity and resistance of its order, the
	/// element's own affinity in m_ElementAffinity, and the affinities of the other two elements of
	/// the same order in m_ElementAffinity2 and m_ElementAffinity3, as filled in by
	/// ElementalStatsTable.
	/// </summary>
	public class ElementalStats
	{
		public Element m_Element;

		public StatsComponent.Stat m_OrderAffinity;

		public StatsComponent.Stat m_OrderResistance;

		public StatsComponent.Stat m_ElementAffinity;

		public StatsComponent.Stat m_ElementAffinity2;

		public StatsComponent.Stat m_ElementAffinity3;

		public ElementalStats(Element _Element, StatsComponent.Stat OrderAffinity, StatsComponent.Stat OrderResistance, StatsComponent.Stat ElementAffinity, StatsComponent.Stat ElementAffinity2, StatsComponent.Stat ElementAffinity3)
		{
			m_Element = _Element;
			m_OrderAffinity = OrderAffinity;
			m_OrderResistance = OrderResistance;
			m_ElementAffinity = ElementAffinity;
			m_ElementAffinity2 = ElementAffinity2;
			m_ElementAffinity3 = ElementAffinity3;
		}
	}

	/// <summary>
	/// Raw rows from the order colour data, one per order colour, each holding red, green and blue
	/// as integers on a 0–255 scale; converted into m_OrderColours at load time.
	/// </summary>
	public static int[][] m_OrderColourData;

	public static Color[] m_OrderColours;

	public static float[] m_XPCurve;

	public static float[] m_XPDifficultyOffset;

	public static float[] m_XPLevelDifferenceOffset;

	public static float[] m_XPRecommendedDifficultyBonus;

	public static float[] m_RewardRecommendedDifficultyBonus;

	public static float[] m_RewardDifficultyOffset;

	public static float[] m_NPCTypeSoloXPMultiplier;

	public static float[] m_CharacterBaseHealth;

	/// <summary>
	/// Element modifier matrix: the row is the attacker's element and the column the receiver's,
	/// both shifted down by one by ElementMod.
	/// </summary>
	public static float[][] m_ElementMods;

	public static float[] m_AttackerArmourReduction;

	/// <summary>
	/// One row per level; column 0 is the NPC health scaler, column 1 the NPC DPS scaler and column
	/// 2 the pet level bonus, so every row needs at least three entries.
	/// </summary>
	public static float[][] m_NPCHealthAndDPSScalar;

	public static NPCDifficultyScalar[] m_NPCDifficultyScalar;

	public static NPCLevelDifferenceScalar[] m_NPCLevelDifferenceScalar;

	/// <summary>
	/// Level is 1-based, so level 1 reads index 0; a level of 0 or one beyond the loaded table
	/// throws IndexOutOfRangeException. The same holds for every level accessor below, and all of
	/// them return nothing useful until LoadSpreadsheetData has run.
	/// </summary>
	public static float CharacterBaseHealth(int Level)
	{
		return m_CharacterBaseHealth[Level - 1];
	}

	/// <summary>
	/// Both element values are shifted down by one before indexing, so an attacker whose element
	/// value is 3 against a receiver whose value is 1 reads m_ElementMods[2][0]; an element whose
	/// underlying value is 0 would index -1 and throw.
	/// </summary>
	public static float ElementMod(Element AttackerElement, Element ReceiverElement)
	{
		return m_ElementMods[(int)(AttackerElement - 1)][(int)(ReceiverElement - 1)];
	}

	public static float AttackerArmourReduction(int Level)
	{
		return m_AttackerArmourReduction[Level - 1];
	}

	public static float NPCHealthScaler(int Level)
	{
		return m_NPCHealthAndDPSScalar[Level - 1][0];
	}

	public static float NPCDPSScaler(int Level)
	{
		return m_NPCHealthAndDPSScalar[Level - 1][1];
	}

	public static float PetLevelBonus(int Level)
	{
		return m_NPCHealthAndDPSScalar[Level - 1][2];
	}

	/// <summary>
	/// Difficulty is clamped only from above, so 60 reads the same entry as 50 (index 49), while 0
	/// or a negative value still indexes below zero and throws.
	/// </summary>
	public static NPCDifficultyScalar NPCDifficultyScalar(int Difficulty)
	{
		Difficulty = Mathf.Min(Difficulty, 50);
		return m_NPCDifficultyScalar[Difficulty - 1];
	}

	/// <summary>
	/// Uses the absolute difference, so an NPC three levels above and one three levels below share
	/// entry 3, and index 0 is the same-level case; a difference beyond the table's length throws.
	/// </summary>
	public static NPCLevelDifferenceScalar NPCLevelDifferenceScalar(int LevelDifference)
	{
		int levelDifferenceIndex = Mathf.Abs(LevelDifference);
		return m_NPCLevelDifferenceScalar[levelDifferenceIndex];
	}

	/// <summary>
	/// Must run before any accessor in this class, because every level, difficulty and element
	/// table stays null until it is loaded here.
	/// </summary>
	public static void LoadSpreadsheetData()
	{
		m_OrderColourData = DataHelper.Load<int[][]>("OrderColours", "data", 1);
		// Exactly seven colours are built, so the order colour data must hold at least seven rows
		// of at least three values.
		m_OrderColours = new Color[7];
		for (int i = 0; i < 7; i++)
		{
			// Each 0–255 component is divided by 255 to get Unity's 0–1 range with full alpha; a
			// row of 255, 128, 0 becomes roughly (1, 0.502, 0, 1).
			m_OrderColours[i] = new Color((float)m_OrderColourData[i][0] / 255f, (float)m_OrderColourData[i][1] / 255f, (float)m_OrderColourData[i][2] / 255f, 1f);
		}
		m_XPCurve = DataHelper.Load<float[]>("XPCurve", "data", 1);
		m_XPDifficultyOffset = DataHelper.Load<float[]>("XPDifficultyOffset", "data", 1);
		m_XPLevelDifferenceOffset = DataHelper.Load<float[]>("XPLevelDifferenceOffset", "data", 1);
		m_XPRecommendedDifficultyBonus = DataHelper.Load<float[]>("XPRecommendedDifficultyBonus", "data", 1);
		m_RewardRecommendedDifficultyBonus = DataHelper.Load<float[]>("RewardRecDiffBonus", "data", 1);
		m_RewardDifficultyOffset = DataHelper.Load<float[]>("RewardDiffOffset", "data", 1);
		m_NPCTypeSoloXPMultiplier = DataHelper.Load<float[]>("NPCTypeSoloXPMultiplier", "data", 1);
		m_CharacterBaseHealth = DataHelper.Load<float[]>("CharacterBaseHealth", "data", 1);
		m_ElementMods = DataHelper.Load<float[][]>("ElementMods", "data", 1);
		m_AttackerArmourReduction = DataHelper.Load<float[]>("AttackerArmourReduction", "data", 1);
		m_NPCHealthAndDPSScalar = DataHelper.Load<float[][]>("NPCHealthAndDPSScalar", "data", 1);
		// These two tables are loaded as arrays of structured rows through a different Load
		// overload, unlike the plain number arrays above.
		m_NPCDifficultyScalar = DataHelper.Load<NPCDifficultyScalar[]>("NPCDifficultyScalar", "NPCDifficultyScalar", "NPCDifficultyScalar", 1);
		m_NPCLevelDifferenceScalar = DataHelper.Load<NPCLevelDifferenceScalar[]>("NPCLevelDifferenceScalar", "NPCLevelDifferenceScalar", "NPCLevelDifferenceScalar", 1);
	}

	/// <summary>
	/// Scales 100 by Rarity/6, halves the result for every type but WarStone, then rounds. Rarity 5
	/// on a WarStone gives 83.33, which becomes 83; on another type it gives 41.67, which becomes
	/// 42. Rarity 1 on a WarStone gives 16.67, which becomes 17.
	/// </summary>
	public static int GetCorestoneBaseStatValue(StatsComponent.Stat _Stat, CorestoneItem.CorestoneType Type, int Rarity)
	{
		float statValue = 100f;
		statValue = statValue * (float)Rarity / 6f;
		if (Type != CorestoneItem.CorestoneType.WarStone)
		{
			statValue *= 0.5f;
		}
		// Rounds half up by hand: the fractional part is checked against 0.499 rather than 0.5, so
		// float error on a value meant to be exactly .5 still rounds up; the cast to int then
		// truncates.
		float fraction = statValue - (float)(int)statValue;
		if (fraction > 0.499f)
		{
			statValue += 1f;
		}
		return (int)statValue;
	}

	public static int GetCorestoneStatVariation(StatsComponent.Stat _Stat, CorestoneItem.CorestoneType Type)
	{
		// The allowed variation is a flat amount that depends only on the type: 10 for a WarStone
		// and 5 for any other type.
		return (Type == CorestoneItem.CorestoneType.WarStone) ? 10 : 5;
	}

	/// <summary>
	/// Head pieces get 80% of the value, while legs and chest get 110%; every other slot keeps the
	/// value unchanged.
	/// </summary>
	public static float ModifyArmourItemStatForSlot(float Value, InventorySlot Slot)
	{
		switch (Slot)
		{
		case InventorySlot.Head:
			return Value * 0.8f;
		case InventorySlot.Legs:
			return Value * 1.1f;
		case InventorySlot.Chest:
			return Value * 1.1f;
		default:
			return Value;
		}
	}

	/// <summary>
	/// A named item is treated as five levels higher. The level term grows from 10 at level 1 to
	/// 100 at level 50 (10 + 1.8367347 × 49), and a bonus remapped from Rarity's 1–6 range onto
	/// 0–50 is added to it. The sum is rounded half up, then scaled for the slot, then truncated.
	/// </summary>
	public static int GetArmourBaseStatValue(StatsComponent.Stat _Stat, int Level, int Rarity, InventorySlot Slot, bool IsNamedItem)
	{
		if (IsNamedItem)
		{
			Level += 5;
		}
		float statValue = 10f + 1.8367347f * (float)(Level - 1);
		float rarityBonus = Framework.FloatExt.RemapValueInRange(Rarity, 1f, 6f, 0f, 50f);
		statValue += rarityBonus;
		float fraction = statValue - (float)(int)statValue;
		if (fraction > 0.499f)
		{
			statValue += 1f;
		}
		// The slot multiplier is applied after rounding, so its result is truncated, not rounded:
		// 57 on a head piece becomes 45.6 and returns 45, and 100 on a chest piece returns 110.
		statValue = ModifyArmourItemStatForSlot(statValue, Slot);
		return (int)statValue;
	}

	/// <summary>
	/// Each entry pairs a stat with an integer; the first pool holds the three primary stats, all
	/// with -1.
	/// </summary>
	public static MasteryStatPoolEntry[] m_MasteryStatPool1 = new MasteryStatPoolEntry[3]
	{
		new MasteryStatPoolEntry(StatsComponent.Stat.Attack, -1),
		new MasteryStatPoolEntry(StatsComponent.Stat.Special, -1),
		new MasteryStatPoolEntry(StatsComponent.Stat.Vitality, -1)
	};

	public static MasteryStatPoolEntry[] m_MasteryStatPool2 = new MasteryStatPoolEntry[5]
	{
		new MasteryStatPoolEntry(StatsComponent.Stat.Haste, 50),
		new MasteryStatPoolEntry(StatsComponent.Stat.Crit_Rating, 50),
		new MasteryStatPoolEntry(StatsComponent.Stat.Dodge_Chance, 50),
		new MasteryStatPoolEntry(StatsComponent.Stat.Health_Regen, 50),
		new MasteryStatPoolEntry(StatsComponent.Stat.Cooldown_Reduction, 40)
	};

	public static MasteryStatPoolEntry[] m_MasteryStatPool3 = new MasteryStatPoolEntry[6]
	{
		new MasteryStatPoolEntry(StatsComponent.Stat.Astral_Resistance, 40),
		new MasteryStatPoolEntry(StatsComponent.Stat.Dread_Resistance, 40),
		new MasteryStatPoolEntry(StatsComponent.Stat.Mountain_Resistance, 40),
		new MasteryStatPoolEntry(StatsComponent.Stat.Nature_Resistance, 40),
		new MasteryStatPoolEntry(StatsComponent.Stat.Storm_Resistance, 40),
		new MasteryStatPoolEntry(StatsComponent.Stat.Tech_Resistance, 40)
	};

	public static MasteryStatPoolEntry[] m_MasteryStatPool4 = new MasteryStatPoolEntry[6]
	{
		new MasteryStatPoolEntry(StatsComponent.Stat.AOE_Damage, 40),
		new MasteryStatPoolEntry(StatsComponent.Stat.AOE_On_Kill, 40),
		new MasteryStatPoolEntry(StatsComponent.Stat.Life_Steal, 40),
		new MasteryStatPoolEntry(StatsComponent.Stat.Reflect_Rating, 40),
		new MasteryStatPoolEntry(StatsComponent.Stat.Resource_Bypass, 40),
		new MasteryStatPoolEntry(StatsComponent.Stat.Leadership, 40)
	};

	public static MasteryStatPoolEntry[] m_MasteryStatPool5 = new MasteryStatPoolEntry[1]
	{
		new MasteryStatPoolEntry(StatsComponent.Stat.Order_Affinity, 240)
	};

	/// <summary>
	/// Collects the five pools in order. It must stay declared after them, because static fields
	/// initialise in text order and any pool declared later would still be null when this array is
	/// built.
	/// </summary>
	public static MasteryStatPoolEntry[][] m_MasteryStatPools = new MasteryStatPoolEntry[5][]
	{
		m_MasteryStatPool1,
		m_MasteryStatPool2,
		m_MasteryStatPool3,
		m_MasteryStatPool4,
		m_MasteryStatPool5
	};

	/// <summary>
	/// Appends in order without checking for duplicates, so adding a list twice leaves each stat in
	/// the list twice.
	/// </summary>
	private static void AddListToGeneratedList(StatsComponent.Stat[] AddList)
	{
		for (int i = 0; i < AddList.Length; i++)
		{
			s_GeneratedStatList.Add(AddList[i]);
		}
	}

	/// <summary>
	/// List.Remove drops only the first match, so a stat present twice in the generated list loses
	/// just one copy for each time it appears in RemoveList; stats not in the list are ignored.
	/// </summary>
	private static void RemoveListFromGeneratedList(List<StatsComponent.Stat> RemoveList)
	{
		for (int i = 0; i < RemoveList.Count; i++)
		{
			s_GeneratedStatList.Remove(RemoveList[i]);
		}
	}

	public static bool IsStatInList(StatsComponent.Stat _Stat, StatsComponent.Stat[] StatList)
	{
		for (int i = 0; i < StatList.Length; i++)
		{
			if (StatList[i] == _Stat)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// True as soon as any current stat is one of the six order resistances.
	/// </summary>
	private static bool CurrentStatsHaveOrderResistance(List<StatsComponent.Stat> CurrentStats)
	{
		int count = CurrentStats.Count;
		for (int i = 0; i < count; i++)
		{
			if (IsStatInList(CurrentStats[i], OrderResistanceStats))
			{
				return true;
			}
		}
		return false;
	}

	private static Order GetStatOrder(StatsComponent.Stat _Stat)
	{
		switch (_Stat)
		{
		case StatsComponent.Stat.Storm_Affinity:
			return Order.Storm;
		case StatsComponent.Stat.Nature_Affinity:
			return Order.Nature;
		case StatsComponent.Stat.Mountain_Affinity:
			return Order.Mountain;
		case StatsComponent.Stat.Dread_Affinity:
			return Order.Dread;
		case StatsComponent.Stat.Tech_Affinity:
			return Order.Tech;
		case StatsComponent.Stat.Astral_Affinity:
			return Order.Astral;
		default:
			return Order.None;
		}
	}

	/// <summary>
	/// Returns the order of the first order-affinity stat found in the item's current stats, or
	/// Order.None if there is none; later affinity stats are not checked.
	/// </summary>
	private static Order CurrentStatsHaveOrderAffinity(List<StatsComponent.Stat> CurrentStats)
	{
		int count = CurrentStats.Count;
		for (int i = 0; i < count; i++)
		{
			Order statOrder = GetStatOrder(CurrentStats[i]);
			if (statOrder != 0)
			{
				return statOrder;
			}
		}
		return Order.None;
	}

	/// <summary>
	/// Maps each of the 18 element affinity stats to the order its element belongs to; any other
	/// stat gives Order.None.
	/// </summary>
	private static Order GetStatOrderFromElement(StatsComponent.Stat _Stat)
	{
		switch (_Stat)
		{
		case StatsComponent.Stat.Storm_Air_Affinity:
		case StatsComponent.Stat.Storm_Lightning_Affinity:
		case StatsComponent.Stat.Storm_Water_Affinity:
			return Order.Storm;
		case StatsComponent.Stat.Nature_Animals_Affinity:
		case StatsComponent.Stat.Nature_Forest_Affinity:
		case StatsComponent.Stat.Nature_Soul_Affinity:
			return Order.Nature;
		case StatsComponent.Stat.Mountain_Crystal_Affinity:
		case StatsComponent.Stat.Mountain_Earth_Affinity:
		case StatsComponent.Stat.Mountain_Fire_Affinity:
			return Order.Mountain;
		case StatsComponent.Stat.Dread_Death_Affinity:
		case StatsComponent.Stat.Dread_Poison_Affinity:
		case StatsComponent.Stat.Dread_Shadow_Affinity:
			return Order.Dread;
		case StatsComponent.Stat.Tech_Explosives_Affinity:
		case StatsComponent.Stat.Tech_Mechanical_Affinity:
		case StatsComponent.Stat.Tech_Time_Affinity:
			return Order.Tech;
		case StatsComponent.Stat.Astral_Gravity_Affinity:
		case StatsComponent.Stat.Astral_Lunar_Affinity:
		case StatsComponent.Stat.Astral_Solar_Affinity:
			return Order.Astral;
		default:
			return Order.None;
		}
	}

	/// <summary>
	/// Returns the order of the first element-affinity stat found in the current stats, which lets
	/// an item with an element affinity but no order affinity keep the two in the same order.
	/// </summary>
	private static Order CurrentStatsHaveElementAffinity(List<StatsComponent.Stat> CurrentStats)
	{
		int count = CurrentStats.Count;
		for (int i = 0; i < count; i++)
		{
			Order statOrderFromElement = GetStatOrderFromElement(CurrentStats[i]);
			if (statOrderFromElement != 0)
			{
				return statOrderFromElement;
			}
		}
		return Order.None;
	}

	public static Order GetOrderFromElement(Element _Element)
	{
		switch (_Element)
		{
		case Element.Storm_Air:
		case Element.Storm_Lightning:
		case Element.Storm_Water:
			return Order.Storm;
		case Element.Nature_Animals:
		case Element.Nature_Forest:
		case Element.Nature_Soul:
			return Order.Nature;
		case Element.Mountain_Crystal:
		case Element.Mountain_Earth:
		case Element.Mountain_Fire:
			return Order.Mountain;
		case Element.Dread_Death:
		case Element.Dread_Poison:
		case Element.Dread_Shadow:
			return Order.Dread;
		case Element.Tech_Explosives:
		case Element.Tech_Mechanical:
		case Element.Tech_Time:
			return Order.Tech;
		case Element.Astral_Gravity:
		case Element.Astral_Lunar:
		case Element.Astral_Solar:
			return Order.Astral;
		default:
			return Order.None;
		}
	}

	private static void AddAllElementAffinityStats()
	{
		AddListToGeneratedList(StormElementAffinityStats);
		AddListToGeneratedList(NatureElementAffinityStats);
		AddListToGeneratedList(MountainElementAffinityStats);
		AddListToGeneratedList(DreadElementAffinityStats);
		AddListToGeneratedList(TechElementAffinityStats);
		AddListToGeneratedList(AstralElementAffinityStats);
	}

	/// <summary>
	/// Adds the single order-affinity stat for the given order; Order.None or any other value adds
	/// nothing.
	/// </summary>
	private static void AddOrderAffinityStatFromOrder(Order _Order)
	{
		switch (_Order)
		{
		case Order.Storm:
			s_GeneratedStatList.Add(StatsComponent.Stat.Storm_Affinity);
			break;
		case Order.Nature:
			s_GeneratedStatList.Add(StatsComponent.Stat.Nature_Affinity);
			break;
		case Order.Mountain:
			s_GeneratedStatList.Add(StatsComponent.Stat.Mountain_Affinity);
			break;
		case Order.Dread:
			s_GeneratedStatList.Add(StatsComponent.Stat.Dread_Affinity);
			break;
		case Order.Tech:
			s_GeneratedStatList.Add(StatsComponent.Stat.Tech_Affinity);
			break;
		case Order.Astral:
			s_GeneratedStatList.Add(StatsComponent.Stat.Astral_Affinity);
			break;
		}
	}

	/// <summary>
	/// Adds the three element-affinity stats of the given order; Order.None adds nothing.
	/// </summary>
	private static void AddElementalAffinityStatsFromOrder(Order _Order)
	{
		switch (_Order)
		{
		case Order.Storm:
			AddListToGeneratedList(StormElementAffinityStats);
			break;
		case Order.Nature:
			AddListToGeneratedList(NatureElementAffinityStats);
			break;
		case Order.Mountain:
			AddListToGeneratedList(MountainElementAffinityStats);
			break;
		case Order.Dread:
			AddListToGeneratedList(DreadElementAffinityStats);
			break;
		case Order.Tech:
			AddListToGeneratedList(TechElementAffinityStats);
			break;
		case Order.Astral:
			AddListToGeneratedList(AstralElementAffinityStats);
			break;
		}
	}

	/// <summary>
	/// Covers both the numbered chance stats and the three generic ones; ChanceToStats below holds
	/// only the generic three.
	/// </summary>
	public static bool IsChanceToStat(StatsComponent.Stat _Stat)
	{
		switch (_Stat)
		{
		case StatsComponent.Stat.Chance_To_Buff1:
		case StatsComponent.Stat.Chance_To_Buff2:
		case StatsComponent.Stat.Chance_To_Debuff1:
		case StatsComponent.Stat.Chance_To_Debuff2:
		case StatsComponent.Stat.Chance_To_Summon1:
		case StatsComponent.Stat.Chance_To_Summon2:
		case StatsComponent.Stat.Chance_To_Buff:
		case StatsComponent.Stat.Chance_To_Debuff:
		case StatsComponent.Stat.Chance_To_Summon:
			return true;
		default:
			return false;
		}
	}

	private static bool CurrentStatsHaveChanceTo(List<StatsComponent.Stat> CurrentStats)
	{
		int count = CurrentStats.Count;
		for (int i = 0; i < count; i++)
		{
			if (IsStatInList(CurrentStats[i], ChanceToStats))
			{
				return true;
			}
		}
		return false;
	}

	public static StatsComponent.Stat GetRandomPrimaryStat()
	{
		return PrimaryStats[RandomNumber.Range(0, PrimaryStats.Length - 1)];
	}

	/// <summary>
	/// Rolls one secondary stat into the shared list. Order resistance and order affinity are first
	/// added as single placeholders, so each category counts as one candidate however many concrete
	/// stats it holds. If a placeholder is drawn, it is resolved into a concrete stat by a second
	/// draw.
	/// </summary>
	public static StatsComponent.Stat GetRandomSecondaryStat(Item _Item, Order _Order, Element _Element, List<StatsComponent.Stat> CurrentStats)
	{
		s_GeneratedStatList.Clear();
		AddListToGeneratedList(SecondaryStats);
		// Spirit stones and armour never roll Haste or Crit_Rating.
		if (_Item.IsSpiritStone() || _Item.type == ItemType.Armour)
		{
			s_GeneratedStatList.Remove(StatsComponent.Stat.Haste);
			s_GeneratedStatList.Remove(StatsComponent.Stat.Crit_Rating);
		}
		// War and battle stones drop Health_Regen and never get the order resistance placeholder;
		// every other item gets it only while none of its current stats is already an order
		// resistance.
		if (_Item.IsWarStone() || _Item.IsBattleStone())
		{
			s_GeneratedStatList.Remove(StatsComponent.Stat.Health_Regen);
		}
		else if (!CurrentStatsHaveOrderResistance(CurrentStats))
		{
			s_GeneratedStatList.Add(StatsComponent.Stat.Order_Resistance);
		}
		Order order = CurrentStatsHaveOrderAffinity(CurrentStats);
		if (order == Order.None)
		{
			s_GeneratedStatList.Add(StatsComponent.Stat.Order_Affinity);
		}
		// Removes the stats the item already has, so a stat is not rolled twice; the placeholders
		// survive this step because they are not stored on items as current stats.
		RemoveListFromGeneratedList(CurrentStats);
		StatsComponent.Stat stat = s_GeneratedStatList[RandomNumber.Range(0, s_GeneratedStatList.Count - 1)];
		if (stat == StatsComponent.Stat.Order_Resistance)
		{
			// The resistance placeholder is replaced by a draw over all six order resistances.
			s_GeneratedStatList.Clear();
			AddListToGeneratedList(OrderResistanceStats);
			return s_GeneratedStatList[RandomNumber.Range(0, s_GeneratedStatList.Count - 1)];
		}
		if (stat == StatsComponent.Stat.Order_Affinity)
		{
			s_GeneratedStatList.Clear();
			// Resolves which order the affinity should belong to. The explicit _Order wins, then
			// the order of _Element, and last the order of an element affinity already on the
			// item; only when all three are None can any of the six order affinities be drawn.
			Order order2 = _Order;
			Order orderFromElement = GetOrderFromElement(_Element);
			Order order3 = CurrentStatsHaveElementAffinity(CurrentStats);
			Order order4 = Order.None;
			if (order2 != 0)
			{
				order4 = order2;
			}
			else if (orderFromElement != 0)
			{
				order4 = orderFromElement;
			}
			if (order4 == Order.None && order3 == Order.None)
			{
				AddListToGeneratedList(OrderAffinityStats);
			}
			else if (order4 != 0)
			{
				AddOrderAffinityStatFromOrder(order4);
			}
			else
			{
				AddOrderAffinityStatFromOrder(order3);
			}
			return s_GeneratedStatList[RandomNumber.Range(0, s_GeneratedStatList.Count - 1)];
		}
		return stat;
	}

	/// <summary>
	/// Works like GetRandomSecondaryStat but for tertiary stats, with Elemental_Affinity as the
	/// placeholder. It also writes ModuleID when a generic chance stat is drawn; for any other
	/// result ModuleID is left as the caller passed it.
	/// </summary>
	public static StatsComponent.Stat GetRandomTertiaryStat(Item _Item, Order _Order, Element _Element, List<StatsComponent.Stat> CurrentStats, ref int ModuleID)
	{
		s_GeneratedStatList.Clear();
		AddListToGeneratedList(TertiaryStats);
		// This branch and the next are exclusive, so only war and battle stones can gain the
		// chance stats. They also lose Block_Rating and Reflect_Rating, and gain the chance stats
		// only if none is already on the item.
		if (_Item.IsSpiritStone() || _Item.type == ItemType.Armour)
		{
			s_GeneratedStatList.Remove(StatsComponent.Stat.AOE_Damage);
			s_GeneratedStatList.Remove(StatsComponent.Stat.AOE_On_Kill);
		}
		else if (_Item.IsWarStone() || _Item.IsBattleStone())
		{
			s_GeneratedStatList.Remove(StatsComponent.Stat.Block_Rating);
			s_GeneratedStatList.Remove(StatsComponent.Stat.Reflect_Rating);
			if (!CurrentStatsHaveChanceTo(CurrentStats))
			{
				AddListToGeneratedList(ChanceToStats);
			}
		}
		// The elemental placeholder is offered only while the item has no element affinity yet,
		// which limits an item to one element affinity drawn this way.
		Order order = CurrentStatsHaveElementAffinity(CurrentStats);
		if (order == Order.None)
		{
			s_GeneratedStatList.Add(StatsComponent.Stat.Elemental_Affinity);
		}
		RemoveListFromGeneratedList(CurrentStats);
		StatsComponent.Stat stat = s_GeneratedStatList[RandomNumber.Range(0, s_GeneratedStatList.Count - 1)];
		if (stat == StatsComponent.Stat.Elemental_Affinity)
		{
			s_GeneratedStatList.Clear();
			Order order2 = _Order;
			Order orderFromElement = GetOrderFromElement(_Element);
			// Here the fallback order comes from an order affinity already on the item, mirroring
			// the secondary roll so that an item's order and element affinities end up in the same
			// order.
			Order order3 = CurrentStatsHaveOrderAffinity(CurrentStats);
			Order order4 = Order.None;
			if (order2 != 0)
			{
				order4 = order2;
			}
			else if (orderFromElement != 0)
			{
				order4 = orderFromElement;
			}
			if (order4 == Order.None && order3 == Order.None)
			{
				// With no order known from any source, all 18 element affinities become
				// candidates.
				AddAllElementAffinityStats();
			}
			else if (order == Order.None)
			{
				if (order4 != 0)
				{
					AddElementalAffinityStatsFromOrder(order4);
				}
				else
				{
					AddElementalAffinityStatsFromOrder(order3);
				}
			}
			return s_GeneratedStatList[RandomNumber.Range(0, s_GeneratedStatList.Count - 1)];
		}
		if (stat == StatsComponent.Stat.Chance_To_Buff)
		{
			// Chance_To_Buff picks one of three default buff modules from the global player
			// config; a draw that matches no case leaves ModuleID unchanged.
			switch (RandomNumber.Range(0, 2))
			{
			case 0:
				ModuleID = GameCore.CharacterDatabase.globalPlayerConfig.m_DefaultChanceToBuffHoTModule;
				break;
			case 1:
				ModuleID = GameCore.CharacterDatabase.globalPlayerConfig.m_DefaultChanceToBuffIncreasedDamageDoneModule;
				break;
			case 2:
				ModuleID = GameCore.CharacterDatabase.globalPlayerConfig.m_DefaultChanceToBuffReducedDamageReceivedModule;
				break;
			}
		}
		else if (stat == StatsComponent.Stat.Chance_To_Debuff)
		{
			// Chance_To_Debuff picks among four default debuff modules, including the stun module.
			switch (RandomNumber.Range(0, 3))
			{
			case 0:
				ModuleID = GameCore.CharacterDatabase.globalPlayerConfig.m_DefaultChanceToDebuffDoTModule;
				break;
			case 1:
				ModuleID = GameCore.CharacterDatabase.globalPlayerConfig.m_DefaultChanceToDebuffIncreasedDamageReceivedModule;
				break;
			case 2:
				ModuleID = GameCore.CharacterDatabase.globalPlayerConfig.m_DefaultChanceToDebuffReducedDamageDoneModule;
				break;
			case 3:
				ModuleID = GameCore.CharacterDatabase.globalPlayerConfig.m_DefaultChanceToDebuffStunModule;
				break;
			}
		}
		else if (stat == StatsComponent.Stat.Chance_To_Summon)
		{
			// Chance_To_Summon picks between the default DPS and healer summon modules.
			switch (RandomNumber.Range(0, 1))
			{
			case 0:
				ModuleID = GameCore.CharacterDatabase.globalPlayerConfig.m_DefaultChanceToSummonDPSModule;
				break;
			case 1:
				ModuleID = GameCore.CharacterDatabase.globalPlayerConfig.m_DefaultChanceToSummonHealerModule;
				break;
			}
		}
		return stat;
	}

	/// <summary>
	/// One entry per element, 18 in all; each lists its own affinity first, followed by its two
	/// sibling elements of the same order.
	/// </summary>
	private static ElementalStats[] ElementalStatsTable = new ElementalStats[18]
	{
		new ElementalStats(Element.Storm_Air, StatsComponent.Stat.Storm_Affinity, StatsComponent.Stat.Storm_Resistance, StatsComponent.Stat.Storm_Air_Affinity, StatsComponent.Stat.Storm_Lightning_Affinity, StatsComponent.Stat.Storm_Water_Affinity),
		new ElementalStats(Element.Storm_Lightning, StatsComponent.Stat.Storm_Affinity, StatsComponent.Stat.Storm_Resistance, StatsComponent.Stat.Storm_Lightning_Affinity, StatsComponent.Stat.Storm_Air_Affinity, StatsComponent.Stat.Storm_Water_Affinity),
		new ElementalStats(Element.Storm_Water, StatsComponent.Stat.Storm_Affinity, StatsComponent.Stat.Storm_Resistance, StatsComponent.Stat.Storm_Water_Affinity, StatsComponent.Stat.Storm_Lightning_Affinity, StatsComponent.Stat.Storm_Air_Affinity),
		new ElementalStats(Element.Nature_Animals, StatsComponent.Stat.Nature_Affinity, StatsComponent.Stat.Nature_Resistance, StatsComponent.Stat.Nature_Animals_Affinity, StatsComponent.Stat.Nature_Forest_Affinity, StatsComponent.Stat.Nature_Soul_Affinity),
		new ElementalStats(Element.Nature_Forest, StatsComponent.Stat.Nature_Affinity, StatsComponent.Stat.Nature_Resistance, StatsComponent.Stat.Nature_Forest_Affinity, StatsComponent.Stat.Nature_Animals_Affinity, StatsComponent.Stat.Nature_Soul_Affinity),
		new ElementalStats(Element.Nature_Soul, StatsComponent.Stat.Nature_Affinity, StatsComponent.Stat.Nature_Resistance, StatsComponent.Stat.Nature_Soul_Affinity, StatsComponent.Stat.Nature_Forest_Affinity, StatsComponent.Stat.Nature_Animals_Affinity),
		new ElementalStats(Element.Mountain_Crystal, StatsComponent.Stat.Mountain_Affinity, StatsComponent.Stat.Mountain_Resistance, StatsComponent.Stat.Mountain_Crystal_Affinity, StatsComponent.Stat.Mountain_Earth_Affinity, StatsComponent.Stat.Mountain_Fire_Affinity),
		new ElementalStats(Element.Mountain_Earth, StatsComponent.Stat.Mountain_Affinity, StatsComponent.Stat.Mountain_Resistance, StatsComponent.Stat.Mountain_Earth_Affinity, StatsComponent.Stat.Mountain_Crystal_Affinity, StatsComponent.Stat.Mountain_Fire_Affinity),
		new ElementalStats(Element.Mountain_Fire, StatsComponent.Stat.Mountain_Affinity, StatsComponent.Stat.Mountain_Resistance, StatsComponent.Stat.Mountain_Fire_Affinity, StatsComponent.Stat.Mountain_Earth_Affinity, StatsComponent.Stat.Mountain_Crystal_Affinity),
		new ElementalStats(Element.Dread_Death, StatsComponent.Stat.Dread_Affinity, StatsComponent.Stat.Dread_Resistance, StatsComponent.Stat.Dread_Death_Affinity, StatsComponent.Stat.Dread_Poison_Affinity, StatsComponent.Stat.Dread_Shadow_Affinity),
		new ElementalStats(Element.Dread_Poison, StatsComponent.Stat.Dread_Affinity, StatsComponent.Stat.Dread_Resistance, StatsComponent.Stat.Dread_Poison_Affinity, StatsComponent.Stat.Dread_Death_Affinity, StatsComponent.Stat.Dread_Shadow_Affinity),
		new ElementalStats(Element.Dread_Shadow, StatsComponent.Stat.Dread_Affinity, StatsComponent.Stat.Dread_Resistance, StatsComponent.Stat.Dread_Shadow_Affinity, StatsComponent.Stat.Dread_Poison_Affinity, StatsComponent.Stat.Dread_Death_Affinity),
		new ElementalStats(Element.Tech_Explosives, StatsComponent.Stat.Tech_Affinity, StatsComponent.Stat.Tech_Resistance, StatsComponent.Stat.Tech_Explosives_Affinity, StatsComponent.Stat.Tech_Mechanical_Affinity, StatsComponent.Stat.Tech_Time_Affinity),
		new ElementalStats(Element.Tech_Mechanical, StatsComponent.Stat.Tech_Affinity, StatsComponent.Stat.Tech_Resistance, StatsComponent.Stat.Tech_Mechanical_Affinity, StatsComponent.Stat.Tech_Explosives_Affinity, StatsComponent.Stat.Tech_Time_Affinity),
		new ElementalStats(Element.Tech_Time, StatsComponent.Stat.Tech_Affinity, StatsComponent.Stat.Tech_Resistance, StatsComponent.Stat.Tech_Time_Affinity, StatsComponent.Stat.Tech_Mechanical_Affinity, StatsComponent.Stat.Tech_Explosives_Affinity),
		new ElementalStats(Element.Astral_Gravity, StatsComponent.Stat.Astral_Affinity, StatsComponent.Stat.Astral_Resistance, StatsComponent.Stat.Astral_Gravity_Affinity, StatsComponent.Stat.Astral_Lunar_Affinity, StatsComponent.Stat.Astral_Solar_Affinity),
		new ElementalStats(Element.Astral_Lunar, StatsComponent.Stat.Astral_Affinity, StatsComponent.Stat.Astral_Resistance, StatsComponent.Stat.Astral_Lunar_Affinity, StatsComponent.Stat.Astral_Gravity_Affinity, StatsComponent.Stat.Astral_Solar_Affinity),
		new ElementalStats(Element.Astral_Solar, StatsComponent.Stat.Astral_Affinity, StatsComponent.Stat.Astral_Resistance, StatsComponent.Stat.Astral_Solar_Affinity, StatsComponent.Stat.Astral_Lunar_Affinity, StatsComponent.Stat.Astral_Gravity_Affinity)
	};

	/// <summary>
	/// Keyed by the element's integer value and filled from ElementalStatsTable on the first
	/// GetElementalStats call.
	/// </summary>
	private static Dictionary<int, ElementalStats> ElementalStatsLookup = new Dictionary<int, ElementalStats>(32);

	public static StatsComponent.Stat[] PrimaryStats = new StatsComponent.Stat[3]
	{
		StatsComponent.Stat.Attack,
		StatsComponent.Stat.Special,
		StatsComponent.Stat.Vitality
	};

	public static StatsComponent.Stat[] SecondaryStats = new StatsComponent.Stat[5]
	{
		StatsComponent.Stat.Haste,
		StatsComponent.Stat.Crit_Rating,
		StatsComponent.Stat.Dodge_Chance,
		StatsComponent.Stat.Health_Regen,
		StatsComponent.Stat.Cooldown_Reduction
	};

	public static StatsComponent.Stat[] OrderResistanceStats = new StatsComponent.Stat[6]
	{
		StatsComponent.Stat.Storm_Resistance,
		StatsComponent.Stat.Nature_Resistance,
		StatsComponent.Stat.Mountain_Resistance,
		StatsComponent.Stat.Dread_Resistance,
		StatsComponent.Stat.Tech_Resistance,
		StatsComponent.Stat.Astral_Resistance
	};

	public static StatsComponent.Stat[] OrderAffinityStats = new StatsComponent.Stat[6]
	{
		StatsComponent.Stat.Storm_Affinity,
		StatsComponent.Stat.Nature_Affinity,
		StatsComponent.Stat.Mountain_Affinity,
		StatsComponent.Stat.Dread_Affinity,
		StatsComponent.Stat.Tech_Affinity,
		StatsComponent.Stat.Astral_Affinity
	};

	public static StatsComponent.Stat[] StormElementAffinityStats = new StatsComponent.Stat[3]
	{
		StatsComponent.Stat.Storm_Air_Affinity,
		StatsComponent.Stat.Storm_Lightning_Affinity,
		StatsComponent.Stat.Storm_Water_Affinity
	};

	public static StatsComponent.Stat[] NatureElementAffinityStats = new StatsComponent.Stat[3]
	{
		StatsComponent.Stat.Nature_Animals_Affinity,
		StatsComponent.Stat.Nature_Forest_Affinity,
		StatsComponent.Stat.Nature_Soul_Affinity
	};

	public static StatsComponent.Stat[] MountainElementAffinityStats = new StatsComponent.Stat[3]
	{
		StatsComponent.Stat.Mountain_Crystal_Affinity,
		StatsComponent.Stat.Mountain_Earth_Affinity,
		StatsComponent.Stat.Mountain_Fire_Affinity
	};

	public static StatsComponent.Stat[] DreadElementAffinityStats = new StatsComponent.Stat[3]
	{
		StatsComponent.Stat.Dread_Death_Affinity,
		StatsComponent.Stat.Dread_Poison_Affinity,
		StatsComponent.Stat.Dread_Shadow_Affinity
	};

	public static StatsComponent.Stat[] TechElementAffinityStats = new StatsComponent.Stat[3]
	{
		StatsComponent.Stat.Tech_Explosives_Affinity,
		StatsComponent.Stat.Tech_Mechanical_Affinity,
		StatsComponent.Stat.Tech_Time_Affinity
	};

	public static StatsComponent.Stat[] AstralElementAffinityStats = new StatsComponent.Stat[3]
	{
		StatsComponent.Stat.Astral_Gravity_Affinity,
		StatsComponent.Stat.Astral_Lunar_Affinity,
		StatsComponent.Stat.Astral_Solar_Affinity
	};

	/// <summary>
	/// Block_Rating and Reflect_Rating are stripped for war and battle stones, and AOE_Damage and
	/// AOE_On_Kill for spirit stones and armour, by the tertiary methods.
	/// </summary>
	public static StatsComponent.Stat[] TertiaryStats = new StatsComponent.Stat[7]
	{
		StatsComponent.Stat.AOE_Damage,
		StatsComponent.Stat.AOE_On_Kill,
		StatsComponent.Stat.Life_Steal,
		StatsComponent.Stat.Block_Rating,
		StatsComponent.Stat.Reflect_Rating,
		StatsComponent.Stat.Resource_Bypass,
		StatsComponent.Stat.Leadership
	};

	public static StatsComponent.Stat[] ChanceToStats = new StatsComponent.Stat[3]
	{
		StatsComponent.Stat.Chance_To_Buff,
		StatsComponent.Stat.Chance_To_Debuff,
		StatsComponent.Stat.Chance_To_Summon
	};

	/// <summary>
	/// Shared scratch list behind every roll and list method here. Each call clears and refills it,
	/// and the GenerateValid methods return this same instance, so a caller's returned list is
	/// overwritten by the next call to any of them.
	/// </summary>
	private static List<StatsComponent.Stat> s_GeneratedStatList = new List<StatsComponent.Stat>(64);

	/// <summary>
	/// Builds the full candidate list behind GetRandomSecondaryStat, with the placeholders
	/// expanded. Eligible non-war items get all six order resistances, and an item without an order
	/// affinity gets the affinities allowed by the same _Order, then element, then
	/// existing-element-affinity rule.
	/// </summary>
	public static List<StatsComponent.Stat> GenerateValidSecondaryStatList(Item _Item, Order _Order, Element _Element, List<StatsComponent.Stat> CurrentStats)
	{
		s_GeneratedStatList.Clear();
		AddListToGeneratedList(SecondaryStats);
		if (_Item.IsSpiritStone() || _Item.type == ItemType.Armour)
		{
			s_GeneratedStatList.Remove(StatsComponent.Stat.Haste);
			s_GeneratedStatList.Remove(StatsComponent.Stat.Crit_Rating);
		}
		if (_Item.IsWarStone() || _Item.IsBattleStone())
		{
			s_GeneratedStatList.Remove(StatsComponent.Stat.Health_Regen);
		}
		else if (!CurrentStatsHaveOrderResistance(CurrentStats))
		{
			AddListToGeneratedList(OrderResistanceStats);
		}
		Order order = CurrentStatsHaveOrderAffinity(CurrentStats);
		if (order == Order.None)
		{
			Order order2 = _Order;
			Order orderFromElement = GetOrderFromElement(_Element);
			Order order3 = CurrentStatsHaveElementAffinity(CurrentStats);
			Order order4 = Order.None;
			if (order2 != 0)
			{
				order4 = order2;
			}
			else if (orderFromElement != 0)
			{
				order4 = orderFromElement;
			}
			if (order4 == Order.None && order3 == Order.None)
			{
				AddListToGeneratedList(OrderAffinityStats);
			}
			else if (order4 != 0)
			{
				AddOrderAffinityStatFromOrder(order4);
			}
			else
			{
				AddOrderAffinityStatFromOrder(order3);
			}
		}
		RemoveListFromGeneratedList(CurrentStats);
		return s_GeneratedStatList;
	}

	/// <summary>
	/// Full candidate list for tertiary stats. When the item has no element affinity, the element
	/// affinities of the resolved order are added, or all 18 if no order is known from _Order,
	/// _Element or an existing order affinity.
	/// </summary>
	public static List<StatsComponent.Stat> GenerateValidTertiaryStatList(Item _Item, Order _Order, Element _Element, List<StatsComponent.Stat> CurrentStats)
	{
		s_GeneratedStatList.Clear();
		AddListToGeneratedList(TertiaryStats);
		if (_Item.IsSpiritStone() || _Item.type == ItemType.Armour)
		{
			s_GeneratedStatList.Remove(StatsComponent.Stat.AOE_Damage);
			s_GeneratedStatList.Remove(StatsComponent.Stat.AOE_On_Kill);
		}
		else if (_Item.IsWarStone() || _Item.IsBattleStone())
		{
			s_GeneratedStatList.Remove(StatsComponent.Stat.Block_Rating);
			s_GeneratedStatList.Remove(StatsComponent.Stat.Reflect_Rating);
			if (!CurrentStatsHaveChanceTo(CurrentStats))
			{
				AddListToGeneratedList(ChanceToStats);
			}
		}
		Order order = CurrentStatsHaveElementAffinity(CurrentStats);
		if (order == Order.None)
		{
			Order order2 = _Order;
			Order orderFromElement = GetOrderFromElement(_Element);
			Order order3 = CurrentStatsHaveOrderAffinity(CurrentStats);
			Order order4 = Order.None;
			if (order2 != 0)
			{
				order4 = order2;
			}
			else if (orderFromElement != 0)
			{
				order4 = orderFromElement;
			}
			if (order4 == Order.None && order3 == Order.None)
			{
				AddAllElementAffinityStats();
			}
			else if (order == Order.None)
			{
				if (order4 != 0)
				{
					AddElementalAffinityStatsFromOrder(order4);
				}
				else
				{
					AddElementalAffinityStatsFromOrder(order3);
				}
			}
		}
		RemoveListFromGeneratedList(CurrentStats);
		return s_GeneratedStatList;
	}

	/// <summary>
	/// Returns null for Element.None. Any other element is looked up in the dictionary, which is
	/// built on first use; Dictionary.Add would throw if two table rows shared an element.
	/// </summary>
	public static ElementalStats GetElementalStats(Element _Element)
	{
		if (_Element == Element.None)
		{
			return null;
		}
		if (ElementalStatsLookup.Count == 0)
		{
			int tableLength = ElementalStatsTable.Length;
			for (int i = 0; i < tableLength; i++)
			{
				ElementalStatsLookup.Add((int)ElementalStatsTable[i].m_Element, ElementalStatsTable[i]);
			}
		}
		ElementalStats elementalStats = null;
		// An element missing from the table logs an error and returns null, so callers must handle
		// a null result for it as well as for None.
		if (!ElementalStatsLookup.TryGetValue((int)_Element, out elementalStats))
		{
			Debug.LogError((object)("Failed to find entry in elemental stats lookup for element" + _Element.ToString()));
		}
		return elementalStats;
	}
}
