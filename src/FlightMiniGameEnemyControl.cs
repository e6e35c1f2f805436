/*
 * Runs one enemy in the flight mini game. Initialise sets it up from a character config and a wave
 * config. Each unpaused Update then moves it along the wave's spline, or lets a duration timer run
 * out when there is no path, and HandleFiring shoots at a chosen player in bursts. Waypoints
 * reached on the spline can switch firing on or off. ApplyDamage lowers health and, on a kill, may
 * drop a pickup and award score. Kill returns the object to the pool and tells the wave config.
 */
using Framework;
using UnityEngine;

public class FlightMiniGameEnemyControl : FlightMiniGameObjectControl
{
	[SerializeField]
	[Separator]
	private FlightMiniGameCharacterAnimationController m_CharacterAnimationController = new FlightMiniGameCharacterAnimationController();

	private FlightMiniGameCharacterConfig m_CharacterConfig;

	private float m_CurrentHealth;

	private Vector3 m_PreviousPosition;

	private Transform m_TargetPoint;

	private int m_ShotsFired;

	private Timer m_BurstTimer = new Timer();

	private Timer m_ShotTimer = new Timer();

	/// <summary>
	/// Scratch weights for FindBestPlayerTarget, one slot per player index. The array is static, so
	/// all enemies share it, and it holds two slots.
	/// </summary>
	private static float[] s_PlayerTargetDistances = new float[2];

	public FlightMiniGameCharacterAnimationController CharacterAnimationController()
	{
		return m_CharacterAnimationController;
	}

	public FlightMiniGameCharacterConfig CharacterConfig()
	{
		return m_CharacterConfig;
	}

	public bool IsDead()
	{
		return m_CurrentHealth <= 0f;
	}

	public Vector3 PreviousPosition()
	{
		return m_PreviousPosition;
	}

	public Transform TargetPoint()
	{
		return m_TargetPoint;
	}

	public void SetupAnimationHandlers()
	{
		m_CharacterAnimationController.AddAnimationHandler(0, "Idle", HandleIdle);
	}

	public void Create()
	{
		m_CharacterAnimationController.Create(GetComponent<Animator>());
		SetupAnimationHandlers();
	}

	public void Initialise(FlightMiniGameCharacterConfig _CharacterConfig, FlightMiniGameEnemyWaveConfig WaveConfig, FlightMiniGameObjectSpawner _Spawner)
	{
		m_FlightPath = WaveConfig.m_FlightPath;
		m_MaxSpeed = (m_CurrentSpeed = (m_DestinationSpeed = WaveConfig.m_Speed));
		m_SpeedModifier = 1f;
		m_DurationTimer.Start(Mathf.Max(1f, WaveConfig.m_Duration));
		m_WaveConfig = WaveConfig;
		m_CharacterConfig = _CharacterConfig;
		m_CharacterAnimationController.Initialise(_CharacterConfig);
		// Health grows by 5% per interval, capped at +300%. A base of 100 at interval 10 gives
		// 150, and from interval 60 onward it stays at 400.
		m_CurrentHealth = (float)_CharacterConfig.m_Health * (1f + Mathf.Min(3f, (float)MiniGameManager.Instance.CurrentInterval() * 0.05f));
		base.transform.localScale = Vector3.one * _CharacterConfig.m_Scale;
		m_TargetPoint = base.gameObject.FindChildTransformContaining(_CharacterConfig.m_TargetPoint, true);
		// The corridor faces back against the spawner: a spawner yaw of 30 gives 210, which is
		// constrained to -150. DownCorridor orientation and FireDown shots use this rotation.
		m_CorridorYAngle = _Spawner.transform.rotation.eulerAngles.y + 180f;
		m_CorridorYAngle = FloatExt.ConstrainSignedAngle(m_CorridorYAngle);
		m_CorridorRotation = Quaternion.Euler(0f, m_CorridorYAngle, 0f);
		base.transform.rotation = m_WaveConfig.transform.rotation;
		// With a path, the enemy starts at t = 0 facing as the wave's orientation says. Without a
		// path, it stays at the wave config's position until its duration ends.
		if (m_FlightPath != null)
		{
			m_CurrentTPos = 0f;
			Vector3 tangent = Vector3.zero;
			base.transform.position = m_FlightPath.GetPositionAndTangent(m_CurrentTPos, ref tangent);
			Quaternion _TravelDirection;
			base.transform.rotation = GetFacingRotation(out _TravelDirection, ((FlightMiniGameEnemyWaveConfig)m_WaveConfig).m_Orientation);
		}
		else
		{
			base.transform.position = WaveConfig.transform.position;
		}
		m_PreviousPosition = base.transform.position;
		// A random first delay between 0 and the burst interval keeps the enemies of one wave from
		// firing in step.
		m_BurstTimer.Start(RandomNumber.Range(0f, _CharacterConfig.m_BurstInterval));
		m_ShotTimer.Stop();
	}

