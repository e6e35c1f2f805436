using System;
using UnityEngine;

using Framework;

/// <summary>
/// Base for pooled NPCs. Create() must run before the nav, patrol or death methods, because it
/// allocates the timers, the nav target and the static waypoint those methods use without null
/// checks.
/// </summary>
public class NPCBase : ControllableCharacterBase
{
    //*********************************************************************************
    //
    // Internal Classes
    //
    //*********************************************************************************
    #region Internal Classes
    [System.Serializable]
    public class NPCNavTarget
    {
        /// <summary>
        /// Only one of m_Transform or m_WaypointIndex is used at a time. The setters always clear
        /// the other one, and the transform is checked first when navigating.
        /// </summary>
        public Transform    m_Transform;
        public int          m_WaypointIndex;

        public NPCNavTarget()
        {
            m_Transform = null;
            // -1 means there is no waypoint target. UpdatePatrol does nothing while the index is
            // -1.
            m_WaypointIndex = -1;
        }
    }
    #endregion
    
    //*********************************************************************************
    //
    // Enums
    //
    //*********************************************************************************
    #region Enums
    public enum PatrolStatus
    {
        /// <summary>
        /// Waiting at waypoint 0 before the patrol starts. For a patrolling NPC, UpdatePatrol's
        /// AtBase case always moves on to Waiting.
        /// </summary>
        AtBase,
        /// <summary>
        /// Heading for waypoint 0. The state becomes AtBase once the combat handler reports that
        /// the target has been reached.
        /// </summary>
        ReturningToBase,
        /// <summary>
        /// Heading for m_CurrentWaypoint. On arrival the NPC either waits there or goes straight to
        /// the next waypoint.
        /// </summary>
        Patrolling,
        /// <summary>
        /// The waypoint timer is running. When it finishes, the NPC goes to the next waypoint, or
        /// to base if the waypoint says to return directly.
        /// </summary>
        Waiting
    };
    #endregion

    //*********************************************************************************
    //
    // Member Data
    //
    //*********************************************************************************
    #region Member Data
    [Framework.Separator]
    protected NPCConfig         m_NPCConfig = null;                 // The NPC's config

    //===============================================
    // Navigation
    //===============================================
    protected bool              m_ForceNavigation = false;
    /// <summary>
    /// Set by HandlePushPullEnd and cleared at the end of every NPCControl.Update, so it lasts one
    /// frame only.
    /// </summary>
    protected NPCNavTarget      m_NavTarget = null;                 // The NPC's current target

    //===============================================
    // Spawning
    //===============================================
    NPCSpawnPoint               m_SpawnPoint = null;                // This NPC's spawn point.

    //===============================================
    // Patrol
    //===============================================
    GameSpline                  m_PatrolPath = null;                // The patrol path this NPC uses. Can be null.
    /// <summary>
    /// Always non-null after InitialiseFromSpawn. For a static NPC it is m_StaticWaypoint, which
    /// has one point.
    /// </summary>
    protected WaypointArray     m_Waypoints = null;                 // This NPC's patrol path. This can be the patrol path's waypoints, or m_StaticPath.
    WaypointArray               m_StaticWaypoint = null;            // This path is used as a base if this NPC is a static NPC.
    bool                        m_IsAPatrollingNPC = false;         // If this is set, the NPC will physically leave it's SpawnPoint. Otherwise will just return there.
    PatrolStatus                m_PatrolStatus = PatrolStatus.AtBase;
    Timer                       m_WaypointTimer = null;             // Timer for pausing at each waypoint
    /// <summary>
    /// An index into m_Waypoints.m_Points. It is also saved when combat starts so the NPC can
    /// resume its patrol from there.
    /// </summary>
    int                         m_CurrentWaypoint = 0;
    /// <summary>
    /// Either +1 or -1. It becomes -1 at the last point of a non-looping path, and ReturnToBase
    /// resets it to +1.
    /// </summary>
    int                         m_PatrolDirection = 1;

    //===============================================
    // Death
    //===============================================
    protected bool				m_JustSpawned = false;				// True for 1 frame, when the NPC has just spawned.

	/// <summary>
	/// Runs for 2 s after death before the sink and flatten timer starts.
	/// </summary>
	protected Timer				m_PreDeathTimer;

    //===============================================
    //
    //===============================================
    protected bool              m_AllowStopping = true;
    #endregion
    
