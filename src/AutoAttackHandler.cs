/*
 * Runs each hand's automatic attack timing and works out the damage per hit for a character.
 * AutoAttackHandler owns three AutoAttackEntry slots, and only entries 0 and 1 are loaded here.
 * InitialiseWeapons picks the NPC, pet or player path, and that path fills each entry with a
 * weapon, a DPS value and an attack rate. When both hands hold weapons, one entry becomes the main
 * hand, its rate is retimed to a whole-number ratio of the other hand's delay, and the starting
 * timers are offset. Combat code polls IsReadyToAttack for each index and then reads damage,
 * element and weapon data through the index accessors.
 */
using Framework;
using UnityEngine;

[System.Serializable]
public class AutoAttackEntry
{
    /// <summary>
    /// The timer has to exist before Initialise runs, because Initialise(null, ...) always ends in
    /// Deactivate, which disables that timer. That early return also means Initialise does not
    /// touch m_CharacterBase, which is only assigned afterwards.
    /// </summary>
    public AutoAttackEntry(ControllableCharacterBase _CharacterBase, int Index)
    {
        m_AttackTimer = new Timer();
        Initialise(null, 0.0f, false);

        m_CharacterBase = _CharacterBase;
        m_CombatHandler = _CharacterBase.CombatHandler();
        m_AttackElement = Element.None;
        m_LeftRight = Index;
    }

    /// <summary>
    /// Gives the delay before the first swing after a fresh start. For players it is the adjusted
    /// delay minus the combat handler's reduction, floored at zero: a delay of 0.8 with a reduction
    /// of 0.3 gives 0.5, and a reduction of 1.0 gives 0. Every other character gets 0, so its timer
    /// starts already at zero.
    /// </summary>
    private float GetReducedAttackRestartTime()
    {
        if (m_CharacterBase.IsPlayer())
        {
            float ReducedRestartTime = Mathf.Max(m_AdjustedAttackDelay - m_CombatHandler.AutoAttackRestartReduction(), 0.0f);
            return ReducedRestartTime;
        }

        return 0.0f;
    }

    /// <summary>
    /// Loads a player hand from its attachment slot. A null slot or an item ID of 0 leaves the
    /// entry deactivated. FromStatChange keeps the full delay so that a stat refresh does not grant
    /// an early swing. Otherwise the first swing uses the reduced restart time.
    /// </summary>
    public void Initialise(SyncableAttachmentItem _AttachedItem, float DPS, bool FromStatChange)
    {
        // The resolved item must be a WeaponItem. Any other item type gives null and deactivates
        // the entry.
        m_WeaponItem = (_AttachedItem != null && _AttachedItem.ItemID != 0) ? _AttachedItem.m_Item.Item(GameCoreClient.UserInventoryClient) as WeaponItem : null;
        if (m_WeaponItem == null)
        {
            Deactivate();
            return;
        }

        m_DPS = DPS;
        m_BaseAttackRate = m_AttackRate = m_WeaponItem.m_AttackRate;
        m_DamageAdjust = 1.0f;

        m_AdjustedAttackDelay = CalculateAttackDelay(m_AttackRate);
        float Delay = m_AdjustedAttackDelay;

        if (!FromStatChange)
        {
            Delay = GetReducedAttackRestartTime();
        }

        m_AttackTimer.Start(Delay, false);

        // Get the Element that gets applied with this hand's autoattack
        m_AttackElement = Element.None;
        m_ChanceToStat = StatsComponent.Stat.None;
        // _AttachedItem cannot be null here, since a null slot already returned through the weapon
        // check above.
        if (_AttachedItem.EquippedCorestoneID != 0)
        {
            CorestoneItem Corestone = GameCoreClient.UserInventoryClient.GetItem(_AttachedItem.EquippedCorestoneID) as CorestoneItem;
            if (Corestone != null)
            {
                m_AttackElement = Corestone.m_Element;
                m_ChanceToStat = Corestone.GetChanceToStat();
            }
        }

        // An equipped corestone's element takes priority. The weapon's own element is only a
        // fallback when no corestone element was found.
        if (m_AttackElement == Element.None)
        {
            m_AttackElement = m_WeaponItem.m_Element;
        }

        // XOR swaps the hands when animations are mirrored. Slot 0 on a mirrored character gives 1
        // and so drives RightHandAttackType, while slot 1 gives 0. Any nonzero result, including
        // slot 2, selects the right-hand parameter.
        int AnimationHand = m_LeftRight ^ (m_CharacterBase.AreAnimsMirrored() ? 1 : 0);
        m_CharacterBase.CharacterAnimationController().SetFloatParameter(AnimationHand == 0 ? "LeftHandAttackType" : "RightHandAttackType", (int)m_WeaponItem.m_AttackType);
    }

