/*
 * Tracks one flight player's pickup-driven state: the held item, weapon upgrade level, speed
 * upgrades, race ammo and five timed effects (damage boost, shield, invincibility, speed boost,
 * treacle). Each timed effect is a Timer paired with a pooled VFX handle and an audio handle.
 * ProcessPickup routes a collected entry by pickup type into score, health, counters or an Apply
 * method. Each Apply method starts its timer and calls TriggerVFX, which first cancels any handles
 * still held. Update must run regularly so finished timers are stopped and their effects released
 * through CancelVFX. SpeedBoost and TreacleMod move stored values partway toward a target on every
 * call, so they are meant to be called once per frame.
 */
using UnityEngine;
using System;
using Framework;

[Serializable]
public class FlightMiniGamePlayerPickupHandler
{
    /// <summary>
    /// Owning player, used for its transform, renderer, config effect IDs, animation and damage
    /// calls.
    /// </summary>
    FlightMiniGamePlayerControl m_Player;

    /// <summary>
    /// Single held-item slot: UseItem spends it, and ProcessPickup only fills it when it is empty
    /// or already holds the same type.
    /// </summary>
    FlightMiniGameItemType m_CurrentItem = FlightMiniGameItemType.None;
    int m_NumHomingMissiles = 0;
    /// <summary>
    /// Weapon upgrade level, kept within 0..5 by the Upgrade buff so it can index the six-entry
    /// tables below.
    /// </summary>
    int m_CurrentUpgrade = 0;
    /// <summary>
    /// Each timed effect keeps a timer plus the VFX and audio handles that TriggerVFX fills and
    /// CancelVFX clears; a null handle means nothing is playing.
    /// </summary>
    Timer m_DamageBoostTimer = new Timer();
    VFXHandler m_DamageBoostVFX;
    AudioController m_DamageBoostSFX;

    Timer m_ShieldTimer = new Timer();
    VFXHandler m_ShieldVFX;
    AudioController m_ShieldSFX;

    Timer m_InvincibleTimer = new Timer();
    VFXHandler m_InvincibleVFX;
    AudioController m_InvincibleSFX;

    Timer m_SpeedBoostTimer = new Timer();
    VFXHandler m_SpeedBoostVFX;
    AudioController m_SpeedBoostSFX;

    Timer m_TreacleTimer = new Timer();
    VFXHandler m_TreacleVFX;
    AudioController m_TreacleSFX;

    int m_CurrentAmmo = 0;
    /// <summary>
    /// Speed upgrades gained, capped at MAX_SPEED_UPGRADES on pickup; the game over screen
    /// multiplies this by 100 for coin scores.
    /// </summary>
    int m_CurrentSpeedUpgrade = 0;
    /// <summary>
    /// SpeedBoost moves the two boost values toward their targets and TreacleMod moves
    /// m_CurrentTreacleMod; m_MaxSpeedBoost is the boost target set by ApplySpeedBoost.
    /// </summary>
    float m_CurrentSpeedBoost = 0f;
    float m_CurrentInvincibleSpeedBoost = 0f;
    float m_CurrentTreacleMod = 0f;
    float m_MaxSpeedBoost = 0f;

    static float DAMAGE_BOOST_TIME = 15f;
    static float DAMAGE_BOOST = 1f;
    static float SHIELD_TIME = 15f;
    static float SHIELD_DAMAGE_REDUCTION = 0.75f;
    static float HEAL_AMOUNT = 100f;
    static float DAMAGE_AMOUNT = 100f;
    static int SCORE_AMOUNT = 500;
    static int GENERIC_BUFF_SCORE = 50;
    static int HOMING_MISSILE_QUANTITY = 5;

    /// <summary>
    /// Indexed by m_CurrentUpgrade: for example, upgrade 3 adds 15 damage and, outside race games,
    /// fires 3 bullets.
    /// </summary>
    static float[] UPGRADE_DAMAGE_ADDITION = { 0f, 10f, 10f, 15f, 15f, 30f };
    static int[] NUM_UPGRADE_BULLETS = { 1, 1, 3, 3, 5, 5 };