    //*********************************************************************************
    //
    // Main Functions
    //
    //*********************************************************************************
    #region Main Functions
    //-----------------------------------------------
    //
    //-----------------------------------------------
    public NPCBase()
    {
        m_CombatHandler = new NPCCombatHandler();
        m_StatsComponent = new NPCStatsComponent();
    }
    //-----------------------------------------------
    //
    //-----------------------------------------------
    public override int CharacterLevel()
    {
        // The level follows the player's level plus the config offset, and is never below
        // minLevel. For example, player 10 with offset -3 and minLevel 5 gives 7. Player 4 with
        // the same offset gives 1, which is raised to 5.
        int level = PlayerBase.Player.CharacterLevel() + NPCConfig().levelOffset;
        return Mathf.Max(NPCConfig().minLevel, level); 
    }
    //-----------------------------------------------
    //
    //-----------------------------------------------
    public int DifficultyLevel()
    {
		// Same clamping pattern as CharacterLevel, based on the current combat difficulty.
		int difficulty = CombatManager.CurrentDifficulty + NPCConfig().difficultyOffset;
        return Mathf.Max(NPCConfig().minDifficulty, difficulty); 
    }
    //-----------------------------------------------
    //
    //-----------------------------------------------
    protected override float DamageSoakValue()
    {
        // The config stores a percentage, and the return value is a fraction. For example, 25
        // becomes 0.25.
        return NPCConfig().damageSoakPercentage / 100f;
    }
    //-----------------------------------------------
    // Set a transform as the destination. Note this nulls the current waypoint.
    //-----------------------------------------------
    public void SetNavTargetTransform( Transform _Transform )
    {
        m_NavTarget.m_Transform = _Transform;
        m_NavTarget.m_WaypointIndex = -1;
    }
    //-----------------------------------------------
    // Set the destination as a waypoint.
    //-----------------------------------------------
    public void SetNavTargetWaypoint( int WaypointIndex )
    {
        m_NavTarget.m_Transform = null;
        m_NavTarget.m_WaypointIndex = WaypointIndex;
    }
    //-----------------------------------------------
    // Set the NPC to return to it's home base
    //-----------------------------------------------
    public void ReturnToBase()
    {
        m_NavTarget.m_Transform = null;
        // Both the patrol index and the nav target move to waypoint 0, so navigation and patrol
        // state stay in step.
        m_CurrentWaypoint = m_NavTarget.m_WaypointIndex = HomeBase();
        m_WaypointTimer.Disable();
        m_PatrolStatus = PatrolStatus.ReturningToBase;
        m_PatrolDirection = 1;
        // Clearing this flag makes the ReturningToBase state wait for a new arrival, instead of
        // using one left over from the old target.
        m_CombatHandler.SetHasReachedTarget( false );
    }
    //-----------------------------------------------
    // Set the NPC to return to a given aggro point
    //-----------------------------------------------
    public void ReturnToAggroPoint( int WaypointIndex, int PatrolDirection )
    {
		// A static NPC has only one waypoint, so the saved aggro point does not matter and it just
		// goes home.
		if ( !m_IsAPatrollingNPC )
			ReturnToBase();
		else
		{
			m_NavTarget.m_Transform = null;
			// Resumes the patrol at the waypoint and direction saved when combat started. Its
			// state is Patrolling, so the arrival logic runs again.
			m_CurrentWaypoint = m_NavTarget.m_WaypointIndex = WaypointIndex;
			m_PatrolDirection = PatrolDirection;

			m_WaypointTimer.Disable();
			m_PatrolStatus = PatrolStatus.Patrolling;
			m_CombatHandler.SetHasReachedTarget( false );
		}
    }
    //-----------------------------------------------
    //
    //-----------------------------------------------
    public NPCSpawnPoint SpawnPoint()
    {
        return m_SpawnPoint;
    }
    //-----------------------------------------------
    //
    //-----------------------------------------------
    public NPCConfig NPCConfig()
    {
        return m_NPCConfig;
    }
    //-----------------------------------------------
    // The NPC always treats Wayoint 0 as their base
    //-----------------------------------------------
    public int HomeBase()
    {
        // Patrol logic compares against this to detect that a loop or ping-pong pass is complete.
        return 0;
    }
    //-----------------------------------------------
    //
    //-----------------------------------------------
    public int CurrentWaypointIndex()
    {
        return m_CurrentWaypoint;
    }
    //-----------------------------------------------
    //
    //-----------------------------------------------
    public int PatrolDirection()
    {
        return m_PatrolDirection;
    }
    #endregion

