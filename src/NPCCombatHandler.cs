using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Scripting;

using Framework;

/// <summary>
/// NPC combat handler: leashing, the aggro delay, ability picking and returning to the patrol after
/// combat.
/// </summary>
[Serializable]
public class NPCCombatHandler : CombatHandlerBase
{
	//*********************************************************************************
	//
	//
	//*********************************************************************************
	NPCBase         m_NPCBase = null;

	//=============================================
	// Leash
	//=============================================
	Vector3         m_LeashOrigin;                      // The point that the NPC uses as it's leash origin.
	/// <summary>
	/// Radius around m_LeashOrigin. CanEnterCombat fails, and an NPC already in combat leaves it,
	/// when the target is outside this radius.
	/// </summary>
	float           m_LeashRadius;                      // If an NPC has a leash distance, it will forcibly leave combat if the player gets too far from it's spawn origin.

	//=============================================
	// Aggro state
	//=============================================
	Timer           m_AggroTimer = null;                    // Timer used to time out combat and to allow NPCs to be "jointed" into combat.
	/// <summary>
	/// Recomputed on every Update. It is true only if, this frame, the NPC was out of combat and
	/// could not aggro on its target.
	/// </summary>
	bool            m_IsOutsideAggroRadius = false;

    //=============================================
    //
    //=============================================
	int             m_CurrentAbilityIndex = 0;
    List<CombatManager.TargetListEntry>      m_TargetList = null;
	bool            m_WasCastingAbility = false;

    /// <summary>
    /// The patrol state saved when combat starts, so LeaveCombat can resume the patrol at the same
    /// point.
    /// </summary>
    int             m_PreCombatWaypointIndex = -1;
	bool			m_PreCombatForceWalk = false;
    int             m_PreCombatPatrolDirection = 0;