    public FlightMiniGamePlayerPickupHandler(FlightMiniGamePlayerControl Player)
    {
        m_Player = Player;
    }

    public void Initialise()
    {
        // Must run before ammo is read, otherwise ammo stays at its starting value of 0.
        m_CurrentAmmo = MiniGameManager.Instance.INITIAL_AMMO;
    }

    public int CurrentSpeedUpgrade()
    {
        return m_CurrentSpeedUpgrade;
    }

    public void DecreaseSpeedUpgrade(int Amount)
    {
        // Not clamped here; SpeedUpgrade and MaxAcceleration treat a zero or negative count as no
        // upgrade.
        m_CurrentSpeedUpgrade -= Amount;
    }

    public float NormalisedSpeedUpgrade()
    {
        // Fraction of the upgrade cap: 5 of 10 gives 0.5.
        return (float)m_CurrentSpeedUpgrade / (float)MiniGameManager.Instance.MAX_SPEED_UPGRADES;
    }

    public int AmmoCount()
    {
        // Outside race games ammo is not tracked, so a constant 1 is reported.
        return MiniGameManager.Instance.IsRaceGame ? m_CurrentAmmo : 1;
    }

    public float NormalisedAmmoCount()
    {
        return (float)m_CurrentAmmo / (float)MiniGameManager.Instance.MAX_AMMO;
    }

    public void DecreaseAmmo()
    {
        // Floors at zero, so calls made with no ammo leave it at 0.
        m_CurrentAmmo = Mathf.Max(m_CurrentAmmo - 1, 0);
    }

    public bool IsInvincible()
    {
        return !m_InvincibleTimer.IsFinished();
    }

    public bool IsShielded()
    {
        return !m_ShieldTimer.IsFinished();
    }

    public float SpeedBoostFOV()
    {
        // The wider field of view applies only to the opening stretch of an active boost, while
        // the boost timer's elapsed time is under SPEED_BOOST_FOV_DURATION; otherwise a fixed 60
        // is returned.
        if (!m_SpeedBoostTimer.IsFinished() && m_SpeedBoostTimer.ElapsedTime(false) < MiniGameManager.Instance.SPEED_BOOST_FOV_DURATION)
        {
            return MiniGameManager.Instance.SPEED_BOOST_FOV;
        }

        return 60f;
    }

    public float SpeedBoost()
    {
        // Shooter games get no speed boost, and the eased values are left as they are.
        if (MiniGameManager.Instance.IsShooter)
        {
            return 0f;
        }

        // Each lerp uses a frame-compensated rate, so the value closes part of the gap on every
        // call; the pickup boost rises at rate 15 and falls at rate 5.
        float target = 0f;

        if (!m_SpeedBoostTimer.IsFinished())
        {
            target = m_MaxSpeedBoost;
        }

        // Boost up fast, pull down slow
        if (target < m_CurrentSpeedBoost)
        {
            m_CurrentSpeedBoost = Mathf.Lerp(m_CurrentSpeedBoost, target, 5f.FrameCompensatedInterpRate());
        }
        else
        {
            m_CurrentSpeedBoost = Mathf.Lerp(m_CurrentSpeedBoost, target, 15f.FrameCompensatedInterpRate());
        }

        target = 0f;
        // Invincibility adds its own eased boost that rises at rate 5 and decays at rate 1, so it
        // lingers after the timer ends.
        if (!m_InvincibleTimer.IsFinished())
        {
            target = MiniGameManager.Instance.INVINCIBLE_SPEED_BOOST;
        }

        if (target < m_CurrentInvincibleSpeedBoost)
        {
            m_CurrentInvincibleSpeedBoost = Mathf.Lerp(m_CurrentInvincibleSpeedBoost, target, 1f.FrameCompensatedInterpRate());
        }
        else
        {
            m_CurrentInvincibleSpeedBoost = Mathf.Lerp(m_CurrentInvincibleSpeedBoost, target, 5f.FrameCompensatedInterpRate());
        }


        // The larger boost wins and the two do not add: 4 and 6 give 6.
        return Mathf.Max(m_CurrentSpeedBoost, m_CurrentInvincibleSpeedBoost);
    }