	public override void OnEnable()
	{
		m_CharacterAnimationController.SetIdleAnim();
		MiniGameManager.Instance.RegisterFlightMiniGameEnemy(this);
		base.OnEnable();
	}

	public override void OnDisable()
	{
		m_CharacterAnimationController.SetIdleAnim();
		if (MiniGameManager.Instance != null)
		{
			MiniGameManager.Instance.DeregisterFlightMiniGameEnemy(this);
		}
		base.OnDisable();
	}

	public void Update()
	{
		// Nothing moves, expires or fires while paused or after the manager is gone.
		if (MiniGameManager.Instance == null || MiniGameManager.Instance.IsGamePaused())
		{
			return;
		}
		if (m_FlightPath == null)
		{
			if (m_DurationTimer.IsFinished())
			{
				Kill();
				return;
			}
		}
		else
		{
			// The flight ends at 0.99 of the spline, not 1. This is a plain Kill, so there is no
			// VFX, pickup or score.
			m_CurrentTPos = m_FlightPath.MoveAlongSpline(m_CurrentTPos, m_CurrentSpeed * Time.deltaTime);
			if (m_CurrentTPos >= 0.99f)
			{
				Kill();
				return;
			}
			// Records the target point before this frame's move, so PreviousPosition returns last
			// frame's position.
			m_PreviousPosition = m_TargetPoint.position;
			base.transform.position = m_FlightPath.GetPosition(m_CurrentTPos);
			Quaternion rotation = base.transform.rotation;
			Quaternion rotation2 = GetFacingRotation(out m_TravelDirection, ((FlightMiniGameEnemyWaveConfig)m_WaveConfig).m_Orientation);
			// Speed eases toward max speed times the waypoint modifier at rate 5. Turning gets
			// faster with speed: at 60 the rotation rate is 3 + 2 = 5.
			m_DestinationSpeed = m_MaxSpeed * m_SpeedModifier;
			m_CurrentSpeed = Mathf.Lerp(m_CurrentSpeed, m_DestinationSpeed, FloatExt.FrameCompensatedInterpRate(5f));
			base.transform.rotation = Quaternion.Lerp(rotation, rotation2, FloatExt.FrameCompensatedInterpRate(3f + m_CurrentSpeed / 30f));
			UpdateSplinePoint();
		}
		HandleFiring();
	}

