/*
 * Flies one player along a spline in the flight mini game, using speed built from pickups, spline
 * smoothing and rubber banding, while the player steers an offset around the spline centre and
 * aims and fires. Create must run before Initialise. Initialise places the player and links the
 * camera, reticle and jetpack, and both must run before the player is enabled. Each frame, Update
 * reads input from a figure, a device or the keyboard, then moves along the spline, works out
 * drift and banking, and sets the controller pose. LateUpdate then works out the rubber band speed
 * that the next Update uses. MiniGameManager mode flags choose between race rules (speed upgrades
 * shed as coin pickups) and combat rules (health and damage).
 */
using UnityEngine;
using Framework;

public class FlightMiniGamePlayerControl : FlightMiniGameObjectControl
{
	[SerializeField][Separator]
	FlightMiniGameCharacterAnimationController	m_CharacterAnimationController;
	[SerializeField][Separator]
	CharacterControllerLight					m_CharacterController;
	[SerializeField][Separator]
	FlightMiniGamePlayerPickupHandler			m_PickupHandler;

	SkinnedMeshRenderer							m_Renderer;

	MiniGameFigure								m_Figure = null;
	GameObject									m_CameraTarget;
	FlightMiniGameCamera						m_Camera;

	FlightMiniGameEnemyControl					m_EnemyTarget;
	FlightMiniGameEnemyControl					m_PreviousEnemyTarget;

	int											m_PlayerIndex;

	float										m_DestDriftVelocity			= 0f;
	float										m_CurrentDriftVelocity		= 0f;
	float										m_DriftDistance				= 0f;

	Vector3										m_CollisionVelocity;
	Vector3										m_PlayerSplineOffset;
	Vector3										m_CameraSplineOffset;

	RaceConfig									m_RaceConfig;

	Vector3										m_CurrentSplinePosition;
	Quaternion									m_CurrentSplineRotation;

	FlightMiniGameReticleHandler				m_Reticle;

	/// <summary>
	/// Fire sounds indexed by the pickup handler's weapon upgrade level in LaunchBullets, so that
	/// level must stay within the six entries here.
	/// </summary>
	public static string[]						s_ProjectileSFX	= 
	{
		"Flight_Wpn_L1_Fire",
		"Flight_Wpn_L2_Fire",
		"Flight_Wpn_L3_Fire",
		"Flight_Wpn_L4_Fire",
		"Flight_Wpn_L5_Fire",
		"Flight_Wpn_L6_Fire",
	};

	float										m_TurnVelocity;
	float										m_Acceleration				= 3f;
	/// <summary>
	/// Gates firing: after each volley it runs for 1 / PLAYER_FIRE_RATE seconds, so a rate of 10
	/// allows one volley every 0.1 seconds while fire is held.
	/// </summary>
	Timer										m_AutoFireTimer				= new Timer();
	/// <summary>
	/// Limits collision damage or coin loss from OnTriggerEnter to once per 0.5 seconds, however
	/// many triggers are entered.
	/// </summary>
	Timer										m_CollisionDamageTimer		= new Timer();
	/// <summary>
	/// Limits the sideways shoves in HandlePlayerPlayerCollision to one every 0.25 seconds.
	/// </summary>
	Timer										m_PlayerPlayerCollisionTimer= new Timer();
	Vector2										m_CurrentInput;
	/// <summary>
	/// Aim rotation in degrees, added to the spline's pitch and yaw to build the player rotation;
	/// each axis is held within plus or minus 30 degrees of input reach.
	/// </summary>
	Vector3										m_CurrentRotation;
	Vector3										m_BankRotation;
	/// <summary>
	/// Pitch and roll that lean the player into the spline's upcoming bend, eased toward the
	/// tangent one second ahead.
	/// </summary>
	Vector3										m_PreemptRot;
	/// <summary>
	/// Created in Create rather than here. While it runs, steering input is scaled down; it is
	/// started by terrain hits (0.5 s) and player hits (0.25 s).
	/// </summary>
	Timer										m_ControlDisabledTimer;
	/// <summary>
	/// Banking and pitch quaternion applied on top of the aim rotation; PositionReticles removes it
	/// again to get an unbanked aim direction.
	/// </summary>
	Quaternion									m_BankQ						= Quaternion.identity;

	Timer										m_ReticleIdleTimer			= new Timer();


	Vector3										m_PreviousPosition;
	/// <summary>
	/// Extra forward speed from HandleRubberBanding: positive when trailing the other player,
	/// negative when leading, and zero with no live partner.
	/// </summary>
	float										m_RubberBandingSpeedMod;


	public bool IsActive { get; set; }
	public bool PlayingOnDevice { get; set; }
	/// <summary>
	/// Set from fire input in each unpaused Update while the race runs; PositionReticles reads it
	/// to decide whether to keep the current target.
	/// </summary>
	bool m_IsFiring;
	public FlightMiniGameEnemyControl EnemyTarget() { return m_EnemyTarget; }

	//gameplay
	public static float							MAX_PLAYER_HEALTH = 1000f;
	float										m_Health;

	int											m_Score;

	public FlightMiniGameCharacterAnimationController	CharacterAnimationController() { return m_CharacterAnimationController; }
	public CharacterControllerLight						CharacterController() { return m_CharacterController; }
	public FlightMiniGamePlayerPickupHandler			PickupHandler() { return m_PickupHandler; }
	public SkinnedMeshRenderer							Renderer() { return m_Renderer; }

	public FigureId	LastFigureID 
	{ 
		get; 
		set; 
	}

	/// <summary>
	/// Setting a figure also records its id in LastFigureID. Setting null leaves LastFigureID as it
	/// was, so the last connected figure is still known after a disconnect.
	/// </summary>
	public MiniGameFigure Figure
	{ 
		get { return m_Figure; }

		set	
		{
			m_Figure = value;

			if (Figure != null)
			{
				LastFigureID = m_Figure.figure.FigureId;
			}
		}
	}

	public int PlayerIndex
	{ 
		get { return m_PlayerIndex; }
	}

	const float									MIN_SPAWN_SEPARATION	= 3.0f;

	public Vector3 PlayerSplineOffset()
	{
		return m_PlayerSplineOffset;
	}
	const float									PLAYER_RESPAWN_TIME		= 15f;
	Timer										m_RespawnTimer			= new Timer();
	bool										m_IsSpinning;
	bool										m_HasCompletedRace;
	float										m_RaceEndRotation;
	float										m_CurrentTargetLerp;
	float										m_CurrentFOV;


	public PlayerGenericConfig PlayerGenericConfig
	{ 
		get; 
		set; 
	}

	/// <summary>
	/// Stops listening for disconnects, deactivates and hides the player, then clears the figure
	/// and its id through Reset.
	/// </summary>
	public void LogOut()
	{
		GameEventManager.OnMinigameFigureDisconnected.RemoveListener(OnFigureDisconected);

		IsActive = false;
		GameObjectExt.SetRenderState(gameObject, false);
		Reset();
	}

	public Vector3 BankRotation()
	{
		return m_BankRotation;
	}

	public Vector3 PreviousPosition()
	{
		return m_PreviousPosition;
	}

	public int CurrentLap
	{
		get;
		set;
	}

    /// <summary>
    /// Rounds the respawn countdown up to whole seconds, so 3.2 seconds left shows as 4 and exactly
    /// 3.0 shows as 3.
    /// </summary>
    public int RespawnTimeRemaining()
    {
        float FloatTimeRemaining = m_RespawnTimer.RemainingTime();

        int TimeRemaining = (int)FloatTimeRemaining;
        float TimeDelta = FloatTimeRemaining - (int)FloatTimeRemaining;
        if (TimeDelta > 0.0f)
        {
            ++TimeRemaining;
        }

        return TimeRemaining;
    }

