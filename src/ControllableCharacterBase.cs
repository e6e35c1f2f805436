/*
 * Runs a character that moves, fights and animates. Create builds the helpers and registers the
 * animation-state callbacks, Initialise configures them and the walk and run speeds, and the Unity
 * enable, disable and per-frame callbacks pass through to those helpers. Movement keeps a speed
 * fraction and two headings (locomotion and visual), both eased each frame toward a destination
 * yaw taken from the navigation path or from joystick input. ApplyDamage runs each hit through a
 * fixed chain of rolls, scaling and mitigation before health changes and killing-blow handling.
 * The animation callbacks read the shared speed fraction and jetpack state to choose idle or
 * walk/run on layers 0 and 1.
 */
using Framework;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine;

public class ControllableCharacterBase : CharacterBase
{
    /// <summary>
    /// Re-entrancy guard for HandleKillingBlowReceived. It is set while the killing-blow triggers
    /// run, so a nested killing blow raised during that processing returns at once.
    /// </summary>
    bool m_IsProcessingKillingBlowReceived;

    protected Vector3 m_WorkScale;

    /// <summary>
    /// These are defaults only, and Initialise overwrites both from m_CharacterLocomotionConfig.
    /// RunSpeed scales one of them by the RunSpeed stat modifier. The animation blend helpers map
    /// speeds between and below them.
    /// </summary>
    public float m_WalkSpeed = 4.0f;
    public float m_RunSpeed = 7.5f;

    /// <summary>
    /// Config assets read here: the locomotion config supplies the walk and run speeds, and the
    /// controllable config supplies the speed and rotation blend rates and the turning curve.
    /// </summary>
    public CharacterGenericConfig m_CharacterGenericConfig;
	public CharacterLocomotionConfig m_CharacterLocomotionConfig;
    public CharacterControllerConfig m_CharacterControllerConfig;
    public ControllableCharacterConfig m_ControllableCharacterConfig;

    /// <summary>
    /// When set, RunSpeed uses the walk speed instead of the run speed and skips the jetpack bonus.
    /// Initialise clears it.
    /// </summary>
    bool m_ForceWalk;
    public void SetForceWalk(bool Value) { m_ForceWalk = Value; }
    public bool ForceWalkState() { return m_ForceWalk; }

    /// <summary>
    /// Counts down a random 5 to 12 second wait, restarted whenever idle is set on layer 0.
    /// HandleIdle plays an idle-extra clip once it finishes.
    /// </summary>
    protected Timer m_IdleExtraTimer = null;

    //locomotion
    protected Vector3 m_NavTargetPosition = new Vector3();
    /// <summary>
    /// Set to 1 by both navigation paths and to 0 when HandleWalkRun falls back to idle.
    /// </summary>
    protected float m_LocomotionAnimSpeed = 1.0f;

    /// <summary>
    /// m_LocomotionRotation is the heading the character controller actually moves along.
    /// m_VisualRotation trails it at visualRotationBlendRate, and the yaw gap between the two goes
    /// to the bone rotater.
    /// </summary>
    protected Quaternion m_VisualRotation;
    protected Quaternion m_LocomotionRotation;

    /// <summary>
    /// While true, both navigation paths aim for zero speed, so the character coasts to a stop.
    /// Only CancelStopMovementForAbility clears it.
    /// </summary>
    protected bool m_StoppingForAbilityCast;
    /// <summary>
    /// Fraction of RunSpeed currently applied, normally 0 to 1. Movement, IsMoving, the animation
    /// callbacks and the ripple effects all read it.
    /// </summary>
    protected float m_CurrentSpeedLerp;
    public float CurrentSpeedLerp() { return m_CurrentSpeedLerp; }

    /// <summary>
    /// Yaw in degrees that m_LocomotionRotation is slerped toward on each navigation frame.
    /// </summary>
    protected float m_DestinationYAngle;

    /// <summary>
    /// The predicates below group the jetpack states. Flying and no-slope-align both include
    /// Equipped_Activating. Toggling is allowed only in the two settled equipped states. Transition
    /// covers activating, deactivating and unequipping.
    /// </summary>
    protected JetpackStatus m_JetpackStatus;
    public bool IsJetpackActive() { return m_JetpackStatus == JetpackStatus.Equipped_Active; }
    public bool IsJetpackFlying() { return m_JetpackStatus == JetpackStatus.Equipped_Active || m_JetpackStatus == JetpackStatus.Equipped_Activating; }
    public bool IsJetpackToggleable() { return m_JetpackStatus == JetpackStatus.Equipped_Active || m_JetpackStatus == JetpackStatus.Equipped_Inactive; }
    public bool IsJetpackEquipped() { return m_JetpackStatus != JetpackStatus.Unequipped; }
    public bool JetpackNoAlignToSlope() { return (m_JetpackStatus == JetpackStatus.Equipped_Active || m_JetpackStatus == JetpackStatus.Equipped_Activating); }
    public bool IsJetpackInTransition() { return m_JetpackStatus == JetpackStatus.Equipped_Deactivating || m_JetpackStatus == JetpackStatus.Equipped_Activating || m_JetpackStatus == JetpackStatus.Unequipping; }

    /// <summary>
    /// Manual navigation has three effects. It skips the target-range lookup, it re-arms the
    /// combat-paused timer while moving, and once arrived it swaps the destination for a point
    /// ahead of the character.
    /// </summary>
    protected bool m_IsManuallyNavigating;

    /// <summary>
    /// When set, HandleGroundMovementWithTargetPoint hands the frame to HandleJoystickNavigation,
    /// which steers from m_JoystickInput instead of the path.
    /// </summary>
    protected bool m_IsJoystickNavigating;
    protected bool m_IsFakeJoystickNavigating;
    /// <summary>
    /// Only x and z are read. The horizontal length sets the target speed, capped at 1, and the
    /// direction sets the heading.
    /// </summary>
    protected Vector3 m_JoystickInput = new Vector3();

    /// <summary>
    /// The constructor builds neither m_CombatHandler nor m_StatsComponent, yet Create calls into
    /// both, so they must already be assigned when Create runs.
    /// </summary>
    [SerializeField, Framework.Separator] protected CombatHandlerBase m_CombatHandler;
    [SerializeField, Framework.Separator] protected CharacterControllerAlternate m_CharacterController;
    [SerializeField, Framework.Separator] protected CharacterAnimationController m_CharacterAnimationController;
    [SerializeField, Framework.Separator] protected StatsComponent m_StatsComponent;
    [SerializeField, Framework.Separator] protected AbilityEffectHandler m_AbilityEffectHandler;
    [SerializeField, Framework.Separator] protected SecondPhaseAbilityEffectHandler m_SecondPhaseAbilityEffectHandler;
    [SerializeField, Framework.Separator] protected BoneRotater m_BoneRotater;
    [SerializeField, Framework.Separator] protected HitReactHandler m_HitReactHandler;
    [SerializeField, Framework.Separator] protected CharacterNavigationHandler m_CharacterNavigationHandler;

	/// <summary>
	/// Started once the death clip is 99% through. It pool-destroys the object when it finishes,
	/// and OnDisable stops it.
	/// </summary>
	protected Timer m_DeathTimer = null;
	/// <summary>
	/// Height and vertical scale, both captured by OnDeath.
	/// </summary>
	protected float m_DeathYPos;
	protected float m_DeathYScale;

    //visual
    protected float m_BlobShadowFarClipFade;
    /// <summary>
    /// Both blob shadow values are reset in Initialise and only exposed through getters here.
    /// CheckRippleVFX resamples m_WaterHeight on every LateUpdate.
    /// </summary>
    protected float m_BlobShadowYOffset;
    protected float m_WaterHeight;
    protected bool m_DeathRenderCleared;

    public enum TargetModeState
    {
        Off,
        Initiated,
        Positioning,
        Complete,
    }
    /// <summary>
    /// Only the initial Off value is assigned in this class.
    /// </summary>
    protected TargetModeState m_TargetModeState = TargetModeState.Off;
    protected Vector3 m_TargetModePosition;
    protected float m_TargetModeMaxRadius;

    /// <summary>
    /// Holds one entry per child transform whose name starts with Splash. SetupWaterRippleVFX fills
    /// it and CheckRippleVFX walks it on every LateUpdate.
    /// </summary>
    protected List<SplashPoint> m_SplashPoints = null;
    protected Color[] m_SwooshColours;

    /// <summary>
    /// Created in Create. Update and the queued-ability getters dereference it, so they need Create
    /// to have run first.
    /// </summary>
    protected AutoNavData m_AutoNav;

    /// <summary>
    /// Builds the helper objects that are not assigned from outside. Create and Initialise later
    /// bind each of them to this character.
    /// </summary>
    public ControllableCharacterBase() : base()
    {
        m_CharacterController = new CharacterControllerAlternate();
        m_CharacterAnimationController = new CharacterAnimationController();
        m_AbilityEffectHandler = new AbilityEffectHandler();
        m_SecondPhaseAbilityEffectHandler = new SecondPhaseAbilityEffectHandler();
        m_BoneRotater = new BoneRotater();
        m_HitReactHandler = new HitReactHandler();
        m_CharacterNavigationHandler = new CharacterNavigationHandler();
    }

    public float BlobShadowFarClipFade() { return m_BlobShadowFarClipFade; }
    public float BlobShadowYOffset() { return m_BlobShadowYOffset; }
    public Vector3 TargetModePosition() { return m_TargetModePosition; }

    public AutoNavData AutoNavigator() { return m_AutoNav; }

    /// <summary>
    /// Set by GraphTeleport after a position jump. Nothing in this class clears it.
    /// </summary>
    public bool Teleported { get; set; }

    public CombatHandlerBase CombatHandler() { return m_CombatHandler; }
    public CharacterControllerAlternate CharacterController() { return m_CharacterController; }
    public CharacterAnimationController CharacterAnimationController() { return m_CharacterAnimationController; }
    public StatsComponent GetStatsComponent() { return m_StatsComponent; }

    public AbilityEffectHandler AbilityEffectHandler() { return m_AbilityEffectHandler; }
    public SecondPhaseAbilityEffectHandler SecondPhaseAbilityEffectHandler() { return m_SecondPhaseAbilityEffectHandler; }

    public BoneRotater BoneRotater() { return m_BoneRotater; }
    public HitReactHandler HitReactHandler() { return m_HitReactHandler; }
    public CharacterNavigationHandler CharacterNavigationHandler() { return m_CharacterNavigationHandler; }

    /// <summary>
    /// Both forward to the auto-navigator, so they are only valid after Create has built it.
    /// </summary>
    public AbilityHandler QueuedAbilityHandler() { return AutoNavigator().QueuedAbilityHandler(); }
    public GameObject QueuedAbilityTarget() { return AutoNavigator().QueuedAbilityTarget(); }