    /// <summary>
    /// NPC and pet version of Initialise. The rate comes from config instead of the weapon. The
    /// reduced first delay applies only while the combat handler reports no attack yet. The element
    /// is always None.
    /// </summary>
    public void InitialiseForNPC(WeaponItem _WeaponItem, float DPS, float AttackRate, bool FromStatChange)
    {
        m_WeaponItem = _WeaponItem;
        if (m_WeaponItem == null)
        {
            Deactivate();
            return;
        }

        m_DPS = DPS;
        m_BaseAttackRate = m_AttackRate = AttackRate;
        m_DamageAdjust = 1.0f;

        m_AdjustedAttackDelay = CalculateAttackDelay(m_AttackRate);
        float Delay = m_AdjustedAttackDelay;

        if (!FromStatChange && !m_CharacterBase.CombatHandler().HasAttacked())
        {
            Delay = GetReducedAttackRestartTime();
        }

        m_AttackTimer.Start(Delay, false);

        m_AttackElement = Element.None;

        int AnimationHand = m_LeftRight ^ (m_CharacterBase.AreAnimsMirrored() ? 1 : 0);
        m_CharacterBase.CharacterAnimationController().SetFloatParameter(AnimationHand == 0 ? "LeftHandAttackType" : "RightHandAttackType", (int)_WeaponItem.m_AttackType);
    }

    /// <summary>
    /// Retimes this entry as the main hand while leaving m_BaseAttackRate alone, so WeaponDamage
    /// can still divide by the original rate.
    /// </summary>
    public void ModifyForOffHand(float NewAttackRate, AutoAttackEntry OtherWeapon, bool FromStatChange)
    {
        m_AttackRate = NewAttackRate;

        // This equals BaseRate / NewAttackRate, which keeps the damage per second unchanged when
        // the rate changes. For example, base 1.0 raised to 1.5 gives two thirds of the damage per
        // hit at two thirds of the delay.
        m_DamageAdjust = 1.0f / NewAttackRate / (1.0f / m_BaseAttackRate);

        m_AdjustedAttackDelay = CalculateAttackDelay(m_AttackRate);

        float Delay = m_AdjustedAttackDelay;

        if (!FromStatChange && !m_CharacterBase.CombatHandler().HasAttacked())
        {
            Delay = GetReducedAttackRestartTime();
        }

        m_AttackTimer.Start(Delay, false);

        // After the restart, the remaining time is changed by half of the shorter of the two
        // hands' delays. With delays of 0.5 and 1.0, it is changed by 0.25.
        float ShortestDelay = m_AdjustedAttackDelay < OtherWeapon.m_AdjustedAttackDelay ? m_AdjustedAttackDelay : OtherWeapon.m_AdjustedAttackDelay;
        if (ShortestDelay > 0.0f)
        {
            m_AttackTimer.ModifyRemainingTime(ShortestDelay * 0.5f, false);
        }
    }

    /// <summary>
    /// Zeroes the DPS and clears the chance-to-stat, but keeps the last element, rate and weapon
    /// reference.
    /// </summary>
    public void Deactivate()
    {
        m_DPS = 0;
        m_ChanceToStat = StatsComponent.Stat.None;

        m_AttackTimer.Disable();
    }

    /// <summary>
    /// Starts the next cycle shortened by the amount reported by OverlapTime. With a 0.5 delay and
    /// 0.02 reported, the timer restarts at 0.48, so the swing rhythm does not drift later each
    /// cycle.
    /// </summary>
    public void RestartAttackTimer()
    {
        float ExcessTime = m_AttackTimer.OverlapTime();
        m_AttackTimer.Start(m_AdjustedAttackDelay - ExcessTime, false);
    }

    /// <summary>
    /// Converts a rate in attacks per second, after haste, into seconds per attack. A
    /// haste-modified rate of 2.0 gives a delay of 0.5.
    /// </summary>
    float CalculateAttackDelay(float AttackRate)
    {
        float Result = 1.0f / m_CharacterBase.GetStatsComponent().ModifyAttackRateFromHaste(AttackRate);
        return Result;
    }

