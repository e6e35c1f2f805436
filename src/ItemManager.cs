/*
 * Formats item and corestone stats as name and value strings for the UI, and derives base DPS and
 * armour from loaded tables. The constructor builds a full stats array with one entry per Stat
 * enum value. Each Generate call zeroes that array and lets an item add its stats to it. It then
 * copies the nonzero entries into one shared work array and returns it, so the next call
 * overwrites an earlier result. Initialise must run before the stat-string builders, which read
 * m_UIStats, and Load before the DPS and armour lookups. All string formatting shares a single
 * StringBuilder.
 */
using System.Collections.Generic;
using System.Text;
using System;
using System.Linq;
using UnityEngine;
using Framework;

[System.Serializable]
public class ItemManager 
{
    /// <summary>
    /// Formatter signature: takes a display name and an entry, possibly null, and produces the
    /// label and value texts.
    /// </summary>
    public delegate void UIStatStringbuilder(string StatName, StatsArrayEntry _StatsArrayEntry, out string NameString, out string ValueString);

    /// <summary>
    /// Pairs a stat's display name with the formatter used to render it.
    /// </summary>
    public class UIStatStringBuilder
    {
        public string m_UIName;
        public UIStatStringbuilder m_SummaryStatStringBuilder;

        public UIStatStringBuilder(string Name, UIStatStringbuilder _UIStatStringbuilder)
        {
            m_UIName = Name;
            m_SummaryStatStringBuilder = _UIStatStringbuilder;
        }
    }

    /// <summary>
    /// Keyed by the stat's integer value; null until InitialiseUIStatStringBuilders runs.
    /// </summary>
    Dictionary<int, UIStatStringBuilder>    m_UIStats;
    StringBuilder                           m_StringBuilder = new StringBuilder(256);
    /// <summary>
    /// Both DPS and armour tables are indexed by Level - 1, so levels are 1-based and level 0 would
    /// index -1.
    /// </summary>
    float[][]                               m_BaseDPS;
    float[]                                 m_ItemBaseArmour;
    float[][]                               m_SpiritStoneBonusArmour;
    MaxFragmentRanges[]                     m_MaxFragmentRanges;
    /// <summary>
    /// Entry i is created for (StatsComponent.Stat)i, which lets the Generate loops treat a list
    /// position as a stat value.
    /// </summary>
    StatsArray                              m_FullStatsArray;
    /// <summary>
    /// Shared result buffer returned by every Generate call.
    /// </summary>
    StatsArray                              m_WorkStatsArray;
    List<StatsComponent.Stat>               m_WorkStats;

    public ItemManager()
    {
        string[] names = Enum.GetNames(typeof(StatsComponent.Stat));
        m_FullStatsArray = new StatsArray(names.Length);
        for (int StatIterator = 0; StatIterator < names.Length; StatIterator++)
        {
            m_FullStatsArray.AddEntry(new StatsArrayEntry((StatsComponent.Stat)StatIterator));
        }

        m_WorkStatsArray = new StatsArray(16);
        m_WorkStats = new List<StatsComponent.Stat>(64);
    }

    public void BuildItemStatString(StatsArray _StatsArray, StatsComponent.Stat _Stat, out string NameString, out string ValueString)
    {
        UIStatStringBuilder _UIStatStringBuilder;
        // An unregistered stat logs an error and yields the name "Unknown" with the value "0".
        if (m_UIStats.TryGetValue((int)_Stat, out _UIStatStringBuilder) == false)
        {
            BuildDefaultStatString("Unknown", null, out NameString, out ValueString);
            Debug.LogError("Unknown stat: " + _Stat.ToString());
        }
        else
        {
            // Chance-to stats resolve their details with the entry's module id and go through
            // their registered formatter. All other stats resolve details with module 0 and always
            // use the default integer format. So on this path Haste shows as a rounded number, and
            // its percentage formatter applies only through BuildSummaryStatString.
            if (CombatData.IsChanceToStat(_Stat) == true)
            {
                StatUIDetails _StatUIDetails = GameCoreClient.UIDatabase.StatUIDetails(_Stat, _StatsArray.Entry(_Stat).m_ModuleID);
                string StatName = _StatUIDetails.GetStatName(_Stat, _StatsArray.Entry(_Stat).m_ModuleID);

                _UIStatStringBuilder.m_SummaryStatStringBuilder(StatName, _StatsArray.Entry(_Stat), out NameString, out ValueString);
            }
            else
            {
                StatUIDetails _StatUIDetails = GameCoreClient.UIDatabase.StatUIDetails(_Stat, 0);
                string StatName = _StatUIDetails.GetStatName(_Stat, _StatsArray.Entry(_Stat).m_ModuleID);

                BuildDefaultStatString(StatName, _StatsArray.Entry(_Stat), out NameString, out ValueString);
            }
        }
    }

