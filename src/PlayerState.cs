/*
 * Keeps a player's progression and session settings in Sync wrapper fields (XP, level, mastery,
 * talents, combos, pets, difficulty and dungeon values) and works out gameplay answers from them.
 * Level and mastery feed the XP threshold methods. Talent entries feed the point totals and
 * ability unlocks. The recommended and current difficulty values combine into a capped level
 * difficulty. Ability checks find the character's config through CharacterID, which returns 0
 * unless a subclass overrides it. Loot, XP awarding, inventory, audio and LED members throw in
 * this base, so a concrete subclass has to supply whichever of them get called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

using Framework;
using Framework.UnityPort;
using static Framework.Led;

public abstract class PlayerState : NetworkBehaviour
{
    /// <summary>
    /// Minimum player level for each combo slot, indexed by slot: slots 0 to 2 are open from level
    /// 1, slot 3 from level 25 and slot 4 from level 35.
    /// </summary>
    public static int[] s_ComboLevelUnlocks = { 1, 1, 1, 25, 35 };

    [SyncAuto]
    [SerializeField]
    protected SyncValueFloat playerXP; //value as a float

    [SyncAuto]
    [SerializeField]
    protected SyncValueInt playerLevel;

    [SyncAuto]
    [SerializeField]
    protected SyncValueInt m_MasteryLevel;

    [SyncAuto]
    [SerializeField]
    protected SyncSetInt tutorialData;

    /// <summary>
    /// The constructor sets both IDs to -1 to mean no map, and IsDungeon treats any DungeonMapID
    /// other than -1 as being in a dungeon.
    /// </summary>
    public int CurrentMapID { get; protected set; }
    public int DungeonMapID { get; protected set; }

    public PlayerState()
    {
        CurrentMapID = -1;
        DungeonMapID = -1;
    }

    public bool IsDungeon
    {
        get
        {
            return DungeonMapID != -1;
        }
    }

    [SyncAuto]
    [SerializeField]
    public SyncArrayInt mapsVisited;

    [SyncAuto]
    [SerializeField]
    protected SyncArrayInt m_AssignedCombos;
    /// <summary>
    /// A plain list rather than a Sync field, with room for 16 entries. AvailableCombos hands out
    /// this same list, so any change a caller makes to it shows up here.
    /// </summary>
    protected List<int> m_AvailableCombos = new List<int>(16);

    [SyncAuto]
    [SerializeField]
    public SyncValueInt m_CurrentPetID;

    [SyncAuto]
    [SerializeField]
    public SyncValueInt m_CurrentActivePetID;

    [SyncAuto]
    [SerializeField]
    public SyncValueInt m_RecommendedDifficulty;


    /// <summary>
    /// Offset adjusted by the character so they're balanced against the dungeon they're in
    /// </summary>
    [SyncAuto]
    [SerializeField]
    public SyncValueInt m_CurrentDifficulty;

    /// <summary>
    /// The selected difficulty level for a dungeon to add to the recommended Difficulty
    /// </summary>
    [SyncAuto]
    [SerializeField]
    public SyncValueInt m_DungeonDifficulty;

    [SyncAuto]
    [SerializeField]
    public SyncValueInt m_NormalDifficultyOffset;



    [SyncAuto]
    [SerializeField]
    protected SyncTalentArray m_Talents;

    [SyncAuto]
    [SerializeField]
    public SyncableCardFollowerProfileRef m_CardFollower;

    [SyncAuto]
    [SerializeField]
    protected SyncArrayInt m_HudAbilities;

    [SyncAuto]
    [SerializeField]
    public SyncableComboDataRef m_ComboData;

    [SyncAuto]
    [SerializeField]
    public SyncValueBool m_AutoRetaliate;

    [SyncAuto]
    [SerializeField]
    public SyncValueBool m_LootNotifications;

    [SyncAuto]
    [SerializeField]
    public SyncZoneEntryPointProfileDictionary m_ZoneEntryPoints;

    [SyncAuto]
    [SerializeField]
    public SyncValueFloat m_dungeonTimer;

    [SyncAuto]
    [SerializeField]
    public SyncValueFloat m_dungeonXP;

    [SyncAuto]
    [SerializeField]
    protected SyncArrayInt m_dungeonTokenTotals;

    public virtual int PlayerLevel
    {
        get
        {
            return playerLevel.Value;
        }

        protected set
        {
            playerLevel.Value = value;
        }
    }

    [SyncAuto]
    [SerializeField]
    protected SyncRef<StatsArrayEntry> m_figureBonusStat = new SyncRef<StatsArrayEntry>();

    public StatsArrayEntry FigureBonusStats
    {
        get
        {
            return m_figureBonusStat.Value;
        }

        set
        {
            m_figureBonusStat.Value = value;
        }
    }

    public List<int> AvailableCombos()
    {
        return m_AvailableCombos;
    }

    public SyncArrayInt AssignedCombos()
    {
        return m_AssignedCombos;
    }

    public SyncTalentArray Talents()
    {
        return m_Talents;
    }

    public SyncArrayInt HudAbilities()
    {
        return m_HudAbilities;
    }

    public SyncArrayInt DungeonTokenTotals()
    {
        return m_dungeonTokenTotals;
    }

    public int MasteryLevel()
    {
        return m_MasteryLevel.Value;
    }
    /// <summary>
    /// slotIndex must be 0 to 4, because any other value runs past s_ComboLevelUnlocks and throws.
    /// Example: a level 30 player has slot 3 unlocked but not slot 4.
    /// </summary>
    public bool IsComboSlotUnlocked(int slotIndex)
    {
        if (PlayerLevel < s_ComboLevelUnlocks[slotIndex])
            return false;

        return true;
    }

    public float PlayerXP()
    {
        return (float)playerXP;
    }

    /// <summary>
    /// Places the mastery XP threshold on an exponential curve from 3000 at level 0 to 1,500,000 at
    /// level 3000. The level is clamped to Peak, so every level from 3000 up returns 1,500,000. The
    /// fraction (1.25^(level*0.005) - 1) / (1.25^15 - 1) picks the point between the two ends, and
    /// the result is rounded to a whole number.
    /// </summary>
    public float NextMasteryLevelXP(int CurrentLevel)
    {
        float FirstValue = 3000.0f;
        float LastValue = 1500000.0f;
        float Peak = 3000.0f;

        float SumSoFar = Mathf.Pow(1.25f, Mathf.Min(Peak, CurrentLevel) * 0.005f) - 1;
        float Max = Mathf.Pow(1.25f, Peak * 0.005f) - 1;

        return Mathf.Round(SumSoFar / Max * (LastValue - FirstValue) + FirstValue);
    }

    /// <summary>
    /// Returns the XP needed to finish the current level. While the level still indexes into the
    /// CombatData XP curve it uses that entry; once the level reaches the curve's length it uses
    /// the threshold for the current mastery level.
    /// </summary>
    public float PlayerLevelMaxXP()
    {
        int level = (int)playerLevel;

        if (level >= CombatData.m_XPCurve.Length)
        {
            return NextMasteryLevelXP(m_MasteryLevel);
        }

        return CombatData.m_XPCurve[level];
    }


    public int GetUnspentTalentPoints()
    {
        //first point comes after 9 levels, then increases at one point per level thereafter, maximum of 41 points as thats the max value of the price curve
        int talentPointsEarned = Mathf.Clamp(PlayerLevel - 9, 0, 41);

        // No floor is applied after the subtraction, so the result goes below zero if more points
        // are spent than earned. Example: level 20 earns 11 points, and with 4 spent this returns
        // 7.
        talentPointsEarned -= GetTotalTalentPointsSpent();

        return talentPointsEarned;
    }

    /// <summary>
    /// Adds up m_PointsSpent over every talent entry, whatever its tree, and gives 0 when there are
    /// no talents.
    /// </summary>
    public int GetTotalTalentPointsSpent()
    {
        int TalentsSpent = 0;
        for( int TalentIndex = 0; TalentIndex < m_Talents.Count; ++TalentIndex )
        {
            TalentsSpent += m_Talents[TalentIndex].m_PointsSpent;
        }

        return TalentsSpent;
    }

    /// <summary>
    /// The same sum, but only over entries whose m_TalentTreeIndex matches treeindex; a tree index
    /// that no entry uses gives 0.
    /// </summary>
    public int GetTalentTreePointsSpent( int treeindex )
    {
        int TreePointsSpent = 0;
        for( int TalentIndex = 0; TalentIndex < m_Talents.Count; ++TalentIndex )
        {
            if( m_Talents[TalentIndex].m_TalentTreeIndex != treeindex )
                continue;
            TreePointsSpent += m_Talents[TalentIndex].m_PointsSpent;
        }

        return TreePointsSpent;
    }

    /// <summary>
    /// GetPlayerConfig looks up whatever ID this returns in GameCore.CharacterDatabase.
    /// </summary>
    public virtual int CharacterID()
    {
        return 0;
    }

    public PlayerConfig GetPlayerConfig()
    {
        int id = CharacterID();
        PlayerConfig pConfig = GameCore.CharacterDatabase.GetPlayer(id);
        return pConfig;
    }

    /// <summary>
    /// An AbilityID with no list entry counts as locked. The lock type picks which value is
    /// compared with m_LockValue: the player level, or the points spent in talent tree 1 for
    /// PrimaryTalent, tree 0 for SecondaryTalent1 and tree 2 for SecondaryTalent2.
    /// </summary>
    public bool IsAbilityUnLocked(int AbilityID)
    {
        PlayerConfig targetPlayerConfig = GetPlayerConfig();

        AbilityListEntry entry = targetPlayerConfig.GetAbilityListEntry(AbilityID);
        if (entry == null)
            return false;

        int value = 0;
        // Any other lock type leaves value at 0, so the ability is unlocked only when m_LockValue
        // is 0 or less.
        switch (entry.m_LockType)
        {
            case AbilityListEntry.LockType.Level:
                value =(int) playerLevel;
                break;
            case AbilityListEntry.LockType.PrimaryTalent:
                value = GetTalentTreePointsSpent(1);
                break;
            case AbilityListEntry.LockType.SecondaryTalent1:
                value = GetTalentTreePointsSpent(0);
                break;
            case AbilityListEntry.LockType.SecondaryTalent2:
                value = GetTalentTreePointsSpent(2);
                break;
        }

        return value >= entry.m_LockValue;
    }

    /// <summary>
    /// Inside a dungeon m_CurrentDifficulty is used on its own; elsewhere it is added as an offset
    /// to the recommended difficulty. Either way the result is capped at 50. Example: outside a
    /// dungeon, recommended 30 and current 5 give 35.
    /// </summary>
    public int LevelDifficulty()
    {
        int value = IsDungeon ? m_CurrentDifficulty.Value : m_RecommendedDifficulty.Value + m_CurrentDifficulty.Value;

        return Mathf.Min(value, 50);
    }

    public int PlayerDifficulty()
    {
        return Mathf.Min(m_RecommendedDifficulty.Value, 50);
    }

    /// <summary>
    /// Level difficulty minus the capped recommended difficulty. Example: outside a dungeon,
    /// recommended 30 and current 5 give 35 - 30 = 5. In a dungeon, current 45 and recommended 60
    /// give 45 - 50 = -5.
    /// </summary>
    public int DifficultyOfffset()
    {
        return LevelDifficulty() - PlayerDifficulty();
    }

    /// <summary>
    /// This and the virtual members below it throw NotImplementedException in this base, so only a
    /// subclass override makes them callable.
    /// </summary>
    public virtual void SpawnLootAtPlayer(int dropTableID)
    {
        throw new NotImplementedException();
    }

    public virtual void SpawnLootAtItem(int dropTableID, string key)
    {
        throw new NotImplementedException();
    }

    public virtual void AwardXP(float value)
    {
        throw new NotImplementedException();
    }

    public virtual PlayerInventory Inventory
    {
        get
        {
            throw new NotImplementedException();
        }
    }
    
    public virtual void RemoveInventoryItems( int itemID, int count )
    {
        throw new NotImplementedException();
    }

    public virtual void PlayToyAudio(int id)
    {
        throw new NotImplementedException();
    }

	public virtual void PlayFigureAudio( string category )
	{
		throw new NotImplementedException();
	}

	public virtual void PlayFigureAudio( int clip )
	{
		throw new NotImplementedException();
	}

	public virtual void PlayFigureSfx( string category )
	{
		throw new NotImplementedException();
	}

	public virtual void PlayFigureBinarySequence( string category )
	{
		throw new NotImplementedException();
	}

    public virtual void SetFigureLED(Color32 colour, float fadeSpeed)
    {
        throw new NotImplementedException();
    }

    public virtual void SetFigureLED(LedFlag channel, Color32 colour, float fadeSpeed)
    {
        throw new NotImplementedException();
    }

    public virtual void SetAccessoryLED(AccessorySlot accessorySlot, Color32 colour, float fadeSpeed)
    {
        throw new NotImplementedException();
    }

    public virtual void SetAccessoryLED(AccessorySlot accessorySlot, LedFlag channel, Color32 colour, float fadeSpeed)
    {
        throw new NotImplementedException();
    }

    public virtual bool IsToyConnected
    {
        get
        {
            throw new NotImplementedException();
        }
    }
}