	public float RaceTime
	{
		get;
		set;
	}

	/// <summary>
	/// In coin collect mode, the race is done once the manager has finished it, RaceTime reaches
	/// Countdown, or speed upgrades reach MAX_SPEED_UPGRADES. In a race game it is done once
	/// CurrentLap passes NumLaps, so with 3 laps it is done at CurrentLap 4. In other modes it is
	/// never done.
	/// </summary>
	bool RaceComplete
	{
		get	
		{
			if (MiniGameManager.Instance.IsCoinCollect)
			{
				if (MiniGameManager.Instance.RaceFinished) return true;
				return (RaceTime >= MiniGameManager.Instance.Countdown) || (PickupHandler().CurrentSpeedUpgrade() >= MiniGameManager.Instance.MAX_SPEED_UPGRADES);
			}
			else if (MiniGameManager.Instance.IsRaceGame)
			{
				return CurrentLap > MiniGameManager.Instance.NumLaps;
			}
			return false;
		}
	}

	public void Reset()
	{
		LastFigureID	= FigureId.INVALID;
		m_Figure		= null;
	}

	/// <summary>
	/// Registers layer 0 callbacks that the animation controller uses for these states. Spin drives
	/// m_IsSpinning, and Collect returns to Idle when it ends.
	/// </summary>
	public void SetupAnimationHandlers()
	{
		m_CharacterAnimationController.AddAnimationHandler(0, "Idle", HandleIdle);
		m_CharacterAnimationController.AddAnimationHandler(0, "Spin", HandleSpin);
		m_CharacterAnimationController.AddAnimationHandler(0, "Collect", HandleDefaultAnim);
	}

	/// <summary>
	/// Builds the controller, animation and pickup helpers that Initialise, OnEnable and Update
	/// dereference, so it has to run first.
	/// </summary>
	public void Create()
	{
		m_CharacterController			= new CharacterControllerLight();
		m_CharacterAnimationController	= new FlightMiniGameCharacterAnimationController();
		m_PickupHandler					= new FlightMiniGamePlayerPickupHandler(this);
		m_PickupHandler.Initialise();
		m_ControlDisabledTimer			= new Timer();
		m_Renderer						= GetComponentInChildren<SkinnedMeshRenderer>();

		LastFigureID	= FigureId.INVALID;
		m_Figure		= null;

		m_CharacterController.Create(gameObject);
		m_CharacterAnimationController.Create(GetComponent<Animator>());
		
		SetupAnimationHandlers();
	}


	/// <summary>
	/// Places the player on the spline and resets the per-race state. Player 0 starts 1.5 units to
	/// the left of the spline centre and any other index 1.5 units to the right, keeping them
	/// MIN_SPAWN_SEPARATION apart.
	/// </summary>
	public void Initialise(PlayerConfig _PlayerConfig, RaceConfig _RaceConfig, FlightMiniGameSpline FlightPath, int PlayerIndex, MiniGameFigure _Figure, bool PlayOnDevice)
	{
		m_FlightPath			= FlightPath;
		m_PlayerIndex			= PlayerIndex;
		PlayingOnDevice			= PlayOnDevice;
		PlayerGenericConfig		= GameCore.CharacterDatabase.globalPlayerConfig;
		m_RaceConfig			= _RaceConfig;
		m_Camera				= FlightMiniGameCamera.RegisterPlayer(this,PlayerIndex);
		m_CameraTarget			= m_Camera.TargetObject(PlayerIndex);
		m_CameraTarget.transform.rotation = Quaternion.identity;

		m_CharacterAnimationController.Initialise(_PlayerConfig);
		
		m_CharacterController.Initialise();

		m_PlayerSplineOffset = Vector2.zero.WithX(m_PlayerIndex == 0? - MIN_SPAWN_SEPARATION * 0.5f : MIN_SPAWN_SEPARATION * 0.5f);

		// The start position is taken from the nearest spline point to the current transform, so
		// the object has to be near the path before this call.
		m_CurrentTPos	= m_FlightPath.GetClosestTPosOnSpline(transform.position);

		// Uses the same smoothed position and heading as Update, so the first frame does not jump.
		m_CurrentSplinePosition = CalcSmoothedSplinePosition(m_CurrentTPos, ref m_CurrentSplineRotation);

		Vector3 NewPosition = m_CurrentSplinePosition + m_CurrentSplineRotation * m_PlayerSplineOffset;
		m_CharacterController.SetPositionAndRotation(NewPosition, m_CurrentSplineRotation);

		m_PreviousPosition				= NewPosition;

		m_CurrentInput					= m_CurrentRotation	= m_CollisionVelocity = Vector3.zero;

		// A reticle is made only outside race games, and only once, because m_Reticle persists
		// until OnMiniGameRestarted destroys it.
		if (m_Reticle == null && !MiniGameManager.Instance.IsRaceGame)
		{
			GameObject k_Reticle 	= GameCoreClient.GameAssetDatabase.Instantiate<GameObject>("HUD Reticle");
			m_Reticle 				= k_Reticle.GetComponent<FlightMiniGameReticleHandler>();
			m_Reticle.Initialise(m_Camera.Camera(),MiniGameManager.Instance.CAMERA_DISTANCE + 1.5f);
		}
		
		m_MaxSpeed				= 30.0f;

		m_CurrentSplinePoint	= -1;

		m_Health				= 1000f;

		Figure					= _Figure;

		CurrentLap 				= 0;

		m_EnemyTarget			= m_PreviousEnemyTarget = null;

		m_ReticleIdleTimer.Stop();

		m_CurrentFOV = 60f;

		m_TurnVelocity = MiniGameManager.Instance.TURNING_RATE_MIN;

		// The jetpack model is attached only when a child whose name contains BackAttachment is
		// found; otherwise the player flies without it.
		Transform k_BackAttachment = GameObjectExt.FindChildTransformContaining(gameObject, "BackAttachment", true);
		if (k_BackAttachment != null)
		{
			GameObject k_JetpackGum = GameCoreClient.GameAssetDatabase.Instantiate(m_RaceConfig.m_FlightJetpack, k_BackAttachment, false) as GameObject;
			JetpackVFXHandler k_Jetpack = k_JetpackGum.GetComponent<JetpackVFXHandler>();
			k_Jetpack.SetupForFlightMinigame();
		}

		m_BankQ = Quaternion.identity;

		m_HasCompletedRace = false;
	}

	/// <summary>
	/// Uses m_CharacterAnimationController and m_Camera, so Create and Initialise must have run
	/// before enabling. It also registers with the manager under this player index and resets the
	/// score.
	/// </summary>
	public override void OnEnable()
	{
		base.OnEnable();

		m_CharacterAnimationController.SetIdleAnim(0, 0f, 0f);

		m_Camera.enabled = true;

		MiniGameManager.Instance.RegisterFlightMiniGamePlayer(this, m_PlayerIndex);

		GameEventManager.OnMinigameFigureDisconnected.AddListener(OnFigureDisconected);

		m_Score = 0;
	}

	public override void OnDisable()
	{
		base.OnDisable();

		m_CharacterAnimationController.SetIdleAnim(0, 0f, 0f);

		m_PlayerSplineOffset = Vector3.zero;

		m_Camera.enabled = true;


		GameEventManager.OnMinigameFigureDisconnected.RemoveListener(OnFigureDisconected);

	}