    public Timer m_AttackTimer;
    public WeaponItem m_WeaponItem;
    public Transform m_MuzzleTransform;
    public VFXTrail m_WeaponTrail;
    public float m_DPS;

    public float m_BaseAttackRate;
    public float m_AttackRate;
    public float m_DamageAdjust;
    private ControllableCharacterBase m_CharacterBase;
    private CombatHandlerBase m_CombatHandler;
    public float m_AdjustedAttackDelay;

    public Element m_AttackElement;
    public StatsComponent.Stat m_ChanceToStat;

    /// <summary>
    /// Also passed to the XOR in the animation-hand choice. The third entry is built with 2.
    /// </summary>
    public int m_LeftRight; // 0 is Left, 1 is Right
}

[System.Serializable]
public class AutoAttackHandler
{
    public AutoAttackEntry[] m_Entries;
    private bool m_IsDualWielding;
    private bool m_IsPaused;

    /// <summary>
    /// Builds all three slots up front, so later index lookups from 0 to 2 never meet a null entry.
    /// The entries stay inactive until one of the InitialiseWeapons paths loads them.
    /// </summary>
    public AutoAttackHandler(ControllableCharacterBase _CharacterBase)
    {
        m_Entries = new AutoAttackEntry[3];
        m_Entries[0] = new AutoAttackEntry(_CharacterBase, 0);
        m_Entries[1] = new AutoAttackEntry(_CharacterBase, 1);
        m_Entries[2] = new AutoAttackEntry(_CharacterBase, 2);
    }

    public bool IsDualWielding()
    {
        return m_IsDualWielding;
    }

    /// <summary>
    /// Scales the configured DPS of each hand by (1 + level Percent) times (1 + difficulty Percent)
    /// before loading the entries. Both weapon IDs must resolve to WeaponItems for dual wielding to
    /// apply.
    /// </summary>
    public void InitialiseWeaponsForNPC(NPCBase _NPCBase, bool FromStatChange)
    {
        m_IsDualWielding = false;

        WeaponItem OffHandItem = GameCoreClient.UserInventoryClient.GetItem(_NPCBase.NPCConfig().offHandWeapon.weaponItemID) as WeaponItem;
        WeaponItem MainHandItem = GameCoreClient.UserInventoryClient.GetItem(_NPCBase.NPCConfig().mainWeapon.weaponItemID) as WeaponItem;

        float OffWeaponDPS = _NPCBase.NPCConfig().OffHandWeaponDPS;
        float MainWeaponDPS = _NPCBase.NPCConfig().MainWeaponDPS;

        float LevelScaler = 1.0f + CombatData.NPCDPSScaler(_NPCBase.CharacterLevel()).Percent();
        float DifficultyScaler = 1.0f + CombatData.NPCDifficultyScalar((_NPCBase as global::NPCBase).DifficultyLevel()).damageScaler.Percent();
        OffWeaponDPS *= LevelScaler * DifficultyScaler;
        MainWeaponDPS *= LevelScaler * DifficultyScaler;

        m_Entries[0].InitialiseForNPC(OffHandItem, OffWeaponDPS, _NPCBase.NPCConfig().offHandWeapon.attackRate, FromStatChange);
        m_Entries[1].InitialiseForNPC(MainHandItem, MainWeaponDPS, _NPCBase.NPCConfig().mainWeapon.attackRate, FromStatChange);

        // Correct weapon logic, where we have a dual wield type, but no attached items
        if (OffHandItem == null || MainHandItem == null) { return; }

        m_IsDualWielding = true;

        AutoAttackEntry OffHand = m_Entries[0];
        AutoAttackEntry MainHand = m_Entries[1];

        // Picks the hand with the higher configured DPS as the main hand. A tie goes to entry 0.
        if (OffWeaponDPS < MainWeaponDPS)
        {
            OffHand = m_Entries[0];
            MainHand = m_Entries[1];
            MainHand.m_DPS = MainWeaponDPS;
        }
        else
        {
            // The stronger entry 0 becomes the main hand, keeping its own damage per second.
            OffHand = m_Entries[1];
            MainHand = m_Entries[0];
            MainHand.m_DPS = OffWeaponDPS;
        }

        // Align the Mainhand attack rate to a whole-number ratio of the Offhand attack rate
        float NearestHitTime = 1.0f;
        float OffHandDelay = 1.0f / OffHand.m_AttackRate;
        float MainHandDelay = 1.0f / MainHand.m_AttackRate;
        // Retimes the main hand so the two delays line up on a whole-number ratio. Off 0.5 and
        // main 0.3: round(1.667) = 2, so the main hand hits every 0.25, a rate of 4.0. Off 0.4 and
        // main 0.9: round(2.25) = 2, so the main hand hits every 0.8, a rate of 1.25.
        if (OffHandDelay > MainHandDelay)
        {
            NearestHitTime = OffHandDelay / Mathf.Round(OffHandDelay / MainHandDelay);
        }
        else
        {
            NearestHitTime = Mathf.Round(MainHandDelay / OffHandDelay) * OffHandDelay;
        }

        MainHand.ModifyForOffHand(1.0f / NearestHitTime, OffHand, FromStatChange);

        ModifyDualWieldInitialAttackTimes();
    }