    public void BuildSummaryStatString(StatsArray _StatsArray, StatsComponent.Stat _Stat, out string NameString, out string ValueString)
    {
        UIStatStringBuilder _UIStatStringBuilder;
        if (m_UIStats.TryGetValue((int)_Stat, out _UIStatStringBuilder) == false)
        {
            BuildDefaultStatString("Unknown", null, out NameString, out ValueString);
            Debug.LogError("Unknown stat: " + _Stat.ToString());
        }
        else
        {
            // The summary path labels the stat with its registered UI name and always uses its
            // registered formatter.
            _UIStatStringBuilder.m_SummaryStatStringBuilder(_UIStatStringBuilder.m_UIName, _StatsArray.Entry(_Stat), out NameString, out ValueString);
        }
    }

    void AppendName(string StatString, out string NameString)
    {
        // Clearing the shared builder first keeps text from a previous call out of this string.
        m_StringBuilder.Length = 0;
        m_StringBuilder.Append(StatString);

        NameString = m_StringBuilder.ToString();
    }

    void AppendValue(float Value, out string ValueString)
    {
        m_StringBuilder.Length = 0;

        // The cast truncates toward zero, and a fraction of 0.49999 or more rounds up. For
        // example, 2.4 gives 2, 2.5 gives 3 and 3.49999 gives 4.
        int ValueAsInt = (int)Value;
        if ((Value - ValueAsInt) >= 0.49999f)
            ValueAsInt++;

        m_StringBuilder.Append(ValueAsInt);

        ValueString = m_StringBuilder.ToString();
    }

    void AppendPercentage(float Value, out string ValueString)
    {
        m_StringBuilder.Length = 0;
        m_StringBuilder.Append(FloatExt.Percent(Value));
        m_StringBuilder.Append("%");

        ValueString = m_StringBuilder.ToString();
    }

    public void BuildDefaultStatString(string StatString, StatsArrayEntry _StatsArrayEntry, out string NameString, out string ValueString)
    {
        AppendName(StatString, out NameString);
        // A null entry shows as "0".
        AppendValue((_StatsArrayEntry != null) ? _StatsArrayEntry.Value() : 0, out ValueString);
    }

    public void BuildHasteStatString(string StatString, StatsArrayEntry _StatsArrayEntry, out string NameString, out string ValueString)
    {
        AppendName(StatString, out NameString);
        AppendPercentage((_StatsArrayEntry != null) ? _StatsArrayEntry.Value() : 0, out ValueString);
    }

    public void BuildChanceToStatString(string StatString, StatsArrayEntry _StatsArrayEntry, out string NameString, out string ValueString)
    {
        // The name comes from the UI database for the entry's own stat and module; the passed-in
        // StatString is not used.
        StatUIDetails _StatUIDetails = GameCoreClient.UIDatabase.StatUIDetails(_StatsArrayEntry.m_Stat, _StatsArrayEntry.m_ModuleID);
        NameString = _StatUIDetails.GetStatName(_StatsArrayEntry.m_Stat, _StatsArrayEntry.m_ModuleID);

        AppendValue((_StatsArrayEntry != null) ? _StatsArrayEntry.Value() : 0, out ValueString);
    }