	/// <summary>
	/// Drops the figure only if the disconnected figure has the same id. It writes the field
	/// directly, so LastFigureID keeps the id.
	/// </summary>
	void OnFigureDisconected(MiniGameFigure Figure)
	{
		if (m_Figure != null && m_Figure.figure.FigureId == Figure.figure.FigureId)
			m_Figure = null;
	}

	/// <summary>
	/// Chooses the first source available: a connected figure, then device input, then the keyboard
	/// axes for player 0 or for player 2. A figure always wins over the other sources.
	/// </summary>
	public Vector2 GetInput()
	{
		Vector2 Input = Vector2.zero;
		if (m_Figure != null)
			Input = m_Figure.FlightInput();
		else if (PlayingOnDevice)
			Input = GameCoreClient.InputHub.GetDeviceInputXY();
		else if (m_PlayerIndex == 0)
		{
			Input.x = UnityEngine.Input.GetAxisRaw("Horizontal");
			Input.y = UnityEngine.Input.GetAxisRaw("Vertical");
		}
		else
		{
			Input.x = UnityEngine.Input.GetAxisRaw("Horizontal Player 2");
			Input.y = UnityEngine.Input.GetAxisRaw("Vertical Player 2");
		}

		return Input;
	}

	/// <summary>
	/// Fire is a held state (button, mouse or key held), so with the auto-fire timer it gives
	/// repeated volleys.
	/// </summary>
	public bool GetFireInput()
	{
		bool Input = false;
		if (m_Figure != null)
			Input = m_Figure.IsButtonPressed(0);
		else if (PlayingOnDevice)
			Input = UnityEngine.Input.GetMouseButton(0);
		else if (m_PlayerIndex == 0)
			Input = UnityEngine.Input.GetKey(KeyCode.Space);
		else
			Input = UnityEngine.Input.GetKey(KeyCode.KeypadEnter);

		return Input;
	}

	/// <summary>
	/// Item use reacts to the press edge only. In a boost race either figure button triggers it,
	/// and on a device it is always false.
	/// </summary>
	public bool GetItemInput()
	{
		bool Input = false;
		if (m_Figure != null)
		{
			if (MiniGameManager.Instance.IsBoostRace)
			{
				Input = m_Figure.IsButtonDown(0) || m_Figure.IsButtonDown(1);
			}
			else
			{
				Input = m_Figure.IsButtonDown(1);
			}
		}
		else if (PlayingOnDevice == false)
		{
			if (m_PlayerIndex == 0)
				Input = UnityEngine.Input.GetKeyDown(KeyCode.LeftControl);
			else
				Input = UnityEngine.Input.GetKeyDown(KeyCode.KeypadPlus);
		}

		return Input;
	}

	/// <summary>
	/// Predicts the position after Time seconds at the current speed with the current offset. It
	/// uses the raw spline tangent rather than the smoothed heading, so it can differ a little from
	/// where Update would place the player.
	/// </summary>
	public Vector3 GetPositionInXSeconds( float Time )
	{
		float TFuture = m_FlightPath.MoveAlongSpline(m_CurrentTPos, m_CurrentSpeed * Time);

		Vector3 Direction = Vector3.zero;
		Vector3 Position = m_FlightPath.GetPositionAndTangent(TFuture, ref Direction);
		Quaternion SplineRotation = Quaternion.LookRotation(Direction);
		Position += SplineRotation * m_PlayerSplineOffset;

		return Position;
	}

	/// <summary>
	/// Samples the spline SPLINE_SMOOTHING_DISTANCE ahead and behind TPos, returns the midpoint of
	/// those two points, and writes the direction between them to Rotation. This averages out sharp
	/// bends at the cost of cutting slightly inside them.
	/// </summary>
	Vector3 CalcSmoothedSplinePosition(float TPos, ref Quaternion Rotation)
	{
		float TPosUp = m_FlightPath.MoveAlongSpline(TPos, MiniGameManager.Instance.SPLINE_SMOOTHING_DISTANCE);
		float TPosDown = m_FlightPath.MoveAlongSpline(TPos, -MiniGameManager.Instance.SPLINE_SMOOTHING_DISTANCE);
		
		Vector3 Up = m_FlightPath.GetPosition(TPosUp);
		Vector3 Down = m_FlightPath.GetPosition(TPosDown);
		
		Rotation = Quaternion.LookRotation(Up - Down);
		
		return (Up + Down) * 0.5f;
	}

	const float										PLAYER_PLAYER_COLLISION_OFFSET = 1.5f;

