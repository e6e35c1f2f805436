/*
 * Drives one pooled projectile from spawn to impact. CreateProjectile fetches the data and a
 * pooled instance. The launch methods then set source, target, speed and damage and switch the
 * object on, so OnEnable picks a motion mode: a parabolic arc, a timed homing blend, or straight
 * flight with acceleration and an optional lifetime. Update advances that mode each unpaused frame
 * until a timer, a terrain raycast or a mini-game hit calls ApplyModuleAndDestroy, which ends in
 * disabling the component so OnDisable can return the object to the pool.
 */
using UnityEngine;
using Framework;

public class ProjectileHandler : MonoBehaviour
{
    private Projectile m_Projectile;
    private int m_WeaponIndex;
    private ControllableCharacterBase m_Source;
    private ControllableCharacterBase m_Target;
    private Vector3 m_StartPosition;
    private Vector3 m_TargetPosition;
    private int m_ModuleID;
    /// <summary>
    /// Times the flight to the target in parabolic and homing modes, and is disabled for straight
    /// flight.
    /// </summary>
    private Timer m_Timer;
    private float m_CurrentSpeed;
    /// <summary>
    /// Per-frame blend weight toward the target. It ramps up in homing mode and is fixed per launch
    /// for mini-game shots.
    /// </summary>
    private float m_HomingLerp;
    /// <summary>
    /// Travel direction, copied onto the transform each frame when the projectile rotates to its
    /// travel direction.
    /// </summary>
    private Quaternion m_TravelRotation;
    private bool m_ApplyRotationalVelocities;
    private Vector3 m_Velocity;
    private bool m_HasTarget;
    /// <summary>
    /// Optional lifetime taken from m_Life, and checked only by straight-flight movement.
    /// </summary>
    private Timer m_LifeTimer;
    private int m_SourceAbilityID;
    /// <summary>
    /// Damage used by mini-game hits in place of an ability module.
    /// </summary>
    private float m_DamageOverride;
    // Pooling Variables: \\
    private PooledItemHandler m_PooledItemHandler;
    private Renderer m_Renderer;
    // Homing Variables \\
    private Transform m_TargetTransform;
    /// <summary>
    /// Point on the free-flying homing path, which HandleHomingMovement blends toward the straight
    /// line to the target.
    /// </summary>
    private Vector3 m_HomingPosition;
    private Quaternion m_HomingRotation;
    // flight minigame variables
    private Vector3 m_PreviousPosition;
    public Projectile Projectile() { return m_Projectile; }
    private FlightMiniGameEnemyControl m_EnemyTarget;

    /* Mod: Handling SFX */
    private AudioController m_SFXController;
    public Vector3 PreviousPosition() { return m_PreviousPosition; }

    public int PlayerIndex { get; set; }

    /// <summary>
    /// Returns null when the ID is unknown, the prefab asset ID is 0, pooling fails, or the prefab
    /// lacks this component. In the last case the instance is destroyed outright rather than
    /// pooled.
    /// </summary>
    public static ProjectileHandler CreateProjectile(int ProjectileID, Vector3 StartPosition, Quaternion StartRotation)
    {
        Projectile projectile = GameCoreClient.ProjectileDatabase.GetProjectile(ProjectileID);
        if (projectile == null) { return null; }
        if (projectile.m_Prefabs.m_ProjectileAssetID == 0) { return null; }
        // Starting rotation will be reset if the current projectile is not a TrueProjectile
        PooledItemHandler pooledItemHandler = null;
        // Projectiles that do not face their travel direction spawn unrotated, so StartRotation
        // only reaches the transform when RotateToTravelDirection is true.
        if (!projectile.RotateToTravelDirection())
        {
            pooledItemHandler = GameCoreClient.PoolInstantiate(projectile.m_Prefabs.m_ProjectileAssetID, StartPosition, Quaternion.identity, false);
        }
        else
        {
            pooledItemHandler = GameCoreClient.PoolInstantiate(projectile.m_Prefabs.m_ProjectileAssetID, StartPosition, StartRotation, false);
        }
        if (pooledItemHandler == null) { return null; }
        pooledItemHandler.transform.SetParent(GameCoreClient.InstancedObjectRoot, false);
        ProjectileHandler projectileHandler = pooledItemHandler.GetComponent<ProjectileHandler>();
        if (!projectileHandler)
        {
            Debug.LogError("No ProjectileHandler component on projectile " + projectile.m_Name + " (ID: " + ProjectileID + ") - exiting.");
            GameObject.DestroyImmediate(pooledItemHandler.gameObject);
            return null;
        }
        // Homing projectiles begin their free path at the spawn pose. OnEnable may then turn the
        // homing rotation toward the target.
        if (projectile.IsHoming())
        {
            projectileHandler.m_HomingPosition = StartPosition;
            projectileHandler.m_HomingRotation = StartRotation;
        }

        projectileHandler.m_Projectile = projectile;
        projectileHandler.m_PooledItemHandler = pooledItemHandler;
        return projectileHandler;
    }