	private void HandleFiring()
	{
		// Fires only when both the wait between bursts and the wait between shots have run out.
		if (!m_BurstTimer.IsFinished() || !m_ShotTimer.IsFinished())
		{
			return;
		}
		FlightMiniGamePlayerControl flightMiniGamePlayerControl = FindBestPlayerTarget();
		if (flightMiniGamePlayerControl == null)
		{
			return;
		}
		if (m_CharacterConfig.m_FireType == FlightMiniGameFireType.FireDown)
		{
			ProjectileHandler.LaunchFlightMiniGameProjectile(m_CharacterConfig.m_Projectile, m_TargetPoint.position, m_CorridorRotation, flightMiniGamePlayerControl.transform, null, m_CharacterConfig.m_Damage);
		}
		else
		{
			Projectile projectile = GameCoreClient.ProjectileDatabase.GetProjectile(m_CharacterConfig.m_Projectile);
			if (projectile == null)
			{
				return;
			}
			// Leads the target. Flight time is distance divided by (player speed + projectile
			// speed): 100 units at 20 + 80 gives 1 second. The shot aims at the player's predicted
			// position at that time, plus a random offset scaled by m_Spread.
			Vector3 toPlayer = flightMiniGamePlayerControl.transform.position - m_TargetPoint.position;
			float magnitude = toPlayer.magnitude;
			float closingSpeed = flightMiniGamePlayerControl.CurrentSpeed() + projectile.m_NonParabolicData.MaxSpeed;
			float time = magnitude / closingSpeed;
			Vector3 positionInXSeconds = flightMiniGamePlayerControl.GetPositionInXSeconds(time);
			Vector3 scatterOffset = RandomNumber.InsideUnitSphere(RandomNumber.Section.Generic) * m_CharacterConfig.m_Spread;
			Vector3 aimDirection = positionInXSeconds + scatterOffset - m_TargetPoint.position;
			Quaternion lookRotation = Quaternion.LookRotation(aimDirection);
			ProjectileHandler.LaunchFlightMiniGameProjectile(m_CharacterConfig.m_Projectile, m_TargetPoint.position, lookRotation, flightMiniGamePlayerControl.transform, null, m_CharacterConfig.m_Damage);
		}
		// After m_ShotsInBurst shots, the burst wait starts and the count resets; otherwise the
		// next shot waits m_ShotInterval. With 3 shots the pattern is: fire, interval, fire,
		// interval, fire, burst wait.
		m_ShotsFired++;
		if (m_ShotsFired >= m_CharacterConfig.m_ShotsInBurst)
		{
			m_BurstTimer.Start(m_CharacterConfig.m_BurstInterval);
			m_ShotsFired = 0;
		}
		else
		{
			m_ShotTimer.Start(m_CharacterConfig.m_ShotInterval);
		}
	}

	/// <summary>
	/// Returns a player with the enemy ahead of them, or null. A player qualifies only if alive,
	/// active and 20 to 200 units away. The player-to-enemy direction must also be within 45
	/// degrees of the player's heading in yaw, and within 45 degrees in its x angle.
	/// </summary>
	private FlightMiniGamePlayerControl FindBestPlayerTarget()
	{
		FlightMiniGamePlayerControl[] playerTargets = MiniGameManager.Instance.PlayerTargets();
		int playerCount = playerTargets.Length;
		int candidateCount = 0;
		for (int i = 0; i < playerCount; i++)
		{
			s_PlayerTargetDistances[i] = float.MaxValue;
			if (!(playerTargets[i] == null) && playerTargets[i].IsActive && !playerTargets[i].IsDead())
			{
				Vector3 playerToEnemy = m_TargetPoint.position - playerTargets[i].transform.position;
				float magnitude = playerToEnemy.magnitude;
				    if (!(magnitude < 20f) && !(magnitude > 200f))
				    {
				        Vector2 xYAngles = playerToEnemy.GetXYAngles();
				        if (!(Mathf.Abs(FloatExt.ConstrainSignedAngle(Mathf.DeltaAngle(xYAngles.y, playerTargets[i].transform.eulerAngles.y))) > 45f))
				        {
				            if (!(Mathf.Abs(FloatExt.ConstrainSignedAngle(xYAngles.x)) > 45f))
				            {
				                // Closer players weigh more, since the weight is 200 minus
				                // distance: 50 units gives 150. Slots for players who don't
				                // qualify keep float.MaxValue.
				                s_PlayerTargetDistances[i] = 200f - magnitude;
				                candidateCount++;
				            }
				        }
				    }
			}
		}
		if (candidateCount == 0)
		{
			return null;
		}
		if (candidateCount == 1)
		{
			// With one candidate, slot 0 still holding float.MaxValue means player 0 failed the
			// checks, so player 1 is returned.
			return (s_PlayerTargetDistances[0] >= 500f) ? playerTargets[1] : playerTargets[0];
		}
		// Two candidates are chosen at random by weight. Distances 50 and 150 give weights 150 and
		// 50, so player 0 is picked 75% of the time.
		float totalWeight = s_PlayerTargetDistances[0] + s_PlayerTargetDistances[1];
		float firstPlayerChance = s_PlayerTargetDistances[0] / totalWeight;
		return (RandomNumber.FloatValue(RandomNumber.Section.Generic) < firstPlayerChance) ? playerTargets[0] : playerTargets[1];
	}