	/// <summary>
	/// Runs once per frame while active, unpaused and alive, in this order: finish check, speed,
	/// spline advance, input, drift and banking, offset and aim, pose, fall check, then collisions
	/// and helper updates.
	/// </summary>
	public void Update()
	{
		if (!IsActive || MiniGameManager.Instance.IsGamePaused() || IsDead()) 
			return;

		CheckRaceComplete();

		if (!RaceComplete) 
			RaceTime += Time.deltaTime;

		m_PreviousPosition = transform.position;
		// Acceleration is fixed at 1 after the finish and 2 while spinning, and otherwise eases
		// toward the pickup handler's maximum. Hits scale it down, so it recovers over time.
		m_Acceleration = RaceComplete? 1f : m_IsSpinning? 2f : Mathf.Lerp(m_Acceleration, m_PickupHandler.MaxAcceleration(), FloatExt.FrameCompensatedInterpRate(1f));
		// Target speed is zero while spinning or finished. Otherwise it is (MIN_SPEED + speed
		// upgrades) * speed modifier + boost + rubber band, then scaled by the treacle factor.
		float Speed = m_IsSpinning || RaceComplete? 0f : (MiniGameManager.Instance.MIN_SPEED + m_PickupHandler.SpeedUpgrade()) * m_SpeedModifier + m_PickupHandler.SpeedBoost() + m_RubberBandingSpeedMod;
		Speed *= m_PickupHandler.TreacleMod();
		m_CurrentSpeed = Mathf.Lerp( m_CurrentSpeed, Speed, FloatExt.FrameCompensatedInterpRate(m_Acceleration) );

		
		// Yaw is captured before advancing so DeltaYRot below measures how much the spline turned
		// this frame.
		float PreviousYRot = m_CurrentSplineRotation.eulerAngles.y;
		
		m_CurrentTPos = m_FlightPath.MoveAlongSpline(m_CurrentTPos, m_CurrentSpeed * Time.deltaTime);
		
		m_CurrentSplinePosition = CalcSmoothedSplinePosition(m_CurrentTPos, ref m_CurrentSplineRotation);

		Debug.DrawLine(m_CurrentSplinePosition, m_CurrentSplinePosition + Vector3.up, Color.green, 100.0f);

		Vector2 InputDir = Vector2.zero;

		if (!RaceComplete) 
		{
			m_IsFiring = GetFireInput();

			if (m_IsFiring && m_AutoFireTimer.IsFinished() && m_PickupHandler.AmmoCount() > 0)
			{
				if (MiniGameManager.Instance.IsRaceGame)
				{
					LaunchBulletsForRace();
				}
				else
				{
					LaunchBullets();
				}
				m_AutoFireTimer.Start(1.0f / MiniGameManager.Instance.PLAYER_FIRE_RATE, false);
			}

			if (GetItemInput())
			{
				m_PickupHandler.UseItem();
			}	

			InputDir = GetInput();

			// The idle timer starts only when there is no steering, no firing and no target, and
			// any of these stops it again.
			if (InputDir.magnitude < 0.001f && !m_IsFiring && m_EnemyTarget == null)
			{
				if (!m_ReticleIdleTimer.IsRunning())
				{
					m_ReticleIdleTimer.Start(MiniGameManager.Instance.RETICLE_IDLE_BLEND_DELAY, false);
				}
			}
			else
			{
				m_ReticleIdleTimer.Stop();
			}

			if (m_ControlDisabledTimer.IsRunning())
			{
				// While control is disabled after a hit, steering is multiplied by the timer's
				// ElapsedTime(true) value, so it returns gradually rather than at once.
				InputDir *= m_ControlDisabledTimer.ElapsedTime(true);

				if (m_ControlDisabledTimer.IsFinished())
					m_ControlDisabledTimer.Stop();
			}
		}

		// Input smoothing rate depends on the source: device and figure rates come from the
		// manager, and the keyboard uses a fixed rate of 3.
		if (PlayingOnDevice)
			m_CurrentInput = Vector2.Lerp(m_CurrentInput, InputDir, FloatExt.FrameCompensatedInterpRate(MiniGameManager.DeviceInputLerp));
		else if (m_Figure != null)
			m_CurrentInput = Vector2.Lerp(m_CurrentInput, InputDir, FloatExt.FrameCompensatedInterpRate(MiniGameManager.ToyInputLerp));
		else
			m_CurrentInput = Vector2.Lerp(m_CurrentInput, InputDir, FloatExt.FrameCompensatedInterpRate(3f));

		// Turn rate rises with speed, from TURNING_RATE_MIN at MIN_SPEED to TURNING_RATE_MIN *
		// TURNING_RATE_MAX_SCALAR at TURNING_RATE_MAX_SPEED.
		float Turning = MiniGameManager.Instance.TURNING_RATE_MIN * FloatExt.RemapValueInRange(m_CurrentSpeed, MiniGameManager.Instance.MIN_SPEED, MiniGameManager.Instance.TURNING_RATE_MAX_SPEED, 1f, MiniGameManager.Instance.TURNING_RATE_MAX_SCALAR);
		m_TurnVelocity = Mathf.Lerp(m_TurnVelocity, Turning, FloatExt.FrameCompensatedInterpRate(5f));

		Vector3 LocalVelocity = m_CurrentInput * m_TurnVelocity;
		
		m_CollisionVelocity = Vector3.Lerp(m_CollisionVelocity, Vector3.zero, FloatExt.FrameCompensatedInterpRate(4f));

		// The animation turn blend is worked out before the collision push is added to
		// LocalVelocity, with the push weighted five times so knockbacks show in the pose.
		float XTurnSpeed = Mathf.Clamp((LocalVelocity.x / 30f) + (m_CollisionVelocity.x * 5.0f / 30f), -1f, 1f);
		LocalVelocity += m_CollisionVelocity;
		m_BankRotation = Vector3.Lerp(m_BankRotation, new Vector3(Mathf.Clamp(LocalVelocity.y, -75f, 75f), 0f, Mathf.Clamp(LocalVelocity.x, -75f, 75f)),FloatExt.FrameCompensatedInterpRate(3f));

		// Drift builds up while the spline keeps bending. Each degree of yaw change adds
		// DRIFT_MULTIPLIER to the target, clamped to plus or minus MAX_DRIFT.
		float DeltaYRot = Mathf.DeltaAngle(m_CurrentSplineRotation.eulerAngles.y, PreviousYRot);

		m_DestDriftVelocity += DeltaYRot * MiniGameManager.Instance.DRIFT_MULTIPLIER;
		m_DestDriftVelocity = Mathf.Clamp(m_DestDriftVelocity, -MiniGameManager.Instance.MAX_DRIFT, MiniGameManager.Instance.MAX_DRIFT);

		// A yaw change above 0.1 degrees in a frame counts as bending; straight frames reset the
		// distance, so drift needs 5 units of continuous bend before it kicks in.
		if (Mathf.Abs(DeltaYRot) > 0.1f)
		{
			m_DriftDistance += m_CurrentSpeed * Time.deltaTime;
		}
		else
		{
			m_DriftDistance = 0f;
		}

		if (m_DriftDistance < 5.0f)
		{
			m_CurrentDriftVelocity = Mathf.Lerp(m_CurrentDriftVelocity, 0f, FloatExt.FrameCompensatedInterpRate(2f));
		}
		else
		{
			// Faster flight catches up with the drift target sooner: the rate goes from 1 at speed
			// 30 to 3 at speed 100.
			float DriftSpeed = FloatExt.RemapValueInRange(m_CurrentSpeed, 30f, 100f, 1f, 3f);
			m_CurrentDriftVelocity = Mathf.Lerp(m_CurrentDriftVelocity, m_DestDriftVelocity, FloatExt.FrameCompensatedInterpRate(DriftSpeed));
		}

		LocalVelocity.x += m_CurrentDriftVelocity;

		m_CharacterAnimationController.SetFloatParameter("TurnBlend", Mathf.Clamp(XTurnSpeed * 1.5f, -1f, 1f));

		// After the idle delay, the aim rotation shrinks toward zero at RETICLE_IDLE_BLEND_RATE
		// degrees per second. The Min stops it overshooting past zero.
		if (m_ReticleIdleTimer.IsRunning() && m_ReticleIdleTimer.IsFinished())
		{
			float Magnitude = m_CurrentRotation.magnitude;
			if (Magnitude > 0.001f)
			{
				Vector3 Direction = m_CurrentRotation.normalized;
				float Delta = Mathf.Min(MiniGameManager.Instance.RETICLE_IDLE_BLEND_RATE * Time.deltaTime, Magnitude);
				m_CurrentRotation -= (Direction * Delta);
			}
		}

		if (RaceComplete)
		{
			// At the finish the players separate sideways, player 0 to x -4 and the other to x +4,
			// while the steering and aim updates below are skipped.
			Vector3 TargetOffset = m_PlayerIndex == 0? Vector3.zero.WithX(-4f) : Vector3.zero.WithX(4f);
			m_PlayerSplineOffset = Vector3.Lerp(m_PlayerSplineOffset, TargetOffset, FloatExt.FrameCompensatedInterpRate(0.5f));
		}
		else
		{
			// The offset is integrated freely, then eased back inside the spline's x and y limits
			// at rate 10. This gives a soft wall rather than a hard stop.
			Vector2 SplineDist = m_FlightPath.CalcSplineDistance(m_CurrentTPos);

			m_PlayerSplineOffset += LocalVelocity * Time.deltaTime;
			Vector3 TargetPos = m_PlayerSplineOffset;
			TargetPos.x = Mathf.Clamp(m_PlayerSplineOffset.x, -SplineDist.x, SplineDist.x);
			TargetPos.y = Mathf.Clamp(m_PlayerSplineOffset.y, -SplineDist.y, SplineDist.y);
			
			m_PlayerSplineOffset = Vector3.Lerp(m_PlayerSplineOffset, TargetPos, FloatExt.FrameCompensatedInterpRate(10f));

			// Full stick adds 30 degrees on top of the current aim, held within plus or minus 30.
			// Vertical input is negated so pushing up pitches the nose up.
			float ReticleRotationY = Mathf.Clamp(m_CurrentRotation.y + (InputDir.x * 30f), -30f, 30f);
			float ReticleRotationX = Mathf.Clamp(m_CurrentRotation.x - (InputDir.y * 30f), -30f, 30f);

			float lerpRate = FloatExt.FrameCompensatedInterpRate(2.0f);
			if (PlayingOnDevice)
			{
				lerpRate = FloatExt.FrameCompensatedInterpRate(MiniGameManager.DeviceRotationLerp);
			}
			else if (m_Figure != null)
			{
				lerpRate = FloatExt.FrameCompensatedInterpRate(MiniGameManager.ToyRotationLerp);
			}
			m_CurrentRotation.x = Mathf.LerpAngle(m_CurrentRotation.x, ReticleRotationX, lerpRate);
			m_CurrentRotation.y = Mathf.LerpAngle(m_CurrentRotation.y, ReticleRotationY, lerpRate);
		}

		Vector3 Pos = m_CurrentSplinePosition + m_CurrentSplineRotation * m_PlayerSplineOffset;

		//if no input, lerp back
		if (MiniGameManager.Instance.IsRaceGame && InputDir.sqrMagnitude < 0.001f)
		{
			m_CurrentRotation = Vector3.Lerp(m_CurrentRotation, Vector3.zero, FloatExt.FrameCompensatedInterpRate(3f));
		}

		// Spline roll is dropped; only its pitch and yaw carry into the player rotation.
		Quaternion Rot = Quaternion.Euler(m_CurrentRotation + new Vector3(m_CurrentSplineRotation.eulerAngles.x, m_CurrentSplineRotation.eulerAngles.y, 0f));

		if (RaceComplete)
		{
			m_BankQ = Quaternion.Lerp(m_BankQ, Quaternion.identity, FloatExt.FrameCompensatedInterpRate(5f));
			// After the finish the player eases a 180 degree turn about the vertical axis and
			// loses any banking; PositionCamera reads this angle to lift the camera.
			m_RaceEndRotation = Mathf.Lerp(m_RaceEndRotation, 180f, FloatExt.FrameCompensatedInterpRate(3f));

			Quaternion End = Quaternion.Euler(0f, m_RaceEndRotation, 0f);
			Rot *= (End * m_BankQ);
		}
		else
		{
			m_BankQ = Quaternion.Euler(-m_BankRotation.x * MiniGameManager.Instance.PLAYER_PITCH_MULTIPLIER, 0f, -m_BankRotation.z * MiniGameManager.Instance.PLAYER_BANKING_MULTIPLIER);

			// Looks one second ahead along the spline and takes the rotation from the current
			// heading to that future tangent. Its pitch becomes lean pitch and its negated yaw
			// becomes roll, so the player banks before the bend arrives.
			float futureT = m_FlightPath.MoveAlongSpline(m_CurrentTPos, m_CurrentSpeed * 1.0f);
			Vector3 futureTangent = m_FlightPath.GetTangent( futureT );
			Quaternion outRotation = Quaternion.LookRotation(futureTangent);
			outRotation = QuaternionUtil.Diff(m_CurrentSplineRotation, outRotation);
			Vector3 euler = outRotation.eulerAngles;

			m_PreemptRot.x = Mathf.LerpAngle(m_PreemptRot.x, euler.x, FloatExt.FrameCompensatedInterpRate(2f));
			m_PreemptRot.z = Mathf.LerpAngle(m_PreemptRot.z, -euler.y, FloatExt.FrameCompensatedInterpRate(2f));

			m_BankQ = m_BankQ * Quaternion.Euler(m_PreemptRot);
			Rot = Rot * m_BankQ;
		}
		
		m_CharacterController.SetPositionAndRotation(Pos, Rot);

		//kill player if falling
		float Height = PhysicsUtil.GetFloorHeight(transform.position, Layers.TerrainMask, 50f, -1f);
		if (transform.position.y - Height > 50f && m_ControlDisabledTimer.IsRunning() && m_ControlDisabledTimer.ElapsedTime(true) > 0.25f)
		{
			OnTriggerEnter(null);
		}

		UpdateSplinePoint();

		// Only player 0 resolves the pair collision, so it runs once per frame for both players.
		if (MiniGameManager.Instance.IsRaceGame && m_PlayerIndex == 0)
		{
			HandlePlayerPlayerCollision();
		}
		
		m_CharacterAnimationController.Update();
		m_PickupHandler.Update();
	}