    void InitialiseUIStatStringBuilders()
    {
        // Rebuilt from scratch on each call, so running Initialise again does not hit duplicate
        // keys.
        m_UIStats = new Dictionary<int, UIStatStringBuilder>(64);

        //Common
        AddUIStatBuilder(StatsComponent.Stat.Shield_Damage_Bonus, "Ability Power", BuildDefaultStatString);
        AddUIStatBuilder(StatsComponent.Stat.DPS, "Damage", BuildDefaultStatString);
        AddUIStatBuilder(StatsComponent.Stat.Armour, "Armor", BuildDefaultStatString);
        AddUIStatBuilder(StatsComponent.Stat.Attack, "Attack", BuildDefaultStatString);
        AddUIStatBuilder(StatsComponent.Stat.Special, "Special", BuildDefaultStatString);
        AddUIStatBuilder(StatsComponent.Stat.Vitality, "Vitality", BuildDefaultStatString);

        AddUIStatBuilder(StatsComponent.Stat.Haste, "Haste", BuildHasteStatString);

        //Affinities
        AddUIStatBuilder(StatsComponent.Stat.Storm_Affinity, "Storm [A]", BuildDefaultStatString);
        AddUIStatBuilder(StatsComponent.Stat.Nature_Affinity, "Nature [A]", BuildDefaultStatString);
        AddUIStatBuilder(StatsComponent.Stat.Mountain_Affinity, "Mountain [A]", BuildDefaultStatString);
        AddUIStatBuilder(StatsComponent.Stat.Dread_Affinity, "Dread [A]", BuildDefaultStatString);
        AddUIStatBuilder(StatsComponent.Stat.Tech_Affinity, "Tech [A]", BuildDefaultStatString);
        AddUIStatBuilder(StatsComponent.Stat.Astral_Affinity, "Astral [A]", BuildDefaultStatString);
        AddUIStatBuilder(StatsComponent.Stat.Crit_Rating, "Crit Rating", BuildDefaultStatString);

        //Defences
        AddUIStatBuilder(StatsComponent.Stat.Storm_Resistance, "Storm [D]", BuildDefaultStatString);
        AddUIStatBuilder(StatsComponent.Stat.Nature_Resistance, "Nature [D]", BuildDefaultStatString);
        AddUIStatBuilder(StatsComponent.Stat.Mountain_Resistance, "Mountain [D]", BuildDefaultStatString);
        AddUIStatBuilder(StatsComponent.Stat.Dread_Resistance, "Dread [D]", BuildDefaultStatString);
        AddUIStatBuilder(StatsComponent.Stat.Tech_Resistance, "Tech [D]", BuildDefaultStatString);
        AddUIStatBuilder(StatsComponent.Stat.Astral_Resistance, "Astral [D]", BuildDefaultStatString);
        AddUIStatBuilder(StatsComponent.Stat.Dodge_Chance, "Dodge Rating", BuildDefaultStatString);
        AddUIStatBuilder(StatsComponent.Stat.Health_Regen, "Health Regen", BuildDefaultStatString);
        AddUIStatBuilder(StatsComponent.Stat.Cooldown_Reduction, "Focus", BuildDefaultStatString);

        //Affinity School
        AddUIStatBuilder(StatsComponent.Stat.Storm_Air_Affinity, "Air [A]", BuildDefaultStatString);
        AddUIStatBuilder(StatsComponent.Stat.Storm_Lightning_Affinity, "Lightning [A]", BuildDefaultStatString);
        AddUIStatBuilder(StatsComponent.Stat.Storm_Water_Affinity, "Water [A]", BuildDefaultStatString);
        AddUIStatBuilder(StatsComponent.Stat.Nature_Animals_Affinity, "Animals [A]", BuildDefaultStatString);
        AddUIStatBuilder(StatsComponent.Stat.Nature_Forest_Affinity, "Forest [A]", BuildDefaultStatString);
        AddUIStatBuilder(StatsComponent.Stat.Nature_Soul_Affinity, "Soul [A]", BuildDefaultStatString);
        AddUIStatBuilder(StatsComponent.Stat.Mountain_Crystal_Affinity, "Crystal [A]", BuildDefaultStatString);
        AddUIStatBuilder(StatsComponent.Stat.Mountain_Earth_Affinity, "Earth [A]", BuildDefaultStatString);
        AddUIStatBuilder(StatsComponent.Stat.Mountain_Fire_Affinity, "Fire [A]", BuildDefaultStatString);
        AddUIStatBuilder(StatsComponent.Stat.Dread_Death_Affinity, "Death [A]", BuildDefaultStatString);
        AddUIStatBuilder(StatsComponent.Stat.Dread_Poison_Affinity, "Poison [A]", BuildDefaultStatString);
        AddUIStatBuilder(StatsComponent.Stat.Dread_Shadow_Affinity, "Shadow [A]", BuildDefaultStatString);
        AddUIStatBuilder(StatsComponent.Stat.Tech_Explosives_Affinity, "Explosives [A]", BuildDefaultStatString);
        AddUIStatBuilder(StatsComponent.Stat.Tech_Mechanical_Affinity, "Mechanical [A]", BuildDefaultStatString);
        AddUIStatBuilder(StatsComponent.Stat.Tech_Time_Affinity, "Time [A]", BuildDefaultStatString);
        AddUIStatBuilder(StatsComponent.Stat.Astral_Gravity_Affinity, "Gravity [A]", BuildDefaultStatString);
        AddUIStatBuilder(StatsComponent.Stat.Astral_Lunar_Affinity, "Lunar [A]", BuildDefaultStatString);
        AddUIStatBuilder(StatsComponent.Stat.Astral_Solar_Affinity, "Solar [A]", BuildDefaultStatString);

        //Weapon Stats
        AddUIStatBuilder(StatsComponent.Stat.AOE_Damage, "Splash Damage", BuildDefaultStatString);
        AddUIStatBuilder(StatsComponent.Stat.AOE_On_Kill, "Aftershock", BuildDefaultStatString);
        AddUIStatBuilder(StatsComponent.Stat.Life_Steal, "Life Steal", BuildDefaultStatString);

        //Shield Stats
        AddUIStatBuilder(StatsComponent.Stat.Block_Rating, "Block Rating", BuildDefaultStatString);
        AddUIStatBuilder(StatsComponent.Stat.Reflect_Rating, "Reflect Rating", BuildDefaultStatString);
        
        //Accessories
        AddUIStatBuilder(StatsComponent.Stat.Resource_Bypass, "Cunning", BuildDefaultStatString);
        AddUIStatBuilder(StatsComponent.Stat.Leadership, "Leadership", BuildDefaultStatString);

        //Corestone Stats
        AddUIStatBuilder(StatsComponent.Stat.Chance_To_Buff1, "Chance To Buff1", BuildChanceToStatString);
        AddUIStatBuilder(StatsComponent.Stat.Chance_To_Buff2, "Chance To Buff2", BuildChanceToStatString);
        AddUIStatBuilder(StatsComponent.Stat.Chance_To_Debuff1, "Chance to Debuff1", BuildChanceToStatString);
        AddUIStatBuilder(StatsComponent.Stat.Chance_To_Debuff2, "Chance to Debuff2", BuildChanceToStatString);
        AddUIStatBuilder(StatsComponent.Stat.Chance_To_Summon1, "Chance to Summon1", BuildChanceToStatString);
        AddUIStatBuilder(StatsComponent.Stat.Chance_To_Summon2, "Chance to Summon2", BuildChanceToStatString);
    }