    /// <summary>
    /// Every field is assigned before the component and object are switched on, because OnEnable
    /// reads the target, start position and speed.
    /// </summary>
    public static void Launch(int ProjectileID, ControllableCharacterBase Source, Vector3 StartPosition, Quaternion StartRotation, ControllableCharacterBase Target, Vector3 TargetPosition, int ModuleID, int WeaponIndex, int AbilityID)
    {
        ProjectileHandler projectileHandler = CreateProjectile(ProjectileID, StartPosition, StartRotation);
        if (projectileHandler == null) { return; }
        // Rotation is handled in projectile create if neccessary
        projectileHandler.m_WeaponIndex = WeaponIndex;
        projectileHandler.m_Source = Source;
        projectileHandler.m_Target = Target;

        if (Target != null)
        {
            // With a target, the shot aims at its chest bone and keeps the transform, so the aim
            // point follows the target as it moves.
            projectileHandler.m_TargetTransform = Target.VFXAttachBone(VFXAttachPoints.Chest);
            projectileHandler.m_TargetPosition = projectileHandler.m_TargetTransform.position;
        }
        else
        {
            projectileHandler.m_TargetTransform = null;
            projectileHandler.m_TargetPosition = TargetPosition;
        }

        projectileHandler.m_StartPosition = StartPosition;
        projectileHandler.m_ModuleID = ModuleID;
        // Later decides whether the module lands on the target or falls back to the source.
        projectileHandler.m_HasTarget = Target != null;
        projectileHandler.m_SourceAbilityID = AbilityID;
        projectileHandler.m_CurrentSpeed = projectileHandler.m_Projectile.m_NonParabolicData.InitialSpeed;

        projectileHandler.enabled = true;
        projectileHandler.gameObject.SetActive(true);
        // The returned controller is kept so InitiateDestroy can fade the launch sound out.
        projectileHandler.m_SFXController = GameCoreClient.AudioManager.PlaySFX(projectileHandler.m_Projectile.m_LaunchSFXID, projectileHandler.transform, false, true);
    }

    // Only add enemy versions needed here //
    public static void LaunchFlightMiniGameProjectile(int ProjectileID, Vector3 StartPosition, Quaternion StartRotation, Transform TargetTranform, FlightMiniGameEnemyControl EnemyTarget, float BaseDamage, int PlayerIndex = -1)
    {
        ProjectileHandler projectileHandler = CreateProjectile(ProjectileID, StartPosition, StartRotation);
        if (projectileHandler == null) { return; }
        Projectile projectile = projectileHandler.Projectile();
        float AdjustedDamage = BaseDamage;
        // If it is an enemy projectile, make it more "homing" based on how long the game has been running //
        if (projectile.IsFlightMiniGameEnemyProjectile())
        {
            float elapsedTime = MiniGameManager.Instance.CurrentInterval();
            // Steering grows with elapsed interval and approaches the maximum without reaching it.
            // After 20 it is half of m_MaxHomingLerp, and after 60 it is 60/80, three quarters.
            projectileHandler.m_HomingLerp = projectile.m_NonParabolicData.m_MaxHomingLerp * (elapsedTime / (elapsedTime + 20f));
            // Damage grows linearly with the elapsed interval, scaled by FloatExt.Percent(5f) per
            // unit.
            AdjustedDamage *= 1f + FloatExt.Percent(5f) * elapsedTime;
        }
        else
        {
            // Player shots fly straight with no steering.
            projectileHandler.m_HomingLerp = 0f;
        }
        projectileHandler.PlayerIndex = PlayerIndex;
        projectileHandler.m_StartPosition = StartPosition;
        projectileHandler.m_TargetTransform = TargetTranform;
        if (TargetTranform != null)
        {
            projectileHandler.m_TargetPosition = TargetTranform.position;
        }
        else
        {
            // With no target transform, the shot aims 200 units ahead along its start rotation.
            projectileHandler.m_TargetPosition = StartPosition + StartRotation * Vector3.forward * 200f;
        }
        projectileHandler.m_EnemyTarget = EnemyTarget;
        // Homing shots keep InitialSpeed. Straight shots start already at the MaxSpeed cap that
        // HandleNormalMovement clamps to.
        if (projectile.IsHoming())
        {
            projectileHandler.m_CurrentSpeed = projectileHandler.m_Projectile.m_NonParabolicData.InitialSpeed;
        }
        else
        {
            projectileHandler.m_CurrentSpeed = projectileHandler.m_Projectile.m_NonParabolicData.MaxSpeed;
        }
        projectileHandler.m_DamageOverride = AdjustedDamage;
        projectileHandler.enabled = true;
        projectileHandler.gameObject.SetActive(true);
        projectileHandler.m_SFXController = GameCoreClient.AudioManager.PlaySFX(projectileHandler.m_Projectile.m_LaunchSFXID, projectileHandler.transform, false, PlayerIndex == -1);
    }

