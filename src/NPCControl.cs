/*
 * Drives a spawned NPC each frame on top of the patrol and combat state kept by NPCBase. After the
 * base update and a dead check, it advances the patrol and turns the navigation target into a
 * destination for the navigation handler. That target is either a followed transform or a waypoint
 * index. It then moves the NPC toward the destination. It also chooses the facing angle from a
 * waypoint's rotation or the combat target. On death it starts the death animation, effects and
 * graph, and resets the timers that NPCBase.UpdateDeath drives.
 */
using System;
using UnityEngine;

public class NPCControl : NPCBase
{
    //*********************************************************************************
    //
    // Main Functions
    //
    //*********************************************************************************
    #region Main Functions
    //-----------------------------------------------
    //
    //-----------------------------------------------
    public NPCControl()
    {
    }
    //-----------------------------------------------
    //
    //-----------------------------------------------
    public override void SetupAnimationHandlers()
    {
        base.SetupAnimationHandlers();

        // Routes the Spawn animation, set on spawning, and the Alerted animation, set when the
        // combat handler starts its aggro timer, to their handlers on the upper-body layer.
        m_CharacterAnimationController.AddAnimationHandler( (int)AnimationLayer.Index.UpperBody, "Spawn", new AnimationLayerEntry.AnimationHandler( HandleSpawn ) );
        m_CharacterAnimationController.AddAnimationHandler( (int)AnimationLayer.Index.UpperBody, "Alerted", new AnimationLayerEntry.AnimationHandler( HandleAlerted ) );
    }
    //-----------------------------------------------
    //
    //-----------------------------------------------
    public override void Create()
    {
        base.Create();
    }
    //-----------------------------------------------
    //
    //-----------------------------------------------
    public override void Initialise( CharacterGenericConfig         _CharacterGenericConfig,
                                     RaceConfig                     _BaseRaceConfig,
                                     CharacterConfig                _CharacterConfig )
    {
        enabled = true;

        m_CharacterCategory = CharacterCategory.NPC;

        base.Initialise( _CharacterGenericConfig, _BaseRaceConfig, _CharacterConfig );
    }
    //-----------------------------------------------
    //
    //-----------------------------------------------
    public override void OnEnable()
    {
        base.OnEnable();

        // The NPC's current position becomes the first destination, so it stays put until patrol
        // or combat sets a navigation target.
        m_NavTargetPosition = transform.position;
        m_CharacterNavigationHandler.SetDestination(ref m_NavTargetPosition, false);
    }
    //-----------------------------------------------
    //
    //-----------------------------------------------
    public override void Update()
    {
        base.Update();

        // Dead NPCs skip patrol and movement, because base.Update has already run UpdateDeath for
        // them.
        if ( IsDead() )
            return;

        // Patrol runs first so that any waypoint change or ReturnToBase made this frame is used by
        // the destination set below.
        UpdatePatrol();

        if ( m_NavTarget != null )
        {
            // A followed transform, set on entering combat, takes priority over a waypoint; each
            // NPCBase setter clears the other field, so normally only one of them is set.
            if ( m_NavTarget.m_Transform != null )
            {
                m_CharacterNavigationHandler.SetDestination( m_NavTarget.m_Transform.position, m_ForceNavigation );
            }
            else if ( m_NavTarget.m_WaypointIndex != -1 )
            {
                m_CharacterNavigationHandler.SetDestination( m_Waypoints.WaypointPosition( m_NavTarget.m_WaypointIndex ), m_ForceNavigation );
            }
        }

        // m_ForceNavigation lasts one frame: HandlePushPullEnd raises it so the next destination
        // is forced back onto the path, and it is cleared here.
        m_ForceNavigation = false;

        // UpdatePatrol sets m_AllowStopping false at a waypoint without the wait flag, so the NPC
        // walks through that waypoint instead of halting.
        HandleGroundMovementWithTargetPoint( m_AllowStopping );
    }
    //-----------------------------------------------
    //
    //-----------------------------------------------
    public override float GetDestinationYRotation()
    {
        // If the animation or a running ability disables rotation, the locomotion rotation is
        // returned unchanged.
        if ( m_NavTarget != null && !CharacterAnimationController().IsRotationDisabled() && !CombatHandler().RotationDisabledByAbility() )
        {
            // When roaming, rotate to the next target if the waypoint requires it
            if ( !m_CombatHandler.IsInCombat() )
            {
                // Out of combat, only waypoints flagged for rotation override facing; a static
                // NPC's single waypoint holds its spawn point rotation.
                if ( m_NavTarget.m_WaypointIndex != -1 && m_Waypoints.Waypoint( m_NavTarget.m_WaypointIndex ).RotateToWaypointDirection() )
                {
                    return m_Waypoints.Waypoint( m_NavTarget.m_WaypointIndex ).m_Rotation.eulerAngles.y;
                }
            }
            // When hostile, track the target
            else if ( m_CombatHandler.IsInCombat() && m_NavTarget.m_Transform != null )
            {
                return Quaternion.LookRotation( m_NavTarget.m_Transform.position - transform.position, Vector3.up ).eulerAngles.y;
            }
        }

        return m_LocomotionRotation.eulerAngles.y;
    }
    //-----------------------------------------------
    //
    //-----------------------------------------------
    public override void OnDeath()
    {
        base.OnDeath();

        // Disabling both timers lets UpdateDeath start them again: a 2 second pause, then 5
        // seconds of sinking and flattening.
        m_DeathTimer.Disable();
        m_PreDeathTimer.Disable();

        m_CharacterAnimationController.SetAnimation( "Death", (int)AnimationLayer.Index.UpperBody, -1.0f );
        SetIdleAnim( (int)AnimationLayer.Index.LowerBody, -1.0f, 0.0f );

        m_CharacterController.DisableCollisions();

        // Instantiate a death VFX
        int DeathVFX = NPCConfig().deathVFXID;

        // An ID of zero means no death effect; a death graph ID of zero is skipped the same way.
        if ( DeathVFX != 0 )
        {
            PooledItemHandler PIH = GameCoreClient.PoolInstantiate( DeathVFX, true );

            if ( PIH != null )
            {
                PIH.transform.SetParent(GameCoreClient.InstancedObjectRoot, false);
                PIH.transform.position = transform.position;
            }
        }

        // Enable the death control graph if there is one
        int DeathGraphID = NPCConfig().deathGraph;

        if ( DeathGraphID != 0 )
        {
            ControlFlowTaskManagerClient.Instance.CreateAutonomousTask( DeathGraphID );
        }
    }
    #endregion
}
