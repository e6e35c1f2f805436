/*
 * Picks one visual variant of a pickup by a weighted random draw from a loot list, then moves it
 * each frame along the wave's spline or as a launched drop under gravity and damping. Update adds
 * an attraction offset on top of that base motion and tests player distances. A player inside the
 * pickup radius collects it; inside the wider attract band, the pickup accelerates toward the
 * player's predicted position. Collection either ends the pickup or, with a positive respawn time,
 * hides it until the respawn timer finishes. Initialise must run before Update, because collection
 * reads the entry it selects.
 */
using Framework;
using UnityEngine;

public class FlightMiniGamePickupControl : FlightMiniGameObjectControl
{
    public enum ExtraVelocityState
    {
        None,
        Active,
        SlowingDown
    }
    
    /// <summary>
    /// Indexed by the integer value of the chosen pickup type: only the entry at that index is
    /// shown, and the rest are deactivated.
    /// </summary>
    public FlightMiniGamePickupEntry[] m_Entries;

    private VFXHandler      m_VFXHandler;
    private Timer           m_LifeTimer         = new Timer();
    /// <summary>
    /// While this runs the pickup is hidden awaiting respawn, and CheckPickedUp skips all player
    /// tests.
    /// </summary>
    private Timer           m_RespawnTimer      = new Timer();
    
    private FlightMiniGamePickupEntry   m_ActiveEntry;
    
    private bool    m_IsCollected;
    
    private int     m_PickupListID;
    private FlightMiniGamePickupListEntry   m_PickupEntry;
    
    /// <summary>
    /// Launch velocity: in Active state gravity pulls y down until it turns negative, then
    /// SlowingDown damps it toward zero, and None stops drift.
    /// </summary>
    private Vector3 m_ExtraVelocity;
    private ExtraVelocityState  m_ExtraVelocityState;

    /// <summary>
    /// Integrated into m_AttractOffset each frame, so attraction stays separate from the path or
    /// drift motion held in m_BasePosition.
    /// </summary>
    private Vector3	m_AttractVelocity;
    private Vector3 m_AttractOffset;

    /// <summary>
    /// Position from the spline or drift before the attraction offset is added.
    /// </summary>
    private Vector3 m_BasePosition;

    /// <summary>
    /// The dropping player cannot collect this pickup while its launch velocity is still active;
    /// wave spawns pass -1.
    /// </summary>
    private int     m_DroppedByPlayer;

    /// <summary>
    /// A positive value makes collection hide the pickup and start the respawn timer instead of
    /// ending it.
    /// </summary>
    private float   m_RespawnTime;

    private void Awake()
    {
        m_VFXHandler    = GetComponent<VFXHandler>();

        foreach(FlightMiniGamePickupEntry entry in m_Entries)
        {
            entry.SetRenderer();
        }
    }