    #region Unity Functions
    /// <summary>
    /// The timers and renderer lookup are created once per instance and reused across pool cycles.
    /// </summary>
    void Awake()
    {
        // Caching Components //
        m_Timer = new Timer();
        m_LifeTimer = new Timer();
        m_Renderer = GetComponent<Renderer>();
    }

    /// <summary>
    /// Runs on each reuse and rebuilds the motion state from fields set by the launch methods, so
    /// m_Projectile must already be assigned.
    /// </summary>
    void OnEnable()
    {
        if (m_Renderer != null)
        {
            m_Renderer.enabled = true;
        }
        if (m_TargetTransform != null)
        {
            // Refreshes the aim point in case the target moved since launch.
            m_TargetPosition = m_TargetTransform.position;
        }
        // Rotate to target on spawn -- IF TrueProjectile and NOT parabolic //
        if (m_Projectile.RotateToTargetOnSpawn())
        {
            if (m_Projectile.RotateToTravelDirection())
            {
                transform.rotation = Quaternion.LookRotation(m_TargetPosition - transform.position);
            }
            // The homing path aims at the target here even when the visible transform keeps its
            // spawn rotation.
            m_HomingRotation = Quaternion.LookRotation(m_TargetPosition - transform.position);
        }
        // Projectile start motion //
        if (m_Projectile.IsParabolic())
        {
            float HorizontalDistanceToTarget = Vector3Ext.MagnitudeXZ(m_TargetPosition - m_StartPosition);
            // Flight time is either a fixed value from the data or the horizontal distance over a
            // randomly picked speed. For example, 30 units at speed 10 gives 3 seconds.
            float CalculatedHorizontalTravelTime = m_Projectile.IsTimeBased() ? m_Projectile.m_ParabolicData.TimeTotarget : HorizontalDistanceToTarget / m_Projectile.m_ParabolicData.Speed.GetRandomFloatValue();
            m_Velocity = CalculateParabolicVelocity(m_StartPosition, m_TargetPosition, m_Projectile.m_ParabolicData.Gravity, CalculatedHorizontalTravelTime);
            // When this timer finishes, Update snaps the projectile to the target and triggers the
            // impact.
            m_Timer.Start(CalculatedHorizontalTravelTime);
            m_TravelRotation = Quaternion.LookRotation(m_Velocity);
            // Can only rotate to velocity for Parabolic in a certain context (main/side scroll) //
            if (m_Projectile.RotateToTravelDirection())
            {
                transform.rotation = m_TravelRotation;
            }
        }
        else
        {
            if (m_Projectile.m_NonParabolicData.InitialXAngle != 0f)
            {
                // Pitches the launch upward around the projectile's own X axis. For example, an
                // InitialXAngle of 15 gives Euler(-15, 0, 0) multiplied onto the current rotation.
                Quaternion transform_rotation = Quaternion.Euler(-m_Projectile.m_NonParabolicData.InitialXAngle, 0f, 0f);
                // Can only rotate to velocity for non-parabolic in a certain context (main/side scroll) //
                if (m_Projectile.RotateToTravelDirection())
                {
                    transform.rotation *= transform_rotation;
                }
                m_HomingRotation *= transform_rotation;
            }
            // Straight and homing flight both start from the transform's rotation, including any
            // pitch just applied.
            m_TravelRotation = transform.rotation;

            if (m_Projectile.IsHoming())
            {
                // The homing blend restarts at zero on each launch and ramps up in
                // HandleHomingMovement.
                m_HomingLerp = 0f;
                // Timer length is distance over InitialSpeed. HandleHomingMovement uses its
                // progress to pull the shot onto the straight path.
                float TimeToTarget = CalcTimeToTarget(m_StartPosition, m_TargetPosition);
                m_Timer.Start(TimeToTarget);
            }
            else
            {
                // Straight flight has no target timer and ends by lifetime, terrain or a mini-game
                // hit.
                m_Timer.Disable();
            }
        }
        // Since we run into performance issues when rotating to the projectile travel direction, do not apply any other visual velocities //
        m_ApplyRotationalVelocities = (m_Projectile.m_VisualRotationVelocity.sqrMagnitude > 0f) && (!m_Projectile.RotateToTravelDirection());

        // A life of zero or less means no lifetime limit.
        if (m_Projectile.m_NonParabolicData.m_Life > 0f)
        {
            m_LifeTimer.Start(m_Projectile.m_NonParabolicData.m_Life);
        }
        else
        {
            m_LifeTimer.Disable();
        }

        // Subscribed here and removed in OnDisable, so only active projectiles react to a restart.
        GameEventManager.OnMinigameRestarted.AddListener(OnMiniGameRestarted);
    }