    void AddUIStatBuilder(StatsComponent.Stat _Stat, string Name, UIStatStringbuilder Func)
    {
        // Dictionary.Add throws on a duplicate key, so each stat can be registered only once per
        // build.
        m_UIStats.Add((int)_Stat, new UIStatStringBuilder(Name, Func));
    }

    /// <summary>
    /// Returns the shared list itself, so callers' changes are visible to every other caller.
    /// </summary>
    public List<StatsComponent.Stat> WorkStats()
    {
        return m_WorkStats;
    }

    public float BaseCorestoneDPS(bool IsWarstone, int Level, int Rarity, int Variation)
    {
        // Level is 1-based, but Rarity is used directly as a 0-based column here. Warstones take
        // the full table value and other types two thirds of it, then Variation adds a percentage.
        // For example, a table value of 90 on a non-warstone gives 60, and a Variation of 10 gives
        // 66.
        float dpsBase = IsWarstone ? m_BaseDPS[Level - 1][Rarity] : (m_BaseDPS[Level - 1][Rarity] * ((float)2 / (float)3));

        dpsBase *= 1.0f + ((float)Variation / 100.0f);

        return dpsBase;
    }

    public float BaseWeaponDPS(bool Is2HWeapon, bool IsOffHand, int Level)
    {
        float returnValue = 0.0f;
        // Only column 0 is used. With a table value of 90, two-handed gives 90, off-hand 30 and
        // any other weapon 60.
        if (Is2HWeapon == true)
        {
            returnValue = m_BaseDPS[Level-1][0];
        }
        else if (IsOffHand == true)
        {
            returnValue = (m_BaseDPS[Level-1][0] / 3.0f);
        }
        else
        {
            returnValue = m_BaseDPS[Level-1][0] * ((float)2 / (float)3);
        }

        return returnValue;
    }