    public float TreacleMod()
    {
        float target = 0f;
        if (!m_TreacleTimer.IsFinished())
        {
            target = MiniGameManager.Instance.TREACLE_SPEED_REDUCTION_MOD;
        }
        // Eases toward the reduction while treacle is active and back toward 0 afterwards; the
        // return is a speed multiplier, so a fully eased mod of 0.4 gives 0.6.
        m_CurrentTreacleMod = Mathf.Lerp(m_CurrentTreacleMod, target, 5f.FrameCompensatedInterpRate());

        return 1f - m_CurrentTreacleMod;
    }

    public float SpeedUpgrade()
    {
        if (m_CurrentSpeedUpgrade <= 0)
        {
            return 0f;
        }

        // Maps the upgrade fraction through the shared curve (5 of 10 evaluates the curve at 0.5)
        // and then scales the result by MAX_SPEED_UPGRADE_MOD.
        float percent = (float)m_CurrentSpeedUpgrade / (float)MiniGameManager.Instance.MAX_SPEED_UPGRADES;

        float curveVal = MiniGameManager.Instance.m_SpeedUpgradeCurve.Evaluate(percent);

        return curveVal * MiniGameManager.Instance.MAX_SPEED_UPGRADE_MOD;
    }

    public float MaxAcceleration()
    {
        if (m_CurrentSpeedUpgrade <= 0)
        {
            return MiniGameManager.Instance.MIN_ACCELERATION;
        }
        float percent = (float)m_CurrentSpeedUpgrade / (float)MiniGameManager.Instance.MAX_SPEED_UPGRADES;

        float curveVal = MiniGameManager.Instance.m_SpeedUpgradeCurve.Evaluate(percent);

        // Uses the same curve as SpeedUpgrade, added on top of MIN_ACCELERATION, which is also the
        // value returned when there are no upgrades.
        return MiniGameManager.Instance.MIN_ACCELERATION + curveVal * MiniGameManager.Instance.MAX_ACCELERATION;
    }

    public FlightMiniGameItemType CurrentItem()
    {
        return m_CurrentItem;
    }

    /// <summary>
    /// Homing missiles report their remaining shots; any other held item counts as one.
    /// </summary>
    public int CurrentItemCount()
    {
        if (m_CurrentItem == FlightMiniGameItemType.None)
        {
            return 0;
        }
        else if (m_CurrentItem == FlightMiniGameItemType.HomingMissiles)
        {
            return m_NumHomingMissiles;
        }

        return 1;
    }

    public float UpgradeDamageAddition()
    {
        // Indexing relies on m_CurrentUpgrade staying within 0..5.
        return UPGRADE_DAMAGE_ADDITION[m_CurrentUpgrade];
    }

    public float DamageBoost()
    {
        // Reports DAMAGE_BOOST only while the timer has been started and has not yet finished.
        if (m_DamageBoostTimer.IsRunning() && !m_DamageBoostTimer.IsFinished())
        {
            return DAMAGE_BOOST;
        }
        return 0f;
    }

    public int WeaponUpgrade()
    {
        return m_CurrentUpgrade;
    }

    public int NumBulletsToFire()
    {
        // Race games always fire one bullet; other games follow the upgrade table.
        return MiniGameManager.Instance.IsRaceGame ? 1 : NUM_UPGRADE_BULLETS[m_CurrentUpgrade];
    }