    /// <summary>
    /// Must run before Initialise and before the first Update. It allocates the auto-navigator and
    /// both timers, binds every helper to this character, builds the splash points and registers
    /// the animation-state callbacks.
    /// </summary>
    public override void Create()
    {
        base.Create();

        m_AutoNav = new AutoNavData(this);

        m_SwooshColours = new Color[] { Color.white, Color.red, Color.blue };

        m_DeathTimer = new Timer();
        m_IdleExtraTimer = new Timer();

        CombatHandler().Create(this);
        m_CharacterController.Create(this);
        m_CharacterAnimationController.Create(this);
        m_AbilityEffectHandler.Create(this);
        m_SecondPhaseAbilityEffectHandler.Create(this);
        m_StatsComponent.Create(this);
        m_HitReactHandler.Create(this);
        m_BoneRotater.Create(this);
        m_CharacterNavigationHandler.Create(this);

        SetupWaterRippleVFX();

        // The animation controller has already been bound to this character a few lines above when
        // the callbacks are added here.
        SetupAnimationHandlers();
    }
    /// <summary>
    /// Second setup pass, run after the base class has applied the configs. It re-initialises each
    /// helper except the combat handler, copies walk and run speeds from the locomotion config,
    /// clears forced walking, and resets the blob shadow values and the killing-blow guard.
    /// </summary>
    public override void Initialise(CharacterGenericConfig _CharacterGenericConfig, RaceConfig _BaseRaceConfig, CharacterConfig _CharacterConfig)
    {
        base.Initialise(_CharacterGenericConfig, _BaseRaceConfig, _CharacterConfig);

        m_CharacterController.Initialise(this);
        m_CharacterAnimationController.Initialise(this);
        m_AbilityEffectHandler.Initialise(this);
        m_SecondPhaseAbilityEffectHandler.Initialise(this);
        m_StatsComponent.Initialise(this);
        m_HitReactHandler.Initialise(this);
        m_BoneRotater.Initialise(this);
        m_CharacterNavigationHandler.Initialise(this);

        // m_CharacterLocomotionConfig must be assigned by this point. These values replace the
        // field defaults of 4 and 7.5.
        m_WalkSpeed = m_CharacterLocomotionConfig.walkSpeed;
        m_RunSpeed = m_CharacterLocomotionConfig.runSpeed;

        SetForceWalk(false);

        m_BlobShadowFarClipFade = 2f;
        m_BlobShadowYOffset = 0f;

        m_IsProcessingKillingBlowReceived = false;
    }
    /// <summary>
    /// Passes the race config's mask to the animation controller as the upper-body layer mask.
    /// </summary>
    public void SetupAnimator()
    {
        this.CharacterAnimationController().SetUpperBodyLayer(m_RaceConfig.mask);
    }
    /// <summary>
    /// Layer 0 gets a callback for every listed state, including idle, walk/run, death, push/pull
    /// and the interaction clips. Layer 1 only gets the attack, ability, special, buff and
    /// instant-ability states. An override that does not call this base method leaves none of these
    /// registered.
    /// </summary>
    public virtual void SetupAnimationHandlers()
    {
        m_CharacterAnimationController.AddAnimationHandler(0, "Idle", HandleIdle);
        m_CharacterAnimationController.AddAnimationHandler(0, "IdleExtra01", HandleIdleExtra);
        m_CharacterAnimationController.AddAnimationHandler(0, "IdleExtra02", HandleIdleExtra);
        m_CharacterAnimationController.AddAnimationHandler(0, "WalkRun", HandleWalkRun);
        m_CharacterAnimationController.AddAnimationHandler(0, "Death", HandleDeath);
        m_CharacterAnimationController.AddAnimationHandler(0, "AttackLeft", HandleDefaultAttackAnim);
        m_CharacterAnimationController.AddAnimationHandler(0, "AttackLeft02", HandleDefaultAttackAnim);
        m_CharacterAnimationController.AddAnimationHandler(0, "AttackRight", HandleDefaultAttackAnim);
        m_CharacterAnimationController.AddAnimationHandler(0, "AttackRight02", HandleDefaultAttackAnim);
        m_CharacterAnimationController.AddAnimationHandler(0, "AbilityEnter", HandleAbilityEnter);
        m_CharacterAnimationController.AddAnimationHandler(0, "AbilityLoop", HandleAbilityLoop);
        m_CharacterAnimationController.AddAnimationHandler(0, "AbilityExit", HandleAbilityExit);
        m_CharacterAnimationController.AddAnimationHandler(0, "SpecialDirected", HandleDefaultUpperBodyLowerBodyAnim);
		m_CharacterAnimationController.AddAnimationHandler(0, "SpecialAoE", HandleDefaultUpperBodyLowerBodyAnim);
        m_CharacterAnimationController.AddAnimationHandler(0, "SpecialDirectedLeft", HandleDefaultUpperBodyLowerBodyAnim);
        m_CharacterAnimationController.AddAnimationHandler(0, "SpecialAoELeft", HandleDefaultUpperBodyLowerBodyAnim);
        m_CharacterAnimationController.AddAnimationHandler(0, "WeaponBuff", HandleDefaultUpperBodyLowerBodyAnim);
        m_CharacterAnimationController.AddAnimationHandler(0, "WeaponBuffLeft", HandleDefaultUpperBodyLowerBodyAnim);
        m_CharacterAnimationController.AddAnimationHandler(0, "KnockBack", HandlePushPull);
        m_CharacterAnimationController.AddAnimationHandler(0, "PullBack", HandlePushPull);
        m_CharacterAnimationController.AddAnimationHandler(0, "Open", HandleDefaultUpperBodyLowerBodyAnim);
        m_CharacterAnimationController.AddAnimationHandler(0, "Pass", HandleDefaultUpperBodyLowerBodyAnim);
        m_CharacterAnimationController.AddAnimationHandler(0, "Tender", HandleDefaultUpperBodyLowerBodyAnim);
        m_CharacterAnimationController.AddAnimationHandler(0, "Pickup", HandleDefaultUpperBodyLowerBodyAnim);
        m_CharacterAnimationController.AddAnimationHandler(0, "Interact", HandleDefaultUpperBodyLowerBodyAnim);
        m_CharacterAnimationController.AddAnimationHandler(0, "Recover", HandleDefaultUpperBodyLowerBodyAnim);
        m_CharacterAnimationController.AddAnimationHandler(0, "InstantAbility01", HandleDefaultUpperBodyLowerBodyAnim);
        m_CharacterAnimationController.AddAnimationHandler(0, "InstantAbility02", HandleDefaultUpperBodyLowerBodyAnim);
        m_CharacterAnimationController.AddAnimationHandler(0, "InstantAbility03", HandleDefaultUpperBodyLowerBodyAnim);
        m_CharacterAnimationController.AddAnimationHandler(0, "InstantAbility04", HandleDefaultUpperBodyLowerBodyAnim);

        m_CharacterAnimationController.AddAnimationHandler(1, "AttackLeft", HandleDefaultAttackAnim);
        m_CharacterAnimationController.AddAnimationHandler(1, "AttackLeft02", HandleDefaultAttackAnim);
        m_CharacterAnimationController.AddAnimationHandler(1, "AttackRight", HandleDefaultAttackAnim);
        m_CharacterAnimationController.AddAnimationHandler(1, "AttackRight02", HandleDefaultAttackAnim);
        m_CharacterAnimationController.AddAnimationHandler(1, "AbilityEnter", HandleAbilityEnter);
        m_CharacterAnimationController.AddAnimationHandler(1, "AbilityLoop", HandleAbilityLoop);
        m_CharacterAnimationController.AddAnimationHandler(1, "AbilityExit", HandleAbilityExit);
        m_CharacterAnimationController.AddAnimationHandler(1, "SpecialDirected", HandleDefaultUpperBodyLowerBodyAnim);
        m_CharacterAnimationController.AddAnimationHandler(1, "SpecialAoE", HandleDefaultUpperBodyLowerBodyAnim);
        m_CharacterAnimationController.AddAnimationHandler(1, "SpecialDirectedLeft", HandleDefaultUpperBodyLowerBodyAnim);
        m_CharacterAnimationController.AddAnimationHandler(1, "SpecialAoELeft", HandleDefaultUpperBodyLowerBodyAnim);
        m_CharacterAnimationController.AddAnimationHandler(1, "WeaponBuff", HandleDefaultUpperBodyLowerBodyAnim);
        m_CharacterAnimationController.AddAnimationHandler(1, "WeaponBuffLeft", HandleDefaultUpperBodyLowerBodyAnim);
        m_CharacterAnimationController.AddAnimationHandler(1, "InstantAbility01", HandleDefaultUpperBodyLowerBodyAnim);
        m_CharacterAnimationController.AddAnimationHandler(1, "InstantAbility02", HandleDefaultUpperBodyLowerBodyAnim);
        m_CharacterAnimationController.AddAnimationHandler(1, "InstantAbility03", HandleDefaultUpperBodyLowerBodyAnim);
        m_CharacterAnimationController.AddAnimationHandler(1, "InstantAbility04", HandleDefaultUpperBodyLowerBodyAnim);
    }
    /// <summary>
    /// Enters combat with the current target if needed and paths to the target's position as it is
    /// now, so CurrentTarget must be non-null. A moving target needs another call to refresh the
    /// destination. This also clears the combat-paused timer that manual navigation sets.
    /// </summary>
    public virtual void EnterCombatAndRunToTarget()
    {
        if (!m_CombatHandler.IsInCombat())
        {
            m_CombatHandler.EnterCombat(CombatHandler().CurrentTarget());
        }
        m_NavTargetPosition = CombatHandler().CurrentTarget().transform.position;
        m_CharacterNavigationHandler.SetDestination(m_NavTargetPosition);
        m_CombatHandler.ClearCombatPausedTimer();
    }
    /// <summary>
    /// Counterpart for plain movement: it leaves combat first, then paths to the given point and
    /// clears the combat-paused timer.
    /// </summary>
    public virtual void RunToTarget(Vector3 TargetPostion)
    {
        if (m_CombatHandler.IsInCombat())
        {
            m_CombatHandler.LeaveCombat();
        }
        m_NavTargetPosition = TargetPostion;
        m_CharacterNavigationHandler.SetDestination(m_NavTargetPosition);
        m_CombatHandler.ClearCombatPausedTimer();
    }
    /// <summary>
    /// Instead of stopping dead, this aims half a unit ahead, which is inside the stopping distance
    /// that path navigation subtracts. At run speed 7.5 the stop distance is 1.0625, so 0.5 minus
    /// 1.0625 leaves a negative distance and a target speed of 0 when stopping is allowed. The
    /// heading stays forward.
    /// </summary>
    public virtual void CancelRunToTarget()
    {
        m_NavTargetPosition = transform.position + (transform.forward * 0.5f);
        m_CharacterNavigationHandler.SetDestination(m_NavTargetPosition);
    }
    /// <summary>
    /// Snaps both cached headings and the destination yaw to the transform, so the next navigation
    /// frame has nothing to slerp toward. OnEnable calls it.
    /// </summary>
    public void InitialiseRotations()
    {
        m_VisualRotation = m_LocomotionRotation = transform.rotation;
        m_DestinationYAngle = transform.rotation.eulerAngles.y;
    }
    /// <summary>
    /// Zeroes the speed fraction at once and keeps the navigation target speed at 0 until
    /// CancelStopMovementForAbility runs.
    /// </summary>
    public void StopMovementForAbility()
    {
        m_StoppingForAbilityCast = true;
        m_CurrentSpeedLerp = 0f;
    }
    /// <summary>
    /// Unlike StopMovementForAbility, this does not block later movement. It zeroes the speed and
    /// issues a zero move for this frame only.
    /// </summary>
    public void StopCharacter()
    {
        m_CurrentSpeedLerp = 0f;
        m_CharacterController.Move(Vector3.zero);
    }
    public void CancelStopMovementForAbility()
    {
        m_StoppingForAbilityCast = false;
    }
    /// <summary>
    /// Enables the base class and the helpers and loads weapon data for the player only. It then
    /// syncs the cached headings to the transform, so movement resumes from the current facing.
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();

        CharacterController().OnEnable();
        CombatHandler().OnEnable();
        
		if (IsPlayer())
		{
	        CombatHandler().InitialiseWeaponData();
		}
        m_AbilityEffectHandler.OnEnable();
        m_SecondPhaseAbilityEffectHandler.OnEnable();
        m_BoneRotater.OnEnable();
        m_StatsComponent.OnEnable();

