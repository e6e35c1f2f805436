using UnityEngine;
using Framework;

[System.Serializable]
public class PetStatsComponent : NPCStatsComponent
{
	PetControl			m_PetControl;

	public PetStatsComponent()
	{

	}

	public override void Create(ControllableCharacterBase _CharacterBase)
	{
		base.Create(_CharacterBase);

		m_PetControl = _CharacterBase as PetControl;
	}


	public override void OnEnable()
	{
		base.OnEnable();
		GameEventManager.OnCalculatePetStats.AddListener(OnCalculatePetStats);
	}

	public override void OnDisable()
	{
		base.OnDisable();
		GameEventManager.OnCalculatePetStats.RemoveListener(OnCalculatePetStats);
	}

    /// <summary>
    /// Only NPC-summoned pets take level and difficulty changes from the base NPC rules; other
    /// types get their level from the owner, profile or follower.
    /// </summary>
    protected override void OnLevelOrDifficultyChanged()
    {
        if(m_PetControl.m_PetType == CharacterBase.PetType.NPCSummoned)
        {
            base.OnLevelOrDifficultyChanged();
        }
    }

	public void OnCalculatePetStats(GameEventManager.PetStatsEventType EventType)
	{
		// These types ignore the event; NPC-summoned stats come from the base NPC rules and card
		// followers' from the follower profile.
		if (m_PetControl.m_PetType == CharacterBase.PetType.CardFollower || m_PetControl.m_PetType == CharacterBase.PetType.NPCSummoned)
		{
			return;	
		}

		if (m_PetControl.m_PetType == CharacterBase.PetType.StandardSpiritAndBattleStone || m_PetControl.m_PetType == CharacterBase.PetType.StandardWarstone)
		{
			// This event only refreshes the cached max health from the current stats and the
			// profile level, without recalculating any stats.
			if (EventType == GameEventManager.PetStatsEventType.PlayerInventoryChange)
			{
				m_CachedMaxHealth = CalcMaxHealth(m_CurrentStats, m_PetControl.Owner(), m_PetControl.PetProfile().m_Level);
				return;
			}
		}

		CalculateCurrentStats();
	}

	public override void CalculateCurrentStats()
	{
		m_CurrentStats.ClearValues();

		switch(m_PetControl.m_PetType)
		{
		case CharacterBase.PetType.NPCSummoned:
		{
			base.CalculateCurrentStats();
			// An NPC-summoned pet always shows its owner's level.
			m_PetControl.m_CharacterLevel	= m_PetControl.Owner().CharacterLevel();
		}
		return;

		case CharacterBase.PetType.PlayerSummoned:
		{
			// Calculate from Pet / owner level
			CalculatePetStats(m_PetControl.m_PetType, null, m_PetControl.Owner(), m_PetControl.HasDPSTag(), m_CurrentStats, ref m_PetControl.m_CharacterLevel, ref m_CachedMaxHealth);
		}
		break;

		case CharacterBase.PetType.CardFollower:
		{
			CalculatePetStats(m_PetControl.m_PetType, null, m_PetControl.Owner(), false, m_CurrentStats, ref m_PetControl.m_CharacterLevel, ref m_CachedMaxHealth);
		}
		break;

		case CharacterBase.PetType.StandardSpiritAndBattleStone:
		case CharacterBase.PetType.StandardWarstone:
		{
			CalculatePetStats(m_PetControl.m_PetType, m_PetControl.PetProfile(), m_PetControl.Owner(), false, m_CurrentStats, ref m_PetControl.m_CharacterLevel, ref m_CachedMaxHealth);
		}
		break;
		}

		ApplyAbilityStats();
		// Weapon data is reset after ApplyAbilityStats so a weapon equipped through an ability is
		// picked up.
		m_CharacterBase.CombatHandler().ResetWeaponData(true);	// need to do this here after ApplyAbilityStats in case a new weapon has been equipped
	}

	public override float MaxHealth()
	{
		return m_CachedMaxHealth;
	}