    public int BulletType()
    {
        // Adding one and then halving pairs the levels: upgrade 0 gives type 0, 1–2 give 1, 3–4
        // give 2, and 5 gives 3.
        return MiniGameManager.Instance.IsRaceGame ? 0 : (m_CurrentUpgrade + 1) >> 1;
    }

    public void ApplyDamageBoost()
    {
        m_DamageBoostTimer.Start(DAMAGE_BOOST_TIME, false);
        // TriggerVFX replaces any effect still playing from an earlier boost rather than stacking
        // a second one.
        TriggerVFX(ref m_DamageBoostVFX, m_Player.PlayerGenericConfig.m_DamageBoostVFX, ref m_DamageBoostSFX, "Flight_PU_DamageBoost");
    }

    public void ApplyShield()
    {
        m_ShieldTimer.Start(SHIELD_TIME, false);
        TriggerVFX(ref m_ShieldVFX, m_Player.PlayerGenericConfig.m_ShieldVFX, ref m_ShieldSFX, "Flight_PU_Shield");
    }

    public void ApplyInvincibility()
    {
        m_InvincibleTimer.Start(MiniGameManager.Instance.INVINCIBLE_TIME, false);
        // In shooter games invincibility shows its visual without a sound, because a null SFXID
        // makes TriggerVFX skip audio.
        if (MiniGameManager.Instance.IsShooter)
        {
            TriggerVFX(ref m_InvincibleVFX, m_Player.PlayerGenericConfig.m_InvincibilityVFX, ref m_InvincibleSFX, null);
        }
        else
        {
            TriggerVFX(ref m_InvincibleVFX, m_Player.PlayerGenericConfig.m_InvincibilityVFX, ref m_InvincibleSFX, "Flight_PU_Invincibility");
        }
    }

    public void ApplySpeedBoost()
    {
        // The new target builds on the boost currently eased in: a current value of 3 plus a
        // SPEED_BOOST of 5 gives a target of 8, so chained pickups climb higher.
        m_MaxSpeedBoost = m_CurrentSpeedBoost + MiniGameManager.Instance.SPEED_BOOST;
        m_SpeedBoostTimer.Start(MiniGameManager.Instance.SPEED_BOOST_TIME, false);
        TriggerVFX(ref m_SpeedBoostVFX, m_Player.PlayerGenericConfig.m_SpeedBoostVFX, ref m_SpeedBoostSFX, "Flight_PU_SpeedBoost");
    }

    public void ApplyTreacle()
    {
        m_TreacleTimer.Start(MiniGameManager.Instance.TREACLE_TIME, false);
        TriggerVFX(ref m_TreacleVFX, m_Player.PlayerGenericConfig.m_TreacleVFX, ref m_TreacleSFX, "Flight_PU_TreacleSlowDown");
    }

    public float DamageReduction()
    {
        if (m_ShieldTimer.IsRunning() && !m_ShieldTimer.IsFinished())
        {
            // Returns a damage multiplier of 0.25 while shielded and 1 otherwise.
            return 1f - SHIELD_DAMAGE_REDUCTION;
        }
        return 1f;
    }

    public void Update()
    {
        // Polls every effect timer; once a timer has finished it is stopped and its matching VFX
        // and sound are released.
        if (m_DamageBoostTimer.IsRunning() && m_DamageBoostTimer.IsFinished())
        {
            m_DamageBoostTimer.Stop();
            CancelVFX(ref m_DamageBoostVFX, ref m_DamageBoostSFX);
        }

        if (m_TreacleTimer.IsRunning() && m_TreacleTimer.IsFinished())
        {
            m_TreacleTimer.Stop();
            CancelVFX(ref m_TreacleVFX, ref m_TreacleSFX);
        }

        if (m_SpeedBoostTimer.IsRunning() && m_SpeedBoostTimer.IsFinished())
        {
            m_SpeedBoostTimer.Stop();
            CancelVFX(ref m_SpeedBoostVFX, ref m_SpeedBoostSFX);
        }

        if (m_ShieldTimer.IsRunning() && m_ShieldTimer.IsFinished())
        {
            m_ShieldTimer.Stop();
            CancelVFX(ref m_ShieldVFX, ref m_ShieldSFX);
        }

        if (m_InvincibleTimer.IsRunning() && m_InvincibleTimer.IsFinished())
        {
            m_InvincibleTimer.Stop();
            CancelVFX(ref m_InvincibleVFX, ref m_InvincibleSFX);
        }
    }