    public void Initialise(int PickupListID, FlightMiniGamePickupWaveConfig WaveConfig, int SpawnIndex, Vector3 Velocity, int PlayerIndex)
    {
        m_DroppedByPlayer   = PlayerIndex;

        m_ExtraVelocity         = Velocity;
        // A squared length under 0.001 (length about 0.03) counts as no launch.
        m_ExtraVelocityState    = Velocity.sqrMagnitude < 0.001f ? ExtraVelocityState.None : ExtraVelocityState.Active;
        
        m_SplineDirection   = 1.0f;

        m_PickupListID      = PickupListID;
        m_IsCollected       = false;
        
        FlightMiniGamePickupList    list = GameCore.LootDatabase.GetFlightMiniGamePickupList(m_PickupListID);
        
        // Weights are normalised by their total, so with weights 1 and 3 the bounds are 0.25 and
        // 1.0: a roll of 0.2 picks the first entry, and 0.3 picks the second.
        float total = 0.0f;
        foreach(FlightMiniGamePickupListEntry entry in list.array.entries)
        {
            total += entry.m_Weight;
        }
        
        float   inRoll  = RandomNumber.FloatValue(RandomNumber.Section.Generic);
        float   current = 0.0f;
        
        // Float rounding can leave the roll above the last bound; the last entry is kept then.
        // It stays null only for an empty list.
        m_PickupEntry = null;
        foreach(FlightMiniGamePickupListEntry entry in list.array.entries)
        {
            // Holds the last entry if the roll exceeds every bound.
            m_PickupEntry   = entry;
            current += entry.m_Weight / total;
            if(inRoll <= current)
            {
                break;
            }
        }
        
        int length = m_Entries.Length;

        for(int i = 0; i < length; ++i)
        {
            if(i == (int)m_PickupEntry.m_PickupType)
            {
                m_Entries[i].m_GameObject.SetActive(true);
                m_ActiveEntry = m_Entries[i];
            }
            else
            {
                m_Entries[i].m_GameObject.SetActive(false);
            }
        }

        Renderer renderer = m_ActiveEntry.GetRenderer();
        if(renderer != null)
        {
            renderer.enabled    = true;
        }

        if(WaveConfig != null)
        {
            // A non-positive lifetime, or no wave config, leaves the pickup without a time limit
            // from this timer.
            if(WaveConfig.m_LifeTime > 0.0f)
            {
                m_LifeTimer.Start(WaveConfig.m_LifeTime, false);
            }
            else
            {
                m_LifeTimer.Disable();
            }
        }
        else
        {
            m_LifeTimer.Disable();
        }

        m_WaveConfig    = WaveConfig;
        
        if(WaveConfig != null)
        {
            m_FlightPath        = WaveConfig.m_FlightPath;
            
            m_MaxSpeed          = m_CurrentSpeed    = m_DestinationSpeed    = WaveConfig.m_Speed;
            
            m_CurrentTPos       = 0.0f;
            
            if(m_FlightPath != null)
            {
                if(WaveConfig.m_EvenlySpaced)
                {
                    // Looping paths divide by the count so the last spawn does not land on the
                    // start: with 4 spawns that gives 0, 0.25, 0.5, 0.75. Open paths divide by
                    // count minus one to reach both ends: 0, 1/3, 2/3, 1. Update never moves
                    // evenly spaced pickups along the path.
                    float   pct = m_FlightPath.m_IsLooping ? 1.0f / WaveConfig.m_SpawnCount : 1.0f / (WaveConfig.m_SpawnCount - 1);

                    pct *= SpawnIndex;
                    
                    transform.position  = m_FlightPath.GetPosition(pct);
                }
                else
                {
                    transform.position  = m_FlightPath.GetPosition(m_CurrentTPos);
                }
            }
            else
            {
                transform.position      = WaveConfig.transform.position;
            }

            // Each spawn index adds 10 degrees of yaw.
            transform.localRotation     = Quaternion.Euler(Vector3.up * (float)SpawnIndex * 10.0f);
        }
        else
        {
            m_FlightPath        = null;
        }

        m_BasePosition  = transform.position;

        // With a respawn time, the VFX handler is set to a pooling type that disables it instead
        // of the normal one.
        m_RespawnTime   = WaveConfig != null ? WaveConfig.m_RespawnTime : 0.0f;
        if(m_RespawnTime > 0.0f)
        {
            m_VFXHandler.SetPoolingType(VFXHandler.PoolingType.DisableVFXHandler);
        }
        else
        {
            m_VFXHandler.SetPoolingType(VFXHandler.PoolingType.Normal);
        }

        m_RespawnTimer.Stop();

        m_AttractOffset = Vector3.zero;
        m_AttractVelocity = Vector3.zero;
    }
    