	/// <summary>
	/// Fills _StatsArray and sets Level and MaxHealth for the pet type. Types not handled leave the
	/// array empty and Level unchanged, but MaxHealth is still calculated.
	/// </summary>
	public static void CalculatePetStats(CharacterBase.PetType _PetType, SyncablePetProfile _PetProfile, ControllableCharacterBase Owner, bool IsSummonedDPSPet, StatsArray _StatsArray, ref int Level, ref float MaxHealth)
	{
		_StatsArray.ClearValues();

		switch (_PetType)
		{
		case CharacterBase.PetType.PlayerSummoned: // Give them a flat amount of stats from the player ...
		{
			Level = Owner.CharacterLevel();
			float	LevelBonus = CombatData.PetLevelBonus(Level);
			float	DPS = 0.0f;
            if (IsSummonedDPSPet)
            {
                // DPS pets get 3.5 times the owner's DPS and others 0.35 times; an owner with 100
                // DPS gives 350 or 35.
                DPS = Owner.GetStatsComponent().m_CurrentStats.Value(StatsComponent.Stat.DPS) * 3.5f;
            }
            else
            {
                DPS = Owner.GetStatsComponent().m_CurrentStats.Value(StatsComponent.Stat.DPS) * 0.35f;
            }
			_StatsArray.AddValue(StatsComponent.Stat.DPS, DPS);
			_StatsArray.AddValue(StatsComponent.Stat.Armour, LevelBonus * 50.0f);
			_StatsArray.AddValue(StatsComponent.Stat.Vitality, LevelBonus);
		}
		break;

		case CharacterBase.PetType.CardFollower: // They already have their stats defined in the profile on the server that we look up from
		{
			PlayerBase Player = Owner as PlayerBase;
			// With an owner that is not a player, the stats stay empty and the level is left as
			// passed in.
			if (Player != null)
			{
				SyncableCardFollowerProfile FollowerProfile = Player.GetPlayerState().m_CardFollower.Value;
				Level = FollowerProfile.m_Level;
				_StatsArray.ImportStatList(FollowerProfile.m_Stats.m_StatList);
			}
		}
		break;

		case CharacterBase.PetType.StandardWarstone:
		case CharacterBase.PetType.StandardSpiritAndBattleStone: // Stats come from the pet profile and its corestones
		{					
			// Stone pets need a profile here; PetProfile is null for owners that are not players.
			Level = _PetProfile.m_Level;

			float	Pet_WeaponDPS = GameCore.ItemManager.BaseWeaponDPS(true, false, Level);
			float	Pet_LevelBonus = CombatData.PetLevelBonus(Level);

			#region Base Stats

			_StatsArray.AddValue(StatsComponent.Stat.Vitality, Pet_LevelBonus * 6.0f); // Give it vitality based on the pet's level
			_StatsArray.AddValue(StatsComponent.Stat.Armour, Pet_LevelBonus * 5.0f);     // Give it armor based on the pet's level
			_StatsArray.AddValue(StatsComponent.Stat.DPS, Pet_WeaponDPS + Pet_LevelBonus);    // Define the series of dps stats the pet will have, based on the pet's level

			#endregion

			#region Stats From Corestones

			float	ExtraDPS = 0.0f; // A value to hold the extra dps that was removed from a pet's main stat and added into it's health

			if (_PetType == CharacterBase.PetType.StandardWarstone) // If it's a warstone, do this stuff
			{
				if (_PetProfile.m_Corestones[0] != 0) // If it's got a corestone ...
				{
					StatsArray	AddedCoreStoneStats = GameCore.ItemManager.GenerateCorestoneStatList(_PetProfile.m_Corestones[0], Level);
					_StatsArray.IncreaseStatsFromArray(AddedCoreStoneStats);

					CorestoneItem	Corestone = GameCoreClient.UserInventoryClient.GetItem(_PetProfile.m_Corestones[0]) as CorestoneItem;

					float	CorestoneDPS = Corestone != null ? Corestone.GetCorestoneDPS(Level) : 0.0f;
					// 35% of the warstone's DPS moves into armour, and 5% of that amount is added
					// to vitality below. A stone DPS of 200 gives -70 DPS, +70 armour and +3.5
					// vitality.
					_StatsArray.AddValue(StatsComponent.Stat.DPS, CorestoneDPS * -0.35f);						// Decrease dps by 35% and generate a new "max health" value out of this later
					ExtraDPS = CorestoneDPS * 0.35f;
					_StatsArray.AddValue(StatsComponent.Stat.Armour, ExtraDPS);
				}
			}
			else
			{
				if (_PetProfile.m_Corestones[0] != 0) // If it's got a spirit stone ...
				{
					StatsArray	AddedCoreStoneStats = GameCore.ItemManager.GenerateCorestoneStatList(_PetProfile.m_Corestones[0], Level);
					_StatsArray.IncreaseStatsFromArray(AddedCoreStoneStats);
				}

				if (_PetProfile.m_Corestones[1] != 0) // If it's got a battlestone ...
				{
					StatsArray	AddedCoreStoneStats = GameCore.ItemManager.GenerateCorestoneStatList(_PetProfile.m_Corestones[1], Level);
					_StatsArray.IncreaseStatsFromArray(AddedCoreStoneStats);

					CorestoneItem	Corestone = GameCoreClient.UserInventoryClient.GetItem(_PetProfile.m_Corestones[1]) as CorestoneItem;

					float	CorestoneDPS = Corestone != null ? Corestone.GetCorestoneDPS(Level) : 0.0f;
					// The battlestone moves 10% of its DPS the same way; a stone DPS of 200 gives
					// -20 DPS, +20 armour and +1 vitality.
					_StatsArray.AddValue(StatsComponent.Stat.DPS, CorestoneDPS * -0.1f);
					ExtraDPS = CorestoneDPS * 0.1f;
					_StatsArray.AddValue(StatsComponent.Stat.Armour, ExtraDPS);
				}
			}

			#endregion

			_StatsArray.AddValue(StatsComponent.Stat.Vitality, ExtraDPS * 5.0f.Percent());

		}
		break;
		}
		MaxHealth = CalcMaxHealth(_StatsArray, Owner, Level);
	}

	static float CalcMaxHealth(StatsArray _StatsArray, ControllableCharacterBase Owner, int Level)
	{
		float	Result = CombatData.CharacterBaseHealth(Level);

		// Each vitality point adds 0.135% to base health, so 100 vitality gives 1.135 times base
		// health.
		Result = Result * (1.0f + (_StatsArray.Value(StatsComponent.Stat.Vitality) * 0.135f).Percent());

		// The owner's leadership then scales the result, 1% per point; 20 leadership gives 1.2
		// times.
		float	BonusScaler = Owner.GetStatsComponent().m_CurrentStats.Value(StatsComponent.Stat.Leadership);
		Result = Result * (1.0f + (BonusScaler * 1.0f).Percent());

		return Result;
	}
}