    public void UseItem()
    {
        if (m_CurrentItem != FlightMiniGameItemType.None)
        {
            switch (m_CurrentItem)
            {
                case FlightMiniGameItemType.Bomb:
                    {
                        m_Player.LaunchBomb();

                        m_CurrentItem = FlightMiniGameItemType.None;
                        break;
                    }
                case FlightMiniGameItemType.HomingMissiles:
                    {
                        // Missiles are only spent when there is an enemy target; with no target
                        // the call does nothing and the item stays held.
                        if (m_Player.EnemyTarget() != null)
                        {
                            m_Player.LaunchHomingMissile();

                            m_NumHomingMissiles--;
                            // The slot empties only after the last missile is fired, so
                            // CurrentItemCount counts down from 5.
                            if(m_NumHomingMissiles == 0)
                            {
                                m_CurrentItem = FlightMiniGameItemType.None;
                            }
                        }
                        break;
                    }
                case FlightMiniGameItemType.Shield:
                    {
                        m_CurrentItem = FlightMiniGameItemType.None;

                        // Start treacle recovery to cancel it
                        m_TreacleTimer.ModifyRemainingTime(1.1f, true);
                        // Zeroing the eased mod removes the slow at once instead of easing it back
                        // over several frames.
                        m_CurrentTreacleMod = 0f;

                        ApplyShield();
                        break;
                    }
                case FlightMiniGameItemType.Invincibility:
                    {
                        m_CurrentItem = FlightMiniGameItemType.None;

                        // Start treacle recovery to cancel it
                        m_TreacleTimer.ModifyRemainingTime(1.1f, true);
                        m_CurrentTreacleMod = 0f;

                        ApplyInvincibility();
                        break;
                    }
                case FlightMiniGameItemType.SpeedBoost:
                    {
                        m_CurrentItem = FlightMiniGameItemType.None;

                        // Start treacle recovery to cancel it
                        m_TreacleTimer.ModifyRemainingTime(1.1f, true);
                        m_CurrentTreacleMod = 0f;

                        ApplySpeedBoost();
                        break;
                    }
                case FlightMiniGameItemType.Treacle:
                    {
                        m_CurrentItem = FlightMiniGameItemType.None;

                        // A random yaw of 0–360 degrees and a horizontal speed of 7–10, plus a
                        // separate upward speed of 5–10, fling the dropped pickup away from the
                        // player.
                        Vector3 localVelocity = Quaternion.Euler(0f, RandomNumber.FloatValue(RandomNumber.Section.Generic) * 360f, 0f) * Vector3.forward * RandomNumber.Range(7f, 10f);
                        localVelocity.y = RandomNumber.Range(5f, 10f);

                        // The treacle item is spent by dropping a pickup from the treacle debuff
                        // drop table at the player's position, carrying this player's index.
                        MiniGameManager.Instance.CreatePickup(m_Player.transform.position, "FlightMiniGamePickup", m_Player.PlayerGenericConfig.m_TreacleDebuffDropTable, null, -1, localVelocity, m_Player.PlayerIndex);
                        break;
                    }
                default:
                    break;
            }
        }
    }