    // Ensure Projectile is placed in the pool again if disabled without reaching its target or expiring //
    void OnDisable()
    {
        // Reached when InitiateDestroy disables the component, and also when the object is
        // deactivated directly.
        m_LifeTimer.Stop();
        m_Timer.Stop();
        // VFX handlers are not pooled here. They stop emitting in InitiateDestroy and return
        // themselves.
        if (!(m_PooledItemHandler is VFXHandler)) // VFX will return themselves
        {
            GameCoreClient.PoolDestroy(m_PooledItemHandler);
        }
        GameEventManager.OnMinigameRestarted.RemoveListener(OnMiniGameRestarted);
    }

    /// <summary>
    /// Shared impact path for every mode. It plays the optional impact sound, spawns the pooled
    /// impact asset at the current position, applies damage or a module, then calls
    /// InitiateDestroy.
    /// </summary>
    private void ApplyModuleAndDestroy()
    {
        if (m_Projectile.m_ImpactSFXID != 0)
        {
            GameCoreClient.AudioManager.PlaySFX(m_Projectile.m_ImpactSFXID, transform, false);
        }

        if (m_Projectile.m_Prefabs.m_ImpactAssestID != 0)
        {
            PooledItemHandler go = GameCoreClient.PoolInstantiate(m_Projectile.m_Prefabs.m_ImpactAssestID, transform.position, Quaternion.identity, true);
            if (go != null)
            {
                go.transform.SetParent(GameCoreClient.InstancedObjectRoot, false);
            }
        }
        // For mini game projectiles, all we need to do is apply damage and add shockwave for player bombs //
        if (m_Projectile.IsFlightMiniGamePlayerProjectile())
        {
            // Only an enemy still active in the hierarchy takes damage, so a deactivated enemy is
            // skipped.
            if (m_EnemyTarget != null && m_EnemyTarget.gameObject.activeInHierarchy)
            {
                m_EnemyTarget.ApplyDamage(m_DamageOverride, PlayerIndex);
            }
            if (m_Projectile.IsFlightMiniGamePlayerBomb())
            {
                MiniGameManager.Instance.ExplodeBomb(transform.position, m_DamageOverride, 50f, PlayerIndex);
            }
        }
        else if (!(m_Projectile.IsFlightMiniGameEnemyProjectile()))
        {
            // Without a target the module lands on the source. For example, an untargeted shot
            // applies its effect to its shooter.
            ControllableCharacterBase target = m_HasTarget ? m_Target : m_Source;
            if (target != null)
            {
                // Mini-game enemy shots fall through both branches and only get the impact
                // effects.
                target.AbilityEffectHandler().AddModuleExternal(GameCoreClient.AbilityManager.GetAbility(m_SourceAbilityID), m_Source, transform.position, transform.rotation, m_ModuleID, null, m_WeaponIndex);
            }
        }
        InitiateDestroy();
    }