    private void Update()
    {
        // Checked before the collected early return, because a pickup awaiting respawn has
        // m_IsCollected set.
        if(m_RespawnTimer.IsRunning() && m_RespawnTimer.IsFinished())
        {
            Respawn();
        }

        // Returning here also freezes the attraction offset, so a paused or hidden pickup keeps
        // its place.
        if(m_IsCollected || MiniGameManager.Instance.IsGamePaused())
        {
            return;
        }
        
        if(m_LifeTimer.IsFinished())
        {
            InitiateDestroy();
        }
        else
        {
            if(m_FlightPath != null && (m_WaveConfig == null || !m_WaveConfig.m_EvenlySpaced))
            {
                float   prevTPos    = m_CurrentTPos;
                
                m_CurrentTPos   = m_FlightPath.MoveAlongSpline(m_CurrentTPos, m_CurrentSpeed * m_SplineDirection * Time.deltaTime);

                if(!m_FlightPath.m_IsLooping)
                {
                    // Open paths ping-pong: crossing 0 or 1 clamps the position to that end and
                    // reverses direction.
                    if(prevTPos > 0.0f && m_CurrentTPos <= 0.0f)
                    {
                        m_CurrentTPos           = 0.0f;
                        m_SplineDirection       = -m_SplineDirection;
                        m_CurrentSplinePoint    = -1;
                    }
                    else if(prevTPos < 1.0f && m_CurrentTPos >= 1.0f)
                    {
                        m_CurrentTPos           = 1.0f;
                        m_SplineDirection       = -m_SplineDirection;
                        m_CurrentSplinePoint    += 1;
                    }
                }
                
                m_BasePosition  = m_FlightPath.GetPosition(m_CurrentTPos);

                m_DestinationSpeed  = m_MaxSpeed * m_SpeedModifier;
                // Speed eases toward the max speed scaled by the modifier instead of jumping to
                // it.
                m_CurrentSpeed      = Mathf.Lerp(m_CurrentSpeed, m_DestinationSpeed, FloatExt.FrameCompensatedInterpRate(5.0f));
                
                UpdateSplinePoint();
            }
            else
            {
                if(m_ExtraVelocityState != ExtraVelocityState.None)
                {
                    if(m_ExtraVelocityState == ExtraVelocityState.Active)
                    {
                        // Gravity only acts while rising; once y velocity is negative, the state
                        // switches to damping.
                        const float GRAVITY = 30.0f;

                        m_ExtraVelocity.y -= GRAVITY * Time.deltaTime;

                        if(m_ExtraVelocity.y < 0.0f)
                        {
                            m_ExtraVelocityState    = ExtraVelocityState.SlowingDown;
                        }
                    }
                    else
                    {
                        m_ExtraVelocity = Vector3.Lerp(m_ExtraVelocity, Vector3.zero, FloatExt.FrameCompensatedInterpRate(3.0f));
                        
                        // A squared length of 0.05 is a speed of about 0.22.
                        if(m_ExtraVelocity.sqrMagnitude < 0.05f)
                        {
                            m_ExtraVelocityState    = ExtraVelocityState.None;
                        }
                    }

                    m_BasePosition += m_ExtraVelocity * Time.deltaTime;
                }
            }
            
            CheckPickedUp();
        }

        m_AttractOffset += m_AttractVelocity * Time.deltaTime;

        transform.position  = m_BasePosition + m_AttractOffset;
    }

    private void CheckPickedUp()
    {
        if(MiniGameManager.Instance.RaceFinished || m_RespawnTimer.IsRunning())
        {
            return;
        }

        FlightMiniGamePlayerControl[]   targets = MiniGameManager.Instance.PlayerTargets();
        
        int length = targets.Length;
        bool    calculatedAttract   = false;
        for(int i = 0; i < length; ++i)
        {
            if(targets[i] != null)
            {
                if(m_ExtraVelocityState != ExtraVelocityState.None && m_DroppedByPlayer == targets[i].PlayerIndex)
                {
                    continue;
                }

                Vector3 dist = targets[i].transform.position - transform.position;
                float offset = dist.magnitude;
                
                // Returns at once, so only the first player in array order within the radius
                // collects it.
                if(offset < m_ActiveEntry.m_PickupRadius)
                {
                    RewardAndDestroy(targets[i]);
                    return;
                }

                // Attraction covers the band from the pickup radius out to the pickup radius plus
                // the additional radius.
                if(m_ActiveEntry.m_AdditionalAttractRadius > 0.0f)
                {
                    float influence   = MathUtil.CalculateInnerOuterRadiusInfluence(targets[i].transform.position, transform.position, m_ActiveEntry.m_PickupRadius, m_ActiveEntry.m_PickupRadius + m_ActiveEntry.m_AdditionalAttractRadius);

                    if(influence > 0.0f)
                    {
                        // dist points from the pickup to the player, so a yaw difference over 80
                        // degrees means the player is not heading straight away from the pickup.
                        if(Mathf.Abs(Mathf.DeltaAngle(Vector3Ext.GetXYAngles(dist).y, targets[i].transform.rotation.eulerAngles.y)) > 80)
                        {
                            calculatedAttract   = true;

                            // Predicts where the player will be after the time needed to cover the
                            // current distance at its current speed, and aims there.
                            Vector3 interceptPosition   = targets[i].GetPositionInXSeconds(offset / targets[i].CurrentSpeed());
                            dist                        = interceptPosition - transform.position;

                            m_AttractVelocity   += dist.normalized * MiniGameManager.Instance.m_AttractCurve.Evaluate(influence) * MiniGameManager.Instance.PICKUP_ATTRACT_ACCELERATION;
                            // Clamps the accumulated velocity to the manager's maximum so repeated
                            // frames cannot speed it up without bound.
                            if (m_AttractVelocity.magnitude > MiniGameManager.Instance.PICKUP_ATTRACT_MAX_ACCELERATION)
                            {
                                m_AttractVelocity = m_AttractVelocity.normalized * MiniGameManager.Instance.PICKUP_ATTRACT_MAX_ACCELERATION;
                            }
                        }
                    }
                }
            }
        }

        if(!calculatedAttract)
        {
            // When no player attracted it this frame, the attraction velocity decays toward zero.
            // The offset already gained is kept.
            m_AttractVelocity = Vector3.Lerp(m_AttractVelocity, Vector3.zero, FloatExt.FrameCompensatedInterpRate(2.0f));
        }
    }