    public float ItemBaseArmour(int Level, int Rarity, int Variation, InventorySlot Slot)
    {
        float bonusArmour = m_ItemBaseArmour[Level - 1];
        // Rarity multiplies the base, so rarity 0 gives 0 armour. For example, a base of 20 at
        // rarity 3 is 60, and a random draw of 5 makes it 63 before the slot adjustment.
        bonusArmour *= Rarity;

        float random = RandomNumber.Range(-Variation, Variation);
        bonusArmour *= 1.0f + (random / 100.0f);

        bonusArmour = CombatData.ModifyArmourItemStatForSlot(bonusArmour, Slot);

        return bonusArmour;
    }

    public float SpiritstoneBaseArmour(int Level, int Rarity, int Variation)
    {
        // Unlike BaseCorestoneDPS, Rarity is 1-based here, indexing Rarity - 1.
        float bonusArmour = m_SpiritStoneBonusArmour[Level - 1][Rarity - 1];

        bonusArmour *= 1.0f + (Variation / 100.0f);

        return bonusArmour;
    }

    public int MaxFragmentRange(CorestoneItem.CorestoneType Type, int Rarity, bool IsSpecial)
    {
        // Rarity is 1-based and selects the range set; the range itself picks a random value for
        // the type.
        return m_MaxFragmentRanges[Rarity - 1].GetRandomValue(Type, IsSpecial);
    }

    public void Initialise()
    {
        InitialiseUIStatStringBuilders();
    }

    /// <summary>
    /// Fills every table the DPS, armour and fragment lookups read, and returns true regardless of
    /// what was loaded.
    /// </summary>
    public bool Load()
    {
        m_BaseDPS = DataHelper.Load<float[][]>("BaseDPS", "data");
        m_ItemBaseArmour = DataHelper.Load<float[]>("ItemBaseArmour", "data");
        m_SpiritStoneBonusArmour = DataHelper.Load<float[][]>("SpiritStoneBonusArmour", "data");
        m_MaxFragmentRanges = DataHelper.Load<MaxFragmentRanges[]>("MaxFragmentRanges", "MaxFragmentRanges", "MaxFragmentRanges");

        return true;
    }

    public StatsArray GenerateCorestoneStatList(int corestoneID, int Level)
    {
        // Cleared first, so an id that is not a corestone returns an empty array rather than the
        // previous result.
        m_WorkStatsArray.ClearEntries();

        if (GameCoreClient.UserInventoryClient.GetItem(corestoneID) is CorestoneItem _Item)
        {
            // Zeroes the values while keeping one entry per stat, so the item adds onto a clean
            // slate.
            m_FullStatsArray.ClearValues();

            _Item.AdjustCharacterStats(Level, m_FullStatsArray, false, false);

            int NumStats = m_FullStatsArray.m_StatList.Count;
            for (int StatIterator = 0; StatIterator < NumStats; StatIterator++)
            {
                // Only stats the item changed to a nonzero value reach the result, in enum order.
                if (m_FullStatsArray.Value((StatsComponent.Stat)StatIterator) != 0)
                {
                    m_WorkStatsArray.AddEntry(m_FullStatsArray.m_StatList[StatIterator]);
                }
            }
        }

        return m_WorkStatsArray;
    }

    public StatsArray GenerateItemStatList(Item item)
    {
        m_WorkStatsArray.ClearEntries();

        if (item != null)
        {
            m_FullStatsArray.ClearValues();

            // The two type checks are independent, and the corestone branch uses the player's
            // current level.
            if (item is ArmourItem _ArmourItem)
            {
                _ArmourItem.AdjustCharacterStats(m_FullStatsArray, false, false);
            }
            if (item is CorestoneItem _CorestoneItem)
            {
                _CorestoneItem.AdjustCharacterStats(PlayerBase.Player.CharacterLevel(), m_FullStatsArray, false, false);
            }

            int NumStats = m_FullStatsArray.m_StatList.Count;
            for (int StatIterator = 0; StatIterator < NumStats; StatIterator++)
            {
                if (m_FullStatsArray.Value((StatsComponent.Stat)StatIterator) != 0)
                {
                    m_WorkStatsArray.AddEntry(m_FullStatsArray.m_StatList[StatIterator]);
                }
            }
        }

        return m_WorkStatsArray;
    }