    /// <summary>
    /// Same as the NPC path, except that each hand's DPS is the pet's current DPS stat times that
    /// hand's configured split share, with no level or difficulty scaling.
    /// </summary>
    public void InitialiseWeaponsForPet(PetControl _PetControl, bool FromStatChange)
    {
        m_IsDualWielding = false;

        WeaponItem OffHandItem = GameCoreClient.UserInventoryClient.GetItem(_PetControl.NPCConfig().offHandWeapon.weaponItemID) as WeaponItem;
        WeaponItem MainHandItem = GameCoreClient.UserInventoryClient.GetItem(_PetControl.NPCConfig().mainWeapon.weaponItemID) as WeaponItem;

        float CombatRating = _PetControl.GetStatsComponent().m_CurrentStats.Value(StatsComponent.Stat.DPS);
        float OffWeaponDPS = CombatRating * _PetControl.NPCConfig().OffHandWeaponDPSSPlit;
        float MainWeaponDPS = CombatRating * _PetControl.NPCConfig().MainWeaponDPSSPlit;

        m_Entries[0].InitialiseForNPC(OffHandItem, OffWeaponDPS, _PetControl.NPCConfig().offHandWeapon.attackRate, FromStatChange);
        m_Entries[1].InitialiseForNPC(MainHandItem, MainWeaponDPS, _PetControl.NPCConfig().mainWeapon.attackRate, FromStatChange);

        // Correct weapon logic, where we have a dual wield type, but no attached items
        if (OffHandItem == null || MainHandItem == null) { return; }

        m_IsDualWielding = true;

        AutoAttackEntry OffHand = m_Entries[0];
        AutoAttackEntry MainHand = m_Entries[1];

        if (OffWeaponDPS < MainWeaponDPS)
        {
            OffHand = m_Entries[0];
            MainHand = m_Entries[1];
            MainHand.m_DPS = MainWeaponDPS;
        }
        else
        {
            OffHand = m_Entries[1];
            MainHand = m_Entries[0];
            MainHand.m_DPS = OffWeaponDPS;
        }

        // Align the Mainhand attack rate to a whole-number ratio of the Offhand attack rate
        float NearestHitTime = 1.0f;
        float OffHandDelay = 1.0f / OffHand.m_AttackRate;
        float MainHandDelay = 1.0f / MainHand.m_AttackRate;
        if (OffHandDelay > MainHandDelay)
        {
            NearestHitTime = OffHandDelay / Mathf.Round(OffHandDelay / MainHandDelay);
        }
        else
        {
            NearestHitTime = Mathf.Round(MainHandDelay / OffHandDelay) * OffHandDelay;
        }

        MainHand.ModifyForOffHand(1.0f / NearestHitTime, OffHand, FromStatChange);

        ModifyDualWieldInitialAttackTimes();
    }