	/// <summary>
	/// Runs after every Update, so both players' spline positions are current; the speed change it
	/// sets takes effect in the next Update.
	/// </summary>
	public void LateUpdate()
	{
		HandleRubberBanding();
	}

	/// <summary>
	/// Called from outside after movement. It aims 250 units along the unbanked facing and snaps to
	/// a nearby enemy if one is found.
	/// </summary>
	public void PositionReticles()
	{
		if (m_Reticle == null)
		{
			return;
		}

		Quaternion RotQNoBank = transform.rotation * Quaternion.Inverse(m_BankQ);
		Vector3 forwardTargetPos = transform.position + (RotQNoBank * Vector3.forward * 250f);

		// A held target is kept with a wider search radius of 4 while firing. Otherwise a new
		// search uses radius 2, so targets are harder to gain than to keep.
		if ( m_EnemyTarget == null || m_EnemyTarget.IsDead() || !m_IsFiring )
		{
			m_EnemyTarget = MiniGameManager.Instance.GetClosestEnemyToReticle(this, null, m_Camera.Camera(), forwardTargetPos, 2f);
		}
		else
		{
			m_EnemyTarget = MiniGameManager.Instance.GetClosestEnemyToReticle(this, m_EnemyTarget, m_Camera.Camera(), forwardTargetPos, 4f);
		}

		// The blend restarts from 0 whenever the target changes or is lost, then rises by 1 per
		// second, so the reticle takes one second to settle.
		if (m_EnemyTarget == null)
		{
			if (m_PreviousEnemyTarget != null)
			{
				m_CurrentTargetLerp = 0f;
			}
		}
		else
		{
			if (m_PreviousEnemyTarget != m_EnemyTarget)
			{
				m_CurrentTargetLerp = 0f;
			}
		}

		if (m_CurrentTargetLerp < 1f)
		{
			m_CurrentTargetLerp = Mathf.Min(m_CurrentTargetLerp + Time.deltaTime, 1f);
		}
		m_PreviousEnemyTarget = m_EnemyTarget;

		Vector3 worldPos = m_EnemyTarget!=null? m_EnemyTarget.TargetPoint().position : forwardTargetPos;

		m_Reticle.SetPositionAndBlend( worldPos, m_CurrentTargetLerp, m_EnemyTarget != null );		
	}

	/// <summary>
	/// Places the camera target and camera behind the player. The target lags the player's offset,
	/// but is pulled along so it never falls more than the allowed limit behind.
	/// </summary>
	public void PositionCamera()
	{
		// In split screen each view is half as wide, so the horizontal limit is halved.
		float HalfSplitscreen = GameCoreClient.IsSplitScreen? 0.5f : 1f;
		float HalfLimitX = MiniGameManager.Instance.CAMERA_MAX_SPLINE_OFFSET.x * HalfSplitscreen;
		float HalfLimitY = MiniGameManager.Instance.CAMERA_MAX_SPLINE_OFFSET.y;

		// camera offset, catchup: if the player is moving forward too quickly, move the camera target forward to follow them
		Vector3 SplineDifference = m_PlayerSplineOffset - m_CameraSplineOffset;
		Vector3 Lerped = SplineDifference * MiniGameManager.Instance.CAMERA_OFFSET_LERP;
		Vector3 Remainder = SplineDifference - Lerped;

		// camera target may have to move some when moving fast otherwise it will cross the camera barrier
		if (Remainder.x < -HalfLimitX) m_CameraSplineOffset.x += Remainder.x + (HalfLimitX);
		else if (Remainder.x > HalfLimitX) m_CameraSplineOffset.x += Remainder.x - (HalfLimitX);

		if (Remainder.y < -HalfLimitY) m_CameraSplineOffset.y += Remainder.y + (HalfLimitY);
		else if (Remainder.y > HalfLimitY) m_CameraSplineOffset.y += Remainder.y - (HalfLimitY);
		
		Vector3 CameraTargetPosition = (m_CurrentSplineRotation * ((SplineDifference * MiniGameManager.Instance.CAMERA_OFFSET_LERP) + m_CameraSplineOffset)) + m_CurrentSplinePosition;
		
		m_CameraTarget.transform.position = CameraTargetPosition;
		
		Vector3 CameraOffset = ( m_CurrentSplineRotation * (Vector3.forward) ) * -MiniGameManager.Instance.CAMERA_DISTANCE;

		// After the finish the camera rises by 1/30 of the end turn angle, which is up to 6 units
		// at 180 degrees.
		if (RaceComplete)
		{
			CameraOffset.y += (m_RaceEndRotation * (1f / 30f));
		}

		m_Camera.transform.position = CameraTargetPosition + CameraOffset;

		// Field of view eases toward the pickup handler's boost FOV and is written to the camera
		// every call.
		m_CurrentFOV = Mathf.Lerp(m_CurrentFOV, m_PickupHandler.SpeedBoostFOV(), FloatExt.FrameCompensatedInterpRate(MiniGameManager.Instance.SPEED_BOOST_FOV_LERP));
		m_Camera.Camera().fieldOfView = m_CurrentFOV;

	}