    public StatsArray GenerateItemStatList(InventoryItem _InventoryItem, bool bIgnoreEquipperCorestone)
    {
        m_WorkStatsArray.ClearEntries();

        if ((_InventoryItem != null) && (_InventoryItem.IsEmpty == false))
        {
            m_FullStatsArray.ClearValues();

            if (_InventoryItem.Item(GameCoreClient.UserInventoryClient) is ArmourItem _ArmourItem)
            {
                _ArmourItem.AdjustCharacterStats(m_FullStatsArray, false, false);
            }

            // The corestone used is the equipped one, unless it is ignored or the id is 0.
            // Otherwise it is the inventory item itself, if that is a corestone. For example, an
            // armour piece with no equipped corestone adds only its own stats.
            int CorestoneToUse = _InventoryItem.m_EquippedCorestoneID;
            if(bIgnoreEquipperCorestone == true)
            {
                CorestoneToUse = 0;
            }

            CorestoneItem _Item = (CorestoneToUse != 0) ? GameCoreClient.UserInventoryClient.GetItem(CorestoneToUse) as CorestoneItem : _InventoryItem.Item(GameCoreClient.UserInventoryClient) as CorestoneItem;
            if (_Item != null)
            {
                _Item.AdjustCharacterStats(PlayerBase.Player.CharacterLevel(), m_FullStatsArray, false, false);
            }


            int NumStats = m_FullStatsArray.m_StatList.Count;
            for (int StatIterator = 0; StatIterator < NumStats; StatIterator++)
            {
                if (m_FullStatsArray.Value((StatsComponent.Stat)StatIterator) != 0)
                {
                    m_WorkStatsArray.AddEntry(m_FullStatsArray.m_StatList[StatIterator]);
                }
            }
        }

        return m_WorkStatsArray;
    }

    public float GetWeaponDPS(SyncableAttachmentItem _AttachedItem, int Level, bool IsOffHand)
    {
        // Returns 0 when nothing is attached or the attachment is not a weapon.
        if (_AttachedItem.m_Item != null)
        {
            if (_AttachedItem.m_Item.Item(GameCoreClient.UserInventoryClient) is WeaponItem _WeaponItem)
            {
                bool bWeaponIs2H = _WeaponItem.IsTwoHandedWeapon();
                float BaseDPS = BaseWeaponDPS(bWeaponIs2H, IsOffHand, Level);
                
                // The attachment's level, within the range 1 to 50, is remapped onto 0 to 4000.
                // The level bonus starts from a quarter of the base DPS, scaled by that score, and
                // is quartered again when no accessory is attached.
                float percentageScore = FloatExt.RemapValueInRange(_AttachedItem.m_Level, 1f, 50f, 0f, 4000f);
                float LevelBonus      = (BaseDPS * 0.25f) * (1f + percentageScore.Percent());
                
                if(_AttachedItem.m_AccessoryID == AccessoryId.INVALID)
                {
                    LevelBonus *= 0.25f;
                }
                
                BaseDPS += LevelBonus;

                if (_AttachedItem.EquippedCorestoneID != 0)
                {
                    if (GameCoreClient.UserInventoryClient.GetItem(_AttachedItem.EquippedCorestoneID) is CorestoneItem _Item)
                    {
                        // An off-hand weapon gains half of its corestone's DPS, and a main-hand
                        // weapon gains all of it.
                        if (IsOffHand == true)
                        {
                            BaseDPS += _Item.GetCorestoneDPS(Level) * 0.5f;
                        }
                        else
                        {
                            BaseDPS += _Item.GetCorestoneDPS(Level);
                        }
                    }
                }

                return BaseDPS;
            }
        }


        return 0;
    }

    public float GetCorestoneDPS(CorestoneItem.CorestoneType Type, int Rarity, int Level, int TotalPointsSpent)
    {
        // Goes through the GameCore.ItemManager instance rather than this one, with no variation.
        // Spent points raise DPS by 0.75% each for warstones and 1.5% for other types. For
        // example, 20 points give ×1.15 and ×1.3.
        float BaseDPS = GameCore.ItemManager.BaseCorestoneDPS(Type == CorestoneItem.CorestoneType.WarStone, Level, Rarity, 0);
        BaseDPS *= 1 + (TotalPointsSpent * ((Type == CorestoneItem.CorestoneType.WarStone) ? 0.0075f : 0.015f));

        return BaseDPS;
    }

    public float GetCorestoneArmour(int Rarity, int Level, int TotalPointsSpent)
    {
        float BaseArmour = SpiritstoneBaseArmour(Level, Rarity, 0);
        // Each spent point adds 1.5%, so 20 points multiply the base armour by 1.3.
        BaseArmour *= 1 + (TotalPointsSpent * 0.015f);

        return BaseArmour;
    }
}