	public void ApplyDamage(float Damage, int PlayerIndex)
	{
		m_CurrentHealth -= Damage;
		// Health at or below 0.5, not 0, counts as a kill here.
		if (!(m_CurrentHealth <= 0.5f))
		{
			return;
		}
		Kill(ApplyVFX: true);
		// A pickup drops only if the character has a pickup table and a random roll is below
		// m_PickupChance. It is thrown in a random horizontal direction at 5 to 7, with an upward
		// speed of 8 to 10.
		if (m_CharacterConfig.m_PickupTable != 0 && RandomNumber.FloatValue(RandomNumber.Section.Generic) < m_CharacterConfig.m_PickupChance)
		{
			Vector3 normalized = (Quaternion.Euler(0f, RandomNumber.FloatValue(RandomNumber.Section.Generic) * 360f, 0f) * Vector3.forward).normalized;
			normalized *= RandomNumber.Range(5f, 7f);
			MiniGameManager.Instance.CreatePickup(m_TargetPoint.position, "FlightMiniGamePickup", m_CharacterConfig.m_PickupTable, null, -1, normalized.WithY(RandomNumber.Range(8f, 10f)));
		}
		MiniGameManager.Instance.AddScore(m_CharacterConfig.m_Score, PlayerIndex);
	}

	private void Kill(bool ApplyVFX = false)
	{
		// Tells the wave config that one spawn is gone, whether it died to damage or reached its
		// path end or duration.
		GameCoreClient.PoolDestroy(this);
		m_WaveConfig.SpawnKilled();
		if (ApplyVFX)
		{
			PooledItemHandler pooledItemHandler = GameCoreClient.PoolInstantiate(m_CharacterConfig.m_DeathVFX, true, false);
			if (pooledItemHandler != null)
			{
				pooledItemHandler.transform.SetParent(GameCoreClient.InstancedObjectRoot, worldPositionStays: false);
				pooledItemHandler.transform.position = m_TargetPoint.position;
			}
		}
	}

	public virtual void HandleIdle(int Layer)
	{
	}

	/// <summary>
	/// EnableFiring restarts both timers at zero and clears the shot count, so a full burst can
	/// start at once.
	/// </summary>
	protected override void ProcessWaypoint(Waypoint _Waypoint)
	{
		base.ProcessWaypoint(_Waypoint);
		if (_Waypoint.EnableFiring())
		{
			m_BurstTimer.Start(0f);
			m_ShotTimer.Start(0f);
			m_ShotsFired = 0;
		}
		else if (_Waypoint.DisableFiring())
		{
			m_BurstTimer.Disable();
		}
	}

	public override void OnMiniGameRestarted()
	{
		GameCoreClient.PoolDestroy(this);
	}

	public override void HitByProjectile(float Damage, int PlayerIndex)
	{
		ApplyDamage(Damage, PlayerIndex);
	}
}