        InitialiseRotations();
    }
    public override void OnDisable()
    {
		// Needed to ensure destruction happens before handlers are cleared
        m_StatsComponent.OnDisable();
		
        base.OnDisable();

        // Stopping both timers means a re-enabled object does not resume a death countdown or an
        // idle-extra wait.
        m_DeathTimer.Stop();
        m_IdleExtraTimer.Stop();

        CharacterController().OnDisable();
        CombatHandler().OnDisable();
        m_AbilityEffectHandler.OnDisable();
        m_SecondPhaseAbilityEffectHandler.OnDisable();
        m_HitReactHandler.OnDisable();
    }
    /// <summary>
    /// Speed for this frame is the walk speed when forced or WalkOnly, otherwise the run speed,
    /// times the RunSpeed stat modifier clamped at 0. Example: run 7.5 with modifier 1.2 gives 9,
    /// and an active jetpack raises that to 11.25. Walking at 4 with the same modifier gives 4.8,
    /// with no jetpack bonus.
    /// </summary>
    public float RunSpeed()
    {
        float adjustedSpeed;
        if (m_ForceWalk || WalkOnly())
        {
            adjustedSpeed = m_WalkSpeed * Mathf.Max(0f, GetStatsComponent().GetMultiplicativeStatModification(StatsComponent.Stat.RunSpeed));
        }
        else
        {
            adjustedSpeed = m_RunSpeed * Mathf.Max(0f, GetStatsComponent().GetMultiplicativeStatModification(StatsComponent.Stat.RunSpeed));

            if (IsJetpackActive())
            {
                adjustedSpeed *= 1.25f;
            }
        }
        
        return adjustedSpeed;
    }
    /// <summary>
    /// Virtual hooks for subclasses. IsInvisible suppresses every hit mark, WalkOnly forces the
    /// walk speed, and HasIdleExtras gates the idle-extra clips.
    /// </summary>
    public virtual bool IsInvisible() { return false; }
    public virtual bool WalkOnly() { return false; }
    public bool IsDead() { return m_StatsComponent.IsDead(); }
    public virtual bool HasIdleExtras() { return true; }

    /// <summary>
    /// Upper bound of the soaked fraction in ApplyDamageSoak. With 0.4, a soak removes between 20%
    /// and 40% of a hit.
    /// </summary>
    protected virtual float DamageSoakValue() { return 0.4f; }

    public void FixedUpdate()
    {
        m_CharacterController.FixedUpdate();
    }

    /// <summary>
    /// Scales the speed by the fraction, then maps walk speed to 0 and run speed to 1 for the Speed
    /// blend parameter. Example with walk 4 and run 7.5: fraction 1 at speed 7.5 maps to 1.
    /// Fraction 0.5 gives a speed of 3.75, which lies below the walk end of the range.
    /// </summary>
    private float CalculateRunWalkBlendValue(float LerpValue, float Speed)
    {
        Speed *= LerpValue;
        return Framework.FloatExt.RemapValueInRange(Speed, m_WalkSpeed, m_RunSpeed, 0f, 1f);
    }
    /// <summary>
    /// Maps speeds from 0 up to walk speed onto 0.1 to 1 for WalkRunBlend. With walk speed 4,
    /// moving at 4 gives 1 and moving at 2 gives 0.55.
    /// </summary>
    private float CalculateRunWalkAnimationSpeedValue(float LerpValue, float Speed)
    {
        Speed *= LerpValue;
        return Framework.FloatExt.RemapValueInRange(Speed, 0f, m_WalkSpeed, 0.1f, 1f);
    }

    /// <summary>
    /// While dead, only ability effects and animation keep updating. The speed fraction decays
    /// toward 0 at rate 10 while the character keeps moving along its last heading, so it slides to
    /// a halt rather than freezing. A living character updates navigation, combat, animation, both
    /// effect handlers and stats in that order.
    /// </summary>
    public virtual void Update()
    {
        if (IsDead() == true)
        {
            m_AbilityEffectHandler.Update();
			m_CurrentSpeedLerp = Mathf.Lerp(m_CurrentSpeedLerp, 0f, Framework.FloatExt.FrameCompensatedInterpRate(10f));
            // Clamps at 0 so the dying slide can never run backwards.
            float speedLerp = m_CurrentSpeedLerp < 0f ? 0f : m_CurrentSpeedLerp;			
			m_CharacterController.Move(m_LocomotionRotation * Vector3.forward * speedLerp * RunSpeed());
						
			m_CharacterAnimationController.Update();
        }
        else
        {
            AutoNavigator().Update();

            CombatHandler().Update();
            m_CharacterAnimationController.Update();

            m_AbilityEffectHandler.Update();
            m_SecondPhaseAbilityEffectHandler.Update();

            m_StatsComponent.Update();
        }
    }
    /// <summary>
    /// Runs after animation: bone offsets and hit reacts first, then the controller's late step,
    /// then the splash and ripple effects.
    /// </summary>
    public virtual void LateUpdate()
    {
        m_BoneRotater.LateUpdate();
        m_HitReactHandler.LateUpdate();

        m_CharacterController.LateUpdate();

        CheckRippleVFX();
    }

    /// <summary>
    /// True for any positive speed fraction. The path-navigation deceleration clamps to exactly 0,
    /// so this turns false once a stop completes.
    /// </summary>
    public bool IsMoving()
    {
        return m_CurrentSpeedLerp > 0f;
    }

    /// <summary>
    /// Yaw used when the character has arrived or must turn to its target. By default it keeps the
    /// current locomotion heading.
    /// </summary>
    public virtual float GetDestinationYRotation()
    {
        return m_LocomotionRotation.eulerAngles.y;
    }
    /// <summary>
    /// Yaw toward the current target while inside aggro radius, otherwise the current heading.
    /// Atan2(x, z) gives Unity yaw with +Z as 0 degrees, so a target at offset (1, 0, 1) gives 45
    /// degrees.
    /// </summary>
    public float GetRotationToCurrentTarget()
    {
        if (CombatHandler().IsOutsideAggroRadius() == false)
        {
            ControllableCharacterBase Target = CombatHandler().CurrentTarget();
            if (Target != null)
            {
                Vector3 TargetDirection = (Target.transform.position - this.transform.position);
                return Mathf.Atan2(TargetDirection.x, TargetDirection.z) * Mathf.Rad2Deg;
            }
        }
        return m_LocomotionRotation.eulerAngles.y;
    }
    /// <summary>
    /// Turns to the target in one step, keeping pitch and roll. The result is copied into both
    /// cached headings so the next navigation frame does not slerp back.
    /// </summary>
    public void FaceTarget()
    {
        Vector3 eulerAngles = transform.rotation.eulerAngles;
        eulerAngles.y = GetRotationToCurrentTarget();
        m_CharacterController.SetPositionAndRotation(transform.position, Quaternion.Euler(eulerAngles));
        m_LocomotionRotation = m_VisualRotation = transform.rotation;
    }

    /// <summary>
    /// Plays the knock-back or pull-back clip on layer 0 unless a jetpack transition is under way.
    /// Layer 1 goes to idle in either case.
    /// </summary>
    public virtual void HandlePushPullInitiate(bool IsKnockBack)
    {
        if (IsJetpackInTransition() == false)
        {
			CharacterAnimationController().SetAnimation(IsKnockBack ? "KnockBack" : "PullBack", 0);
        }
        SetIdleAnim(1, -1f);
    }
    /// <summary>
    /// The controller has moved the transform during the push or pull, so the cached headings and
    /// destination yaw are resynced to it here.
    /// </summary>
    public virtual void HandlePushPullEnd()
    {
        m_LocomotionRotation = m_VisualRotation = transform.rotation;
        m_DestinationYAngle = transform.rotation.eulerAngles.y;
    }

    /// <summary>
    /// Per-frame path navigation. It exits early while paused (with a zero move), pushed, pulled or
    /// stunned, and hands off to joystick steering. It cuts the remaining distance by target range
    /// and stopping distance, picks a target speed of 0 or 1, then eases speed and heading. It then
    /// moves the controller and sets the animator parameters. With AllowStopping false the target
    /// speed stays 1, and arrival is declared under 0.5 remaining.
    /// </summary>
    protected void HandleGroundMovementWithTargetPoint(bool AllowStopping = true)
    {
        if (GameCoreClient.IsGamePaused())
        {
            m_CharacterController.Move(Vector3.zero);
            return;
        }
        if (CharacterController().IsPushedPulled(false))
        {
            return;
        }
        if (m_StatsComponent.IsStunned())
        {
            return;
        }

        if (m_IsJoystickNavigating)
        {
            HandleJoystickNavigation();
            return;
        }

        Vector3 DestinationPosition = m_CharacterNavigationHandler.GetDestinationPosition();
        float DistanceToTravel = m_CharacterNavigationHandler.DistanceToTravel();

		float TargetRange = 0f;

        // Target range is computed only for path navigation; a manual navigator walks the full
        // distance.
        if (m_IsManuallyNavigating == false)
        {
            //get targetrange
            ControllableCharacterBase PossibleTarget = null;

            // A pet with a living owner stops short of the pet's target. The range is weapon range
            // in combat, otherwise at least 2, plus both characters' range modifiers. PetTarget is
            // dereferenced, so it must be set whenever the owner is alive.
            if (IsPet())
            {
                PetControl Pet = this as PetControl;
                if (Pet.Owner() != null && !Pet.Owner().IsDead())
                {
                    PossibleTarget = Pet.PetTarget();

                    if (CombatHandler().IsInCombat())
                    {
                        TargetRange = CharacterAttachmentHandler().GetWeaponRange() + m_CharacterConfig.rangeModifier;
                    }
                    else
                    {
                        TargetRange = Mathf.Max(m_CharacterConfig.rangeModifier, 2f);
                    }

                    TargetRange += PossibleTarget.m_CharacterConfig.rangeModifier;
                }
            }
            else if (!m_AutoNav.IsActive())
            {
                // With auto-navigation inactive, the range applies to players always, and to NPCs
                // and NPC pets only in combat. It is the queued ability's range when one is
                // queued, otherwise weapon range, plus both range modifiers.
                PossibleTarget = CombatHandler().CurrentTarget();
                if (PossibleTarget != null)
                {
					if (IsPlayer() || ((IsNPC() || IsNPCPet()) && CombatHandler().IsInCombat()))
                    {
                        if (QueuedAbilityHandler() != null)
                        {
                            TargetRange = QueuedAbilityHandler().m_Ability.m_Range + m_CharacterConfig.rangeModifier;
                        }
                        else
                        {
                            TargetRange = CharacterAttachmentHandler().GetWeaponRange() + m_CharacterConfig.rangeModifier;
                        }

                        TargetRange += PossibleTarget.m_CharacterConfig.rangeModifier;
                    }
                }
            }
        }

        // Example: 10 units to go with weapon range 2 and range modifiers of 0.5 each leaves 7,
        // before the stopping distance is taken off.
        DistanceToTravel -= TargetRange;

        float RunSpeed = this.RunSpeed();
        // Subtracts the braking distance for half the run speed over 0.25 s with a deceleration of
        // 4. At RunSpeed 7.5 that is 3.75 × 0.25 + 4 × 0.0625 / 2 = 1.0625, so slowing starts that
        // far out.
        DistanceToTravel -= CalcDistanceToStop(RunSpeed * 0.5f, 0.25f, 4f);

        // A manual navigator that has arrived aims one unit ahead, so the direction used for
        // rotation does not shrink to zero.
        if (m_IsManuallyNavigating == true && DistanceToTravel <= 0.01f)
        {
            DestinationPosition = transform.position + transform.forward;
        }

        Vector3 DesiredDirection = DestinationPosition - transform.position;
        float DestinationSpeedLerp = 0f;

        if (RunSpeed > 0.001f) //just a safety to prevent unityerrors due to division by 0
        {
            // The target speed is 1 only when no ability stop, ability navigation block or
            // animation locomotion block applies. There must also be distance left, or stopping
            // must be disallowed.
            if (!m_StoppingForAbilityCast && !CombatHandler().NavigationDisabledByAbility() && !this.CharacterAnimationController().IsLocomotionDisabled())
            {
                if (!AllowStopping || DistanceToTravel > 0.0f)
                {
                    DestinationSpeedLerp = 1f;
                }
            }
        }

        // Acceleration eases toward the target with a frame-compensated lerp. Deceleration is
        // linear at 4 per second, so a stop from full speed takes 0.25 s.
        if (m_CurrentSpeedLerp < DestinationSpeedLerp)
        {
            float speedLerpRate = m_ControllableCharacterConfig.speedLerpRate;
            m_CurrentSpeedLerp = Mathf.Lerp(m_CurrentSpeedLerp, DestinationSpeedLerp, Framework.FloatExt.FrameCompensatedInterpRate(speedLerpRate));
        }
        else
        {
            //Faster deceleration, looks/feels better
            m_CurrentSpeedLerp = Mathf.Max(m_CurrentSpeedLerp - (Time.deltaTime * 4f), DestinationSpeedLerp);
        }
        m_LocomotionAnimSpeed = 1f;

        // Arrival needs the speed fraction essentially at zero and less than 0.5 distance left.
        // IsCloseToTarget uses a looser 1-unit threshold.
        bool HasReachedTarget = (m_CurrentSpeedLerp < 0.001f && DistanceToTravel < 0.5f);
        if (!AllowStopping && DistanceToTravel < 0.5f)
        {
            HasReachedTarget = true;
        }
        CombatHandler().SetHasReachedTarget(HasReachedTarget);
        CombatHandler().IsCloseToTarget = (DistanceToTravel < 1f);

        // Destination yaw is chosen in priority order. An alerted character faces its target.
        // Arrival or RotateToTarget uses GetDestinationYRotation. Otherwise the path direction is
        // used, or the current heading is kept when rotation is disabled.
        if (CombatHandler().IsAlerted())
        {
            m_DestinationYAngle = GetRotationToCurrentTarget();
        }
        else if (HasReachedTarget || CombatHandler().RotateToTarget())
        {
            m_DestinationYAngle = GetDestinationYRotation();
        }
        else if (!this.CharacterAnimationController().IsRotationDisabled() && !CombatHandler().RotationDisabledByAbility())
        {
            m_DestinationYAngle = Mathf.Atan2(DesiredDirection.x, DesiredDirection.z) * Mathf.Rad2Deg;
        }
        else
        {
            m_DestinationYAngle = m_LocomotionRotation.eulerAngles.y;
        }
        // Each frame that a manual navigator has not arrived, the combat-paused timer is re-armed
        // to 5 seconds.
        if (!HasReachedTarget && m_IsManuallyNavigating == true)
        {
            CombatHandler().SetCombatPausedTimer(5f);
        }

        // RotationDifference is the absolute signed yaw gap scaled to 0 to 1, so a 90 degree gap
        // gives 0.5, which is fed to the turning curve. Alerted characters skip the curve and use
        // a fixed rate of 20.
        float RotationDifference = Mathf.Abs(Framework.FloatExt.ConstrainSignedAngle(m_LocomotionRotation.eulerAngles.y - m_DestinationYAngle)) / 180f;
        float LocomotionRotationBlendRate = CombatHandler().IsAlerted() ? 20f : m_ControllableCharacterConfig.turningCurve.Evaluate(RotationDifference) * m_ControllableCharacterConfig.locomotionRotationBlendRate;
        // At target speed 1, turning speeds up near the goal. The rate is multiplied by 1 at 2
        // units left, about 3 at 1 unit, and 5 at 0.
        if (DestinationSpeedLerp > 0.5f)
        {
            LocomotionRotationBlendRate *= Framework.FloatExt.RemapValueInRange(DistanceToTravel, 0f, 2f, 5f, 1f);
        }

        // The auto-navigator may override both the destination yaw and the blend rate through the
        // ref parameters.
        m_AutoNav.ApplyDesintationYRot(ref m_DestinationYAngle, ref LocomotionRotationBlendRate);

        // Only yaw is applied, and the controller's forward direction is set to the same heading.
        m_LocomotionRotation = Quaternion.Slerp(m_LocomotionRotation, Quaternion.Euler(0f, m_DestinationYAngle, 0f), Framework.FloatExt.FrameCompensatedInterpRate(LocomotionRotationBlendRate));
        m_CharacterController.SetForwardRotation(m_LocomotionRotation.eulerAngles.y);

        //For a better visual result, make the character face the nav direction faster depending on speed
        m_VisualRotation = Quaternion.Slerp(m_VisualRotation, m_LocomotionRotation, Framework.FloatExt.FrameCompensatedInterpRate(m_ControllableCharacterConfig.visualRotationBlendRate));
        // Sends the signed yaw gap between the locomotion and visual headings to the bone rotater.
        // The offset returns to 0 once the visual heading catches up.
        if (m_BoneRotater != null)
        {
            float BoneRotationValue = Framework.FloatExt.ConstrainSignedAngle(Mathf.DeltaAngle(m_LocomotionRotation.eulerAngles.y, m_VisualRotation.eulerAngles.y));
            m_BoneRotater.SetDestinationRotation(new Vector3(0f, BoneRotationValue, 0f));
        }

        // Velocity is heading × fraction × RunSpeed. At fraction 0.5 and speed 7.5, the controller
        // is asked to move at 3.75.
        m_CharacterController.Move(m_LocomotionRotation * Vector3.forward * m_CurrentSpeedLerp * RunSpeed);

        //Blend anims according to speed
        float CurrentBlendValue = m_Animator.GetFloat("Speed");
        // Speed is smoothed at rate 10 so the blend does not jump, while WalkRunBlend is written
        // directly.
        float BlendValue = Mathf.Lerp(CurrentBlendValue, CalculateRunWalkBlendValue(m_CurrentSpeedLerp, RunSpeed), Framework.FloatExt.FrameCompensatedInterpRate(10f));
        m_Animator.SetFloat("Speed", BlendValue);
        m_Animator.SetFloat("WalkRunBlend", CalculateRunWalkAnimationSpeedValue(m_CurrentSpeedLerp, RunSpeed));
    }
    /// <summary>
    /// Joystick steering. The target speed is the horizontal stick length capped at 1, or 0 while
    /// stopping for a cast or with locomotion disabled. There is no stopping distance and no
    /// separate deceleration, so speeding up and slowing down both use speedLerpRate, and arrival
    /// is always reported as false.
    /// </summary>
    protected void HandleJoystickNavigation(bool AllowStopping = true)
    {
        float RunSpeed = this.RunSpeed();

        float MaxSpeedLerpTarget = (this.m_StoppingForAbilityCast || this.CharacterAnimationController().IsLocomotionDisabled()) ? 0f : Mathf.Min(m_JoystickInput.MagnitudeXZ(), 1f);

        float speedLerpRate = m_ControllableCharacterConfig.speedLerpRate;
        float MoveSpeedLerp = Mathf.Lerp(m_CurrentSpeedLerp, MaxSpeedLerpTarget, Framework.FloatExt.FrameCompensatedInterpRate(speedLerpRate));

        m_LocomotionAnimSpeed = 1f;

        bool HasReachedTarget = false;
        CombatHandler().SetHasReachedTarget(HasReachedTarget);

        // HasReachedTarget is always false here, so only RotateToTarget selects
        // GetDestinationYRotation. Otherwise the stick direction sets the yaw, and input (1, 0, 0)
        // gives 90 degrees.
        if (HasReachedTarget || CombatHandler().RotateToTarget())
        {
            m_DestinationYAngle = GetDestinationYRotation();
        }
        else if (!this.CharacterAnimationController().IsRotationDisabled() && !CombatHandler().RotationDisabledByAbility() && m_IsJoystickNavigating)
        {
            m_DestinationYAngle = Mathf.Atan2(m_JoystickInput.x, m_JoystickInput.z) * Mathf.Rad2Deg;
        }
        else
        {
            m_DestinationYAngle = m_LocomotionRotation.eulerAngles.y;
        }
        // While the current target cannot be attacked, combat is paused for 1 second, re-armed
        // every frame.
        if (!CombatHandler().IsCurrentTargetAttackable(true, true))
        {
            CombatHandler().SetCombatPausedTimer(1f);
        }

        float RotationDifference = Mathf.Abs(Framework.FloatExt.ConstrainSignedAngle(m_LocomotionRotation.eulerAngles.y - m_DestinationYAngle)) / 180f;
        float LocomotionRotationBlendRate = CombatHandler().IsAlerted() ? 20f : m_ControllableCharacterConfig.turningCurve.Evaluate(RotationDifference) * m_ControllableCharacterConfig.locomotionRotationBlendRate;

        //GetBlend rate based on turning curve and rotation angle
        m_LocomotionRotation = Quaternion.Slerp(m_LocomotionRotation, Quaternion.Euler(0f, m_DestinationYAngle, 0f), Framework.FloatExt.FrameCompensatedInterpRate(LocomotionRotationBlendRate));
        m_CharacterController.SetForwardRotation(m_LocomotionRotation.eulerAngles.y);

        m_VisualRotation = Quaternion.Slerp(m_VisualRotation, m_LocomotionRotation, Framework.FloatExt.FrameCompensatedInterpRate(m_ControllableCharacterConfig.visualRotationBlendRate));
        if (m_BoneRotater != null)
        {
            float BoneRotationValue = Framework.FloatExt.ConstrainSignedAngle(Mathf.DeltaAngle(m_LocomotionRotation.eulerAngles.y, m_VisualRotation.eulerAngles.y));
            m_BoneRotater.SetDestinationRotation(new Vector3(0f, BoneRotationValue, 0f));
        }

        // The new fraction is stored right after the move, so IsMoving and the animation callbacks
        // see it on the same frame.
        m_CharacterController.Move(m_LocomotionRotation * Vector3.forward * MoveSpeedLerp * RunSpeed);
        m_CurrentSpeedLerp = MoveSpeedLerp;

        //Blend anims according to speed
        float CurrentBlendValue = m_Animator.GetFloat("Speed");
        float BlendValue = Mathf.Lerp(CurrentBlendValue, CalculateRunWalkBlendValue(MoveSpeedLerp, RunSpeed), Framework.FloatExt.FrameCompensatedInterpRate(10f));
        m_Animator.SetFloat("Speed", BlendValue);
        m_Animator.SetFloat("WalkRunBlend", CalculateRunWalkAnimationSpeedValue(m_CurrentSpeedLerp, RunSpeed));
    }
    /// <summary>
    /// Attacker-side scaling, called on the attacker, for DoesScalarDamage hits only. Each matching
    /// flag multiplies in its own stat: the owner's Leadership for pets, Haste for manual attacks,
    /// Attack for auto-attacks and Special for abilities. The element's order and element
    /// affinities follow. The factors compound, so two +10% factors give ×1.21.
    /// </summary>
    private float ApplyDamageIncreases(float Damage, Element AttackElement, DamageHealFlags _DamageHealFlags)
    {
        if ((_DamageHealFlags & DamageHealFlags.DoesScalarDamage) == 0)
        {
            return Damage;
        }
        if (IsPet())
        {
            PetControl Pet = this as PetControl;
            // The pet's owner is dereferenced without a check, so a pet dealing scalar damage must
            // have an owner.
            float Leadership = Pet.Owner().GetStatsComponent().m_CurrentStats.Value(StatsComponent.Stat.Leadership);
            Damage *= 1.0f + (Leadership * Framework.FloatExt.Percent(0.2f));
        }

        StatsArray DamageCaster = m_StatsComponent.m_CurrentStats;
        if ((_DamageHealFlags & DamageHealFlags.ManualAttack) != 0)
        {
            float DamageMod = DamageCaster.Value(StatsComponent.Stat.Haste);
            Damage *= 1.0f + (DamageMod * Framework.FloatExt.Percent(0.04f));
        }
        if ((_DamageHealFlags & DamageHealFlags.AutoAttack) != 0)
        {
            float DamageMod = DamageCaster.Value(StatsComponent.Stat.Attack);
            Damage *= 1.0f + (DamageMod * Framework.FloatExt.Percent(0.14f));
        }
        if ((_DamageHealFlags & (DamageHealFlags.Ability | DamageHealFlags.InstantAbility)) != 0)
        {
            float DamageMod = DamageCaster.Value(StatsComponent.Stat.Special);
            Damage *= 1.0f + (DamageMod * Framework.FloatExt.Percent(0.12f));
        }

        CombatData.ElementalStats ES = CombatData.GetElementalStats(AttackElement);
        if (ES != null)
        {
            float DamageOrder = DamageCaster.Value(ES.m_OrderAffinity);
            Damage *= 1.0f + (DamageOrder * Framework.FloatExt.Percent(0.07f));

            float DamageElement = DamageCaster.Value(ES.m_ElementAffinity);
            Damage *= 1.0f + (DamageElement * Framework.FloatExt.Percent(0.12f));
        }
        return Damage;
    }
    /// <summary>
    /// Defender-side mitigation, each step a curve of rating / (rating + constant). Armour is
    /// weighed against a constant from the attacker's level, order resistance against 1100 and
    /// resilience against 700. Example: 1100 resistance halves damage and 700 resilience halves the
    /// rest, ×0.25 overall. With resistances not bypassed and no elemental stats entry, the method
    /// returns after armour, so resilience is not applied.
    /// </summary>
    private float ApplyDamageReductions(ControllableCharacterBase Attacker, float Damage, Element AttackElement, DamageHealFlags _DamageHealFlags)
    {
        if ((_DamageHealFlags & DamageHealFlags.DoesScalarDamage) == 0)
        {
            return Damage;
        }
        StatsArray Defender = m_StatsComponent.m_CurrentStats;

        if ((_DamageHealFlags & DamageHealFlags.BypassArmour) == 0)
        {
            float Armour = Defender.Value(StatsComponent.Stat.Armour);
            float ArmourMitigation = Armour / (Armour + CombatData.AttackerArmourReduction(Attacker.CharacterLevel()));
            Damage *= (1f - ArmourMitigation);
        }
        if ((_DamageHealFlags & DamageHealFlags.BypassResistances) == 0)
        {
            CombatData.ElementalStats ES = CombatData.GetElementalStats(AttackElement);
            if (ES == null)
            {
                return Damage;
            }
            float Resistance = Defender.Value(ES.m_OrderResistance);
            float ResistanceMitigation = Resistance / (Resistance + 1100f);
            Damage *= (1f - ResistanceMitigation);
        }
        float Resilience = Defender.Value(StatsComponent.Stat.Resilience);
        if (Resilience > 0f)
        {
            float ResilienceMitigation = Resilience / (Resilience + 700f);
            Damage *= (1f - ResilienceMitigation);
        }
        return Damage;
    }
    /// <summary>
    /// Rolls a dodge for this defender; stunned characters never dodge. NPCs and NPC pets start at
    /// 0, everyone else at a small base, plus rating / (rating + 1750), so 1750 rating adds 0.5.
    /// Players get a larger melee bonus for a two-handed or two one-handed melee weapons than for
    /// one. A dodge adds second-phase triggers for both sides and shows Dodged!.
    /// </summary>
    public bool CheckDodge(ControllableCharacterBase Attacker)
    {
        if (m_StatsComponent.IsStunned())
        {
            return false;
        }

        float BaseDodgeChance = IsNPC() || IsNPCPet() ? 0f : 5.0f.Percent();

        StatsArray Defender = m_StatsComponent.m_CurrentStats;
        float Dodge = Defender.Value(StatsComponent.Stat.Dodge_Chance);
        //multipliers are stored off by 1, so all multiplication of them must be done separately
        Dodge += m_StatsComponent.GetMultiplicativeStatModification(StatsComponent.Stat.DodgeChanceModifier) - 1;
        float DodgeChance = Dodge / (Dodge + 1750f);

        BaseDodgeChance += DodgeChance;

        if (IsPlayer())
        {
            if (CharacterAttachmentHandler().HasMelee2HEquipped())
            {
                BaseDodgeChance += 3.0f.Percent();
            }
            else
            {
                int NumMelee1H = CharacterAttachmentHandler().NumMelee1HEquipped();
                if (NumMelee1H == 2)
                {
                    BaseDodgeChance += 3.0f.Percent();
                }
                else if (NumMelee1H == 1)
                {
                    BaseDodgeChance += 2.0f.Percent();
                }
            }
        }

        if (RandomNumber.FloatValue(RandomNumber.Section.Generic) < BaseDodgeChance)
        {
            SecondPhaseAbilityEffectHandler().AddEntry(Attacker, ModuleEffect.TriggerType.OnDodge);
            if (Attacker != null)
            {
                Attacker.SecondPhaseAbilityEffectHandler().AddEntry(this, ModuleEffect.TriggerType.OnDodged);
            }
            CreateHitMark(Attacker, "Dodged!");
            return true;
        }
        return false;
    }

    /// <summary>
    /// Reflect chance is rating / (rating + 3500), so 3500 rating gives a 0.5 chance. BypassReflect
    /// skips the roll.
    /// </summary>
    private bool CheckReflect(DamageHealFlags _DamageHealFlags)
    {
        if ((_DamageHealFlags & DamageHealFlags.BypassReflect) != 0)
        {
            return false;
        }
        StatsArray Defender = m_StatsComponent.m_CurrentStats;
        float Reflect = Defender.Value(StatsComponent.Stat.Reflect_Rating);
        float ReflectMitigation = Reflect / (Reflect + 3500f);
        return (RandomNumber.FloatValue(RandomNumber.Section.Generic) < ReflectMitigation);
    }

    /// <summary>
    /// Rolled on the attacker. The AlwaysCritical switch applies only to players and player pets.
    /// Otherwise the chance is a base plus crit rating / (rating + 1750), plus player bonuses for
    /// two-handed wielding and for one one-handed item without a shield. Additive ability stats
    /// come on top, with the auto-attack one counted only for auto-attacks.
    /// </summary>
    private bool CheckCritical(ControllableCharacterBase Receiver, Element AttackElement, DamageHealFlags _DamageHealFlags)
    {
        if ((_DamageHealFlags & DamageHealFlags.CannotCrit) != 0)
        {
            return false;
        }
        if (IsPlayer() || IsPlayerPet())
        {
            if (CombatManager.AlwaysCritical)
            {
                return true;
            }
        }
        StatsArray Attacker = m_StatsComponent.m_CurrentStats;
        float Crit = Attacker.Value(StatsComponent.Stat.Crit_Rating);
        float CriticalChance = 5.0f.Percent() + (Crit / (Crit + 1750f));

        if (IsPlayer())
        {
            if (GameCoreClient.PlayerInventoryClient.IsWielding(ConditionalData.WieldType.TwoHanded, false) != -1)
            {
                CriticalChance += 5.0f.Percent();
            }
            if ((CharacterAttachmentHandler().NumShieldsEquipped() == 0) &&
                (CharacterAttachmentHandler().Num1HEquipped() == 1))
            {
                CriticalChance += 10.0f.Percent();
            }
        }
        if ((_DamageHealFlags & DamageHealFlags.AutoAttack) != 0)
        {
            CriticalChance += m_StatsComponent.m_CurrentAdditiveAbilityStats.Value(StatsComponent.Stat.CriticalChanceFromAutoAttacks);
        }
        CriticalChance += m_StatsComponent.m_CurrentAdditiveAbilityStats.Value(StatsComponent.Stat.CriticalChance);

        return (RandomNumber.FloatValue(RandomNumber.Section.Generic) < CriticalChance);
    }
    /// <summary>
    /// Only directed hits that do not bypass block, landing on a non-stunned defender, can be
    /// blocked. The block chance depends only on shields: a base plus a bonus per shield. A block
    /// with positive rating subtracts rating^(1 + 0.9 × level / 50). At level 50 that is
    /// rating^1.9, so 10 rating removes about 79 damage; at level 0 it removes exactly the rating.
    /// </summary>
    private bool CheckBlock(ControllableCharacterBase Attacker, ref float Damage, DamageHealFlags _DamageHealFlags)
    {
        if ((_DamageHealFlags & DamageHealFlags.Directed) == 0 || ((_DamageHealFlags & DamageHealFlags.BypassBlock) != 0) || m_StatsComponent.IsStunned())
        {
            return false;
        }
        StatsArray Attacker2 = m_StatsComponent.m_CurrentStats;
        float Block = Attacker2.Value(StatsComponent.Stat.Block_Rating);
        float BlockChance = 35.0f.Percent() + (CharacterAttachmentHandler().NumShieldsEquipped() * 15.0f.Percent());

        if (RandomNumber.FloatValue(RandomNumber.Section.Generic) < BlockChance)
        {
            if (Block > 0f)
            {
                Damage = Damage - Mathf.Pow(Block, 1f + 0.9f * CharacterLevel() / 50f);
                SecondPhaseAbilityEffectHandler().AddEntry(Attacker, ModuleEffect.TriggerType.OnBlock);
                Attacker.SecondPhaseAbilityEffectHandler().AddEntry(this, ModuleEffect.TriggerType.OnBlocked);
            }

            // A player's successful block adds 2 shield charge to both weapon-special buttons,
            // even when zero block rating left the damage unchanged.
            if (IsPlayer())
            {
                GameEventManager.OnWeaponSpecialUpdated.Invoke(AbilityButton.ButtonType.LeftSpecial, WeaponSpecial.UpdateType.IncreaseShieldCharge, 2f, 0);
                GameEventManager.OnWeaponSpecialUpdated.Invoke(AbilityButton.ButtonType.RightSpecial, WeaponSpecial.UpdateType.IncreaseShieldCharge, 2f, 0);
            }
            return true;
        }
        return false;
    }
    /// <summary>
    /// The element matchup applies only when both the attack and this character have an element and
    /// the hit is scalar. While a player exists, the bonus is scaled by the player's level over 10,
    /// capped at 1. At level 5 only half of the matchup modifier applies; from level 10 on, all of
    /// it does.
    /// </summary>
    private float ApplyElementModifier(float Damage, Element AttackElement, DamageHealFlags _DamageHealFlags)
    {
        if (AttackElement == Element.None || (BaseElement() == Element.None) || ((_DamageHealFlags & DamageHealFlags.DoesScalarDamage) == 0))
        {
            return Damage;
        }

        float Multiplier = 1f;
        if (PlayerBase.Player != null)
        {
             Multiplier += CombatData.ElementMod(AttackElement, BaseElement()).Percent() * Mathf.Min(1f, PlayerBase.Player.CharacterLevel() / 10f);
        }
        else
        {
             Multiplier += CombatData.ElementMod(AttackElement, BaseElement()).Percent();
        }

        return Damage * Multiplier;
    }
    /// <summary>
    /// A higher-level attacker adds the table's damageDealtIncrease, a lower-level one has damage
    /// cut by damageReceivedReduction, and equal levels change nothing. The table is looked up with
    /// the signed level difference.
    /// </summary>
    public float ApplyLevelDifferenceMultipliers(float Damage, ControllableCharacterBase Attacker, DamageHealFlags _DamageHealFlags)
    {
        if ((_DamageHealFlags & DamageHealFlags.DoesScalarDamage) == 0)
        {
            return Damage;
        }
        int LevelDifference = Attacker.CharacterLevel() - CharacterLevel();
        NPCLevelDifferenceScalar Scalar = CombatData.NPCLevelDifferenceScalar(LevelDifference);
        if (LevelDifference > 0)
        {
            Damage *= 1f + Scalar.damageDealtIncrease.Percent();
        }
        else if (LevelDifference < 0)
        {
            Damage *= 1f - Scalar.damageReceivedReduction.Percent();
        }
        return Damage;
    }
    /// <summary>
    /// Heals the attacker from damage it dealt, with diminishing returns: log10(damage × 0.00006 +
    /// 1) × 13500, times the scaled Life_Steal stat. For 1000 damage the log term gives about 342
    /// times the scaled stat, while 2000 gives about 664, less than double. Heals above 1 show a
    /// mark.
    /// </summary>
    public void CheckLifeSteal(float Damage, DamageHealFlags _DamageHealFlags)
    {
        if ((_DamageHealFlags & DamageHealFlags.BypassLifeSteal) != 0)
        {
            return;
        }
        StatsArray CurrentStats = m_StatsComponent.m_CurrentStats;
        float LifeSteal = CurrentStats.Value(StatsComponent.Stat.Life_Steal);
        LifeSteal *= 0.036f.Percent();
        float HealAmount = Mathf.Log10(Damage * 0.00006f + 1f) * 13500.0f * LifeSteal;
        if (HealAmount > 0f)
        {
            m_StatsComponent.ModifyHealth(HealAmount);
            if (HealAmount > 1f)
            {
                CreateHealHitMark(HealAmount);
            }
        }
    }
    /// <summary>
    /// Randomly soaks part of scalar damage. Chance comes from RandomNumber.Range(1, 10), and a
    /// result of 10 or the CancelDamageSoak switch skips soaking. Otherwise the soaked fraction
    /// lies between half of DamageSoakValue and a ceiling that falls as Chance grows. With 0.4,
    /// Chance 1 soaks 0.2 to 0.4 and Chance 2 soaks 0.2 to 0.3.
    /// </summary>
    public float ApplyDamageSoak(float Damage, ControllableCharacterBase Attacker, DamageHealFlags _DamageHealFlags)
    {
        if ((_DamageHealFlags & DamageHealFlags.DoesScalarDamage) == 0)
        {
            return Damage;
        }
        float ValueToUse = DamageSoakValue();
        int Chance = RandomNumber.Range(1, 10);
        if (Chance == 10 || CombatManager.CancelDamageSoak == true)
        {
            return Damage;
        }
        float LowValue = ValueToUse * 0.5f;
        float HighValue = ValueToUse * (0.5f + (0.5f / Chance));
        float chosenValue = RandomNumber.Range(LowValue, HighValue);
        Damage = Damage * (1.0f - chosenValue);
        return Damage;
    }
    /// <summary>
    /// Multiplies in the attacker's done-modifiers and this character's received-modifiers, with
    /// increases and decreases gated by separate flags. The trailing false on the decrease calls is
    /// passed through to the stats component.
    /// </summary>
    public float ApplyDamageBuffsAndDebuffs(ControllableCharacterBase Attacker, float Damage, DamageHealFlags _DamageHealFlags, Element AttackElement)
    {
        if ((_DamageHealFlags & DamageHealFlags.ApplyIncreaseEffects) != 0)
        {
            Damage *= Attacker.GetStatsComponent().GetMultiplicativeStatModification(StatsComponent.Stat.IncreasedDamageDone, -1, _DamageHealFlags, AttackElement, this);
            Damage *= GetStatsComponent().GetMultiplicativeStatModification(StatsComponent.Stat.IncreasedDamageReceived, -1, _DamageHealFlags, AttackElement, Attacker);
        }
        if ((_DamageHealFlags & DamageHealFlags.ApplyDecreaseEffects) != 0)
        {
            Damage *= Attacker.GetStatsComponent().GetMultiplicativeStatModification(StatsComponent.Stat.ReducedDamageDone, -1, _DamageHealFlags, AttackElement, this, false);
            Damage *= GetStatsComponent().GetMultiplicativeStatModification(StatsComponent.Stat.ReducedDamageReceived, -1, _DamageHealFlags, AttackElement, Attacker, false);
        }
        return Damage;
    }
    /// <summary>
    /// Called on the attacker after an auto-attack with a weapon index. Pets that are not NPC pets
    /// use the first non-zero of their buff, debuff and summon chance stats; everyone else asks the
    /// auto-attack handler for that weapon's stat. The chance is rating / (rating + 1500) for
    /// summons and 1100 otherwise. It is then split so that AttackRate rolls together give that
    /// chance: 1100 rating gives 0.5, and with AttackRate 2 each roll is 1 − 0.5^(1/2) ≈ 0.293.
    /// </summary>
    public void CheckForWeaponProcs(int WeaponIndex)
    {
        StatsArray CurrentStats = m_StatsComponent.m_CurrentStats;
        StatsComponent.Stat StatToUse = StatsComponent.Stat.None;
        if (!IsNPCPet() && IsPet())
        {
            if (CurrentStats.Value(StatsComponent.Stat.Chance_To_Buff1) != 0f)
            {
                StatToUse = StatsComponent.Stat.Chance_To_Buff1;
            }
            else if (CurrentStats.Value(StatsComponent.Stat.Chance_To_Debuff1) != 0f)
            {
                StatToUse = StatsComponent.Stat.Chance_To_Debuff1;
            }
            else if (CurrentStats.Value(StatsComponent.Stat.Chance_To_Summon1) != 0f)
            {
                StatToUse = StatsComponent.Stat.Chance_To_Summon1;
            }
        }
        else
        {
            StatToUse = CombatHandler().AutoAttackHandler().ChanceToStat(WeaponIndex);
        }
        if (StatToUse == StatsComponent.Stat.None)
        {
            return;
        }
        float HALForm = (StatToUse == StatsComponent.Stat.Chance_To_Summon1 || StatToUse == StatsComponent.Stat.Chance_To_Summon2) ? 1500f : 1100f;
        float StatValue = CurrentStats.Value(StatToUse);
        float BaseProc = StatValue / (StatValue + HALForm);
        BaseProc = 1f - Mathf.Pow(1f - BaseProc, 1f / CombatHandler().AutoAttackHandler().AttackRate(WeaponIndex));
        if (RandomNumber.FloatValue(RandomNumber.Section.Generic) < BaseProc)
        {
            m_AbilityEffectHandler.AddModuleExternal(null, this, transform.position, transform.rotation, CurrentStats.ModuleID(StatToUse));
        }
    }
    /// <summary>
    /// Charges the player's weapon specials from a hit. Manual attacks add 0.5 to both buttons,
    /// directed abilities add the ability's cast time to both, and non-directed abilities add
    /// nothing. Auto-attacks add 1 / base attack rate to the button whose ButtonType value equals
    /// the weapon index.
    /// </summary>
    public void HandleWeaponSpecialChargeForWeapons(DamageHealFlags _DamageHealFlags, int WeaponIndex, int AbilityID)
    {
        if ((_DamageHealFlags & DamageHealFlags.ManualAttack) != 0)
        {
            GameEventManager.OnWeaponSpecialUpdated.Invoke(AbilityButton.ButtonType.LeftSpecial, WeaponSpecial.UpdateType.IncreaseCharge, 0.5f, 0);
            GameEventManager.OnWeaponSpecialUpdated.Invoke(AbilityButton.ButtonType.RightSpecial, WeaponSpecial.UpdateType.IncreaseCharge, 0.5f, 0);
        }
        else if ((_DamageHealFlags & DamageHealFlags.Ability) != 0)
        {
            if ((_DamageHealFlags & DamageHealFlags.Directed) == 0)
            {
                return;
            }
            Ability BaseAbility = GameCoreClient.AbilityManager.GetAbility(AbilityID);
            float Cast = BaseAbility.m_CastTime;
            GameEventManager.OnWeaponSpecialUpdated.Invoke(AbilityButton.ButtonType.LeftSpecial, WeaponSpecial.UpdateType.IncreaseCharge, Cast, 0);
            GameEventManager.OnWeaponSpecialUpdated.Invoke(AbilityButton.ButtonType.RightSpecial, WeaponSpecial.UpdateType.IncreaseCharge, Cast, 0);
        }
        else if ((_DamageHealFlags & DamageHealFlags.AutoAttack) != 0)
        {
            float Attack = 1f / CombatHandler().AutoAttackHandler().BaseAttackRate(WeaponIndex);
            GameEventManager.OnWeaponSpecialUpdated.Invoke((AbilityButton.ButtonType)WeaponIndex, WeaponSpecial.UpdateType.IncreaseCharge, Attack, 0);
        }
    }
    /// <summary>
    /// Chance for a player's hit to drop a combat pickup at the receiver's capsule top: 0.1 over a
    /// divisor, halved when dual wielding. Manual attacks give 0.05, directed abilities 0.1 × (cast
    /// time + recast delay), and auto-attacks 0.1 × attack delay. Example: attack delay 1.5 gives
    /// 0.15, or 0.075 dual wielding. Non-directed abilities and hits without these flags never drop
    /// one.
    /// </summary>
    public void HandleCombatPickupChance(ControllableCharacterBase Receiver, DamageHealFlags _DamageHealFlags, int WeaponIndex, int AbilityID)
    {
        float PickupChance = 0.1f;
        float Divisor = 1f;
        if ((_DamageHealFlags & DamageHealFlags.ManualAttack) != 0)
        {
            Divisor = 2f;
        }
        else if ((_DamageHealFlags & DamageHealFlags.Ability) != 0)
        {
            if ((_DamageHealFlags & DamageHealFlags.Directed) == 0)
            {
                return;
            }
            Ability BaseAbility = GameCoreClient.AbilityManager.GetAbility(AbilityID);
            if (BaseAbility != null)
            {
                Divisor = 1f / (CombatHandler().CalcCastTime(BaseAbility) + BaseAbility.m_AttackRecastDelay);
            }
        }
        else if ((_DamageHealFlags & DamageHealFlags.AutoAttack) != 0)
        {
            Divisor = 1f / CombatHandler().AutoAttackHandler().AttackDelay(WeaponIndex);
        }
        else
        {
            return;
        }

        PickupChance /= Divisor;
        if (CombatHandler().IsDualWielding())
        {
            PickupChance *= 0.5f;
        }

        if (RandomNumber.FloatValue(RandomNumber.Section.Generic) < PickupChance)
        {
            GameCoreClient.CombatManager.CreateCombatPickup(Receiver.transform.position + Receiver.CharacterController().CapsuleTop());
        }
    }
    /// <summary>
    /// Entry point for damaging this character. It returns the health removed, or 0 when the hit
    /// misses, is dodged, fully blocked, immune, or the target is already dead. Order matters: the
    /// crit is rolled early but multiplied in last, reflect uses scaled damage before armour, block
    /// is tested after mitigation, and the floor of 1 comes before the crit multiplier.
    /// </summary>
    public float ApplyDamage(ControllableCharacterBase Attacker, Element AttackElement, float Damage, DamageHealFlags _DamageHealFlags, int WeaponIndex, int AbilityID)
    {
        if (IsDead())
        {
            return 0f;
        }

        // Only auto-attacks can miss, and the ability effect handler decides the miss.
        if ((_DamageHealFlags & DamageHealFlags.AutoAttack) != 0 && AbilityEffectHandler().CheckMissChance(Attacker, this))
        {
            CreateHitMark(Attacker, "Missed!");
            return 0f;
        }

        // Only directed hits without BypassDodge can be dodged; CheckDodge shows its own mark.
        if ((_DamageHealFlags & DamageHealFlags.Directed) != 0 && (_DamageHealFlags & DamageHealFlags.BypassDodge) == 0 && CheckDodge(Attacker))
        {
            return 0f;
        }

		// Pickup and special-charge logic runs for a player attacker hitting someone else, before
		// block and immunity are known, so those hits still count.
		if (Attacker != this && Attacker.IsPlayer())
        {
            Attacker.HandleCombatPickupChance(this, _DamageHealFlags, WeaponIndex, AbilityID);
            Attacker.HandleWeaponSpecialChargeForWeapons(_DamageHealFlags, WeaponIndex, AbilityID);
        }

        // Weapon procs need both the auto-attack flag and a real weapon index, where -1 means
        // none.
        if ((_DamageHealFlags & DamageHealFlags.AutoAttack) != 0 && WeaponIndex != -1)
        {
            Attacker.CheckForWeaponProcs(WeaponIndex);
        }

        //Calc Crit
        bool IsCritical = Attacker.CheckCritical(this, AttackElement, _DamageHealFlags);
        // NPC attackers crit for a flat 1.25×, others for 2× their CriticalDamage modifier. The
        // multiplier is held until after mitigation.
        float CriticalValue = 1f;
        if (IsCritical)
        {
            if (Attacker.IsNPC() || Attacker.IsNPCPet())
            {
                CriticalValue = 1.25f;
            }
            else
            {
                CriticalValue = 2f * Attacker.GetStatsComponent().GetMultiplicativeStatModification(StatsComponent.Stat.CriticalDamage, -1, _DamageHealFlags, AttackElement, this);
            }
            Attacker.SecondPhaseAbilityEffectHandler().AddEntry(this, ModuleEffect.TriggerType.OnCriticalHit, 0f, Element.None, -1, _DamageHealFlags, AbilityID);
            SecondPhaseAbilityEffectHandler().AddEntry(Attacker, ModuleEffect.TriggerType.OnCriticalHitReceived, 0f, Element.None, -1, _DamageHealFlags, AbilityID);
        }
        //Calc Resistance
        Damage = ApplyElementModifier(Damage, AttackElement, _DamageHealFlags);
        //Calc Level Differences
        Damage = ApplyLevelDifferenceMultipliers(Damage, Attacker, _DamageHealFlags);
        //Calc Attack
        Damage = Attacker.ApplyDamageIncreases(Damage, AttackElement, _DamageHealFlags);

        // Self-inflicted damage is never reflected. Reflected damage is half the scaled
        // pre-mitigation damage times the crit multiplier, so 100 damage with a 2× crit sends 100
        // back.
        if (Attacker != this)
        {
            //check reflect
            if (CheckReflect(_DamageHealFlags))
            {
                Attacker.ApplyReflectDamage(this, (Damage * CriticalValue * 0.5f));
            }
        }

        //Calc Armour/Defences
        Damage = ApplyDamageReductions(Attacker, Damage, AttackElement, _DamageHealFlags);

        //Calc Block
        if (CheckBlock(Attacker, ref Damage, _DamageHealFlags) && Damage < 1)
        {
            // A block only ends the hit when it brought the damage below 1; otherwise the reduced
            // damage carries on.
            CreateHitMark(Attacker, "Blocked!");
            return 0f;
        }

        //Calc Direct Increases/Decreases
        Damage = ApplyDamageBuffsAndDebuffs(Attacker, Damage, _DamageHealFlags, AttackElement);

        // Apply Damage soak
        Damage = ApplyDamageSoak(Damage, Attacker, _DamageHealFlags);

        // Only an exact 0 counts as immune; any other value is raised to at least 1 below.
        if (Damage == 0f)
        {
            CreateHitMark(Attacker, "Immune!");
            return 0f;
        }

        if ((_DamageHealFlags & DamageHealFlags.AutoAttack) != 0)
        {
            //Damage Sound Effect
            if (IsPlayer())
            {
                // Impact sounds play only for auto-attacks, chosen by whether the victim is the
                // player.
                GameCoreClient.AudioManager.PlaySFX("Player Melee Impact", transform, false);
            }
            else
            {
                GameCoreClient.AudioManager.PlaySFX("NPC Melee Impact", transform, false);
            }
        }

        //Final mod
        Damage = Mathf.Max(Damage, 1f);
        // Example: 0.4 damage is raised to 1, then a 2× crit makes it 2.
        Damage = Damage * CriticalValue;
        // Life steal and the AoE damage stat both see the full post-crit damage, before any shield
        // absorbs part of it.
        Attacker.CheckLifeSteal(Damage, _DamageHealFlags);

		if (Attacker.IsPlayer() && !((_DamageHealFlags & DamageHealFlags.BypassAoEDamageStat) != 0))
		{
			Attacker.HandleAoEDamageStat(Damage);
		}

        // The hit mark also shows the damage before shield absorption.
        CreateHitMark(Attacker, Damage, IsCritical);

        if (!IsDead())
        {
            // Shields absorb first. The OneHitKills switch then makes NPC victims take more than
            // their max health. NoKill is passed on to ModifyHealth, and death is read back from
            // the stats component afterwards.
            Damage = m_StatsComponent.MitigateDamageUsingShields(Damage);
            if (IsNPC() || IsNPCPet())
            {
                if (CombatManager.OneHitKills)
                {
                    Damage = m_StatsComponent.MaxHealth() + 1f;
                }
            }

            m_StatsComponent.ModifyHealth(-Damage, ((_DamageHealFlags & DamageHealFlags.NoKill) != 0));

            if (IsDead())
            {
                HandleKillingBlowReceived(Attacker, Damage, AttackElement, WeaponIndex);
            }
            else
            {            //Play Hit Anim
                m_HitReactHandler.SetHitReact();
            }
        }
        return Damage;
    }

    /// <summary>
    /// Reflected damage skips every modifier and mitigation step: it is shown and removed exactly
    /// as given. It can still kill, which runs killing-blow handling with no element and weapon
    /// index -1.
    /// </summary>
    public void ApplyReflectDamage(ControllableCharacterBase Attacker, float Damage)
    {
        if (IsDead())
        {
            return;
        }

        CreateHitMark(Attacker, Damage, false);
        m_StatsComponent.ModifyHealth(-Damage, false);

        if (IsDead())
        {
            HandleKillingBlowReceived(Attacker, Damage, Element.None, -1);
        }
        else
        {            //Play Hit Anim
            m_HitReactHandler.SetHitReact();
        }
    }
    /// <summary>
    /// Scaling follows the same increase and decrease flag pattern as damage, but only for scalar
    /// heals. The pet Leadership bonus applies to any heal from a pet, scalar or not. Returns the
    /// scaled amount passed to ModifyHealth.
    /// </summary>
    public float ApplyHeal(ControllableCharacterBase Healer, float Amount, DamageHealFlags _DamageHealFlags, Element HealingElement)
    {
        if ((_DamageHealFlags & DamageHealFlags.DoesScalarDamage) != 0)
        {
            if ((_DamageHealFlags & DamageHealFlags.ApplyIncreaseEffects) != 0)
            {
                Amount *= Healer.GetStatsComponent().GetMultiplicativeStatModification(StatsComponent.Stat.IncreasedHealingDone, -1, _DamageHealFlags, HealingElement, this);
                Amount *= GetStatsComponent().GetMultiplicativeStatModification(StatsComponent.Stat.IncreasedHealingReceived, -1, _DamageHealFlags, HealingElement, Healer);
            }
            if ((_DamageHealFlags & DamageHealFlags.ApplyDecreaseEffects) != 0)
            {
                Amount *= Healer.GetStatsComponent().GetMultiplicativeStatModification(StatsComponent.Stat.ReducedHealingDone, -1, _DamageHealFlags, HealingElement, this, false);
                Amount *= GetStatsComponent().GetMultiplicativeStatModification(StatsComponent.Stat.ReducedHealingReceived, -1, _DamageHealFlags, HealingElement, Healer, false);
            }
        }

        if (Healer.IsPet())
        {
            PetControl Pet = Healer as PetControl;
            float PetLeadership = Pet.Owner().GetStatsComponent().m_CurrentStats.Value(StatsComponent.Stat.Leadership);
            Amount *= 1.0f + (PetLeadership * 0.2f.Percent());
        }

        m_StatsComponent.ModifyHealth(Amount);
        CreateHealHitMark(Amount);
        return Amount;
    }

    void CreateHealHitMark(float HealAmount)
    {
        if (IsInvisible())
        {
            return;
        }

        // Only players and player pets skip the extra half unit of height added above the capsule
        // top.
        Vector3 AddHeight = ((IsPlayer() || IsPlayerPet()) ? Vector3.zero : Vector3.up * 0.5f);
        UIHitMarkManager.CreateHitMark(transform.position + CharacterController().CapsuleTop() + AddHeight, Vector3.up, UIHitMarkManager.HitmarkType.Heal, 1f, (int)HealAmount);
    }
    /// <summary>
    /// Text-only mark, used for Missed!, Dodged!, Blocked! and Immune!. The direction is the
    /// normalised horizontal line from attacker to victim with Y set to 1, so the mark also rises.
    /// The mark type depends only on whether the victim is an NPC or NPC pet.
    /// </summary>
    public void CreateHitMark(ControllableCharacterBase Attacker, string _Text = null)
    {
        if (IsInvisible())
        {
            return;
        }

        Vector3 FaceDirection = (transform.position - Attacker.transform.position).WithY(0f).normalized.WithY(1f);
        Vector3 AddHeight = ((IsPlayer() || IsPlayerPet()) ? Vector3.zero : Vector3.up * 0.5f);

        UIHitMarkManager.HitmarkType AToUse = ((IsNPC() || IsNPCPet()) ? UIHitMarkManager.HitmarkType.EnemyNormal : UIHitMarkManager.HitmarkType.PlayerNormal);
        UIHitMarkManager.CreateHitMark(transform.position + CharacterController().CapsuleTop() + AddHeight, FaceDirection, AToUse, 1f, 0, _Text);
    }

    /// <summary>
    /// Number mark. The critical flag and the victim's side choose among four mark types, and the
    /// damage is truncated to an int.
    /// </summary>
    public void CreateHitMark(ControllableCharacterBase Attacker, float Damage, bool IsCritical)
    {
        if (IsInvisible())
        {
            return;
        }

        Vector3 FaceDirection = (transform.position - Attacker.transform.position).WithY(0f).normalized.WithY(1f);
        Vector3 AddHeight = ((IsPlayer() || IsPlayerPet()) ? Vector3.zero : Vector3.up * 0.5f);

        UIHitMarkManager.HitmarkType AToUse = IsCritical ? UIHitMarkManager.HitmarkType.PlayerCritical : UIHitMarkManager.HitmarkType.PlayerNormal;
        if (IsNPC() || IsNPCPet())
            AToUse = IsCritical ? UIHitMarkManager.HitmarkType.EnemyCritical : UIHitMarkManager.HitmarkType.EnemyNormal;
        UIHitMarkManager.CreateHitMark(transform.position + CharacterController().CapsuleTop() + AddHeight, FaceDirection, AToUse, 1f, (int)Damage);
    }


    /// <summary>
    /// Plays an attack or ability state. Layer 0 plays it unless the state is flagged not for full
    /// body, or UpperBodyOnly is set without an active jetpack. Layer 1 plays it when it has an
    /// upper-body clip. Playback speed is fitted to AttackDuration on layer 0 if the state played
    /// there, else on layer 1, and only when the state names a speed parameter.
    /// </summary>
    public virtual void SetAttackAnim(string AnimState, float AttackDuration = -1f, float AnimPercentageBeforeModification = -1, bool UpperBodyOnly = false)
    {
        AnimationInfoEntry AnimInfo = m_CharacterAnimationController.GetAnimationInfo(AnimState);
        if (AnimInfo != null)
        {
            bool PlayedAnim = false;
            if (AnimInfo.DoNotPlayOnFullBody() == false)
            {
                if (UpperBodyOnly == false || IsJetpackActive())
                {
                    PlayedAnim = true;
                    m_CharacterAnimationController.SetAnimation(AnimState, 0);

                    if (AttackDuration > 0f && !AnimInfo.m_PlaybackSpeedParameter.IsNullOrEmpty())
                    {
                        m_CharacterAnimationController.SetAnimationPlaybackSpeed(AnimState, 0, AttackDuration, AnimPercentageBeforeModification);
                    }
                }
            }
            if (AnimInfo.HasUpperBodyAnimation() == true)
            {
                m_CharacterAnimationController.SetAnimation(AnimState, 1);

                if (PlayedAnim == false)
                {
                    if (AttackDuration > 0f && !AnimInfo.m_PlaybackSpeedParameter.IsNullOrEmpty())
                    {
                        m_CharacterAnimationController.SetAnimationPlaybackSpeed(AnimState, 1, AttackDuration, AnimPercentageBeforeModification);
                    }
                }
            }
        }
    }

    public virtual void CancelAutoNavigation()
    {
        // OnDeath calls this first, before any other death cleanup.
        AutoNavigator().Cancel();
    }

    /// <summary>
    /// Death cleanup: it cancels auto-navigation, clears the stun and silence counters, cancels
    /// casting, leaves combat and stops any push or pull. It also records height and vertical
    /// scale. HandleKillingBlowReceived calls it after both death events fire.
    /// </summary>
    public virtual void OnDeath()
    {
        CancelAutoNavigation();
        m_StatsComponent.ClearStunAndSilenceCounters();
        CombatHandler().CancelAbilityCasting();
        if (CombatHandler().IsInCombat() == true)
        {
            CombatHandler().LeaveCombat();
        }

        m_CharacterController.m_PushPullInfo.m_IsActive = false;
        m_DeathYPos = transform.position.y;
        m_DeathYScale = transform.localScale.y;
        m_DeathRenderCleared = false;

        if (IsPlayer())
        {
            UIGameLog.AddMessage("You Died.");
        }
    }
    /// <summary>
    /// Sets idle only when the layer is not already idling, so repeated calls do not restart the
    /// clip. On layer 0, every call restarts the idle-extra wait with a new 5 to 12 second
    /// duration.
    /// </summary>
    public void SetIdleAnim(int Layer, float BlendTime = -1f, float DestinationTime = 0f)
    {
        if (m_CharacterAnimationController.IsIdlingOnLayer(Layer) == false)
        {
            m_CharacterAnimationController.SetAnimation("Idle", Layer, BlendTime, DestinationTime);
        }
        if (Layer == 0)
        {
            m_IdleExtraTimer.Start(RandomNumber.Range(5f, 12f));
        }
    }
    /// <summary>
    /// Same as SetIdleAnim, but it always sets the idle state, even when the layer is already
    /// idling.
    /// </summary>
    public void ForceIdleAnim(int Layer, float BlendTime = -1f, float DestinationTime = 0f)
    {
        m_CharacterAnimationController.SetAnimation("Idle", Layer, BlendTime, DestinationTime);
        if (Layer == 0)
        {
            m_IdleExtraTimer.Start(RandomNumber.Range(5f, 12f));
        }
    }
    protected void SetIdleExtraAnim(int Layer, float BlendTime = -1f, float DestinationTime = 0f)
    {
        // Picks one of the two extra idle clips with even odds.
        if (RandomNumber.FloatValue(RandomNumber.Section.Generic) > 0.5f)
        {
            m_CharacterAnimationController.SetAnimation("IdleExtra01", Layer);
        }
        else
        {
            m_CharacterAnimationController.SetAnimation("IdleExtra02", Layer);
        }
    }
    public virtual void HandleSpawn(int Layer)
    {
        // Once the spawn clip is 95% through, both layers go idle. Layer 0 blends over 0.5 into a
        // random normalised time from 0 to 1, and layer 1 switches with no blend.
        if (m_CharacterAnimationController.NormalisedAnimTimeOnLayer(Layer) > 0.95f)
        {
            SetIdleAnim(0, 0.5f, RandomNumber.Range(0f, 1f));
            SetIdleAnim(1, 0f);
        }
    }
    /// <summary>
    /// Ends an idle extra. Any movement switches to walk/run at once. Otherwise the clip plays to
    /// 95% and idle is forced, which also restarts the idle-extra wait on layer 0.
    /// </summary>
    public virtual void HandleIdleExtra(int Layer)
    {
        if (m_CurrentSpeedLerp > 0f)
        {
            m_CharacterAnimationController.SetAnimation("WalkRun", Layer);
        }
        else if (m_CharacterAnimationController.NormalisedAnimTimeOnLayer(Layer) > 0.95f)
        {
            ForceIdleAnim(Layer);
        }
    }
    /// <summary>
    /// Idle callback: any movement switches to walk/run. Once the wait has finished, extras are
    /// allowed and no jetpack is active, the timer is disabled so it fires once, and an extra clip
    /// plays. The timer restarts when idle is next set.
    /// </summary>
    public virtual void HandleIdle(int Layer)
    {
        if (m_CurrentSpeedLerp > 0f)
        {
            m_CharacterAnimationController.SetAnimation("WalkRun", Layer);
        }
        else if (m_IdleExtraTimer.IsFinished() && HasIdleExtras() && !IsJetpackActive())
        {
            m_IdleExtraTimer.Disable();
            SetIdleExtraAnim(Layer);
        }
    }
    /// <summary>
    /// Returns to idle once fully stopped and zeroes the locomotion animation speed.
    /// </summary>
    public virtual void HandleWalkRun(int Layer)
    {
        if (m_CurrentSpeedLerp <= 0f)
        {
            SetIdleAnim(Layer);
            m_LocomotionAnimSpeed = 0f;
        }
    }
    /// <summary>
    /// Shared exit rule for one-shot actions. With an active jetpack, the clip always plays to 99%
    /// before layer 0 goes to walk/run or idle. Without one, moving cuts the clip short, sending
    /// layer 0 to walk/run and layer 1 to idle. When standing, the clip finishes to 99% and goes
    /// idle.
    /// </summary>
    public virtual void HandleDefaultUpperBodyLowerBodyAnim(int Layer)
    {
        if (IsJetpackActive())
        {
            if (m_CharacterAnimationController.NormalisedAnimTimeOnLayer(Layer) > 0.99f)
            {
                if (Layer == 0 && m_CurrentSpeedLerp > 0f)
                {
                    m_CharacterAnimationController.SetAnimation("WalkRun", Layer);
                }
                else
                {
                    SetIdleAnim(Layer);
                }
            }
        }
        else if (m_CurrentSpeedLerp > 0f)
        {
            if (Layer == 0)
            {
                m_CharacterAnimationController.SetAnimation("WalkRun", Layer);
            }
            else
            {
                SetIdleAnim(Layer);
            }
        }
        else if (m_CharacterAnimationController.NormalisedAnimTimeOnLayer(Layer) > 0.99f)
        {
            SetIdleAnim(Layer);
        }
    }
    /// <summary>
    /// Like HandleDefaultUpperBodyLowerBodyAnim, except that moving without a jetpack interrupts
    /// only layer 0. The upper-body attack keeps playing until 99%.
    /// </summary>
    public virtual void HandleDefaultAttackAnim(int Layer)
    {
        if (IsJetpackActive())
        {
            if (m_CharacterAnimationController.NormalisedAnimTimeOnLayer(Layer) > 0.99f)
            {
                if (Layer == 0 && m_CurrentSpeedLerp > 0f)
                {
                    m_CharacterAnimationController.SetAnimation("WalkRun", Layer);
                }
                else
                {
                    SetIdleAnim(Layer);
                }
            }
        }
        else if (m_CurrentSpeedLerp > 0f && Layer == 0)
        {
            m_CharacterAnimationController.SetAnimation("WalkRun", Layer);
        }
        else if (m_CharacterAnimationController.NormalisedAnimTimeOnLayer(Layer) > 0.99f)
        {
            SetIdleAnim(Layer);
        }
    }
    /// <summary>
    /// Handles the end of a push/pull clip once the controller no longer reports a push or pull.
    /// While stunned it calls ModifyStunCount(0) instead of setting layer 0 to idle.
    /// </summary>
    public void HandlePushPull(int Layer)
    {
        if (!CharacterController().IsPushedPulled(false))
        {
            if (m_StatsComponent.IsStunned())
            {
                m_StatsComponent.ModifyStunCount(0);
            }
            else
            {
                SetIdleAnim(0);
            }
        }
    }

    /// <summary>
    /// Plays the ability state the combat handler returns next, or idle when it returns null or
    /// empty.
    /// </summary>
    public void PlayNextAbilityAnim(int Layer)
    {
        string AnimStateToPlay = CombatHandler().NextAbilityAnim();

        if (string.IsNullOrEmpty(AnimStateToPlay))
        {
            SetIdleAnim(Layer);
        }
        else
        {
            m_CharacterAnimationController.SetAnimation(AnimStateToPlay, Layer);
        }
    }

    /// <summary>
    /// Ability wind-up: at 99% it moves on to the next ability state. While moving, layer 0
    /// switches to walk/run, and layer 1 also drops to idle unless the ability can be cast while
    /// moving.
    /// </summary>
    public virtual void HandleAbilityEnter(int Layer)
    {
        if (m_CharacterAnimationController.NormalisedAnimTimeOnLayer(Layer) > 0.99f)
        {
            PlayNextAbilityAnim(Layer);
        }
        else if (m_CurrentSpeedLerp > 0f)
        {
            if (!CombatHandler().CanCastWhilstMoving())
            {
                if (Layer == 0)
                {
                    m_CharacterAnimationController.SetAnimation("WalkRun", Layer);
                }
                else
                {
                    SetIdleAnim(Layer);
                }
            }
            else if (Layer == 0)
            {
                m_CharacterAnimationController.SetAnimation("WalkRun", Layer);
            }
        }
    }
    /// <summary>
    /// Ability loop: it ends as soon as casting stops rather than at a clip time, then follows the
    /// same movement rules as HandleAbilityEnter.
    /// </summary>
    public virtual void HandleAbilityLoop(int Layer)
    {
        if (!CombatHandler().IsCasting())
        {
            PlayNextAbilityAnim(Layer);
        }
        else if (m_CurrentSpeedLerp > 0f)
        {
            if (!CombatHandler().CanCastWhilstMoving())
            {
                if (Layer == 0)
                {
                    m_CharacterAnimationController.SetAnimation("WalkRun", Layer);
                }
                else
                {
                    SetIdleAnim(Layer);
                }
            }
            else if (Layer == 0)
            {
                m_CharacterAnimationController.SetAnimation("WalkRun", Layer);
            }
        }
    }
    /// <summary>
    /// Ability wind-down: layer 0 leaves for walk/run as soon as the character moves; otherwise the
    /// clip plays to 95% before idle.
    /// </summary>
    public virtual void HandleAbilityExit(int Layer)
    {
        if (Layer == 0 && m_CurrentSpeedLerp > 0f)
        {
            m_CharacterAnimationController.SetAnimation("WalkRun", Layer);
        }
        else if (m_CharacterAnimationController.NormalisedAnimTimeOnLayer(Layer) > 0.95f)
        {
            SetIdleAnim(Layer);
        }
    }
    /// <summary>
    /// Once the death clip is 99% through, this starts a 5 second timer on the first such frame and
    /// returns the object to the pool when the timer finishes. The running check stops later frames
    /// from restarting the timer.
    /// </summary>
    public virtual void HandleDeath(int Layer)
    {
        if (m_CharacterAnimationController.NormalisedAnimTimeOnLayer(Layer) > 0.99f)
        {
			if(!m_DeathTimer.IsRunning())
			{
				m_DeathTimer.Start(5f, false);
			}

			if(m_DeathTimer.IsFinished())
			{
				m_DeathTimer.Stop();
                GameCoreClient.PoolDestroy(gameObject);
			}
        }
    }

    /// <summary>
    /// Chooses the stance. A jetpack stance is used when the back item is a jetpack and it is
    /// active. With a single weapon, the left item's stance is used if it is a weapon or shield,
    /// else the right weapon's. When dual wielding, the left item's stance is used, so the left
    /// item must be non-null. Otherwise the stance is Generic. The controller is told whether the
    /// character is stationary, then weapon data is reloaded.
    /// </summary>
    public override void SetAnimationStance(bool IsDualWielding, AttachableItem LeftHandItem, AttachableItem RightHandItem, AttachableItem BackItem)
    {
        AnimationStance AnimStance = AnimationStance.Generic;
        if (BackItem != null && BackItem.IsJetpack() && IsJetpackActive())
        {
            AnimStance = AnimationStance.Jetpack;
        }
        else if (IsDualWielding == false)
        {
            if (LeftHandItem != null && (LeftHandItem.IsWeapon() || LeftHandItem.IsShield()))
            {
                AnimStance = LeftHandItem.m_AnimationStance;
            }
            else if (RightHandItem != null && RightHandItem.IsWeapon())
            {
                AnimStance = RightHandItem.m_AnimationStance;
            }
        }
        else
        {
            AnimStance = LeftHandItem.m_AnimationStance;
        }

        m_CharacterAnimationController.SetAnimStance(AnimStance, !IsMoving());
        CombatHandler().InitialiseWeaponData();
    }

    /// <summary>
    /// Starts the weapon trail for hand 0 or 1, but only while that hand's attack clip is playing.
    /// With mirrored animations, XOR 1 swaps 0 and 1 before the trail lookup, while the playing
    /// check uses the unswapped index. The trail takes the character's order colour.
    /// </summary>
    public void ActivateWeaponTrail(int LeftRight)
    {
        if (!CharacterAnimationController().IsAttackAnimPlaying(LeftRight))
        {
            return;
        }
        if (m_AreAnimsMirrored == true)
            LeftRight = LeftRight ^ 1;
        VFXTrail Trail = CombatHandler().AutoAttackHandler().WeaponTrail(LeftRight);
        if (Trail == null)
        {
            return;
        }
        Trail.Activate(UIHelpers.GetOrderColor(Order()));
    }

    /// <summary>
    /// Mirror of ActivateWeaponTrail, with the same playing check and index swap.
    /// </summary>
    public void DeactivateWeaponTrail(int LeftRight)
    {
        if (!CharacterAnimationController().IsAttackAnimPlaying(LeftRight))
        {
            return;
        }
        if (m_AreAnimsMirrored == true)
            LeftRight = LeftRight ^ 1;
        VFXTrail Trail = CombatHandler().AutoAttackHandler().WeaponTrail(LeftRight);
        if (Trail == null)
        {
            return;
        }
        Trail.Deactivate();
    }

	/// <summary>
	/// Builds one inactive looping ripple effect, parented under each child whose name starts with
	/// Splash. The list is created before the early returns, so CheckRippleVFX always has a list to
	/// walk, which stays empty when the asset or the locators are missing.
	/// </summary>
	public void SetupWaterRippleVFX()
	{
        m_SplashPoints = new List<SplashPoint>(6);

        GameObject BaseRippleVFX = GameCoreClient.GameAssetDatabase.Load<GameObject>("Ripple VFX Looping");
        if (BaseRippleVFX == null)
        {
            return;
        }

		List<Transform> SplashLocators = new List<Transform>(8);
		GameObjectExt.AddChildTransformsStartingWithToArray(gameObject, "Splash", ref SplashLocators);

		int Length = SplashLocators.Count;
		if (Length == 0)
		{
			return;
		}

        for (int i = 0; i < Length; i++)
		{
            GameObject NewGO = GameObject.Instantiate(BaseRippleVFX);
            NewGO.SetActive(false);
            NewGO.transform.SetParent(SplashLocators[i], false);
            VFXHandler VFX = NewGO.GetComponent<VFXHandler>();
			// Each ripple instance is set to DisableObject pooling; CheckRippleVFX afterwards only
			// toggles its emission.
			VFX.SetPoolingType(VFXHandler.PoolingType.DisableObject);
            m_SplashPoints.Add(new SplashPoint(VFX, SplashLocators[i]));
        }
    }

    /// <summary>
    /// Per-frame splash handling for each point, with water height sampled from 2 units above the
    /// character against the water layer. A point on cooldown, or any point beyond 40 units from
    /// the camera, counts down and stops emitting. A submerged point moving faster than 0.1 spawns
    /// a one-shot splash at the surface and gets a 0.25 s cooldown. Below speed 0.75 the Ripple VFX
    /// asset replaces the configured splash. A slower submerged point emits the looping ripple at
    /// the surface.
    /// </summary>
    public void CheckRippleVFX()
    {
        // Compares squared distances to avoid a square root: 40 units becomes 1600.
        bool IsWithin40m = (transform.position - GameCoreClient.GameCamera.transform.position).sqrMagnitude <= (40f * 40f);

        m_WaterHeight = PhysicsUtil.GetFloorHeight(transform.position + Vector3.up * 2f, Layers.WaterMask, 5f);
        for (int i = 0, Length = m_SplashPoints.Count; i < Length; i++)
        {
            SplashPoint CurPoint = m_SplashPoints[i];
            if (CurPoint.m_SplashTimer > 0f || IsWithin40m == false)
            {
                CurPoint.m_SplashTimer = Mathf.Max(CurPoint.m_SplashTimer - Time.deltaTime, -1f);
                CurPoint.m_RippleVFX.DisableEmission();
            }
            else if (m_CurrentSpeedLerp > 0.1f)
            {
                CurPoint.m_RippleVFX.DisableEmission();

                int AssetIndex = m_CharacterConfig.m_SplashVFX;
                if (m_CurrentSpeedLerp < 0.75f)
                {
                    GameAsset Asset = GameCoreClient.GameAssetDatabase.Asset("Ripple VFX");
                    AssetIndex = Asset.id;
                }

                if (CurPoint.m_RippleVFXParent.position.y < m_WaterHeight)
                {
                    CurPoint.m_SplashTimer = 0.25f;
                    GameCoreClient.PoolInstantiate(AssetIndex, m_SplashPoints[i].m_RippleVFXParent.position.WithY(m_WaterHeight), Quaternion.identity, true, false);
                }
            }
            else if (CurPoint.m_RippleVFXParent.position.y < m_WaterHeight)
            {
                CurPoint.m_RippleVFX.transform.position = CurPoint.m_RippleVFXParent.position.WithY(m_WaterHeight);
                CurPoint.m_RippleVFX.EnableEmission();
            }
            else
            {
                CurPoint.m_RippleVFX.DisableEmission();
            }
        }
    }

    /// <summary>
    /// Braking distance as v × t + a × t² / 2. With v = 3.75, t = 0.25 and a = 4, it returns 0.9375
    /// + 0.125 = 1.0625.
    /// </summary>
    protected float CalcDistanceToStop(float CurrentSpeed, float TimeToStop, float Deceleration)
    {
        return (CurrentSpeed * TimeToStop) + (Deceleration * (TimeToStop * TimeToStop)) / 2.0f;
    }

    /// <summary>
    /// Runs the killing-blow triggers before death is confirmed. Health is set just above 0 so the
    /// triggers can run. If one brings health back to 0.5 or more, the character survives.
    /// Otherwise health is zeroed, both death events and OnDeath run, and the attacker gets an
    /// OnKillingBlowDone trigger. Nested calls made from inside the triggers return at once.
    /// </summary>
    public void HandleKillingBlowReceived(ControllableCharacterBase Attacker, float Amount, Element _Element, int WeaponIndex)
    {
        if (m_IsProcessingKillingBlowReceived)
        {
            return;
        }

        m_IsProcessingKillingBlowReceived = true;

        m_StatsComponent.m_CurrentHealth = 0.1f; //Give just above 0 health to allow killing blow processing to run effectively
        m_AbilityEffectHandler.ProcessSpecificTrigger(Attacker, ModuleEffect.TriggerType.OnKillingBlowReceived, Amount, Amount, _Element, WeaponIndex);

        if (m_StatsComponent.m_CurrentHealth < 0.5f) //No processing as at least 0.5 health was given
        {
            m_StatsComponent.m_CurrentHealth = 0f;

            GameEventManager.OnCharacterDeath.Invoke(this);
            GameEventManager.OnPostCharacterDeath.Invoke(this);
            OnDeath();

            // Attacker is dereferenced here, so a lethal blow needs a non-null attacker.
            Attacker.SecondPhaseAbilityEffectHandler().AddEntry(this, ModuleEffect.TriggerType.OnKillingBlowDone, Amount, _Element, WeaponIndex);
        }

        m_IsProcessingKillingBlowReceived = false;
    }


	/// <summary>
	/// AoE damage proc, reached only from ApplyDamage with a player attacker, which the PlayerBase
	/// cast relies on. With a positive AOE_Damage stat, a 40% roll scales the hit by the stat. If
	/// the result is at least 1, it is stored on the effect handler and the configured AoE module
	/// is spawned at the player.
	/// </summary>
	public void HandleAoEDamageStat(float Damage)
	{
		float Value = m_StatsComponent.m_CurrentStats.Value(StatsComponent.Stat.AOE_Damage);
		if (Value > 0f)
		{
			if (RandomNumber.FloatValue(RandomNumber.Section.Generic) < 0.4f)
			{
				Damage *= Value * 0.09f.Percent();
				if(Damage >= 1f)
				{
    	            m_AbilityEffectHandler.SetAoEDamageStatDamage(Damage);

    	            PlayerBase PB = ((object)this) as PlayerBase;
    	            m_AbilityEffectHandler.AddModuleExternal(null, this, transform.position, transform.rotation, PB.PlayerGenericConfig().m_AoEDamageStatModule);
				}
			}
		}
	}

    public override void OnWillRenderObject()
    {
        // Passes the render callback to the character controller, as OnRenderObject below does
        // too.
        m_CharacterController.OnWillRenderObject();
    }

    void OnRenderObject()
    {
        m_CharacterController.OnRenderObject();
    }

    /// <summary>
    /// Matters only while pushed or pulled, and only against navmesh walls or terrain. A contact
    /// normal with |y| below 0.7 marks a surface steeper than about 45.6 degrees and ends the push
    /// or pull. Floors and ceilings are ignored.
    /// </summary>
    void OnCollisionEnter(UnityEngine.Collision collision)
    {
        if (!CharacterController().IsPushedPulled(false))
        {
            return;
        }

        if (collision.gameObject.layer == Layers.NavMeshWallsBit || collision.gameObject.layer == Layers.TerrainBit)
        {
            bool DoPushPullEnd = false;
            for (int i = 0, Length = collision.contacts.Length; i < Length; i++)
            {
                if (Mathf.Abs(collision.contacts[i].normal.y) < 0.7f)
                {
                    DoPushPullEnd = true;
                    break;
                }
            }


            if (DoPushPullEnd)
            {
                // If the push or pull stops short of its distance, the on-collide module is
                // spawned at the origin on behalf of the source, unless the module id is 0. The
                // push or pull is then cancelled and the character is moved 0.35 along its facing:
                // forward for knock-back, backward for pull.
                PushPullInfo PPI = CharacterController().m_PushPullInfo;
                //On hitting a wall whilst being pushed/pulled (Smashed into a wall)
                if (!PPI.m_DistanceReached)
                {
                    if (PPI.m_OnCollideModule != 0)
                    {
                        AbilityEffectHandler().AddModuleExternal(null, PPI.m_Source, PPI.m_Origin, Quaternion.identity, PPI.m_OnCollideModule);
                    }
                }
                CharacterController().CancelPushPull();

                Quaternion YRot = Quaternion.Euler(0f, transform.rotation.eulerAngles.y, 0f);
                if (PPI.m_IsKnockBack)
                {
                    //Offset slightly so the characters go of from the wall at a proper amount
                    CharacterController().SetPositionAndRotation(transform.position + ((YRot * Vector3.forward) * 0.35f), transform.rotation);
                }
                else
                {
                    //Offset slightly so the characters go of from the wall at a proper amount
                    CharacterController().SetPositionAndRotation(transform.position - ((YRot * Vector3.forward) * 0.35f), transform.rotation);
                }

            }
        }
    }

    /***************************************/
	/***** Start Parkour Graph Methods *****/
	/***************************************/
    public void GraphPlayAnim(string AnimState)
    {
		// Plays a state on layer 0 and switches layer 1 to idle with no blend.
		CharacterAnimationController().SetAnimation(AnimState, 0);
		SetIdleAnim(1, 0f);
    }

    public void GraphAddModule(int ModuleID)
    {
        // Spawns a module at the character's position and rotation, passing null as the first
        // argument.
        AbilityEffectHandler().AddModuleExternal(null, this, transform.position, transform.rotation, ModuleID);
    }

    /// <summary>
    /// Moves the character instantly, then resets the navigation destination to half a unit ahead
    /// of the new spot so it does not walk back. It then re-initialises the camera and sets
    /// Teleported.
    /// </summary>
    public void GraphTeleport(Vector3 Position, Quaternion Rotation)
    {
        CharacterController().SetPositionAndRotation(Position, Rotation);
        CancelRunToTarget();
        GameCoreClient.GameCamera.Initialise();
        Teleported = true;
    }
    /*************************************/
    /***** End Parkour Graph Methods *****/
    /*************************************/
}