    public void ProcessPickup(FlightMiniGamePickupListEntry Entry)
    {
        switch (Entry.m_PickupType)
        {
            case FlightMiniGamePickupType.Buff:
                // Every buff case is followed by the Collect animation after this switch.
                switch (Entry.m_BuffType)
                {
                    case FlightMiniGameBuffType.DamageBoost:
                        ApplyDamageBoost();
                        MiniGameManager.Instance.AddScore(GENERIC_BUFF_SCORE, m_Player.PlayerIndex);
                        break;
                    case FlightMiniGameBuffType.Score:
                        MiniGameManager.Instance.AddScore(SCORE_AMOUNT, m_Player.PlayerIndex);
                        GameCoreClient.AudioManager.PlaySFX2D("Flight_PU_Score");
                        break;
                    case FlightMiniGameBuffType.Upgrade:
                        // At the top level of 5, further upgrades become a damage boost, which
                        // keeps m_CurrentUpgrade within the tables.
                        if(m_CurrentUpgrade >= 5)
                        {
                            ApplyDamageBoost();
                        }
                        else
                        {
                            ++m_CurrentUpgrade;
                            GameCoreClient.AudioManager.PlaySFX2D("Flight_PU_UpgradeWeapon");
                        }
                        MiniGameManager.Instance.AddScore(GENERIC_BUFF_SCORE, m_Player.PlayerIndex);
                        break;
                }

                m_Player.CharacterAnimationController().SetAnimation("Collect", 0, -1f);
                break;
            case FlightMiniGamePickupType.Debuff:
                switch (Entry.m_DebuffType)
                {
                    case FlightMiniGameDebuffType.Damage:
                        if (MiniGameManager.Instance.IsRaceGame)
                        {
                            // Race games route the hit through PlayerHit with a coin loss from
                            // CalcCoinLoss instead of health damage.
                            m_Player.PlayerHit(0.5f, CalcCoinLoss(false));
                        }
                        else
                        {
                            m_Player.ApplyDamage(DAMAGE_AMOUNT);
                        }
                        break;
                }
                break;
            case FlightMiniGamePickupType.Item:
                {
                    // The score and animation happen even when the item is refused below.
                    MiniGameManager.Instance.AddScore(GENERIC_BUFF_SCORE, m_Player.PlayerIndex);

                    m_Player.CharacterAnimationController().SetAnimation("Collect", 0, -1f);

                    // Refused when the entry carries no item or a different item is already held;
                    // the same type passes and refreshes the held item.
                    if (Entry.m_ItemType == FlightMiniGameItemType.None || (m_CurrentItem != FlightMiniGameItemType.None && Entry.m_ItemType != m_CurrentItem))
                    {
                        return;
                    }

                    m_CurrentItem = Entry.m_ItemType;
                    switch (Entry.m_ItemType)
                    {
                        case FlightMiniGameItemType.Bomb:
                            {
                                break;
                            }
                        case FlightMiniGameItemType.Shield:
                            {
                                break;
                            }
                        case FlightMiniGameItemType.HomingMissiles:
                            {
                                // A repeat missile pickup resets the count to 5 rather than adding
                                // to it.
                                m_NumHomingMissiles = HOMING_MISSILE_QUANTITY;
                                break;
                            }
                        default:
                            break;
                    }

                    break;
                }
            case FlightMiniGamePickupType.SpeedUpgrade:
                {
                    m_CurrentSpeedUpgrade = Mathf.Min(m_CurrentSpeedUpgrade + 1, MiniGameManager.Instance.MAX_SPEED_UPGRADES);
                    TriggerOneshotVFX(m_Player.PlayerGenericConfig.m_SpeedUpgradeVFX);
                    break;
                }
            case FlightMiniGamePickupType.RaceAmmo:
                {
                    // Adds AMMO_PER_PICKUP, capped at MAX_AMMO.
                    m_CurrentAmmo = Mathf.Min(m_CurrentAmmo + MiniGameManager.Instance.AMMO_PER_PICKUP, MiniGameManager.Instance.MAX_AMMO);
                    m_Player.CharacterAnimationController().SetAnimation("Collect", 0, -1f);
                    break;
                }
            case FlightMiniGamePickupType.Heal:
                {
                    m_Player.ModifyHealth(HEAL_AMOUNT);
                    MiniGameManager.Instance.AddScore(GENERIC_BUFF_SCORE, m_Player.PlayerIndex);
                    TriggerOneshotVFX(m_Player.PlayerGenericConfig.m_HealVFX);
                    m_Player.CharacterAnimationController().SetAnimation("Collect", 0, -1f);
                    break;
                }
            case FlightMiniGamePickupType.Treacle:
                {
                    // An active shield or invincibility blocks the treacle entirely.
                    if (!IsInvincible() && !IsShielded())
                    {
                        m_SpeedBoostTimer.Stop();
                        CancelVFX(ref m_SpeedBoostVFX, ref m_SpeedBoostSFX);
                        // The boost is zeroed outright, so speed drops at once instead of easing
                        // down.
                        m_CurrentSpeedBoost = 0f;
                        ApplyTreacle();
                    }
                    break;
                }
            case FlightMiniGamePickupType.AutoSpeedBoost:
                {
                    // Clears treacle the same way the item power-ups do before the boost starts.
                    m_TreacleTimer.ModifyRemainingTime(1.1f, true);
                    m_CurrentTreacleMod = 0f;

                    ApplySpeedBoost();
                    m_Player.CharacterAnimationController().SetAnimation("Collect", 0, -1f);
                    break;
                }

        }
    }