	/// <summary>
	/// Handles crashes. A null collider comes from the fall check in Update and is treated like
	/// terrain. Player trigger colliders and dead players are ignored.
	/// </summary>
	void OnTriggerEnter(Collider collider)
	{
		if ((collider != null && collider.gameObject.layer == Layers.PlayerTriggersBit) || IsDead()) 
			return;

		if (Figure != null)
		{
			float Strength = FloatExt.RemapValueInRange(m_CurrentSpeed, MiniGameManager.Instance.MIN_SPEED, MiniGameManager.Instance.VIBRATE_MAX_SPEED, MiniGameManager.Instance.VIBRATE_TERRAIN_MIN, MiniGameManager.Instance.VIBRATE_TERRAIN_MAX);
			Figure.figure.FusionCore.Vibrate(Strength, MiniGameManager.Instance.VIBRATE_TERRAIN_DURATION);
		}

		GameCoreClient.AudioManager.PlaySFX2D("Flight_Player_Collision");

		GameCoreClient.EffectsManager.AddCameraShake(Vector3.zero,"Lylat Wars Collision",m_PlayerIndex);

		// Unless invincible, the player loses three quarters of their speed and half their
		// acceleration on each crash.
		if (!m_PickupHandler.IsInvincible())
		{
			m_CurrentSpeed *= 0.25f;
			m_Acceleration *= 0.5f;
		}

		// Terrain pushes the player back toward the spline centre at 50 units per second. An
		// offset of exactly zero normalises to zero, so it gives no push.
		if (collider == null || collider.gameObject.layer == Layers.TerrainBit)
		{
			m_CollisionVelocity = -(m_PlayerSplineOffset.normalized) * 50f;
			m_ControlDisabledTimer.Start(0.5f);
		}

		// Damage is rate limited separately from the slowdown. Race games shed speed upgrades as
		// coins, while other modes take 100 damage, a tenth of full health.
		if (m_CollisionDamageTimer.IsFinished())
		{
			m_CollisionDamageTimer.Start(0.5f);

			if (MiniGameManager.Instance.IsRaceGame)
			{
				LoseSpeedUpgrade(m_PickupHandler.CalcCoinLoss(false), true);
			}
			else
			{
				ApplyDamage(100f);
			}
		}
	}

	/// <summary>
	/// Drops at most the upgrades held, so 5 held and 3 requested spawns 3 pickups and removes 3.
	/// Invincible, shielded or finished players lose nothing, and the drop sound plays even when
	/// nothing drops.
	/// </summary>
	public void LoseSpeedUpgrade(int Amount, bool HitTerrain)
	{
		if (m_PickupHandler.IsInvincible() || m_PickupHandler.IsShielded() || RaceComplete)
		{
			return;
		}

		int AmountAvailable = m_PickupHandler.CurrentSpeedUpgrade();
		int ToDecrease = Mathf.Min(AmountAvailable,Amount);

		if (ToDecrease > 0)
		{
			for(int i = 0;i < ToDecrease;++i)
			{
				// Each coin flies out in a random horizontal direction at 7 to 10 units. Terrain
				// hits launch it higher, at 20 to 25 units up instead of 5 to 10.
				Vector3 RandomDir = Quaternion.Euler( 0f,RandomNumber.FloatValue(RandomNumber.Section.Generic) * 360f, 0f ) * Vector3.forward * RandomNumber.Range(7f, 10f);
				RandomDir.y = (HitTerrain? RandomNumber.Range(20f, 25f) : RandomNumber.Range(5f, 10f));

				MiniGameManager.Instance.CreatePickup(transform.position, "FlightMiniGamePickup", PlayerGenericConfig.m_SpeedUpgradeDropTable, null, -1, RandomDir, m_PlayerIndex);
			}

			m_PickupHandler.DecreaseSpeedUpgrade(ToDecrease);
		}
		
		GameCoreClient.AudioManager.PlaySFX2D("Flight_Race_DropCoins");
	}

	/// <summary>
	/// Camera shake and sound always play. Only an unprotected player loses upgrades, has speed and
	/// acceleration scaled by SpeedMod, and is knocked 20 units sideways in a random direction with
	/// control disabled for 0.25 seconds.
	/// </summary>
	public void PlayerHit(float SpeedMod, int NumUpgradesToLose)
	{
		GameCoreClient.EffectsManager.AddCameraShake(Vector3.zero,"Lylat Wars Player Hit",m_PlayerIndex);

		if (!m_PickupHandler.IsInvincible() && !m_PickupHandler.IsShielded() )
		{
			LoseSpeedUpgrade(NumUpgradesToLose, false);
			m_CurrentSpeed *= SpeedMod;
			m_Acceleration *= SpeedMod;

			Vector3 AngleToAdd = Vector3.right * (RandomNumber.FloatValue(RandomNumber.Section.Generic) > 0.5f? -1f : 1f);
			m_CollisionVelocity = AngleToAdd * 20f;
			m_ControlDisabledTimer.Start(0.25f);
		}

		GameCoreClient.AudioManager.PlaySFX2D("Flight_Player_Collision");
	}

	public bool IsDead()
	{
		return m_Health <= 0f;
	}

	/// <summary>
	/// Has no effect when the player is already dead or god mode is on. The kill that brings health
	/// to zero starts the 15 second respawn timer and tells the manager.
	/// </summary>
	public void ApplyDamage(float Damage)
	{
		if (IsDead()) return;


        if (CombatManager.GodMode)
        {
            return;
        }
		ModifyHealth(-Damage);

		GameCoreClient.EffectsManager.AddCameraShake(Vector3.zero,"Lylat Wars Player Hit",m_PlayerIndex);

		if (IsDead())
		{
			m_RespawnTimer.Start(PLAYER_RESPAWN_TIME);
			MiniGameManager.Instance.PlayerDied(m_PlayerIndex);
		}
		
		GameCoreClient.AudioManager.PlaySFX2D("Flight_Player_HitDamage");
	}