    /// <summary>
    /// Entry point used on equip, stat change and resume. NPCs and NPC pets go to the NPC path,
    /// other pets go to the pet path, and everyone else reads both hand slots from the player
    /// inventory.
    /// </summary>
    public void InitialiseWeapons(ControllableCharacterBase _CharacterBase, bool FromStatChange = false)
    {
        if (_CharacterBase.IsNPC() || _CharacterBase.IsNPCPet())
        {
            InitialiseWeaponsForNPC(_CharacterBase as NPCBase, FromStatChange);
            return;
        }

        if (_CharacterBase.IsPet())
        {
            InitialiseWeaponsForPet(_CharacterBase as PetControl, FromStatChange);
            return;
        }

        m_IsDualWielding = false;

        // Get Main and offhand from inventory
        SyncableAttachmentItem LeftHand = GameCoreClient.PlayerInventoryClient.GetAttachmentInventoryItem(InventorySlot.LeftHand);
        SyncableAttachmentItem RightHand = GameCoreClient.PlayerInventoryClient.GetAttachmentInventoryItem(InventorySlot.RightHand);

        float LeftWeapon = LeftHand != null ? GameCore.ItemManager.GetWeaponDPS(LeftHand, _CharacterBase.CharacterLevel(), false) : 0.0f;
        float RightWeapon = RightHand != null ? GameCore.ItemManager.GetWeaponDPS(RightHand, _CharacterBase.CharacterLevel(), false) : 0.0f;

        WeaponItem LeftItem = LeftHand != null && LeftHand.ItemID != 0 ? LeftHand.m_Item.Item(GameCoreClient.UserInventoryClient) as WeaponItem : null;
        WeaponItem RightItem = RightHand != null && RightHand.ItemID != 0 ? RightHand.m_Item.Item(GameCoreClient.UserInventoryClient) as WeaponItem : null;

        m_IsDualWielding = LeftItem == null || RightItem == null ? false : true;
        // The DPS floor comes from the Armour stat. It lifts a lone weak weapon here, and in the
        // dual-wield case any shortfall is shared out below.
        float BaseDPS = _CharacterBase.GetStatsComponent().m_CurrentStats.Value(StatsComponent.Stat.Armour) * 6.0f.Percent();
        float CurrentDPS = LeftWeapon + RightWeapon;

        // With a single weapon, raise its DPS to the base DPS if it falls below it
        if (!m_IsDualWielding && CurrentDPS < BaseDPS)
        {
            if (LeftItem != null)
            {
                LeftWeapon = BaseDPS;
            }
            else if (RightItem != null)
            {
                RightWeapon = BaseDPS;
            }
        }


        m_Entries[0].Initialise(LeftHand, LeftWeapon, FromStatChange);
        m_Entries[1].Initialise(RightHand, RightWeapon, FromStatChange);

        // Correct weapon logic, where we have a dual wield type, but no attached items
        if (m_IsDualWielding == false) { return; }

        AutoAttackEntry OffHand = m_Entries[0];
        AutoAttackEntry MainHand = m_Entries[1];

        // When the left DPS is lower, entry 0 is treated as the main hand. Whichever entry is the
        // main hand gets its DPS recomputed with the final GetWeaponDPS argument set to true.
        if (LeftWeapon < RightWeapon)
        {
            OffHand = m_Entries[1];
            MainHand = m_Entries[0];
            MainHand.m_DPS = GameCore.ItemManager.GetWeaponDPS(LeftHand, _CharacterBase.CharacterLevel(), true);
        }
        else
        {
            MainHand.m_DPS = GameCore.ItemManager.GetWeaponDPS(RightHand, _CharacterBase.CharacterLevel(), true);
        }

        //Fetch new dps value after reassignment
        CurrentDPS = OffHand.m_DPS + MainHand.m_DPS;

        // Splits any shortfall below the floor about two thirds to the off hand and one third to
        // the main hand. A floor of 100 and a total of 70 leave 30, so the off hand gains 20.01
        // and the main hand 9.99.
        if (CurrentDPS < BaseDPS)
        {
            float DifferentialDPS = BaseDPS - CurrentDPS;
            OffHand.m_DPS += DifferentialDPS * 0.667f;
            MainHand.m_DPS += DifferentialDPS * 0.333f;
        }

        // Align the Mainhand attack rate to a whole-number ratio of the Offhand attack rate
        float NearestHitTime = 1.0f;
        float OffHandDelay = 1.0f / OffHand.m_AttackRate;
        float MainHandDelay = 1.0f / MainHand.m_AttackRate;

        if (OffHandDelay > MainHandDelay)
        {
            NearestHitTime = OffHandDelay / Mathf.Round(OffHandDelay / MainHandDelay);
        }
        else
        {
            NearestHitTime = Mathf.Round(MainHandDelay / OffHandDelay) * OffHandDelay;
        }

        MainHand.ModifyForOffHand(1.0f / NearestHitTime, OffHand, FromStatChange);

        ModifyDualWieldInitialAttackTimes();
    }