    public void CancelVFX(ref VFXHandler _VFXHandler, ref AudioController _SFX)
    {
        // Nulling the references makes repeat calls do nothing, which lets TriggerVFX call this
        // first without checks.
        if (_VFXHandler != null)
        {
            _VFXHandler.DisableEmission();
            _VFXHandler = null;
        }

        if (_SFX != null)
        {
            _SFX.FadeAndDisable(-1);
            _SFX = null;
        }
    }

    public void TriggerOneshotVFX(int VFXID)
    {
        // The pooled effect is placed by its local transform under the player and bound to the
        // player's renderer; it is not stored, so nothing here cancels it.
        VFXHandler VFX = GameCoreClient.PoolInstantiate(VFXID, true, false) as VFXHandler;
        if (VFX != null)
        {
            VFX.transform.SetParent(m_Player.transform, false);
            VFX.SetMeshRenderer(m_Player.Renderer());
        }
    }

    public void TriggerVFX(ref VFXHandler _VFXHandler, int VFXID, ref AudioController _SFX, string SFXID)
    {
        // Ensure the VFX is removed first
        CancelVFX(ref _VFXHandler, ref _SFX);

        // The cast yields null if the pooled object is not a VFXHandler; in that case only the
        // sound plays.
        _VFXHandler = GameCoreClient.PoolInstantiate(VFXID, true, false) as VFXHandler;
        if (_VFXHandler != null)
        {
            _VFXHandler.transform.SetParent(m_Player.transform, false);
            _VFXHandler.SetMeshRenderer(m_Player.Renderer());
        }

        // A null or empty SFXID skips the sound, leaving _SFX null after the cancel above.
        if (!String.IsNullOrEmpty(SFXID))
        {
            _SFX = GameCoreClient.AudioManager.PlaySFX2D(SFXID);
        }
    }

    public int CalcCoinLoss(bool HitByPlayer)
    {
        // The loss is a fixed amount plus an integer percentage of speed upgrades, capped at the
        // upgrades held. With a fixed 2, 10 percent and 15 upgrades it is 2+150/100=3; with 1
        // upgrade it is min(2,1)=1.
        int result = MiniGameManager.Instance.COIN_LOSS_FIXED;

        result += m_CurrentSpeedUpgrade * MiniGameManager.Instance.COIN_LOSS_PERCENTAGE / 100;

        return Mathf.Min(result, m_CurrentSpeedUpgrade);
    }
}