	/// <summary>
	/// Sets a catch-up speed from the distance along the spline to the other player, positive when
	/// behind and negative when ahead. It assumes T scales linearly with length.
	/// </summary>
	public void HandleRubberBanding()
	{
		FlightMiniGamePlayerControl OtherPlayer = MiniGameManager.Instance.OtherFlightMiniGamePlayer(m_PlayerIndex);
		if (OtherPlayer == null || !OtherPlayer.IsActive || OtherPlayer.IsDead())
		{
			m_RubberBandingSpeedMod = 0f;
			return;
		}

		float SplineLength = m_FlightPath.GetSplineLength();
		
		float ThisLength = m_CurrentTPos * SplineLength;
		float OtherLength = OtherPlayer.CurrentTPos() * SplineLength;
		
		float Delta = ThisLength - OtherLength;

		// Lap handling for when one player wraps past the start of the spline.
		if (Delta > SplineLength * 0.5f)
		{
			Delta -= SplineLength;
		}
		else if (Delta < -SplineLength * 0.5f)
		{
			Delta += SplineLength;
		}

		float ChaseDistance = MiniGameManager.Instance.MIN_RUBBERBAND_DISTANCE;
		float CloseagainstDistance = MiniGameManager.Instance.MAX_RUBBERBAND_DISTANCE;
		float MaxMod = MiniGameManager.Instance.MAX_RUBBERBAND_MODIFIER;
		
		// Rises linearly from 0 at the minimum distance to MaxMod at the maximum. With min 20, max
		// 100 and MaxMod 10, a 60 unit gap gives (60 - 20) / 80 * 10 = 5, negated when ahead.
		m_RubberBandingSpeedMod = Mathf.Max(0f,((Mathf.Min(CloseagainstDistance, Mathf.Abs(Delta)) - ChaseDistance) / (CloseagainstDistance - ChaseDistance)) * MaxMod);

		if (Delta>0f)
		{
			m_RubberBandingSpeedMod *= -1f;
		}
	}

	/// <summary>
	/// Latches once per player and only while the manager has not finished the race. It plays Win
	/// or Lose from the manager's result, and a coin collect winner ends the race for the other
	/// player.
	/// </summary>
	public void CheckRaceComplete(bool ForceComplete = false)
	{
		if (m_HasCompletedRace) return;

		if (!MiniGameManager.Instance.RaceFinished)
		{
			if (ForceComplete || RaceComplete)
			{
				m_HasCompletedRace = true;
				m_RaceEndRotation = 0f;

				bool WonRace = MiniGameManager.Instance.PlayerRaceComplete();
				if (WonRace)
				{
					m_CharacterAnimationController.SetAnimation("Win", 0);
					if (MiniGameManager.Instance.IsCoinCollect)
					{
						MiniGameManager.Instance.EndRaceForOtherPlayer(m_PlayerIndex);
					}
				}
				else
				{
					m_CharacterAnimationController.SetAnimation("Lose", 0);
				}
			}
		}
	}

	
	/// <summary>
	/// Counts laps on flagged waypoints and reports the current spline point, the total waypoint
	/// count and the direction to the manager.
	/// </summary>
	protected override void ProcessWaypoint( Waypoint _Waypoint )
	{
		base.ProcessWaypoint( _Waypoint );

		if( _Waypoint.IncrementLap() )
		{
			CurrentLap++;
		}

		//use the increment flag as direction flag
		bool bGoingUp = _Waypoint.IncrementInterval();

		MiniGameManager.Instance.UpdateInterval(m_CurrentSplinePoint, m_FlightPath.WaypointArray().m_Points.Length, bGoingUp == true);
	}

	/// <summary>
	/// The race shot always uses the first projectile and sound, deals 10 damage, flies along the
	/// spline heading rather than the aim, and uses one ammo.
	/// </summary>
	void LaunchBulletsForRace()
	{
		GameCoreClient.AudioManager.PlaySFX(s_ProjectileSFX[0], transform, false, false);
		ProjectileHandler.LaunchFlightMiniGameProjectile(m_RaceConfig.m_FlightMiniGameProjectiles[0], transform.position, m_CurrentSplineRotation, null, null, 10f, m_PlayerIndex);
		m_PickupHandler.DecreaseAmmo();
	}

	/// <summary>
	/// Fans NumToFire shots 4 degrees apart around the aim, or straight at the target if there is
	/// one. Three shots go at -4, 0 and +4 degrees, and four shots at -8, -4, 0 and +4 degrees.
	/// Each deals (10 + upgrade bonus) * (1 + damage boost).
	/// </summary>
	void LaunchBullets()
	{
		int NumToFire = m_PickupHandler.NumBulletsToFire();
		int ProjectileType = m_PickupHandler.BulletType();

		GameCoreClient.AudioManager.PlaySFX(s_ProjectileSFX[m_PickupHandler.WeaponUpgrade()], transform, false, false);
		
		Quaternion LookQ = m_EnemyTarget != null ? Quaternion.LookRotation(m_EnemyTarget.TargetPoint().position - transform.position) : transform.rotation;
		
		Quaternion Dir = LookQ * Quaternion.Euler(0f,-4f * (NumToFire>>1),0f);
		Quaternion ShootAngle = Quaternion.Euler(0f, 4f,0f);

		for( int i = 0; i < NumToFire; ++i )
		{
			ProjectileHandler.LaunchFlightMiniGameProjectile(m_RaceConfig.m_FlightMiniGameProjectiles[ProjectileType], transform.position, 
				Dir, null, null, (10f + m_PickupHandler.UpgradeDamageAddition()) * (1f + m_PickupHandler.DamageBoost()), m_PlayerIndex);
			Dir *= ShootAngle;
		}

		
	}

	/// <summary>
	/// Dereferences m_EnemyTarget, so it needs a target set by PositionReticles. The upgrade damage
	/// bonus is multiplied by the bullet count here.
	/// </summary>
	public void LaunchHomingMissile()
	{
		ProjectileHandler.LaunchFlightMiniGameProjectile(m_RaceConfig.m_FlightMiniGameHomingMissile, transform.position, 
			transform.rotation, m_EnemyTarget.TargetPoint(), m_EnemyTarget, (50f + m_PickupHandler.UpgradeDamageAddition() * m_PickupHandler.NumBulletsToFire()) * (1f + m_PickupHandler.DamageBoost()), m_PlayerIndex);
	}

	public void LaunchBomb()
	{
		ProjectileHandler.LaunchFlightMiniGameProjectile(m_RaceConfig.m_FlightMiniGameBomb, transform.position, 
			transform.rotation, null, null, (50f + m_PickupHandler.UpgradeDamageAddition()) * (1f + m_PickupHandler.DamageBoost()), m_PlayerIndex);
	}

	/// <summary>
	/// Brings a dead player back beside the partner, with the partner's raw health, spline position
	/// and waypoint index, then grants invincibility.
	/// </summary>
	public void Respawn(FlightMiniGamePlayerControl OtherPlayer)
	{
		m_RespawnTimer.Disable();
		m_Health = OtherPlayer.Health(false);
		m_CurrentTPos = OtherPlayer.CurrentTPos();
		m_PlayerSplineOffset = OtherPlayer.PlayerSplineOffset();

		// Moves 3 units toward the other side: a partner at x -1 puts this player at 2, and one at
		// x 1 puts it at -2.
		if (m_PlayerSplineOffset.x < 0f)
			m_PlayerSplineOffset.x += MIN_SPAWN_SEPARATION;
		else
			m_PlayerSplineOffset.x -= MIN_SPAWN_SEPARATION;
		
		Vector3 Direction = Vector3.zero;
		// Uses the raw spline point and tangent rather than the smoothed position, so the next
		// Update may shift the player slightly.
		m_CurrentSplinePosition = m_FlightPath.GetPositionAndTangent(m_CurrentTPos, ref Direction);
		m_CurrentSplineRotation = Quaternion.LookRotation(Direction);
		Vector3 NewPosition = m_CurrentSplinePosition + m_CurrentSplineRotation * m_PlayerSplineOffset;
		m_CharacterController.SetPositionAndRotation(NewPosition, m_CurrentSplineRotation);
		
		m_PreviousPosition = NewPosition;
		
		m_CurrentInput = m_CurrentRotation = m_CollisionVelocity = Vector3.zero;

		m_CurrentSplinePoint = OtherPlayer.m_CurrentSplinePoint;

		m_PickupHandler.ApplyInvincibility();
	}