    void Update()
    {
        // Paused frames skip movement and every timer check.
        if (GameCoreClient.IsGamePaused()) { return; }

        if (m_Projectile.IsParabolic())
        {
            if (m_Timer.IsFinished())
            {
                // Snaps to the exact target so the impact happens at the aim point, not where the
                // last step ended.
                transform.position = m_TargetPosition;
                ApplyModuleAndDestroy();
                return;
            }
            HandleParabolicMovement();
            // Rotating to velocity is a must here... //
            m_TravelRotation = Quaternion.LookRotation(m_Velocity);
        }
        else if (m_Projectile.IsHoming())
        {
            HandleHomingMovement();
        }
        else
        {
            HandleNormalMovement();
        }

        // Facing the travel direction and visual spin exclude each other, matching the flag
        // computed in OnEnable.
        if (m_Projectile.RotateToTravelDirection())
        {
            transform.rotation = m_TravelRotation;
        }
        else if (m_ApplyRotationalVelocities)
        {
            transform.rotation *= Quaternion.Euler(m_Projectile.m_VisualRotationVelocity * Time.deltaTime);
        }
    }

    private void HandleNormalMovement()
    {
        // Lifetime expiry also goes through the impact path, so an expired shot still plays impact
        // effects and applies its payload.
        if (m_LifeTimer.IsFinished())
        {
            ApplyModuleAndDestroy();
            return;
        }

        // Stored before moving. The terrain ray starts here, and mini-game intersection checks can
        // read it through PreviousPosition.
        m_PreviousPosition = transform.position;

        if (m_HomingLerp > 0f && m_TargetTransform != null)
        {
            Vector3 target_vector = m_TargetTransform.position - transform.position;
            Quaternion target_rotation = Quaternion.LookRotation(target_vector);
            // Steering compares yaw only. Once the target is more than 60 degrees off,
            // m_HomingLerp drops to 0 and steering stays off for the rest of the flight.
            float delta = Mathf.DeltaAngle(target_rotation.eulerAngles.y, m_TravelRotation.eulerAngles.y);
            if (Mathf.Abs(delta) > 60f)
            {
                m_HomingLerp = 0f;
            }
            else
            {
                // Each frame turns by the fixed fraction m_HomingLerp toward the target,
                // independent of frame time.
                m_TravelRotation = Quaternion.Lerp(m_TravelRotation, target_rotation, m_HomingLerp);
            }
        }
        // Speed rises by Acceleration per second up to MaxSpeed. For example, 10 plus 20 times
        // 0.05 gives 11 on a 0.05 second frame.
        m_CurrentSpeed = Mathf.Min(m_CurrentSpeed + m_Projectile.m_NonParabolicData.Acceleration * Time.deltaTime, m_Projectile.m_NonParabolicData.MaxSpeed);
        Vector3 pos_delta = m_TravelRotation * Vector3.forward * m_CurrentSpeed * Time.deltaTime;

        RaycastHit collision;
        // The ray covers exactly this frame's step along the travel direction, so a fast shot
        // cannot skip over terrain between frames.
        if (PhysicsUtil.RayCast(m_PreviousPosition, pos_delta.normalized, Layers.TerrainMask, m_CurrentSpeed * Time.deltaTime, out collision))
        {
            ApplyModuleAndDestroy();
            transform.position = collision.point;
            return;
        }

        transform.position += pos_delta;
        // Detect player bullets hit on enemies or enemy bullets on players
        if (m_Projectile.IsFlightMiniGamePlayerProjectile())
        {
            // Player shots check enemies first, and in race games they also check hits against
            // players.
            FlightMiniGameObjectControl hitEnemy = MiniGameManager.Instance.PlayerBulletIntersectsEnemy(this);
            if (hitEnemy != null)
            {
                hitEnemy.HitByProjectile(m_DamageOverride, PlayerIndex);
                ApplyModuleAndDestroy();
            }
            else if (MiniGameManager.Instance.IsRaceGame)
            {
                FlightMiniGameObjectControl hitByEnemy = MiniGameManager.Instance.EnemyBulletIntersectsPlayer(this);
                if (hitByEnemy != null)
                {
                    hitByEnemy.HitByProjectile(m_DamageOverride, PlayerIndex);
                    ApplyModuleAndDestroy();
                }
            }
        }
        else if (m_Projectile.IsFlightMiniGameEnemyProjectile())
        {
            // Enemy shots test for hits against any player.
            FlightMiniGameObjectControl playerHit = MiniGameManager.Instance.EnemyBulletIntersectsPlayer(this);
            if (playerHit != null)
            {
                playerHit.HitByProjectile(m_DamageOverride, -1);  // all players
                ApplyModuleAndDestroy();
            }
        }
    }