    /// <summary>
    /// Hides the pickup and stops its effects, marks it collected so Update stops moving it, and
    /// tells the wave that a spawn is gone.
    /// </summary>
    private void InitiateDestroy()
    {
        Renderer renderer   = m_ActiveEntry.GetRenderer();
        if(renderer != null)
        {
            renderer.enabled    = false;
        }
        
        m_VFXHandler.DisableEmission();

        m_IsCollected   = true;
        
        if(m_WaveConfig != null)
        {
            m_WaveConfig.SpawnKilled();
        }
    }

    /// <summary>
    /// Same hiding as InitiateDestroy, but the wave is not told; instead the respawn timer starts,
    /// and Update calls Respawn when it finishes.
    /// </summary>
    private void InitiateRespawn()
    {
        Renderer renderer   = m_ActiveEntry.GetRenderer();
        if(renderer != null)
        {
            renderer.enabled    = false;
        }
        
        m_VFXHandler.DisableEmission();

        m_IsCollected   = true;
        
        m_RespawnTimer.Start(m_RespawnTime, false);
    }

    /// <summary>
    /// Plays the collect effect and sound at the active entry's position when they are set, hands
    /// the chosen list entry to the player's pickup handler, then respawns or ends.
    /// </summary>
    public void RewardAndDestroy(FlightMiniGamePlayerControl Player)
    {
        if(m_ActiveEntry.m_CollectVFX != 0)
        {
            PooledItemHandler handler = GameCoreClient.PoolInstantiate(m_ActiveEntry.m_CollectVFX, m_ActiveEntry.m_GameObject.transform.position, Quaternion.identity, true, false);
            handler.transform.SetParent(GameCoreClient.InstancedObjectRoot);
        }

        if(m_ActiveEntry.m_CollectSFX != 0)
        {
            GameCoreClient.AudioManager.PlaySFX(m_ActiveEntry.m_CollectSFX, m_ActiveEntry.m_GameObject.transform, false, false);
        }

        Player.PickupHandler().ProcessPickup(m_PickupEntry);

        if(m_RespawnTime > 0.0f)
        {
            InitiateRespawn();
        }
        else
        {
            InitiateDestroy();
        }
    }

    public override void OnMiniGameRestarted()
    {
        InitiateDestroy();
        m_VFXHandler.ForceRepool();
    }

    /// <summary>
    /// The base position is untouched while collected, so the pickup reappears where it was taken,
    /// with launch and attraction motion cleared.
    /// </summary>
    private void Respawn()
    {
        Renderer renderer   = m_ActiveEntry.GetRenderer();
        if(renderer != null)
        {
            renderer.enabled    = true;
        }

        m_VFXHandler.EnableEmission();

        m_IsCollected   = false;

        m_ExtraVelocityState    = ExtraVelocityState.None;
        m_ExtraVelocity         = m_AttractVelocity = Vector3.zero;
        m_AttractOffset         = Vector3.zero;

        m_RespawnTimer.Stop();
    }
}