	public float Health(bool Normalised = true)
	{
		if (Normalised)
		{
			return m_Health / MAX_PLAYER_HEALTH;
		}
		return m_Health;
	}

	public int Score()
	{
		return m_Score;
	}

	public void AddScore(int Score)
	{
		m_Score += Score;
	}

	/// <summary>
	/// Dead players cannot be healed back. Damage is scaled by DamageReduction and the result is
	/// clamped to 0..MAX_PLAYER_HEALTH.
	/// </summary>
	public void ModifyHealth( float Amount )
	{
		if (m_Health <= 0f) return;
		if (Amount < 0f)
		{
			Amount *= m_PickupHandler.DamageReduction();
		}
		m_Health = Mathf.Clamp( m_Health + Amount, 0f, MAX_PLAYER_HEALTH );
	}

	/// <summary>
	/// Destroys this player's reticle and returns the player object to the pool.
	/// </summary>
	public override void OnMiniGameRestarted()
	{
		if (m_Reticle != null)
		{
			Destroy( m_Reticle.gameObject );
		}
		GameCoreClient.PoolDestroy( gameObject );
	}

	/// <summary>
	/// In race games, hits from a non-player source (index -1) keep 80% of speed, and hits from a
	/// player keep 90% with the player coin loss rule. Other modes apply the projectile's damage
	/// directly.
	/// </summary>
	public override void HitByProjectile(float Damage,int PlayerIndex)
	{
		if (MiniGameManager.Instance.IsRaceGame)
		{
			if (PlayerIndex == -1)
			{
				PlayerHit( 0.8f, m_PickupHandler.CalcCoinLoss(false) );
			}
			else
			{
				PlayerHit( 0.9f, m_PickupHandler.CalcCoinLoss(true) );
			}
		}
		else
		{
			ApplyDamage(Damage);
		}

		if (Figure != null)
		{
			Figure.figure.FusionCore.Vibrate(MiniGameManager.Instance.VIBRATE_PROJECTILE_HIT, MiniGameManager.Instance.VIBRATE_PROJECTILE_DURATION);
		}
	}

	/// <summary>
	/// Pushes two players apart when they come within 1.5 units in a race with both players
	/// present. The result depends on how many of them are invincible or shielded.
	/// </summary>
	public void HandlePlayerPlayerCollision()
	{
		const bool TRUE = true;

		if (MiniGameManager.Instance.PlayersInGame == 1) 
			return;

		FlightMiniGamePlayerControl[] Targets = MiniGameManager.Instance.PlayerTargets();

		Vector3 PlayerTargetDiff = Targets[1].transform.position - Targets[0].transform.position;
		
		float Distance = PlayerTargetDiff.magnitude;

		if (Distance > PLAYER_PLAYER_COLLISION_OFFSET) 
			return;

		// YRot is the yaw from player 0 toward player 1. IsPlayer0InFront is true when player 0's
		// yaw is below that yaw by the signed angle.
		float YRot = Framework.Vector3Ext.GetXYAngles(PlayerTargetDiff).y;
	
		bool IsPlayer0InFront = Mathf.DeltaAngle(YRot, Targets[0].transform.rotation.eulerAngles.y) < 0.0f;

		int Player0Invincible = 0;

		int SlowestPlayer = -1;
		float SlowestSpeed = 10000f;

		// Player0Invincible counts protected players across both targets, 0 to 2. The strict
		// comparison makes player 0 the slowest when speeds tie.
		for (int i = 0; i < 2; ++i)
		{
			if (Targets[i].PickupHandler().IsInvincible() || Targets[i].PickupHandler().IsShielded()) 
				++Player0Invincible;

			if (Targets[i].CurrentSpeed() < SlowestSpeed)
			{
				SlowestSpeed = Targets[i].CurrentSpeed();
				SlowestPlayer = i;
			}
		}

		float SpeedDiff = Mathf.Abs(Targets[0].CurrentSpeed() - Targets[1].CurrentSpeed());

		// With nobody protected, only the slower player is shoved sideways at twice the speed gap,
		// clamped to 10..25, so a gap of 3 gives 10 and a gap of 8 gives 16.
		if (Player0Invincible == 0)
		{
			if (m_PlayerPlayerCollisionTimer.IsFinished())
			{
				Vector3 CollisionVel = ((SlowestPlayer == 0) != (IsPlayer0InFront == TRUE)) ? Vector3.right : Vector3.left;

				float Speed = Mathf.Clamp(SpeedDiff * 2, 10f, 25f);
				Targets[SlowestPlayer].m_CollisionVelocity = CollisionVel * Speed;
				m_PlayerPlayerCollisionTimer.Start(0.25f);
			}
		}
		else if (Player0Invincible == 2)
		{
			if (m_PlayerPlayerCollisionTimer.IsFinished())
			{
				Vector3 CollisionVel = IsPlayer0InFront ? Vector3.left : Vector3.right;

				Targets[0].m_CollisionVelocity = CollisionVel * 10f;
				Targets[1].m_CollisionVelocity = CollisionVel * -10f;
				
				m_PlayerPlayerCollisionTimer.Start(0.25f);
			}
		}
		else
		{
			// With exactly one protected, the other player spins out: they play Spin, take a hit
			// that keeps their speed but sheds coins, and get a spin effect, unless they are
			// already spinning.
			int RecipientIndex = (Targets[0].PickupHandler().IsInvincible()||Targets[0].PickupHandler().IsShielded()) ? 1 : 0;

			if (!Targets[RecipientIndex].m_IsSpinning)
			{
				Targets[RecipientIndex].CharacterAnimationController().SetAnimation("Spin", 0);
				Targets[RecipientIndex].PlayerHit(1f, m_PickupHandler.CalcCoinLoss(true));
				GameCoreClient.EffectsManager.AddCameraShake(Vector3.zero,"Lylat Wars Player Hit",RecipientIndex);
				VFXHandler SpinVFX = GameCoreClient.PoolInstantiate(PlayerGenericConfig.m_SpinOutVFX) as VFXHandler;
				if (SpinVFX != null)
				{
					SpinVFX.transform.SetParent(Targets[RecipientIndex].transform, false);
					SpinVFX.SetMeshRenderer(Targets[RecipientIndex].Renderer());
				}
			}
		}
	}

	public virtual void HandleIdle(int Layer)
	{

	}

	/// <summary>
	/// While Spin plays, m_IsSpinning holds speed at zero in Update. Near the clip's end it returns
	/// to Idle and clears the flag.
	/// </summary>
	public void HandleSpin(int Layer)
	{
		if (CharacterAnimationController().NormalisedAnimTimeOnLayer(Layer) > 0.99f)
		{
			CharacterAnimationController().SetAnimation("Idle", Layer);
			m_IsSpinning = false;
		}
		else
		{
			m_IsSpinning = true;
		}
	}

	/// <summary>
	/// Returns to Idle once the current clip on this layer is 99% through.
	/// </summary>
	public void HandleDefaultAnim(int Layer)
	{
		if (CharacterAnimationController().NormalisedAnimTimeOnLayer(Layer) > 0.99f)
		{
			CharacterAnimationController().SetAnimation("Idle", Layer);
		}
	}
}