	//*********************************************************************************
	//
	//
	//*********************************************************************************
	public NPCCombatHandler()
	{
	}
	//-----------------------------------------------
	//
	//-----------------------------------------------
	public Vector3 LeashOrigin()
	{
		return m_LeashOrigin;
	}
    //-----------------------------------------------
    //
    //-----------------------------------------------
    public override bool IsOutsideAggroRadius()
    {
        return m_IsOutsideAggroRadius;
    }
	//-----------------------------------------------
	// Set up the NPC to target the player, or thier taunt target if they have one.
	// Also set the NPC's navigation target.
	//-----------------------------------------------
	void SetCurrentTarget( bool SetNavTarget = false )
	{
        // A dead taunt target is dropped so the NPC falls back to the player.
        if ( m_TauntTarget != null && m_TauntTarget.IsDead() )
        {
            CancelTauntTarget( m_TauntTarget );
        }

		PlayerBase PB = PlayerBase.Player;

		if ( PB != null && PB.gameObject.activeInHierarchy )
		{
			if ( m_TauntTarget != null )
			{
				m_Target = m_TauntTarget;
			}
			else
			{
				m_Target = PB;
			}

            //***************************************
            //
            //***************************************
			if ( SetNavTarget )
            {
                m_NPCBase.SetNavTargetTransform( m_Target.transform ); 
            }
		}
		else
		{
			// With no active player there is no target, and Update skips the aggro checks.
			m_Target = null;
		}
	}
    //-----------------------------------------------
    //
    //-----------------------------------------------
    public override bool IsAlerted()
    {
        // True while the alert delay runs, before combat is entered.
        return m_AggroTimer.IsRunning();
    }
    //-----------------------------------------------
    //
    //-----------------------------------------------
    public void SetLeashOrigin( Vector3 Position )
    {
        m_LeashOrigin = Position;
    }
    //-----------------------------------------------
    //
    //-----------------------------------------------
    public void SetLeashRadius( float Radius )
    {
        m_LeashRadius = Radius;
    }
	//*********************************************************************************
	// OV'RD
	//*********************************************************************************
	//-----------------------------------------------
	//
	//-----------------------------------------------
	public override void Create( ControllableCharacterBase _CharacterBase )
	{
		base.Create( _CharacterBase );

		// Set to null if the owning character is not an NPCBase. The code below assumes it is one.
		m_NPCBase		= m_CharacterBase as NPCBase;

		//=============================================
		//
		//=============================================
		m_AggroTimer	= new Timer();
        m_TargetList    = new List<CombatManager.TargetListEntry>( 16 );
	}
	//-----------------------------------------------
	//
	//-----------------------------------------------
	public override void OnEnable()
	{
		base.OnEnable();

		m_Target = PlayerBase.Player;

		// OnDisable removes these same listeners, so pooled instances never get subscribed twice.
		GameEventManager.OnPostCharacterDeath.AddListener( OnPostCharacterDeath );
		// A disconnected character is handled the same way as a death.
		GameEventManager.OnCharacterDisconnected.AddListener( OnPostCharacterDeath );

        m_WasCastingAbility = false;
	}
	//-----------------------------------------------
	//
	//-----------------------------------------------
	public override void OnDisable()
	{
		base.OnDisable();

		//=============================================
		//
		//=============================================
		m_AggroTimer.Stop();

		GameEventManager.OnPostCharacterDeath.RemoveListener( OnPostCharacterDeath );
		GameEventManager.OnCharacterDisconnected.RemoveListener( OnPostCharacterDeath );
	}
	//-----------------------------------------------
	// 
	//-----------------------------------------------
	public override bool CanEnterCombat( ControllableCharacterBase Target )
	{
		// Can't enter combat if this NPC or the player is dead.
        if ( m_CharacterBase.IsDead() || Target == null || Target.IsDead() || m_NPCBase.IsNonCombatNPC() )
        {
			return false;
        }

        // This is the target's distance from the leash origin, not from the NPC itself. Despite
        // the name, DistSqr is a plain distance, so it compares directly with the radius.
        Vector3 Dist = m_LeashOrigin - Target.transform.position;
        float DistSqr = Dist.magnitude;

        return (DistSqr <= m_LeashRadius);
	}
	//-----------------------------------------------
	//
	//-----------------------------------------------
	public override void Update()
	{
        if ( m_CharacterBase.IsDead() || m_NPCBase.IsNonCombatNPC() )
            return;

        // No combat logic runs while the NPC is being pushed or pulled, which also avoids casting
        // mid-push.
        if ( m_CharacterBase.CharacterController().IsPushedPulled() )
            return;

		UpdateAbilities();

		//=============================================
		// If this character was casting an ability, but has now finished it, it
        // is ready to cast another - if there's one valid to cast.
		//=============================================
		if ( !IsAbilityRunning() && m_WasCastingAbility )
		{
			// If no further ability is valid, the flag is cleared so the NPC stops trying again
			// every frame.
			if ( !ChooseAbility() )
            {
                m_WasCastingAbility = false;
            }
		}

        // Do normal character update, begin auto attacks etc.
		UpdateAutoAttacks();
        UpdateAutoAttack();

        // The nav target is moved to the target only while in combat, so out of combat the NPC
        // keeps its patrol route.
        SetCurrentTarget( m_IsInCombat );
        m_IsOutsideAggroRadius = false;

		if ( !IsAbilityRunning() || m_CanCastWhilstMoving ) 
		{
			if ( m_Target != null && !m_Target.IsDead() )
			{
				bool CanEnterCombat = this.CanEnterCombat( m_Target );
				Vector3 DistVec  = m_Target.transform.position - m_CharacterBase.transform.position;

				if ( !m_IsInCombat )
				{
					float Dist = DistVec.magnitude;

					// Aggro needs three things: the NPC within aggroRadius of itself, the target
					// inside the leash, and the NPC not stunned.
					if ( Dist <= m_NPCBase.NPCConfig().aggroRadius && CanEnterCombat && !m_CharacterBase.GetStatsComponent().IsStunned() )
					{
						if ( m_AggroTimer.IsRunning() )
						{
							if ( m_AggroTimer.IsFinished() )
							{
								m_AggroTimer.Stop();
								EnterCombat( m_Target );
							}
						}
                        else if ( m_NPCBase.NPCConfig().aggroTimer > 0.0f )
                        {
                            m_AggroTimer.Start( m_NPCBase.NPCConfig().aggroTimer );
                            m_CharacterBase.CharacterAnimationController().SetAnimation( "Alerted", (int)AnimationLayer.Index.UpperBody, -1.0f );

                            // Don't change to forced idle at the moment, as this looks bad when transitioning from run / walk segments
                            m_CharacterBase.SetIdleAnim( (int)AnimationLayer.Index.LowerBody, 0.0f, 0.0f );

                            m_CharacterBase.FaceTarget();
                        }
                        else
                        {
                            EnterCombat( m_Target );
                        }
					}
					else
					{
                        m_IsOutsideAggroRadius = true;

						// A finished alert is cleared once the target moves away, so the next
						// approach starts a new delay.
						if ( m_AggroTimer.IsRunning() && m_AggroTimer.IsFinished() )
						{
							m_AggroTimer.Stop();
						}
					}
				}
                else if ( !CanEnterCombat )
                {
                    LeaveCombat();

                    // Clears the player's selection if it was this NPC, because the NPC is no
                    // longer fighting.
                    if ( GameCoreClient.CombatManager.CurrentTarget() == m_CharacterBase )
                    { 
						GameEventManager.OnTargetSelected.Invoke( null );
                    }
                }
			}
        }
	}
	//-----------------------------------------------
	//
	//-----------------------------------------------
	public override void EnterCombat( ControllableCharacterBase Source )
	{
		if ( CanEnterCombat( Source ) )
        {
            // Only a player source starts combat from here. Other sources are ignored.
            if ( Source.IsPlayer() )
            {
    			base.EnterCombat( Source );
                SetCurrentTarget( true );

    			m_AggroTimer.Stop();

                GameEventManager.OnCharacterCombatStatusChanged.Invoke( m_CharacterBase );

                GameCoreClient.CombatManager.CallOut( m_NPCBase );

                // Force the NPC to run and save it's current patrol status
                m_PreCombatForceWalk = m_CharacterBase.ForceWalkState();

                m_PreCombatWaypointIndex = m_NPCBase.CurrentWaypointIndex();
                m_PreCombatPatrolDirection = m_NPCBase.PatrolDirection();

                m_CharacterBase.SetForceWalk( false );
            }
        }
    }
	//-----------------------------------------------
	//
	//-----------------------------------------------
	public override void LeaveCombat()
	{
		base.LeaveCombat();

        // This runs before the target is cleared, and sets the nav target back to a waypoint,
        // replacing the chase transform.
        m_NPCBase.ReturnToAggroPoint( m_PreCombatWaypointIndex, m_PreCombatPatrolDirection );

        m_Target = null;
		m_AggroTimer.Stop();

        GameEventManager.OnCharacterCombatStatusChanged.Invoke( m_CharacterBase );

        m_CharacterBase.SetForceWalk( m_PreCombatForceWalk );
	}
    //-----------------------------------------------
    //
    //-----------------------------------------------
    public void OnPostCharacterDeath( ControllableCharacterBase Character )
    {
		if ( CurrentTarget() == Character && !m_CharacterBase.IsDead() && IsInCombat() )
        {
            // For non pet npcs, always leave combat if the current target just died, otherwise check if the target's owner died.
            if ( !Character.IsPlayerPet() )
            {
                LeaveCombat();
            }
            else
            {
                PetControl PC = Character as PetControl;

                if ( PC != null && PC.Owner().IsDead() )
                {
                    LeaveCombat();
                }
            }
        }
    }
    //-----------------------------------------------
    //
    //-----------------------------------------------
    protected override void PerformAutoAttack( int WeaponIndex )
    {
        // Ability casts take the place of auto attacks whenever a valid ability is ready.
        if ( !ChooseAbility() )
        {
            base.PerformAutoAttack( WeaponIndex );
        }
    }
    //-----------------------------------------------
    //
    //-----------------------------------------------
    public override void InterruptCasting( float Cooldown ) 
    {
        // Cleared first, so Update does not take the interrupt as the end of a finished cast and
        // choose another ability at once.
        m_WasCastingAbility = false;
        base.InterruptCasting( Cooldown );
    }
    //-----------------------------------------------
    //
    //-----------------------------------------------
    bool CanCastAbilities()
    {
        //=============================================
		// Silence and Stun prevent ability usage
        //=============================================
        if ( m_CharacterBase.GetStatsComponent().IsSilenced() || m_CharacterBase.GetStatsComponent().IsStunned() )
            return false;
        
        //=============================================
        // This is required for auto hostile casting from other players etc. Otherwise ChooseAbility() will get called when
		// m_WasCastingAbility has been set true by hitting an Ability Gate.
        //=============================================
        if ( m_GlobalRecastDelayTimer.IsRunning() )
            return false;

        //=============================================
        //
        //=============================================
        if ( IsAbilityRunning() || m_CharacterBase.IsDead() )
            return false;

        // Passing all checks does not guarantee a cast. ChooseAbility still applies cooldown,
        // target and condition filters.
        return true;
    }
	//-----------------------------------------------
	//
	//-----------------------------------------------
	protected bool ChooseAbility()
	{  
		//=============================================
		// If this is an NPC with no casting abilities
		//=============================================
		int count = m_AbilityHandlers.Count;

		// NPCs with no abilities always fall back to auto attacks.
		if ( count == 0 )
			return false;

        if ( !CanCastAbilities() )
            return false;
        
        //=============================================
		//
        //=============================================
        for ( int n = 0; n < count; ++n )
        {
			// Advance to next ability
			if ( m_CurrentAbilityIndex >= count )
				m_CurrentAbilityIndex = 0;

            //=============================================
            // If a module just queued a specific ability from a trigger or some other event
            //=============================================
            if ( m_QueuedModuleAbility != -1 )
            {
                // If this ability is not the queued ability, step to the next
                if ( !m_NPCBase.NPCConfig().abilities[ m_CurrentAbilityIndex ].m_CastFromModules ||
                     m_NPCBase.NPCConfig().abilities[ m_CurrentAbilityIndex ].m_AbilityID != m_QueuedModuleAbility )
                {
                    ++m_CurrentAbilityIndex;
                    continue;	
                }
            }
			else
            {
                //=============================================
				// If this ability can only be cast remotely by modules, step to the next
				//=============================================
                if ( m_NPCBase.NPCConfig().abilities[ m_CurrentAbilityIndex ].m_CastFromModules )
                {
					++m_CurrentAbilityIndex;
					continue;
                }

				//=============================================
				// If this ability is chosen to not to be cast, step to the next
				//=============================================
                if ( RandomNumber.FloatValue( RandomNumber.Section.Generic ) > m_NPCBase.NPCConfig().abilities[ m_CurrentAbilityIndex ].m_ChanceToCast.Percent() )
                {
                    ++m_CurrentAbilityIndex;
					continue;
                }
            }

            //=============================================
			// If this ability is still cooling down, step to the next
			//=============================================
			AbilityHandler AH = m_AbilityHandlers[ m_CurrentAbilityIndex ];

            if ( IsAbilityAvailable( AH, false, false ) != AbilityStatus.Available )
            {
                ++m_CurrentAbilityIndex;
                continue;
            }

			//=============================================
			// If this ability has no hostile target, step to the next
			//=============================================
            if ( AH.m_Ability.m_NPCCastCriteria.m_Recipient == ModuleEffect.RecipientType.None )
            {
                Debug.LogError( "No recipient for NPC ability - " + AH.m_Ability.m_Name );
                ++m_CurrentAbilityIndex;
                continue;
            }

			//=============================================
			// Update the target list
			//=============================================
			Vector3 aoeLocation = Vector3.zero;
            m_CharacterBase.AbilityEffectHandler().SetTargetList(  AH.m_Ability.m_NPCCastCriteria.m_Recipient, ref m_TargetList, 
                                                                   m_CharacterBase, CurrentTarget(), AH.m_Ability.m_NPCCastCriteria.m_RecipientAreaData, 
                                                                   null, null, ref aoeLocation);

			int TargetCount = m_TargetList.Count;

			if ( TargetCount == 0 )
            {
                ++m_CurrentAbilityIndex;
                continue;
            }

			//=============================================
			// Evaluate any conditions attached to the ability
			//=============================================
            if ( AH.m_Ability.m_NPCCastCriteria.m_ConditionalData.m_Condition != ConditionalData.Condition.None )
            {
                bool ConditionPassed = true;

                for ( int n2 = 0; n2 < TargetCount; ++n2 )
                {
                    if ( !m_CharacterBase.AbilityEffectHandler().CheckCondition( m_CharacterBase,
                                                                                 ref AH.m_Ability.m_NPCCastCriteria.m_ConditionalData,
                                                                                 m_TargetList[ n2 ].m_Character,
                                                                                 null ) )
                    {
                        // A single target failing the condition rejects the whole ability.
                        ++m_CurrentAbilityIndex;
                        ConditionPassed = false;
                        break;
                    }
                }

                if ( !ConditionPassed )
                    continue;
            }

			//=============================================
			// We've got a valid ability, stop any auto attacks (this can return false if we're in a pushpull). The NPC
            // will just attempt to cast again next frame if so.
			//=============================================
			CancelAutoAttacks();

            //=============================================
            // Start casting
            //=============================================
            UseAbility( m_CurrentAbilityIndex, false );

			//=============================================
			//
			//=============================================
			m_WasCastingAbility = true;
			m_IsAbilityRunning = true;
			// Moves on so the next call tries the following ability first.
			++m_CurrentAbilityIndex;
            m_QueuedModuleAbility = -1;

            return true;
        }

        // If no ability was found, null the queued module ability, so that it can be tested again
        m_QueuedModuleAbility = -1;

		return false;
	}
}