    /// <summary>
    /// Always works on entries 0 and 1, whichever of them is the main hand. It changes both
    /// remaining times by minus their gap, so with 0.8 and 0.5 remaining, each changes by -0.3.
    /// </summary>
    void ModifyDualWieldInitialAttackTimes()
    {
        float OffhandTime = m_Entries[0].m_AttackTimer.RemainingTime();
        float MainhandTime = m_Entries[1].m_AttackTimer.RemainingTime();

        // Don't attempt to modify if one timer is not running
        if (OffhandTime < 0.0001f || MainhandTime < 0.0001f) { return; }

        float DifferenceInTime = Mathf.Abs(OffhandTime - MainhandTime);

        m_Entries[0].m_AttackTimer.ModifyRemainingTime(-DifferenceInTime, false);
        m_Entries[1].m_AttackTimer.ModifyRemainingTime(-DifferenceInTime, false);
    }

    /// <summary>
    /// Has an effect only after a pause. It rebuilds every entry, which restarts both timers with a
    /// non-stat-change delay, and then resets the combat handler's weapon data.
    /// </summary>
    public void ResumeAttackTimers(ControllableCharacterBase _CharacterBase)
    {
        if (m_IsPaused)
        {
            m_IsPaused = false;

            InitialiseWeapons(_CharacterBase, false);

            _CharacterBase.CombatHandler().ResetWeaponData(true);
        }
    }

    /// <summary>
    /// Pausing only sets the flag. The timers keep running, and IsReadyToAttack just reports false
    /// until the character resumes.
    /// </summary>
    public void PauseAttackTimers(ControllableCharacterBase _CharacterBase, bool WasCasting = false)
    {
        if (m_IsPaused == false)
        {
            m_IsPaused = true;
        }
    }

    /// <summary>
    /// Returns true once per finished timer and restarts that timer at the same moment. A caller
    /// receiving true should therefore perform that attack, because the readiness is used up by the
    /// call.
    /// </summary>
    public bool IsReadyToAttack(int Index)
    {
        if (m_IsPaused == true) { return false; }

        if (m_Entries[Index].m_AttackTimer.IsRunning() && m_Entries[Index].m_AttackTimer.IsFinished())
        {
            m_Entries[Index].RestartAttackTimer();
            return true;
        }

        return false;
    }

    public Element WeaponElement(int Index) { return m_Entries[Index].m_AttackElement; }
    /// <summary>
    /// Gives damage per hit as DPS divided by the base rate, times the adjustment. With 30 DPS at
    /// base 1.5, each hit does 20. Retimed to 2.0, the adjustment is 0.75, so each hit does 15 at 2
    /// hits per second, and the DPS stays at 30.
    /// </summary>
    public float WeaponDamage(int Index) { return m_Entries[Index].m_DPS / m_Entries[Index].m_BaseAttackRate * m_Entries[Index].m_DamageAdjust; }
    public float BaseAttackRate(int Index) { return m_Entries[Index].m_BaseAttackRate; }
    /// <summary>
    /// This accessor and the others that read m_WeaponItem need a loaded weapon at that index. On a
    /// deactivated entry the reference is null, so they throw.
    /// </summary>
    public float WeaponApplyDamageTime(int Index) { return m_Entries[Index].m_WeaponItem.m_ApplyDamageTime; }
    public int ProjectileID(int Index) { return m_Entries[Index].m_WeaponItem.m_ProjectileID; }
    /// <summary>
    /// A projectile ID of 0 means melee. Any other ID counts as ranged.
    /// </summary>
    public bool IsRangedWeapon(int Index) { return m_Entries[Index].m_WeaponItem.m_ProjectileID == 0 ? false : true; }
    public Transform MuzzleTransform(int Index) { return m_Entries[Index].m_MuzzleTransform; }
    public void SetMuzzleTransform(int Index, Transform MuzzleTransform) { m_Entries[Index].m_MuzzleTransform = MuzzleTransform; }
    public VFXTrail WeaponTrail(int Index) { return m_Entries[Index].m_WeaponTrail; }
    public void SetWeaponTrail(int Index, VFXTrail WeaponTrail) { m_Entries[Index].m_WeaponTrail = WeaponTrail; }
    public WeaponItem WeaponItem(int Index) { return m_Entries[Index].m_WeaponItem; }
    public float AttackDelay(int Index) { return m_Entries[Index].m_AdjustedAttackDelay; }
    public float AttackRate(int Index) { return m_Entries[Index].m_AttackRate; }
    public StatsComponent.Stat ChanceToStat(int Index) { return m_Entries[Index].m_ChanceToStat; }
}