    //*********************************************************************************
    //
    // Original Functions
    //
    //*********************************************************************************
    #region Original Functions
    //-----------------------------------------------
    //
    //-----------------------------------------------
    public override void Create()
    {
        // The base has to be created before the timers, because the timers and the death logic
        // depend on state set up in the base.
        base.Create();

        m_WaypointTimer         = new Timer();
        m_PreDeathTimer         = new Timer();
        m_NavTarget             = new NPCNavTarget();

        // One shared waypoint for static NPCs. InitialiseFromSpawn overwrites its position and
        // rotation each time the NPC spawns from the pool.
        m_StaticWaypoint        = new WaypointArray();
        m_StaticWaypoint.SetOrigin( Vector3.zero );
        m_StaticWaypoint.m_Points = new Waypoint[1];
        m_StaticWaypoint.m_Points[0] = new Waypoint();
        m_StaticWaypoint.m_Points[0].SetAsStaticNPCWaypoint();
    }
    //-----------------------------------------------
    //
    //-----------------------------------------------
    public override void Initialise( CharacterGenericConfig         _CharacterGenericConfig,
                                     RaceConfig                     _BaseRaceConfig,
                                     CharacterConfig                _CharacterConfig )
    {
        base.Initialise( _CharacterGenericConfig, _BaseRaceConfig, _CharacterConfig );
    }
    //-----------------------------------------------
    //
    //-----------------------------------------------
    public override void OnEnable()
    {
        base.OnEnable();

        GameCoreClient.NPCManager.RegisterNPC( this );
    }
    //-----------------------------------------------
    //
    //-----------------------------------------------
    public override void OnDisable()
    {
        base.OnDisable();

        // Stops the waypoint timer so a pooled NPC does not come back with a pause still running.
        m_WaypointTimer.Stop();

        // Deregisters to balance the registration in OnEnable, so the NPC manager never holds a
        // disabled pooled NPC.
        GameCoreClient.NPCManager.DeregisterNPC( this );
    }
    //-----------------------------------------------
    //
    //-----------------------------------------------
    public override void Update()
    {
        //=============================================
        // On the frame just after spawning, set up the animations.
        //=============================================
        if ( m_JustSpawned )
        {
            // This is cleared before anything else, so the setup block runs only once per spawn.
            m_JustSpawned = false;

            // Set the spawn animation, footstep height and idle legs
            if ( !IsDead() )
            {
                m_CharacterAnimationController.SetAnimation( "Spawn", (int)AnimationLayer.Index.UpperBody, -1.0f );
                SetIdleAnim( (int)AnimationLayer.Index.LowerBody, 0.0f, 0.0f );
            }

            // Turn on rendering for the model
            base.gameObject.SetRenderState( true );
        }

        //=============================================
        //
        //=============================================
        if ( IsDead() )
        {
            // UpdateDeath may return the object to the pool this frame. base.Update still runs
            // afterwards.
            UpdateDeath();
        }

        base.Update();
    }
    //-----------------------------------------------
    //
    //-----------------------------------------------
    float DistToWaypoint()
    {
        float distance = (transform.position - m_Waypoints.WaypointPosition( m_CurrentWaypoint )).magnitude;

        return distance;
    }
    //-----------------------------------------------
    // Set the NPC to start travelling towards their next target waypoint
    //-----------------------------------------------
    void GoToNextWaypoint()
    {
        // A pause started at the waypoint just left must not carry over to the next one.
        m_WaypointTimer.Disable();

        // If the NPC has just arrived at the final waypoint in a semi linear path, set them to travel back towards the starting waypoint
        if ( !m_PatrolPath.m_IsLooping && m_CurrentWaypoint == (m_Waypoints.m_Points.Length - 1) )
        {
            m_PatrolDirection = -1;
        }

        m_CurrentWaypoint += m_PatrolDirection;
        // This wraps a looping path, for example 4 points with index 3+1 going to 0. When the
        // direction is -1 the index never drops below 0, because reaching 0 returns the NPC to
        // base first.
        m_CurrentWaypoint %= m_Waypoints.m_Points.Length;

        // If the NPC has reached HomeBase, go to the ReturningToBase state 
        if ( m_CurrentWaypoint == HomeBase() )
        {
            ReturnToBase();
        }
        else
        {
            SetNavTargetWaypoint( m_CurrentWaypoint );
            m_PatrolStatus = PatrolStatus.Patrolling;
        }

        // The NPC has a new target, so the arrival flag from the old target has to be reset.
        m_CombatHandler.SetHasReachedTarget( false );
    }
    //-----------------------------------------------
    //
    //-----------------------------------------------
    public void UpdatePatrol()
    {
        // Reset every frame, so stopping is allowed unless a Patrolling waypoint says otherwise.
        m_AllowStopping = true;

        //=============================================
        // Don't patrol if this is a static NPC or a dummy.
        //=============================================
        if ( !m_IsAPatrollingNPC || (m_NavTarget == null) || (m_NavTarget.m_WaypointIndex == -1) )
            return;

        //=============================================
        // Don't patrol if this NPC is in combat.
        //=============================================
        if ( CombatHandler().IsInCombat() )
            return;

        //=============================================
        //
        //=============================================
        switch ( m_PatrolStatus )
        {
        // As the NPC is at their base, start walking back on patrol after the given wait time
        case PatrolStatus.AtBase:
            {
                SetForceWalk( !m_Waypoints.Waypoint( m_CurrentWaypoint ).Run() );

                if ( m_WaypointTimer.IsDisabled() )
                {
                    // The pause is at least 1 s, even when the configured wait time is 0 or
                    // smaller.
                    m_WaypointTimer.Start( Mathf.Max( m_Waypoints.Waypoint( m_NavTarget.m_WaypointIndex ).m_WaitTime, 1.0f ), false );
                    m_CurrentWaypoint = 0;
                    m_PatrolDirection = 1;
                    m_PatrolStatus = PatrolStatus.Waiting;
                }
            }
            break;

        // As the NPC has arrived at their given waypoint, start timing the waiting period, or start previously started  
        case PatrolStatus.Patrolling:
            {
                // Skip this waypoint if the current waypoint has the required flag set
                m_AllowStopping = m_Waypoints.Waypoint( m_CurrentWaypoint ).WaitAtWaypoint();

                if ( CombatHandler().HasReachedTarget() )
                {
                    // Set forced walk if this waypoint sets it
                    if ( m_Waypoints.Waypoint( m_CurrentWaypoint ).Walk() )
                    {
                        SetForceWalk( true );
                    }
                    // Or set forced run if this waypoint sets it
                    else if ( m_Waypoints.Waypoint( m_CurrentWaypoint ).Run() )
                    {
                        SetForceWalk( false );
                    }

                    // Start a control flow if this waypoint is set to play one
                    if ( m_Waypoints.Waypoint( m_CurrentWaypoint ).PlayGraph() )
                    {
                        int GraphID = m_Waypoints.Waypoint( m_CurrentWaypoint ).m_GraphID;

                        // A graph ID of 0 means no graph, even though the PlayGraph flag is set.
                        if ( GraphID != 0 )
                        {    
                            ControlFlowTaskManagerClient.Instance.CreateAutonomousTask( GraphID );
                        }
                    }

                    // If the current way point has the required flag set, start the timer timing the waiting period
                    if ( m_Waypoints.Waypoint( m_CurrentWaypoint ).WaitAtWaypoint() )
                    {
                        m_WaypointTimer.Start( Mathf.Max( m_Waypoints.Waypoint( m_NavTarget.m_WaypointIndex ).m_WaitTime, 1.0f ), false );
                        m_PatrolStatus = PatrolStatus.Waiting;
                    }
                    else
                    {
                        // Cleared here, before the target changes, so the next waypoint is not
                        // treated as already reached.
                        m_CombatHandler.SetHasReachedTarget( false );
    
                        // If the current way point has the required flag set, start the NPC walking back to base
                        if ( m_Waypoints.Waypoint(m_CurrentWaypoint).ReturnToBaseDirectly() )
                        {
                            ReturnToBase();
                        }
                        else
                        {
                            GoToNextWaypoint();
                        }
                    }
                }
            }
            break;

        case PatrolStatus.Waiting:
            {
                // Once the NPC has finished waiting at the current waypoint, go to the next one
                if ( m_WaypointTimer.IsFinished() )
                {
                    // If the waypoint we just waited at is marked as returning to base directly, do so, skipping other waypoints
                    if ( m_Waypoints.Waypoint( m_CurrentWaypoint ).ReturnToBaseDirectly() )
                    {
                        ReturnToBase();
                    }
                    else
                    {
                        GoToNextWaypoint();
                    }
                }
            }
            break;

        case PatrolStatus.ReturningToBase:
            {
                // Start waiting at home base once the NPC has got to it
                if ( CombatHandler().HasReachedTarget() )
                {
                    // Nothing else happens this frame. The next call to UpdatePatrol, in the
                    // AtBase case, starts the wait timer.
                    m_PatrolStatus = PatrolStatus.AtBase;
                }
            }
            break;
        }
    }
    //-----------------------------------------------
    //
    //-----------------------------------------------
    public void InitialiseFromSpawn( NPCSpawnPoint SpawnPoint )
    {
        m_SpawnPoint = SpawnPoint;
        // The spawn is placed at the spawn point's floor height, not at the transform's own Y.
        Vector3 SpawnPosition = m_SpawnPoint.transform.position.WithY( m_SpawnPoint.GetFloorHeight() );

        NPCCombatHandler CombatHandler = this.CombatHandler() as NPCCombatHandler;

        //=============================================
        //
        //=============================================
        m_PatrolPath = m_SpawnPoint.m_PatrolPath;

        // If this NPC is a patrolling NPC    
        if ( m_PatrolPath != null )
        {
            // The spline's waypoints are relative positions. SetOrigin anchors them at the path's
            // transform.
            m_Waypoints = m_PatrolPath.WaypointArray();
            m_Waypoints.SetOrigin( m_PatrolPath.transform.position );

            CombatHandler.SetLeashOrigin( m_PatrolPath.transform.position );

            float LargestRadius = m_Waypoints.GetDistanceOfFurthestPoint();
            // The leash has to reach the furthest waypoint and then go leashRadius beyond it.
            // Without this, a patrolling NPC would drop combat near the far end of its route.
            CombatHandler.SetLeashRadius( m_NPCConfig.leashRadius + LargestRadius );

            m_IsAPatrollingNPC = true;
        }
        // Is is a basic NPC
        else
        {
            // A static NPC reuses the one-point array. Its single point is the spawn position, so
            // "base" is where it spawned.
            m_Waypoints = m_StaticWaypoint;

            m_Waypoints.m_Points[0].m_Position = SpawnPosition;
            m_Waypoints.m_Points[0].m_Rotation = m_SpawnPoint.transform.rotation;

            m_IsAPatrollingNPC = false;

            CombatHandler.SetLeashOrigin( SpawnPosition );
            CombatHandler.SetLeashRadius( m_NPCConfig.leashRadius );
        }

        // Reset before positioning, so the patrol state, waypoint index and direction from the
        // NPC's last pooled life are cleared.
        ReturnToBase();

        //=============================================
        // Set the NPC position and rotation
        //=============================================
        m_CharacterController.SetPositionAndRotation( SpawnPosition, m_SpawnPoint.transform.rotation );
        InitialiseRotations();

        //=============================================
        // Set the NPC name
        //=============================================
        if ( m_NPCConfig.playerFacingName != 0 )
        {
			transform.name = GameCoreClient.TextDatabase.Text( m_NPCConfig.playerFacingName );
        }
        else
        {
            // A name ID of 0 means no name was configured.
            transform.name = "Anonymous NPC";
        }

        //=============================================
        //
        //=============================================
        gameObject.SetActive( true );
        SetupAnimator();

        //=============================================
        // Attach attachments
        //=============================================
        foreach( int ItemID in m_NPCConfig.items )
        {
            CharacterAttachmentHandler().AttachItemToIntendedSlot( ItemID );
        }

        if ( m_NPCConfig.mainWeapon.weaponItemID != 0 )
            CharacterAttachmentHandler().OnItemAttached( m_NPCConfig.mainWeapon.weaponItemID, CharacterBase.AttachmentPoint.RightHand );

        if ( m_NPCConfig.offHandWeapon.weaponItemID != 0 )
            CharacterAttachmentHandler().OnItemAttached( m_NPCConfig.offHandWeapon.weaponItemID, CharacterBase.AttachmentPoint.LeftHand );

        m_StatsComponent.SetInitialStats();
        m_AbilityEffectHandler.AddPassives();
        m_CombatHandler.Initialise( m_NPCConfig.abilities );

        //=============================================
        //
        //=============================================
        transform.localScale = Vector3.one;

        if ( m_NPCConfig.applyScale )
        {
            // X and Z use the same random value, so the footprint scales evenly, while Y uses its
            // own value.
            m_WorkScale.x = m_WorkScale.z = m_NPCConfig.xzScale.Lerp( RandomNumber.FloatValue() );
            m_WorkScale.y = m_NPCConfig.yScale.Lerp( RandomNumber.FloatValue() );

            transform.localScale = m_WorkScale;
        }

		//=============================================
		// Enable particle effect for characters with a spawn ID
		//=============================================

		if ( m_NPCConfig.spawnVFXID != 0 )
		{
			PooledItemHandler PIH = GameCoreClient.PoolInstantiate( m_NPCConfig.spawnVFXID, true );

			if ( PIH != null )
			{
				PIH.transform.SetParent(GameCoreClient.InstancedObjectRoot, false);
				PIH.transform.position = SpawnPosition;
			}
		}

        m_CharacterAnimationController.SetAnimation( "Spawn", (int)AnimationLayer.Index.UpperBody, -1.0f );
        SetIdleAnim( (int)AnimationLayer.Index.LowerBody, -1.0f, 0.0f );

        // Turn off rendering for the model, spawn animation will set it back to true on the next frame
        base.gameObject.SetRenderState( false );

        m_JustSpawned = true;
    }
    //-----------------------------------------------
    //
    //-----------------------------------------------
    public void UpdateDeath()
    {
        // UpdateDeath runs every frame while the NPC is dead, so the timer is started only on the
        // first call.
        if( m_PreDeathTimer.IsDisabled())
        	m_PreDeathTimer.Start( 2.0f );

        if ( !m_PreDeathTimer.IsFinished() )
			return;

        //=============================================
        // Begin the actual death timer
        //=============================================
        if ( m_DeathTimer.IsDisabled() )
        {
            m_DeathTimer.Start( 5.0f );
        }

        // Elapsed time as a fraction of the 5 s timer, from 0 to 1. It drives the shadow fade and
        // the curves.
        float normElapsedTime = m_DeathTimer.ElapsedTime( true );

        // The shadow fade runs from 2 down to 0 as the timer goes from start to end. At the
        // halfway point it is 1.
        m_BlobShadowFarClipFade = Mathf.Max( 2.0f - (2.0f  * normElapsedTime), 0.0f );

        float flattenMulti = 0.0f;
        {
            // If a curve is missing, its multiplier stays 0, so that effect does not happen.
            CharacterCurveEntry curve = GameCore.CharacterDatabase.GetCurve( m_NPCConfig.m_DeathFlattenCurve );

            if (curve != null)
            {
                flattenMulti = curve.m_Curve.Evaluate( normElapsedTime );
            }
        }

        float sinkMulti = 0.0f;
        {
            CharacterCurveEntry curve = GameCore.CharacterDatabase.GetCurve( m_NPCConfig.m_DeathSinkCurve );

            if (curve != null)
            {
                sinkMulti = curve.m_Curve.Evaluate( normElapsedTime );
            }
        }

		// The body sinks up to 5 units below the Y position it had at death, following the curve.
		// A curve value of 0.5 puts it 2.5 units lower.
		float yDeathPos = Mathf.Lerp( m_DeathYPos, m_DeathYPos - 5.0f, sinkMulti );
        // Y scale shrinks toward 0.01 rather than 0.
        float scaleInterp = Mathf.Lerp( m_DeathYScale, 0.01f, flattenMulti );

        m_BlobShadowYOffset = m_DeathYPos - yDeathPos;

		transform.localScale = transform.localScale.WithY( scaleInterp );
		transform.localPosition = transform.localPosition.WithY( yDeathPos );

        //=============================================
        // The death timer is finished, return the NPC to the pool
        //=============================================
        if ( m_DeathTimer.IsFinished() )
        {
            // Rendering is turned off only once, but the NPC may stay around for several frames
            // while effects finish.
            if ( !m_DeathRenderCleared )
            {
                m_DeathRenderCleared = true;
                base.gameObject.SetRenderState( false );
            }

            // Ensure the death graph has finished before deleting the NPC
            if ( !m_AbilityEffectHandler.HasAnyModuleEffectsRunning() )
            {
                // Stopped before the pool destroy call, so this branch runs at most once.
                m_DeathTimer.Stop();

				GameCoreClient.PoolDestroy( base.gameObject );
            }
        }
    }
    //-----------------------------------------------
    //
    //-----------------------------------------------
    public override void HandleDeath( int Layer )
    {
        // Normally NPCs auto-destruct once they finish their death animation
    }
    //-----------------------------------------------
    //
    //-----------------------------------------------
    public void HandleAlerted( int Layer )
    {
        // Playing the alert animation stops the NPC's run or walk animation from playing. If the NPC has startedin combat, start the correct animation.
        if ( CombatHandler().IsInCombat() )
        {
            // The alert animation replaced the locomotion animation, so locomotion has to be
            // restored when combat has started.
            m_CharacterAnimationController.SetAnimation( "WalkRun", Layer, -1.0f );
        }
        // If the NPC is still alerted and the alert animation has finshed, return to normal state
        else if ( m_CharacterAnimationController.NormalisedAnimTimeOnLayer( Layer ) > 0.99f )
        {
            SetIdleAnim( (int)AnimationLayer.Index.UpperBody, -1.0f, 0.0f );
            SetIdleAnim( (int)AnimationLayer.Index.LowerBody, -1.0f, 0.0f );
        }
    }
    //-----------------------------------------------
    // Override HandlePushPullend, as NPCs don't proces mouse input and hence never set m_ForceNavigation to true (it gets reset to false at the end of the update as it's a one frame push). If an NPC is pushed back it can't set the navigation to go back to the desired path.
    //-----------------------------------------------
    public override void HandlePushPullEnd()
    {
        base.HandlePushPullEnd();

        // Stays set for one frame so the next Update repaths back to the nav target after the
        // push.
        m_ForceNavigation = true;
    }
    //-----------------------------------------------
    //
    //-----------------------------------------------
    public void InitialiseNPC( NPCGenericConfig _NPCGenericConfig,
                               RaceConfig       _NPCRaceConfig,
                               NPCConfig        _NPCConfig )
    {
        // These config fields are set before Initialise, because the base initialisation reads
        // them.
        m_CharacterGenericConfig = _NPCGenericConfig;
        m_CharacterConfig   	 = _NPCConfig;
        m_NPCConfig              = _NPCConfig;

        m_CharacterLocomotionConfig     = m_CharacterConfig.locomotion;
        m_CharacterControllerConfig     = m_CharacterConfig.controller;
        m_ControllableCharacterConfig   = m_CharacterGenericConfig.character;

        Initialise( _NPCGenericConfig, _NPCRaceConfig, _NPCConfig );

        base.gameObject.SetRenderState( true );
    }
    //-----------------------------------------------
    //
    //-----------------------------------------------
    public bool HasDPSTag()
    {
        // Each tag check tests a single bit in m_NPCTags.
        return ((NPCConfig().m_NPCTags & CharacterTags.DPS) == 0) ? false : true;
    }
    //-----------------------------------------------
    //
    //-----------------------------------------------
    public bool HasHealerTag()
    {
        return ((NPCConfig().m_NPCTags & CharacterTags.Healer) == 0) ? false : true;
    }
    //-----------------------------------------------
    //
    //-----------------------------------------------
    public bool IsTargetable()
    {
        return (NPCConfig().m_NPCTags & CharacterTags.Untargetable) == 0;
    }
    //-----------------------------------------------
    //
    //-----------------------------------------------
    public bool IsNonCombatNPC()
    {
        return ((NPCConfig().m_NPCTags & CharacterTags.NonCombatNPC) == 0) ? false : true;
    }
    //-----------------------------------------------
    //
    //-----------------------------------------------
    public override bool HasIdleExtras()
    {
        // The result is inverted: the NoIdleExtras tag turns idle extras off.
        return ((NPCConfig().m_NPCTags & CharacterTags.NoIdleExtras) == 0) ? true : false;
    }
    //-----------------------------------------------
    //
    //-----------------------------------------------
    public override bool WalkOnly()
    {
        return ((NPCConfig().m_NPCTags & CharacterTags.WalkOnly) == 0) ? false : true;
    }
    //-----------------------------------------------
    //
    //-----------------------------------------------
    public override bool IsInvisible()
    {
        return ((NPCConfig().m_NPCTags & CharacterTags.Invisible) == 0) ? false : true;
    }
    #endregion
}