    /* Using velocity to calculate the parabolic origin, the parabolic finisher is set as if we were continuously moving in the forwards direction */
    private void HandleParabolicMovement()
    {
        // Gravity lowers the velocity each frame before the position moves, a simple Euler step
        // along the arc.
        m_Velocity += Vector3.up * -m_Projectile.m_ParabolicData.Gravity * Time.deltaTime;
        transform.position += m_Velocity * Time.deltaTime;
    }

    private void HandleHomingMovement()
    {
        // Kept so the facing can follow this frame's actual displacement.
        Vector3 old_position = transform.position;
        if (m_TargetTransform != null)
        {
            m_TargetPosition = m_TargetTransform.position;
        }
        // Steering aims from the free homing position, not from the rendered position.
        Vector3 token_target_dir = m_TargetPosition - m_HomingPosition;
        // Lerp homing amount
        m_HomingLerp = Mathf.Min(m_HomingLerp + 0.1f * Time.deltaTime, 1f);
        Quaternion target_rot = Quaternion.LookRotation(token_target_dir);
        m_HomingRotation = Quaternion.Lerp(m_HomingRotation, target_rot, m_HomingLerp);
        m_HomingPosition += m_HomingRotation * Vector3.forward * m_CurrentSpeed * Time.deltaTime;
        // Timer progress is used as a Lerp factor, which Unity clamps to 0..1. It pulls the shot
        // from its free path onto the straight start-to-target line, so it sits on the target when
        // the timer ends. At 0.5 it lies halfway between the free point and that line's midpoint.
        float i = m_Timer.ElapsedTime(true);
        Vector3 tween_pos = Vector3.Lerp(m_StartPosition, m_TargetPosition, i);
        Vector3 final_pos = Vector3.Lerp(m_HomingPosition, tween_pos, i);
        m_TravelRotation = Quaternion.LookRotation(final_pos - old_position);
        transform.position = final_pos;

        // Checked after moving, so the last frame places the shot on the target before the impact.
        if (m_Timer.IsFinished())
        {
            ApplyModuleAndDestroy();
            return;
        }
    }
    #endregion

    /// <summary>
    /// A restart ends the flight without impact effects or payload.
    /// </summary>
    public void OnMiniGameRestarted()
    {
        InitiateDestroy();
    }

    // VFX emission fades out and disables quietly
    private void InitiateDestroy()
    {
        // VFX projectiles hide their renderer and stop emitting instead of being pooled by
        // OnDisable.
        if (m_PooledItemHandler is VFXHandler)
        {
            if (m_Renderer != null)
            {
                m_Renderer.enabled = false;
            }
            ((VFXHandler)m_PooledItemHandler).DisableEmission();
        }
        /* Mod: Stops playing the launch SFX */
        if (m_SFXController != null)
        {
            m_SFXController.FadeAndDisable();
            // Cleared so a later destroy call does not fade the same sound twice.
            m_SFXController = null;
        }
        // Disabling the component runs OnDisable, which stops the timers and returns non-VFX
        // objects to the pool.
        enabled = false;
    }

    /// <summary>
    /// Solves start + v*t - 0.5*g*t*t*up = target for v. From the origin to (10,0,0) with gravity
    /// 10 and time 2, v = ((10,0,0) + (0,20,0)) / 2 = (5,10,0), which climbs and lands back at
    /// height 0 after 2 seconds.
    /// </summary>
    private Vector3 CalculateParabolicVelocity(Vector3 StartPosition, Vector3 TargetPosition, float Gravity, float Time)
    {
        return ((TargetPosition - StartPosition) + (0.5f * (Vector3.up * Gravity) * Time * Time)) / Time;
    }

    // Simple calculation for the time it takes for a projectile to travel from A to B given a speed
    private float CalcTimeToTarget(Vector3 Origin, Vector3 Target)
    {
        // Returns distance over speed. For example, 30 units at speed 15 takes 2 seconds, and zero
        // distance with a positive speed gives 0.
        float speed = m_Projectile.m_NonParabolicData.InitialSpeed;
        float distance = (Target - Origin).magnitude;
        return 1f / (speed / distance);
    }
}
