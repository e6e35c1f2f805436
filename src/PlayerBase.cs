/*
 * The player-controlled character. It turns touch, left-stick and figure accelerometer input into
 * navigation destinations, NPC selection, camera zoom and target-mode placement, and it relays
 * game events into player state. OnEnable stores the enabled object in a static field, which backs
 * the static level property and the debug commands. Set-up runs in order: InitialisePlayer stores
 * configs and calls Initialise, which links parent components before anything reads player state,
 * while Create builds the marker objects and timers that later methods use. GetNavTargetPosition
 * handles pickups and gathering points first, then asks a jetpack, joystick or drag variant for a
 * destination, then applies it to the nav mesh or to fake-joystick steering.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using Framework; 

public class PlayerBase : ControllableCharacterBase
{
	/// <summary>
	/// OnEnable assigns this field. The static members below read it, so they need a player that
	/// has been enabled.
	/// </summary>
	static PlayerBase m_Instance;
	/// <summary>
	/// The setter lets other code replace the instance that OnEnable stored.
	/// </summary>
	public static PlayerBase Player { get {return m_Instance;} set {m_Instance = value;} }

	///<summary>Gets or sets the player's level.</summary>
	[Expose("Character")] public static int PlayerLevel
	{
		// This goes through CharacterLevel, so it returns 1 while no player state has been linked.
		get { return m_Instance.CharacterLevel(); }
		set 
		{ 
			// The level is kept within 1..50, so 0 is stored as 1 and 75 is stored as 50.
			int _ClampedLevelToSet = Mathf.Clamp(value, 1, 50);
			// The getter reads the level back from player state, not from this field, so the
			// SetLevel call below decides what the getter returns.
			m_Instance.m_CharacterLevel = _ClampedLevelToSet;
			m_Instance.GetPlayerState().SetLevel(m_Instance.m_CharacterLevel);
		}
	}

	/// <summary>
	/// Adds the Everok pet to the user profile.
	/// </summary>
	[Expose("Character")] public static void AddEverokPet()
	{
		m_Instance.GetUserProfile().DEBUG_AddPetProfile("Everok Pet");
	}

	/// <summary>
	/// Activates the Everok pet.
	/// </summary>
	[Expose("Character")] public static void ActivateEverokPet()
	{
		// Activation goes through the player state, while the matching Add method writes to the
		// user profile.
		m_Instance.GetPlayerState().DEBUG_ActivatePet("Everok Pet");
	}

	/// <summary>
	/// Adds the Oakthorn pet to the user profile.
	/// </summary>
	[Expose("Character")] public static void AddOakthornPet()
	{
		m_Instance.GetUserProfile().DEBUG_AddPetProfile("Oakthorn Pet");
	}

	/// <summary>
	/// Activates the Oakthorn pet.
	/// </summary>
	[Expose("Character")] public static void ActivateOakthornPet()
	{
		m_Instance.GetPlayerState().DEBUG_ActivatePet("Oakthorn Pet");
	}

	/// <summary>
	/// Summons the card follower Jax.
	/// </summary>
	[Expose("Character")] public static void SummonCardFollower()
	{
		m_Instance.GetPlayerState().DEBUG_SummonCardFollower("CardFollower_Jax");
	}

	/// <summary>
	/// Dismisses the current pet if one is active.
	/// </summary>
	[Expose("Character")] public static void DismissPet()
	{
		m_Instance.GetPlayerState().DismissPet();
	}

	/// <summary>
	/// InitialisePlayer sets this field. OnEnable and PositionCamera take its camera config, and
	/// RequestCycleItems checks its cycle items.
	/// </summary>
	[Framework.Separator]
	PlayerConfig m_PlayerConfig;

	/// <summary>
	/// This also supplies the AoE kill module used by HandleAoEKillStat.
	/// </summary>
	PlayerGenericConfig m_PlayerGenericConfig;

	/// <summary>
	/// Create instantiates this marker. OnTargetModeChanged shows it around the player with the
	/// ability's radius while target mode is Initiated.
	/// </summary>
	protected GameObject m_TargetModeRadiusMarker;
	protected WorldMarkerHandler m_TargetModeRadiusMarkerHandler;

	/// <summary>
	/// This marks the current navigation destination. Initialise and OnDisable hide it.
	/// </summary>
	protected GameObject m_NavTargetHighlightObject;	///< The nav target highlight object.
	protected NavTargetHandler m_NavTargetHandler;	///< The nav target handler.

	/// <summary>
	/// This is a second instance of the nav highlight prefab. Target mode uses it for placement,
	/// and HandleTargetMode colours it green or red by range.
	/// </summary>
	protected GameObject m_TargetSelectHighlightObject;	///< Target select highlight object.
	protected NavTargetHandler m_TargetSelectHandler;	///< The target selection handler.

	/// <summary>
	/// OnEnable takes this from the game camera. PositionCamera moves it 2 units above the player.
	/// </summary>
	protected GameObject m_CameraTarget;	///< The camera target.
	protected GameCameraNew m_GameCamera;	///< The game camera.

	/// <summary>
	/// This is set when a touch hits neither UI nor an NPC, so a held touch can keep moving the
	/// destination. It is cleared on release, on run-to-target and on touches over UI.
	/// </summary>
	protected bool m_IsNavTargetUndecided;	///< True if nav target position undecided.
	/// <summary>
	/// Both timers detect double taps: the first tap starts the timer, and a later tap is compared
	/// against ElapsedTime(true) &lt; 1.0.
	/// </summary>
	protected Timer m_TargetSelectTimer;	///< The target selection timer.
	protected Timer m_CameraZoomTimer;	///< The camera zoom timer.

	/// <summary>
	/// HandleTargetSelection sets this when it enters combat. It blocks drag-following until
	/// GetNavTargetPosition sees the touch released.
	/// </summary>
	protected bool m_TargetSelected;	///< True if target is selected..

	/// <summary>
	/// This is the same object as the base m_CombatHandler, cast to the player type once in the
	/// constructor.
	/// </summary>
	protected PlayerCombatHandler m_PlayerCombatHandler;	///< Handles the player combat

	/// <summary>
	/// These handlers are serialized, but Create replaces both with new instances.
	/// </summary>
	[SerializeField] [Separator] protected CharacterAnimationMirrorHandler m_CharacterAnimationMirrorHandler;	///< Handles the anim mirroring.
	[SerializeField] [Separator] protected CharacterAnimationSnapshotHandler m_CharacterAnimationSnapshotHandler;	///< Handles the anim snapshotting.

	/// <summary>
	/// SetComponentReferences fills this field from a parent component and initialises it.
	/// </summary>
	[Framework.Separator]
	PlayerInventoryClient m_CharacterInventory;	///< Character inventory component

	protected PlayerStateClient m_PlayerState;	///< Character state component
	protected UserProfileClient m_UserProfile;	///< User Profile component
	/// <summary>
	/// This is public and is also returned by GetCharacterClient.
	/// </summary>
	public CharacterClient m_CharacterClient;	///< Character client component

	public PlayerBase()
	{
		// The combat handler and the stats component are built here because Initialise and
		// OnEnable call into them.
		m_CombatHandler = new PlayerCombatHandler();
		m_PlayerCombatHandler = (PlayerCombatHandler)m_CombatHandler;
		m_StatsComponent = new StatsComponent();
	}

	/// <summary>
	/// The player general config.
	/// </summary>
	/// <returns>
	/// The general config.
	/// </returns>
	public PlayerGenericConfig PlayerGenericConfig()
	{
		return m_PlayerGenericConfig;
	}

	/// <summary>
	/// The player info config.
	/// </summary>
	/// <returns>
	/// The config.
	/// </returns>
	public PlayerConfig PlayerConfig()
	{
		return m_PlayerConfig;
	}

	/// <summary>
	/// The player combat handler.
	/// </summary>
	/// <returns>
	/// The combat handler.
	/// </returns>
	public PlayerCombatHandler PlayerCombatHandler()
	{
		return m_PlayerCombatHandler;
	}

	/// <summary>
	/// This returns false while the player is steering in any way: an undecided touch, real
	/// joystick input or fake joystick input. It returns true only when none of these applies.
	/// </summary>
	public bool ShouldCancelRunToEnterCombat()
	{
		if(m_IsNavTargetUndecided || m_IsJoystickNavigating || m_IsFakeJoystickNavigating)
		{
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Computes and returns the character's level.
	/// </summary>
	/// <returns>
	/// The level.
	/// </returns>
	public override int CharacterLevel()
	{
		// The fallback of 1 covers calls made before SetComponentReferences has found the player
		// state.
		return ( m_PlayerState != null ? m_PlayerState.PlayerLevel : 1 );
	}
	
	/// <summary>
	/// The animation mirror handler.
	/// </summary>
	/// <returns>
	/// The animation mirror handler.
	/// </returns>
	public CharacterAnimationMirrorHandler CharacterAnimationMirrorHandler()
	{
		return m_CharacterAnimationMirrorHandler;
	}
	
	/// <summary>
	/// The animation snapshot handler.
	/// </summary>
	/// <returns>
	/// The animation snapshot handler.
	/// </returns>
	public CharacterAnimationSnapshotHandler CharacterAnimationSnapshotHandler()
	{
		return m_CharacterAnimationSnapshotHandler;
	}

	/// <summary>
	/// Returns the player inventory.
	/// </summary>
	/// <returns>The player inventory</returns>
	public PlayerInventoryClient GetCharacterInventory()
	{
		return m_CharacterInventory;
	}
	
	/// <summary>
	/// Returns the player state.
	/// </summary>
	/// <returns>The player state</returns>
	public PlayerStateClient GetPlayerState()
	{
		return m_PlayerState;
	}

	/// <summary>
	/// The user profile client
	/// </summary>
	/// <returns>The profile client.</returns>
	public UserProfileClient GetUserProfile()
	{
		return m_UserProfile;
	}

	public CharacterClient GetCharacterClient()
	{
		return m_CharacterClient;
	}
	
	/// <summary>
	/// The mirror and snapshot handlers are bound to this game object. The marker and highlight
	/// prefabs from Resources are parented under the instanced-object root, so they do not follow
	/// the player's transform.
	/// </summary>
	public override void Create()
	{
		base.Create();
		m_CharacterAnimationMirrorHandler = new CharacterAnimationMirrorHandler();
		m_CharacterAnimationMirrorHandler.SetupMirrorInfo(gameObject);
		
		m_CharacterAnimationSnapshotHandler = new CharacterAnimationSnapshotHandler();
		m_CharacterAnimationSnapshotHandler.SetupSnapshotTransforms(gameObject);

		m_TargetModeRadiusMarker = Instantiate(Resources.Load("Target Mode Radius Marker")) as GameObject;
		m_TargetModeRadiusMarker.transform.SetParent(GameCoreClient.InstancedObjectRoot);

		m_TargetModeRadiusMarkerHandler = m_TargetModeRadiusMarker.GetComponent<WorldMarkerHandler>();
		m_TargetModeRadiusMarkerHandler.Initialise();

		m_NavTargetHighlightObject = Instantiate(Resources.Load("NavTargetHighlight")) as GameObject;
		m_NavTargetHighlightObject.transform.SetParent(GameCoreClient.InstancedObjectRoot);
		m_NavTargetHandler = m_NavTargetHighlightObject.GetComponent<NavTargetHandler>();

		m_TargetSelectHighlightObject = Instantiate(Resources.Load("NavTargetHighlight")) as GameObject;
		m_TargetSelectHighlightObject.transform.SetParent(GameCoreClient.InstancedObjectRoot);
		m_TargetSelectHandler = m_TargetSelectHighlightObject.GetComponent<NavTargetHandler>();

		// The direction indicator is parented to the player with worldPositionStays false. It
		// therefore follows the player, and ShowDirectionIndicator only sets its local rotation.
		directionIndicator = Instantiate(Resources.Load("DirectionIndicator"), gameObject.transform, false) as GameObject;
		
		m_TargetSelectTimer = new Timer();
		m_CameraZoomTimer = new Timer();
	}

	public override void Initialise(CharacterGenericConfig _CharacterGenericConfig, RaceConfig _BaseRaceConfig, CharacterConfig _CharacterConfig)
	{
		// The category is set before the base initialise runs, so the base code already sees the
		// player category.
		m_CharacterCategory = CharacterCategory.Player;
		base.Initialise(_CharacterGenericConfig, _BaseRaceConfig, _CharacterConfig);

		// This must run before anything reads player state, the inventory or the character client.
		SetComponentReferences();

		// This needs Camera.main to exist and to carry GameCameraNew.
		m_GameCamera = Camera.main.GetComponent<GameCameraNew>();
		m_CombatHandler.Initialise(m_CharacterConfig.abilities);

		m_NavTargetHandler.gameObject.SetActive(false);

		// -1 means no gathering point. CancelGathering and GetNavTargetPosition test for this
		// value.
		m_CurrentGatherPointHash = -1;
	}

	public void OnLevelReady()
	{
		m_AbilityEffectHandler.UpdatePassives();
		m_AbilityEffectHandler.UpdateTalentEffects(GetPlayerState().Talents());
	}

	public override void OnEnable()
	{
		// The instance is assigned before base.OnEnable, so static members and listeners see this
		// player from then on.
		m_Instance = this;

		base.OnEnable();

		GameEventManager.OnTargetModeChanged.AddListener(OnTargetModeChanged);
		GameEventManager.OnCharacterDeath.AddListener(OnCharacterDeath);
		GameEventManager.OnPostCharacterDeath.AddListener(OnPostCharacterDeath);
		GameEventManager.OnJetpackAttachmentChanged.AddListener(OnJetpackAttachmentChanged);
		GameEventManager.OnXPAwarded.AddListener(OnXPAwarded);
		GameEventManager.OnSpawnAtZoneEnter.AddListener(PositionAtZoneEnter);

		GetPlayerState().AddTalentsModifiedCallback(OnTalentsModified);

		// This relies on Initialise having set m_GameCamera and m_PlayerConfig, so the object must
		// be initialised before it is enabled.
		m_GameCamera.SetPlayerCameraConfig(m_PlayerConfig.cameraConfig);

		// The nav target starts at the player's own position, so the player is not sent anywhere.
		m_NavTargetPosition = transform.position;

		m_CameraTarget = m_GameCamera.TargetObject();
		m_CameraTarget.transform.rotation = Quaternion.identity;

		// Make sure stats are up to date
		m_StatsComponent.SetInitialStats();

		// This makes the next PositionCamera call initialise the camera.
		m_IsFirstUpdate = true;
		m_TargetModeState = TargetModeState.Off;

		GameCoreClient.NPCManager.RegisterNPC(this);
	}

	public override void OnDisable()
	{
		base.OnDisable();
		
		// Listeners are told that this character disconnected and that no target is selected.
		GameEventManager.OnCharacterDisconnected.Invoke(this);
		GameEventManager.OnTargetModeChanged.RemoveListener(OnTargetModeChanged);
		GameEventManager.OnCharacterDeath.RemoveListener(OnCharacterDeath);
		GameEventManager.OnPostCharacterDeath.RemoveListener(OnPostCharacterDeath);
		GameEventManager.OnJetpackAttachmentChanged.RemoveListener(OnJetpackAttachmentChanged);
		GameEventManager.OnXPAwarded.RemoveListener(OnXPAwarded);
		GameEventManager.OnSpawnAtZoneEnter.RemoveListener(PositionAtZoneEnter);

		GameEventManager.OnTargetSelected.Invoke(null);
		
		GetPlayerState().RemoveTalentsModifiedCallback(OnTalentsModified);

		// Of the references used below, only the nav handler is null-checked.
		if( m_NavTargetHandler != null )
		{
			m_NavTargetHandler.gameObject.SetActive( false );
		}
		m_TargetSelectTimer.Stop();	
		m_CameraZoomTimer.Stop();
		m_GameCamera.DeregisterAllCameraTriggers();

		GameCoreClient.NPCManager.DeregisterNPC(this);
	}

	/// <summary>
	/// Like RunToTarget, this clears pending double-tap, selection and manual-steering state. It
	/// also passes 100.0 to SetAutoAttackRestartReduction.
	/// </summary>
	public override void EnterCombatAndRunToTarget()
	{
		base.EnterCombatAndRunToTarget();
		m_TargetSelectTimer.Disable();
		m_IsNavTargetUndecided = false;
		m_TargetSelected = false;
		m_IsManuallyNavigating = false;
		m_CombatHandler.SetAutoAttackRestartReduction(100.0f);
	}

	public override void RunToTarget(Vector3 TargetPostion)
	{
		base.RunToTarget(TargetPostion);
		m_TargetSelectTimer.Disable();
		m_IsNavTargetUndecided = false;
		m_TargetSelected = false;
		m_IsManuallyNavigating = false;
	}

	public override void CancelRunToTarget()
	{
		base.CancelRunToTarget();
		m_TargetSelectTimer.Disable();

		m_IsNavTargetUndecided = false;
		// Unlike the run methods, cancelling leaves manual navigation on. It also shows the nav
		// marker again at the last nav target.
		m_IsManuallyNavigating = true;
		m_TargetSelected = false;

		m_NavTargetHandler.SetTargetPoint(m_NavTargetPosition, false);
	}

	/// <summary>
	/// The steps run in order. It cancels auto navigation, then quits if manual attacks are not
	/// allowed. It cycles to a target if there is none and gives up if there is still none. If the
	/// target cannot be attacked yet, it runs into combat instead. Otherwise it cancels auto
	/// attacks and fires the main weapon's manual attack ability.
	/// </summary>
	public void PerformManualAttack()
	{
		CancelAutoNavigation();

		if(!CombatHandler().CanUseManualAttacks()) {return;}

		if(CombatHandler().CurrentTarget() == null)
		{
			// The cycle is queued and handled at once, so CurrentTarget can be checked again on
			// the next line.
			GameCoreClient.CombatManager.QueueCycleTarget();
			GameCoreClient.CombatManager.HandleTargetCycling();
		}
		if(CombatHandler().CurrentTarget() == null) {return;}

		if(!CombatHandler().IsCurrentTargetAttackable())
		{
			EnterCombatAndRunToTarget();
			return;
		}

		// Without a main weapon item, nothing further happens.
		WeaponItem _Weapon = CombatHandler().GetMainWeaponItem();
		if(_Weapon != null)
		{
			m_CombatHandler.CancelAutoAttacks();
			CombatHandler().ActivateManualAttack(GameCoreClient.AbilityManager.GetAbility(_Weapon.m_ManualAttackAbility));
			
			m_CombatHandler.ClearCombatPausedTimer();
			
			m_IsNavTargetUndecided = false;
			m_IsManuallyNavigating = false;
		}
	}

	/// <summary>
	/// Mirroring runs only when animations are mirrored. Snapshot blending, bone rotation, hit
	/// reacts, the controller and ripple VFX run on every call. The nav marker is faded once the
	/// combat handler reports that its target has been reached.
	/// </summary>
	public override void LateUpdate()
	{
		if(m_AreAnimsMirrored)
		{
			m_CharacterAnimationMirrorHandler.HandleMirroring();
		}

		m_CharacterAnimationSnapshotHandler.HandleSnapshotBlending();
		
		m_BoneRotater.LateUpdate();
		m_HitReactHandler.LateUpdate();
		m_CharacterController.LateUpdate();

		CheckRippleVFX();
		
		if(m_CombatHandler.HasReachedTarget())
		{
			m_NavTargetHandler.SetFadeOverride();
		}
	}

	/// <summary>
	/// Pad x and y are mapped to world x and z and normalized, so any deflection becomes full
	/// length; for example (0.3, 0.3) becomes (0.707, 0, 0.707). The result is then turned by the
	/// camera's yaw only. Zero input stays zero.
	/// </summary>
	Vector3 GetLeftStickInput()
	{
		Vector3 _Input = Vector3.zero;
		var _LeftPad = GameCoreClient.InputHub.GetLeftPad();
		_Input.x = _LeftPad.x;
		_Input.z = _LeftPad.y;
		_Input.Normalize();
		if(Camera.main != null)
		{
			Quaternion _CameraRotation = Quaternion.Euler(0.0f, Camera.main.transform.rotation.eulerAngles.y, 0.0f);
			_Input = _CameraRotation * _Input;
		}
		
		return _Input;
	}
	
	/// <summary>
	/// This returns a flat unit direction toward the target. A target 3 to the right and 4 ahead
	/// gives (0.6, 0, 0.8).
	/// </summary>
	Vector3 GetFakeJoystickInput(Vector3 TargetPosition)
	{
		Vector3 _FakeInput = (TargetPosition - transform.position).WithY(0.0f);
		_FakeInput.Normalize();
		return _FakeInput;
	}

	/// <summary>
	/// The keyboard M key is used when there is no figure or it has no accelerometer. Otherwise
	/// figure button 0 is used.
	/// </summary>
	public bool JetpackButtonDown()
	{
		bool _Button;
		Figure _Figure = GetCharacterClient().AvailableFigure;
		if(_Figure == null || !_Figure.HasAccelerometer)
		{
			_Button = Input.GetKey(KeyCode.M);
		}
		else
		{
			_Button = _Figure.IsButtonPressed(FigureButton.Button0);
		}
		
		return _Button;
	}

	/// <summary>
	/// The player faces the current target when the combat handler forces it. It also does so in
	/// combat when no ability is running, combat is not paused, and neither the animation nor an
	/// ability disables rotation. Otherwise it uses the locomotion yaw. The player itself is never
	/// taken as a facing target.
	/// </summary>
	public override float GetDestinationYRotation()
	{
		if(
		   (m_CombatHandler.RotateToTarget()) ||
		   (m_CombatHandler.IsInCombat() && !m_CombatHandler.IsAbilityRunning() && !m_CombatHandler.IsCombatPaused() &&
		    !CharacterAnimationController().IsRotationDisabled() && !CombatHandler().RotationDisabledByAbility())
		   )
		{
			if(m_CombatHandler.CurrentTarget() != null && m_CombatHandler.CurrentTarget() != this)
			{
				Vector3 _AtTarget = m_CombatHandler.CurrentTarget().transform.position - transform.position;
				return Quaternion.LookRotation(_AtTarget).eulerAngles.y;
			}
		}
		
		return m_LocomotionRotation.eulerAngles.y;
	}

	/// <summary>
	/// Handles the target selection.
	/// </summary>
	/// <returns><c>true</c>, if a target was selected, <c>false</c> otherwise.</returns>
	/// <param name="IsTouchValid">If set to <c>true</c> is touch valid.</param>
	bool HandleTargetSelection(out bool IsTouchValid)
	{
		InputHub Hub = GameCoreClient.InputHub;
		IsTouchValid = false;
		
		// The out flag carries whether the touch is over UI. Callers treat true as a touch they
		// must not turn into movement.
		IsTouchValid = Hub.IsTouchOverUI();
		if(!IsTouchValid)
		{
			Ray Ray = Camera.main.ScreenPointToRay(new Vector3(Hub.GetTouchPosition().x, Hub.GetTouchPosition().y, 0.0f));
			// The ray from the touch point picks the NPC closest to it.
			ControllableCharacterBase NewTarget = GameCoreClient.NPCManager.GetClosestNPCToRay(Ray);
			if(NewTarget != null)
			{
				if(!m_IsJoystickNavigating)
				{
					CancelAutoNavigation();
					// Tapping the current target again performs a manual attack.
					if(NewTarget == m_CombatHandler.CurrentTarget())
					{
						PerformManualAttack();
					}
					else if(!m_TargetSelectTimer.IsDisabled() && m_TargetSelectTimer.ElapsedTime(true) < 1.0f && NewTarget == m_CombatHandler.CurrentTarget())
					{
						m_TargetSelectTimer.Disable();
						if(!m_CombatHandler.IsInCombat())
						{
							m_CombatHandler.EnterCombat(NewTarget);
						}
						m_CombatHandler.ClearCombatPausedTimer();
						
						m_IsNavTargetUndecided = false;
						m_TargetSelected = true;
						m_IsManuallyNavigating = false;
					}
					else
					{
						// Otherwise the target-select timer is started.
						m_TargetSelectTimer.Start(0.5f, false);
					}
				}
				else
				{
					// While the joystick steers, a tapped NPC is still announced as selected, but
					// no timer runs.
					m_TargetSelectTimer.Disable();
				}
				
				// The event fires for every NPC hit. Returning true tells callers not to treat the
				// touch as a move.
				GameEventManager.OnTargetSelected.Invoke(NewTarget);
				return true;
			}
			// A world touch that misses every NPC leaves the destination open for dragging.
			m_IsNavTargetUndecided = true;
		}
		else
		{
			m_IsNavTargetUndecided = false;
		}
		
		return false;
	}

	/// <summary>
	/// The ray is cast up to 200 units and cut short at a terrain hit. It is then compared with a
	/// vertical segment from 1 unit below the player to the capsule top. It counts as a hit when
	/// the distance is under 1.0 and the returned closest position's y is within 0.001 of zero.
	/// </summary>
	bool RayIntersectsPlayer(Ray _Ray)
	{
		Vector3 _p1 = _Ray.origin;
		Vector3 _p2 = _Ray.origin + (_Ray.direction * 200.0f);
		
		RaycastHit _MaxRayCast;
		if(PhysicsUtil.RayCast(_Ray.origin, _Ray.direction, Layers.TerrainMask, 200.0f, out _MaxRayCast))
		{
			_p2 = _MaxRayCast.point;
		}
		
		// Find closest point to player
		
		Vector3 _ClosestPosition;
		
		Vector3 _v1 = transform.position - Vector3.up;
		// CapsuleTop is added to the position, so it is used as an offset.
		Vector3 _v2 = transform.position + CharacterController().CapsuleTop();
		
		// Check for horizontal closeness
		float _D = MathUtil.LineToLineDistance(_p1, _p2, _v1, _v2, out _ClosestPosition);
		
		return ((Mathf.Abs(_ClosestPosition.y) < 0.001f && _D < 1.0f));
	}

	/// <summary>
	/// Handles the camera zoom.
	/// </summary>
	/// <returns><c>true</c>, if camera zoom was handled, <c>false</c> otherwise.</returns>
	public bool HandleCameraZoom()
	{
		if(Camera.main == null){return false;}
		
		InputHub Hub = GameCoreClient.InputHub;
		if(Hub.GetControlRelativeTouchDown())
		{
			bool IsTouchValid = false;
			
			IsTouchValid = Hub.IsTouchOverUI();
			if(!IsTouchValid)
			{
				Ray Ray = Camera.main.ScreenPointToRay(new Vector3(Hub.GetTouchPosition().x, Hub.GetTouchPosition().y, 0.0f));
				if(RayIntersectsPlayer(Ray))
				{
					// This is a double tap on the player: the first tap starts the zoom timer, and
					// a second tap within the elapsed limit changes the zoom. Any tap on the
					// player returns true, whether or not it zoomed.
					if(!m_CameraZoomTimer.IsDisabled() && m_CameraZoomTimer.ElapsedTime(true) < 1.0f)
					{
						m_CameraZoomTimer.Disable();
						if(m_GameCamera != null)
						{
							m_GameCamera.ChangeZoom();
						}
					}
					else
					{
						m_CameraZoomTimer.Start(0.5f, false);
					}

					return true;
				}
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// This handles drag mode. A touch-down either selects an NPC or, if it hit neither UI nor an
	/// NPC, projects to terrain as the destination. While the touch is held, undecided and no
	/// target is selected, the destination keeps following the touch.
	/// </summary>
	public void GetNavTargetPositionWithDrag(ref bool SetTarget, out Vector3 TargetPosition)
	{
		InputHub Hub = GameCoreClient.InputHub;
		TargetPosition = transform.position;

		// Drag mode has no stick, so joystick navigation is switched off on each call.
		m_IsJoystickNavigating = false;

		if(!CharacterAnimationController().IsManualAttack())
		{
			if(Hub.GetControlRelativeTouchDown())
			{
				bool IsTouchValid = false;
				
				bool NewTargetSelected = HandleTargetSelection(out IsTouchValid);
				if(!NewTargetSelected && !IsTouchValid)
				{
					// TargetPosition starts as the player's position and is passed by ref so the
					// terrain point can replace it.
					PhysicsUtil.ScreenToWorld(Hub.GetTouchPosition(), Layers.TerrainMask, ref TargetPosition, Layers.BlockNavRaycastBit);
					SetTarget = true;
				}
			}
			else if(Hub.GetTouch() && m_IsNavTargetUndecided && !m_TargetSelected && !m_IsJoystickNavigating)
			{
				PhysicsUtil.ScreenToWorld(Hub.GetTouchPosition(), Layers.TerrainMask, ref TargetPosition, Layers.BlockNavRaycastBit);
				SetTarget = true;
			}
		}
	}
	
	/// <summary>
	/// This handles jetpack flight. Steering comes from the left stick when no accelerometer figure
	/// is present, and from figure tilt otherwise. It then handles stick input like the no-drag
	/// mode, without that mode's touch-to-move branch.
	/// </summary>
	void GetNavTargetPositionForJetpack(ref bool SetTarget, out Vector3 TargetPosition)
	{
		TargetPosition = transform.position;
		InputHub Hub = GameCoreClient.InputHub;
		
		Vector3 Input;
		if(m_CharacterClient.AvailableFigure == null || !m_CharacterClient.AvailableFigure.HasAccelerometer)
		{
			Input = GetLeftStickInput();
		}
		else
		{
			// The tilt vector is normalized, x is kept and z is negated, and y is dropped. The
			// remaining horizontal length works as a dead zone. For example, (0.1, 0.99, 0.1)
			// leaves a length of about 0.14, which is below 0.2 and is ignored.
			Vector3 AccelInput = m_CharacterClient.AvailableFigure.AccelerometerValue.normalized;
			Input.x = AccelInput.x;	// Left-Right
			Input.y = 0.0f;			// Forward-Back
			Input.z = -AccelInput.z;	// Up-Down
			
			float MagSq = Input.magnitude;
			if(MagSq < 0.2f)
			{
				Input = Vector3.zero;
			}
			else
			{
				Input.Normalize();
				if(Camera.main != null)
				{
					Quaternion CameraRotation = Quaternion.Euler(0.0f, Camera.main.transform.rotation.eulerAngles.y, 0.0f);
					Input = CameraRotation * Input;
				}
			}
		}
		
		// If there's lateral movement
		if(Input.sqrMagnitude > 0.0f && !CharacterAnimationController().IsManualAttack())
		{
			m_NavTargetHandler.SetTargetPoint(m_NavTargetPosition, false);

			m_IsNavTargetUndecided = false;
			m_JoystickInput = Input;
			m_IsManuallyNavigating = true;
			m_IsJoystickNavigating = true;
			
			if(Hub.GetControlRelativeTouchDown())
			{
				bool IsValidTouch;
				HandleTargetSelection(out IsValidTouch);
			}
		}
		// If there was previous movement - stop moving by setting the nav target to directly in-front
		else if(m_IsJoystickNavigating)
		{
			m_JoystickInput = Vector3.zero;
			m_NavTargetPosition = transform.position + (transform.forward * 0.5f);
			m_CharacterNavigationHandler.SetDestination(m_NavTargetPosition, true);
			
			m_IsNavTargetUndecided = false;
			m_IsManuallyNavigating = true;
			SetTarget = true;
			
			m_IsJoystickNavigating = false;
		}
	}
	
	/// <summary>
	/// This handles joystick mode, steering from the left stick only. With no stick input and no
	/// earlier steering, a fresh tap either selects an NPC or sets a single terrain destination. A
	/// held touch is not followed here.
	/// </summary>
	void GetNavTargetPositionNoDrag(ref bool SetTarget, out Vector3 TargetPosition)
	{
		TargetPosition = transform.position;
		InputHub Hub = GameCoreClient.InputHub;
		
		Vector3 Input = GetLeftStickInput();
		
		// If there's lateral movement
		if(Input.sqrMagnitude > 0.0f && !CharacterAnimationController().IsManualAttack())
		{
			m_NavTargetHandler.SetTargetPoint(m_NavTargetPosition, false);

			m_IsNavTargetUndecided = false;
			m_JoystickInput = Input;
			m_IsManuallyNavigating = true;
			m_IsJoystickNavigating = true;

			if(Hub.GetControlRelativeTouchDown())
			{
				bool IsValidTouch;
				HandleTargetSelection(out IsValidTouch);
			}
		}
		// If there was previous movement - stop moving by setting the nav target to directly in-front
		else if(m_IsJoystickNavigating)
		{
			m_JoystickInput = Vector3.zero;
			m_NavTargetPosition = transform.position + (transform.forward * 0.5f);
			m_CharacterNavigationHandler.SetDestination(m_NavTargetPosition, true);
			
			m_IsNavTargetUndecided = false;
			m_IsManuallyNavigating = true;
			SetTarget = true;
			
			m_IsJoystickNavigating = false;
		}
		// Perform touch-based movement
		else
		{
			if(!CharacterAnimationController().IsManualAttack() && Hub.GetControlRelativeTouchDown())
			{
				bool IsValidTouch;
				bool NewTargetSelected = HandleTargetSelection(out IsValidTouch);
				if(!NewTargetSelected && !IsValidTouch)
				{
					PhysicsUtil.ScreenToWorld(Hub.GetTouchPosition(), Layers.TerrainMask, ref TargetPosition, Layers.BlockNavRaycastBit);
					m_IsNavTargetUndecided = false;
					SetTarget = true;

				}
			}
		}
	}
	
	public void GetNavTargetPosition()
	{
		if(Camera.main == null){return;}
		
		InputHub Hub = GameCoreClient.InputHub;
		
		if(Hub.GetControlRelativeTouchDown())
		{
			// On touch-down, pickups are checked first and then gathering points. A hit on either
			// consumes the touch.
			Ray GatherHitRay = Camera.main.ScreenPointToRay(new Vector3(Hub.GetTouchPosition().x, Hub.GetTouchPosition().y, 0.0f));
			if(GameCoreClient.CombatManager.CheckPickupCollect(GatherHitRay))
			{
				return;
			}

			GatheringSpawnPoint _NewGatherPoint = GetPlayerState().m_GatheringSpawnPointHandler.SelectGatheringPoint(GatherHitRay);
			if(_NewGatherPoint != null)
			{
				// Tapping the current gathering point again is ignored. A different point cancels
				// the current gathering first.
				if(m_CurrentGatherPointHash == _NewGatherPoint.m_Hash)
				{
					return;
				}
				else if(m_CurrentGatherPointHash != -1 && m_CurrentGatherPointHash != _NewGatherPoint.m_Hash)
				{
					CancelGathering();
				}

				// In combat, a gathering tap is consumed but does nothing. GatheringSkillRequired
				// returns -1 when the player meets the requirement. Otherwise a log line such as
				// "<skill> skill of 5 required!" is shown and auto navigation is cancelled.
				if(!CombatHandler().IsInCombat()) 
				{
					int GatheringSkillRequired = GetPlayerState().m_GatheringSpawnPointHandler.GatheringSkillRequired(_NewGatherPoint);
					if(GatheringSkillRequired != -1)
					{
						int _TextID = GameCore.SpawnPointDatabase.m_GlobalAssets.GetGatheringSkillTextID(_NewGatherPoint.m_Order);
						string _Skill = GameCoreClient.TextDatabase.Text(_TextID);
						
						UIGameLog.AddMessage(_Skill + " skill of " + GatheringSkillRequired + " required!");
						CancelAutoNavigation();
					}
					else
					{
						m_CurrentGatherPointHash = _NewGatherPoint.m_Hash;
						// The hash is stored first, then auto navigation starts toward the point
						// with InitiateGathering as its callback.
						AutoNavigator().InitialiseNavToTarget(_NewGatherPoint.gameObject, 3.0f, InitiateGathering, null, 10.0f);
					}
				}
				return;
			}
		}
		
		// An ability that blocks navigation, or an active push or pull, cancels auto navigation
		// and skips the rest.
		if(CombatHandler().NavigationDisabledByAbility() || CharacterController().IsPushedPulled())
		{
			CancelAutoNavigation();
			return;
		}
		
		// Releasing the touch settles an undecided drag. Fake-joystick steering stops at a point
		// 0.5 ahead, and the marker is placed at the nav target. m_TargetSelected is cleared so
		// the next touch can drag again.
		if(Hub.GetControlRelativeTouchUp())
		{
			if(m_IsNavTargetUndecided && !m_TargetSelected && !CharacterAnimationController().IsManualAttack())
			{
				if(m_IsFakeJoystickNavigating)
				{
					m_IsFakeJoystickNavigating = false;
					
					m_NavTargetPosition = transform.position + (transform.forward * 0.5f);
					m_CharacterNavigationHandler.SetDestination(m_NavTargetPosition, true);
				}

				m_NavTargetHandler.SetTargetPoint(m_NavTargetPosition, true);
				m_IsNavTargetUndecided = false;
			}
			
			m_TargetSelected = false;
			return;
		}
		
		// Actually get the target position
		
		bool SetTarget = false;
		Vector3 TargetPosition;
		
		// Jetpack flight takes precedence over joystick mode, which takes precedence over drag
		// mode.
		if(IsJetpackFlying())
		{
			GetNavTargetPositionForJetpack(ref SetTarget, out TargetPosition);
		}
		else if(InputHub.IsJoystickEnabled)
		{
			GetNavTargetPositionNoDrag(ref SetTarget, out TargetPosition);
		}
		else
		{
			GetNavTargetPositionWithDrag(ref SetTarget, out TargetPosition);
		}

		// A new manual destination cancels auto navigation and auto attacks. Combat is left only
		// when no NPC targets the player.
		if(m_IsManuallyNavigating && SetTarget)
		{
			CancelAutoNavigation();
			// The flag is set to undecided again so a held touch keeps dragging on later calls.
			m_IsNavTargetUndecided = true;

			if(CombatHandler().IsInCombat())
			{
				CombatHandler().CancelAutoAttacks();
				if(GameCoreClient.CombatManager.NumNPCsWithTarget(this) == 0)
				{
					m_CombatHandler.LeaveCombat();
				}
			}
		}
		
		// This is skipped while the stick steers, because m_JoystickInput drives movement then.
		if(!m_IsJoystickNavigating)
		{
			if(!SetTarget)
			{
				// With no new destination, a target other than the player becomes the destination
				// so the player closes in. This uses the same conditions as
				// GetDestinationYRotation, except that it tests IsCasting instead of
				// IsAbilityRunning.
				if(m_CombatHandler.CurrentTarget() != null && m_CombatHandler.CurrentTarget() != this)
				{
					if( (m_CombatHandler.RotateToTarget()) ||
					    (m_CombatHandler.IsInCombat() && !m_CombatHandler.IsCasting() && !m_CombatHandler.IsCombatPaused() && 
					 !this.CharacterAnimationController().IsRotationDisabled() && !CombatHandler().RotationDisabledByAbility()) )
					{
						m_IsManuallyNavigating = false;
						TargetPosition = m_CombatHandler.CurrentTarget().transform.position;
						SetTarget = true;
					}
				}
			}
			else
			{
				// A manual destination disables the double-tap timer. It also cancels casting
				// unless the jetpack is active or the player can cast while moving.
				m_TargetSelectTimer.Disable();

				m_IsManuallyNavigating = true;
				
				// If not using the jetpack and cannot move and cast, disable casting
				if(!IsJetpackActive() && !CombatHandler().CanCastWhilstMoving())
				{
					m_CombatHandler.CancelAbilityCasting();
				}
			}
			
			if(SetTarget)
			{
				// Set navigation for nav mesh if the target position is on the nav mesh and we're not fake joystick navigating
				if(!m_IsFakeJoystickNavigating || InputHub.AllowBackOnNavMesh)
				{
					if(m_CharacterNavigationHandler.SetDestination(ref TargetPosition))
					{
						m_JoystickInput = Vector3.zero;
						m_IsFakeJoystickNavigating = false;
						m_NavTargetPosition = TargetPosition;
						m_NavTargetHandler.SetTargetPoint(TargetPosition, InputHub.IsJoystickEnabled);
					}
					// We're fake navigating
					else
					{
						m_JoystickInput = GetFakeJoystickInput(TargetPosition);
						m_IsJoystickNavigating = m_IsFakeJoystickNavigating = true;
						m_IsManuallyNavigating = true;
						m_NavTargetPosition = TargetPosition;
						m_NavTargetHandler.SetTargetPoint(TargetPosition, InputHub.IsJoystickEnabled);
					}
				}
				else
				{
					m_JoystickInput = GetFakeJoystickInput(TargetPosition);
					m_IsJoystickNavigating = m_IsFakeJoystickNavigating = true;
					m_IsManuallyNavigating = true;
					m_NavTargetPosition = TargetPosition;
					m_NavTargetHandler.SetTargetPoint(TargetPosition, InputHub.IsJoystickEnabled);
				}
			}
		}
	}

	/// <summary>
	/// Off clears the ability, resumes movement, fades the selection marker and hides the radius.
	/// Complete does the same but leaves the marker. Initiated stops movement and shows the radius
	/// around the player. Other states are ignored.
	/// </summary>
	public void OnTargetModeChanged(Ability _Ability, TargetModeState State)
	{
		switch(State)
		{
		case TargetModeState.Off:
			m_TargetModeState = TargetModeState.Off;
			CombatHandler().ClearTargetModeAbility();
			
			CancelStopMovementForAbility();
			
			m_TargetSelectHandler.SetFadeOverride();
			m_TargetModeRadiusMarkerHandler.Deactivate();
			break;
		case TargetModeState.Complete:
			m_TargetModeState = TargetModeState.Off;
			CombatHandler().ClearTargetModeAbility();
			
			CancelStopMovementForAbility();
			
			m_TargetModeRadiusMarkerHandler.Deactivate();
			break;
		case TargetModeState.Initiated:
			m_TargetModeState = TargetModeState.Initiated;
			
			StopMovementForAbility();
			
			// _Ability is dereferenced only in this case.
			m_TargetModeRadiusMarkerHandler.Activate(transform.position, _Ability.m_TargetModeRadius);
			break;
		}
	}
	
	/// <summary>
	/// In Initiated, a touch-down outside UI projects to terrain and moves to Positioning, or
	/// straight to Complete in joystick mode. In later states a touch-up completes placement, and
	/// otherwise the point follows the touch. For example, with radius 8, a point 10 away is out of
	/// range: the marker turns red and completing sends Off.
	/// </summary>
	public void HandleTargetMode()
	{
		InputHub Hub = GameCoreClient.InputHub;
		Vector3 NewTargetPos = transform.position;
		
		if(m_TargetModeState == TargetModeState.Initiated)
		{
			if(Hub.GetControlRelativeTouchDown() && !Hub.IsTouchOverUI())
			{
				PhysicsUtil.ScreenToWorld(Hub.GetTouchPosition(), Layers.TerrainMask, ref NewTargetPos, Layers.BlockNavRaycastBit);
				m_TargetModeState = TargetModeState.Positioning;
				m_TargetModePosition = NewTargetPos;
				m_TargetSelectHandler.SetTargetPoint(m_TargetModePosition, true);
				
				if(InputHub.IsJoystickEnabled)
				{
					m_TargetModeState = TargetModeState.Complete;
				}
			}
		}
		else
		{
			if(Hub.GetControlRelativeTouchUp())
			{
				m_TargetModeState = TargetModeState.Complete;
			}
			else
			{
				PhysicsUtil.ScreenToWorld(Hub.GetTouchPosition(), Layers.TerrainMask, ref NewTargetPos, Layers.BlockNavRaycastBit);
				m_TargetModePosition = NewTargetPos;
				m_TargetSelectHandler.SetTargetPoint(m_TargetModePosition, true, false);
			}
		}
		
		// A target-mode ability must be set on the combat handler, because it is read on every
		// call.
		Ability TargetAbility = CombatHandler().TargetModeAbility();
		bool InRange = ((m_TargetModePosition - transform.position).magnitude < TargetAbility.m_TargetModeRadius);
		if(m_TargetModeState == TargetModeState.Complete)
		{
			if(!InRange)
			{
				// The invoke comes back into OnTargetModeChanged through the listener added in
				// OnEnable.
				GameEventManager.OnTargetModeChanged.Invoke(TargetAbility, TargetModeState.Off);
			}
			else
			{
				GameEventManager.OnTargetModeChanged.Invoke(TargetAbility, TargetModeState.Complete);
				m_TargetSelectHandler.SetFadeOverride();
			}
		}
		
		m_TargetSelectHandler.SetColour(InRange ? Color.green : Color.red);
	}
	
	/// <summary>
	/// The first call after enabling or repositioning initialises the camera. The camera target and
	/// the audio listener then sit 2 units above the player, and the pan offset points forward by
	/// maxPanDistance.
	/// </summary>
	public void PositionCamera()
	{
		if(m_IsFirstUpdate)
		{
			m_GameCamera.Initialise();
			m_IsFirstUpdate = false;
		}

		m_CameraTarget.transform.position = transform.position + Vector3.up * 2.0f;
		m_GameCamera.SetAudioListenerPosition(transform.position + Vector3.up * 2.0f);

		m_GameCamera.SetDestinationCameraPanOffset(transform.forward * m_PlayerConfig.cameraConfig.maxPanDistance);
	}

	public void PositionAtZoneEnter()
	{
		// The coroutine is started by name, so the method name must stay _PositionAtZoneEnter.
		StartCoroutine("_PositionAtZoneEnter");
	}

	/// <summary>
	/// This looks up the entry point named in the character client and does nothing if there is
	/// none. It sets the camera rotation and zoom and initialises the camera, then places the
	/// player on the entry floor. After two yielded frames it repeats the camera set-up and stores
	/// the entry point name.
	/// </summary>
	public IEnumerator _PositionAtZoneEnter()
	{
		ZoneEntryPoint _EntryPoint = GameCoreClient.GetZoneEntryPoint(GameCoreClient.CharacterClient.m_CurrentZoneEntryPoint.Value);
		if(_EntryPoint != null)
		{
			m_CameraTarget.transform.rotation = Quaternion.Euler(_EntryPoint.transform.rotation.eulerAngles.WithZ(0.0f));
			
			GameCoreClient.GameCamera.SetCurrentZoomDistance(_EntryPoint.m_CameraDistance);
			GameCoreClient.GameCamera.Initialise();
			
			PositionPlayer(_EntryPoint.transform.position.WithY(_EntryPoint.GetFloorHeight()), Quaternion.Euler(0.0f, _EntryPoint.m_PlayerRotation, 0.0f));
			
			yield return null;
			yield return null;
			
			m_CameraTarget.transform.rotation = Quaternion.Euler(_EntryPoint.transform.rotation.eulerAngles.WithZ(0.0f));
			
			GameCoreClient.GameCamera.SetCurrentZoomDistance(_EntryPoint.m_CameraDistance);
			GameCoreClient.GameCamera.Initialise();
			
			m_CharacterClient.SetCurrentZoneEntryPoint(_EntryPoint.name);
		}
	}

	/// <summary>
	/// This teleports through the controller and syncs both rotations to the new transform. It sets
	/// the nav target just 0.01 ahead and flags the camera for initialising. It also cancels
	/// navigation and idles both animation layers.
	/// </summary>
	public void PositionPlayer(Vector3 Position, Quaternion Rotation)
	{
		m_CharacterController.ClearReferenceRotation();
		m_CharacterController.SetPositionAndRotation(Position, Rotation);
		
		m_LocomotionRotation = m_VisualRotation = transform.rotation;
		m_NavTargetPosition = transform.position + (transform.forward * 0.01f);
		m_IsFirstUpdate = true;
		m_CharacterNavigationHandler.CancelNavigation();
		
		SetIdleAnim(0, 0.0f, 0.0f);
		SetIdleAnim(1, 0.0f, 0.0f);
	}

	/// <summary>
	/// Full health and resource are restored, and all effects are removed before passives and
	/// talents are applied again. The current entry point name is written back to the character
	/// client, where the coroutine reads it. The player is then registered with the NPC manager
	/// again.
	/// </summary>
	public void Respawn()
	{
		m_StatsComponent.SetToFullHealthAndResource();
		m_AbilityEffectHandler.RemoveAllEffects();
		m_AbilityEffectHandler.UpdatePassives();
		m_AbilityEffectHandler.UpdateTalentEffects(GetPlayerState().Talents());
		m_IsManuallyNavigating = false;
		
		ZoneEntryPoint _EntryPoint = GameCoreClient.GetCurrentZoneEntryPoint();
		GameCoreClient.CharacterClient.m_CurrentZoneEntryPoint.Value = _EntryPoint.name;
		PositionAtZoneEnter();
		
		GameCoreClient.NPCManager.RegisterNPC(this);
		Teleported = false;
	}

	/// <summary>
	/// Turning on from an attach event only sets Equipped_Inactive and reports false. A player
	/// toggle disables auto attacks, cancels casting unless uninterruptible, plays the equip
	/// animation and sets Equipped_Activating. Turning off while flying plays the unequip animation
	/// and sets Equipped_Deactivating, or Unequipped when from a detach event. Turning off when not
	/// flying goes straight to Unequipped.
	/// </summary>
	public void ToggleJetpackActiveState(bool State, bool FromAttachEvent = false)
	{
		// Toggling on
		if(State)
		{
			if(FromAttachEvent)
			{
				m_JetpackStatus = JetpackStatus.Equipped_Inactive;
				GameEventManager.OnJetpackStateChanged.Invoke(false);
			}
			else
			{
				m_CombatHandler.DisableAutoAttacks();
				if(!m_CombatHandler.IsUninterruptible())
				{
					m_CombatHandler.CancelAbilityCasting();
				}

				m_CharacterAnimationController.SetAnimation("JetpackEquipped", 0, -1.0f);
				SetIdleAnim(1, 0.1f, 0.0f);
				
				m_JetpackStatus = JetpackStatus.Equipped_Activating;
				
				GameEventManager.OnJetpackStateChanged.Invoke(State);
			}
		}
		// Toggling off
		else
		{
			if(IsJetpackFlying())
			{
				m_CharacterAnimationController.SetAnimation("JetpackUnequipped", 0, 0.25f);
				SetIdleAnim(1, 0.1f, 0.0f);
				
				m_CombatHandler.CancelAbilityCasting();
				
				m_JetpackStatus = (FromAttachEvent ? JetpackStatus.Unequipped : JetpackStatus.Equipped_Deactivating);
			}
			else
			{
				m_JetpackStatus = JetpackStatus.Unequipped;
			}
			
			GameEventManager.OnJetpackStateChanged.Invoke(State);
		}
	}
	
	public void OnJetpackAttachmentChanged(bool State)
	{
		// Jetpack abilities are validated before the jetpack state changes.
		m_PlayerCombatHandler.ValidateJetpackAbilities();
		ToggleJetpackActiveState(State, true);
	}

	public void RequestCycleItems()
	{
		// Nothing happens when the config lists no cycle items or no inventory is linked.
		if(m_PlayerConfig.cycleItems.Length == 0 || m_CharacterInventory == null) return;


		m_CharacterInventory.CycleItems();

	}
	
	public void OnCharacterDeath(ControllableCharacterBase Character)
	{
		if(Character == this)
		{
			m_PlayerState.SetPlayerAlive(false);
		}
	}

	public void OnPostCharacterDeath(ControllableCharacterBase Character)
	{
		// Another character's death is handled here. A pet owned by a player is reported to player
		// state as killed and skips the AoE stat. Any other dead character triggers the AoE
		// on-kill stat.
		if(Character != this)
		{
			if (Character.IsDead())
			{
				if (Character.IsPet())
				{
					PetControl _Pet = (PetControl)Character;
					if(_Pet.Owner().IsPlayer())
					{
						GameCoreClient.PlayerStateClient.KillPet(_Pet.NPCConfig().id);
						return;
					}
				}
				HandleAoEKillStat(Character);
			}
		}
	}
	
	/// <summary>
	/// Starts the transition animation into a minigame.
	/// </summary>
	public void InitiateMinigame()
	{
		m_IsLoadingMinigame = false;
		m_CharacterAnimationController.SetAnimation("HoverToMinigame", 0, -1.0f);
		SetIdleAnim(1, -1.0f, 0.0f);
	}

	public void SetComponentReferences()
	{
		// Each component is looked up on this object or its parents. Only the inventory is
		// initialised here.
		m_CharacterInventory = GetComponentInParent<PlayerInventoryClient>();
		m_CharacterInventory.Initialise();

		m_PlayerState = GetComponentInParent<PlayerStateClient>();
		m_CharacterClient = GetComponentInParent<CharacterClient>();
		m_UserProfile = GetComponentInParent<UserProfileClient>();
	}

	public void HandleInitialState()
	{
		m_CharacterInventory.InitialiseAttachments();
		GameEventManager.OnLevelChanged.Invoke();
		GameEventManager.OnComboAssigned.Invoke();
		
		// The base combat handler is cast to the player type to set its initial state.
		PlayerCombatHandler CombatHandler = (PlayerCombatHandler)this.CombatHandler();
		CombatHandler.SetInitialState();
	}

	public void InitialisePlayer(PlayerGenericConfig _PlayerGenericConfig, 
		                         RaceConfig _PlayerRaceConfig, 
		                         PlayerConfig _PlayerConfig)
	{
		// The player configs also fill the generic character config fields, so they are set before
		// Initialise and the base code read them.
		m_PlayerGenericConfig = _PlayerGenericConfig;

		m_CharacterGenericConfig = _PlayerGenericConfig;
		m_CharacterConfig = _PlayerConfig;
		m_PlayerConfig = _PlayerConfig;
		m_CharacterLocomotionConfig = m_CharacterConfig.locomotion;
		m_CharacterControllerConfig = m_CharacterConfig.controller;

		m_ControllableCharacterConfig = m_CharacterGenericConfig.character;

		Initialise(_PlayerGenericConfig, _PlayerRaceConfig, _PlayerConfig);
	}

	public InventoryItem GetInventoryItem(InventorySlot Slot, int Entry = 0)
	{
		// Hand and back slots come from the attachment handler and ignore Entry. The listed
		// inventory slots forward Entry to the inventory. Any other slot returns null.
		switch (Slot)
		{
			case InventorySlot.LeftHand:
				return CharacterAttachmentHandler().GetInventoryItem(AttachSlot.LeftHand);

			case InventorySlot.RightHand:
				return CharacterAttachmentHandler().GetInventoryItem(AttachSlot.RightHand);

			case InventorySlot.Back:
				return CharacterAttachmentHandler().GetInventoryItem(AttachSlot.Back);

			case InventorySlot.Head:
			case InventorySlot.Chest:
			case InventorySlot.Legs:
			case InventorySlot.Trinket:
			case InventorySlot.Bag:
			case InventorySlot.Attachments:
			case InventorySlot.Unclaimed:
				return GetCharacterInventory().GetInventoryItem(Slot, Entry);

			default:
				return null;
		}
	}

	public void EquipPetCorestone(int BagEntry, int PetCharacterID)
	{
		GetCharacterInventory().EquipPetCorestone(BagEntry, PetCharacterID);
	}

	public void RemovePetCorestone(int CorestoneID, int PetCharacterID)
	{
		GetCharacterInventory().RemovePetCorestone(CorestoneID, PetCharacterID);
	}

	public bool EquipCorestone(InventorySlot Slot, int Entry, int BagEntry)
	{
		bool Success = false;
		// Hand slots go to the Attachments slot at the attached item's attachment index, ignore
		// Entry, and report success. Armour, trinket and bag slots return the inventory's result.
		// Any other slot returns false.
		switch (Slot)
		{
			case InventorySlot.LeftHand:
				GetCharacterInventory().EquipCorestone(InventorySlot.Attachments, CharacterAttachmentHandler().AttachedItem(AttachSlot.LeftHand).AttachmentInventoryIndex, BagEntry);
				Success = true;
				break;

			case InventorySlot.RightHand:
				GetCharacterInventory().EquipCorestone(InventorySlot.Attachments, CharacterAttachmentHandler().AttachedItem(AttachSlot.RightHand).AttachmentInventoryIndex, BagEntry);
				Success = true;
				break;

			case InventorySlot.Head:
			case InventorySlot.Chest:
			case InventorySlot.Legs:
			case InventorySlot.Trinket:
			case InventorySlot.Bag:
				Success = GetCharacterInventory().EquipCorestone(Slot, Entry, BagEntry);
				break;
		}

		return Success;
	}
	public void RemoveCorestone(InventorySlot Slot, int Entry)
	{
		// This uses the same slot mapping as EquipCorestone. Other slots do nothing.
		switch (Slot)
		{
			case InventorySlot.LeftHand:
				GetCharacterInventory().RemoveCorestone(InventorySlot.Attachments, CharacterAttachmentHandler().AttachedItem(AttachSlot.LeftHand).AttachmentInventoryIndex);
				break;

			case InventorySlot.RightHand:
				GetCharacterInventory().RemoveCorestone(InventorySlot.Attachments, CharacterAttachmentHandler().AttachedItem(AttachSlot.RightHand).AttachmentInventoryIndex);
				break;

			case InventorySlot.Head:
			case InventorySlot.Chest:
			case InventorySlot.Legs:
			case InventorySlot.Trinket:
			case InventorySlot.Bag:
				GetCharacterInventory().RemoveCorestone(Slot, Entry);
				break;
		}
	}

	void OnXPAwarded(float Amount, int CharacterID)
	{
		// Only XP for this character's config id shows a hit mark at the capsule top. The amount
		// is truncated to an int.
		if(CharacterID == m_CharacterConfig.id)
		{
			UIHitMarkManager.CreateHitMark(transform.position + CharacterController().CapsuleTop(), Vector3.up, UIHitMarkManager.HitmarkType.XP, 1.0f, (int)Amount);
		}
	}

	/// <summary>
	/// Create instantiates this under the player.
	/// </summary>
	GameObject directionIndicator;
	protected bool m_IsLoadingMinigame;
	protected int m_CurrentGatherPointHash;
	/// <summary>
	/// This starts true so the first PositionCamera call initialises the camera.
	/// </summary>
	protected bool m_IsFirstUpdate = true;

	/// <summary>
	/// The angle becomes the Y rotation, with a fixed 90-degree X rotation. The blob shadow is
	/// hidden while the indicator shows.
	/// </summary>
	public void ShowDirectionIndicator(float angle){
		directionIndicator.SetActive(true);
		directionIndicator.transform.localRotation = Quaternion.Euler(new Vector3(90.0f,angle,0.0f));
		m_CharacterController.EnableBlobShadowProjector(false);
	}

	public void HideDirectionIndicator(){
		directionIndicator.SetActive(false);
		m_CharacterController.EnableBlobShadowProjector(true);
	}
	
	/// <summary>
	/// The damage is AOE_On_Kill times DPS times _Multiplier.Percent(). Values under 1.0 do
	/// nothing. The damage is stored on the effect handler before the module is added at the dead
	/// character's position and rotation.
	/// </summary>
	public void HandleAoEKillStat(ControllableCharacterBase Character)
	{
		float _AoEMulti = m_StatsComponent.m_CurrentStats.Value(StatsComponent.Stat.AOE_On_Kill);
		if(_AoEMulti <= 0){return;}
		
		float _Multiplier = 1.0f;
		float _AOEDamage = _AoEMulti * m_StatsComponent.m_CurrentStats.Value(StatsComponent.Stat.DPS) * _Multiplier.Percent();
		
		if(_AOEDamage >= 1.0f)
		{
			m_AbilityEffectHandler.SetAoEDamageStatDamage(_AOEDamage);
			m_AbilityEffectHandler.AddModuleExternal(null, this, Character.transform.position, Character.transform.rotation, PlayerGenericConfig().m_AoEKillStatModule);
		}
	}

	/// <summary>
	/// Run-to-target is cancelled before the base push/pull handling, both when it starts and when
	/// it ends.
	/// </summary>
	public override void HandlePushPullInitiate(bool IsKnockback)
	{
		CancelRunToTarget();
		base.HandlePushPullInitiate(IsKnockback);
	}

	public override void HandlePushPullEnd()
	{
		CancelRunToTarget();
		base.HandlePushPullEnd();
	}

	public void OnTalentsModified()
	{
		m_AbilityEffectHandler.UpdateTalentEffects(GetPlayerState().Talents());
	}
	
	/// <summary>
	/// Cancelling auto navigation through this override also cancels any gathering.
	/// </summary>
	public override void CancelAutoNavigation()
	{
		AutoNavigator().Cancel();
		CancelGathering();
	}
	
	/// <summary>
	/// Nothing happens when the player is dead. Otherwise gathering starts at the stored hash, the
	/// point's order goes to the animator, and the Gathering animation plays.
	/// </summary>
	public void InitiateGathering()
	{
		if(!IsDead()){
		GetPlayerState().m_GatheringSpawnPointHandler.InitiateGathering(m_CurrentGatherPointHash);
		
		int Order = GetPlayerState().m_GatheringSpawnPointHandler.GatheringPointOrder(m_CurrentGatherPointHash);
		
		m_CharacterAnimationController.SetFloatParameter("GatheringOrder", Order);
		m_CharacterAnimationController.SetAnimation("Gathering", 0, -1.0f);
		SetIdleAnim(1, 0.0f, 0.0f);
		CharacterAttachmentHandler().SetGatheringWeaponState();
		}
	}

	public void ValidateCurrentGatherPoint(int Hash)
	{
		// Only the current point matters. If auto navigation is active it is cancelled; otherwise
		// gathering is cancelled.
		if(Hash == m_CurrentGatherPointHash)
		{
			if(m_AutoNav.IsActive())
			{
				m_AutoNav.Cancel();
			}
			else
			{
				CancelGathering();
			}
		}
	}

	public void CancelGathering()
	{
		// This does nothing when no point is set. Both layers go idle only if the gathering
		// animation is playing. The hash resets to -1 before the weapon state is updated.
		if(m_CurrentGatherPointHash != -1)
		{
			if(CharacterAnimationController().IsPlayingGatheringAnim())
			{
				SetIdleAnim(0, -1.0f, 0.0f);
				SetIdleAnim(1, -1.0f, 0.0f);
			}
			GetPlayerState().m_GatheringSpawnPointHandler.CancelGathering();
			m_CurrentGatherPointHash = -1;

			CharacterAttachmentHandler().SetGatheringWeaponState();
		}
	}
}
