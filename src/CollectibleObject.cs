/*
 * A world pickup that is launched by physics, falls, then bobs and spins once it settles, and can
 * be collected in two ways: the player walks within range, or a ray hits its vertical click
 * segment. Proximity collection rewards at once. Ray collection first flies the object to the
 * player along two curves over a timer, then rewards. Rewarding plays the active entry's
 * completion effects and then InitiateDestroy hides it and sets the fading flag, after which
 * Update does nothing. A subclass must set m_ActiveEntry before Update runs; OnEnable resets the
 * state flags and registers with the combat manager, and OnDisable deregisters.
 */
using UnityEngine;
using Framework;

[System.Serializable]
public class PickupEntry
{
	public GameObject	m_GameObject;
	
	[GameAsset] public int		m_CollectInitiatedVFX;
	[GameAsset] public int		m_CollectCompleteVFX;
	
	[SFX] public int			m_CollectInitiatedSFX;
	[SFX] public int			m_CollectCompleteSFX;
	
	public CollectibleType		m_PickupType;
	
	private Renderer			m_Renderer;
	
	public Renderer GetRenderer()
	{
		return m_Renderer;
	}
	
	/// <summary>
	/// Looks up the renderer on m_GameObject only while the cache is null, so later calls keep the
	/// first result. GetRenderer returns null until this has run, or when the object has no
	/// Renderer.
	/// </summary>
	public void SetRenderer()
	{
		if ( m_Renderer == null )
		{
			m_Renderer = m_GameObject.GetComponent<Renderer>();	
		}
	}	
}

public class CollectibleObject : MonoBehaviour
{
	public AnimationCurve		m_CollectYCurve;	
	public AnimationCurve		m_CollectXZCurve;
	
	public float				m_SpawnXZVelocity	= 4.0f;
	public float				m_SpawnYVelocity	= 6.0f;
		
	public float				m_LifeTime		= 10.0f;
	
	public float				m_ClickHeight 	= 0.75f;
	public float				m_ClickWidth	= 1.0f;
	
	public float				m_CollectTravelTimeMult = 1.0f;
	/// <summary>
	/// Peak height of the arc that m_CollectYCurve adds during the flight to the player; Collect
	/// recomputes it from the distance to the player.
	/// </summary>
	protected float             m_MaxYHeight    = 1.0f;

	protected Rigidbody			m_RigidBody;
	protected CapsuleCollider	m_Collider;
	protected VFXHandler		m_VFXHandler;
	
	protected Timer				m_LifeTimer;
	protected Timer				m_CollectedTimer;

	protected bool				m_IsFalling;
	protected bool				m_HasLanded;	
	protected bool				m_IsCollected;
	protected bool				m_IsFadingOut;
	
	protected Vector3			m_CollectedPosition;
	
	protected float				m_BobCycle;
	
	protected PickupEntry		m_ActiveEntry;
	
	/// <summary>
	/// Only set here in OnEnable; it gates both proximity collection in Update and
	/// CollectIfRayIntersects.
	/// </summary>
	protected bool				m_IsCollectible;
	
	//======================================================================
	
	public bool IsFadingOut()
	{
		return m_IsFadingOut;
	}
	
	protected virtual void Awake()
	{
		m_RigidBody 	= GetComponent<Rigidbody>();
		m_Collider  	= GetComponent<CapsuleCollider>();
		m_VFXHandler	= GetComponent<VFXHandler>();
		
		m_LifeTimer		= new Timer();
		m_CollectedTimer	= new Timer();
	}
	
	protected Vector3 RandomVelocity()
	{		
		// The heading is uniform around Y. Horizontal speed is drawn from [half, full]
		// m_SpawnXZVelocity and vertical speed from [75%, 100%] m_SpawnYVelocity. With the
		// defaults that gives 2–4 across and 4.5–6 up.
		Quaternion rotationQ = Quaternion.Euler(0.0f, RandomNumber.Range(0.0f, 360.0f), 0.0f);				
		Vector3 velocity = rotationQ * Vector3.forward * RandomNumber.Range( (m_SpawnXZVelocity * 0.5f), m_SpawnXZVelocity );
		velocity += Vector3.up * RandomNumber.Range( (m_SpawnYVelocity * 0.75f), m_SpawnYVelocity );
		
		return velocity;
	}
	
	protected virtual void OnEnable()
	{
		m_RigidBody.isKinematic = false;
		m_Collider.enabled = true;
				
		m_LifeTimer.Start(m_LifeTime);
		m_IsFalling 	= false;	
		m_HasLanded		= false;
		m_IsCollected	= false;
		m_IsFadingOut	= false;
		// A phase near pi makes the sine start at about 0 and then decrease, so the bob starts at
		// the 1.3 rest height and moves down.
		m_BobCycle		= 3.1416f;
		m_IsCollectible	= true;

		GameCoreClient.CombatManager.RegisterPickup(this);		
	}
	
	protected virtual void OnDisable()
	{
		m_LifeTimer.Stop();
		m_CollectedTimer.Stop();
		
		GameCoreClient.CombatManager.DeregisterPickup(this);
	}
	
	protected virtual void Update()
	{	
		// Order matters. Fading beats everything, and collection beats lifetime expiry, so an
		// object flying to the player is never destroyed by its lifetime timer mid-flight.
		if ( m_IsFadingOut )
		{
			return;	
		}
		
		if ( m_IsCollected )
		{
			UpdateCollectedMovement();
			return;
		}

		if ( m_LifeTimer.IsFinished() )
		{		
			InitiateDestroy();
			return;
		}
			
		if ( m_HasLanded )
		{
			m_BobCycle += Time.deltaTime;
			// Moves the visual child's local Y between 1.1 and 1.5 around the 1.3 rest height.
			m_ActiveEntry.m_GameObject.transform.localPosition = Vector3.zero.WithY( 1.3f + Mathf.Sin(m_BobCycle) * 0.2f );
		}
		
		m_ActiveEntry.m_GameObject.transform.Rotate( new Vector3(0.0f, 55.0f, 0.0f) * Time.deltaTime, Space.Self);
		
		UpdateMovementState();

		if ( m_HasLanded && m_IsCollectible && IsPlayerCloseEnoughToCollect() )
		{
			CheckRewardAndDestroy();
		}
	}
	
	/// <summary>
	/// Landing is detected in two phases: first the vertical velocity goes negative (falling), then
	/// it returns to zero or above, for example when resting on ground. OnEnable resets both flags.
	/// </summary>
	protected void UpdateMovementState()
	{
		if ( m_IsFalling == false )
		{
			if ( m_RigidBody.velocity.y < 0 )
			{
				m_IsFalling = true;
			}	
		}
		else if ( m_HasLanded == false )
		{
			if ( m_RigidBody.velocity.y >= 0 )
			{
				m_HasLanded = true;
			}
		}
	}
	
	protected void UpdateCollectedMovement()
	{
		// The result is compared with 1 as a fraction of the collection duration; at 1 or more the
		// flight ends and the reward runs.
		float fraction = m_CollectedTimer.ElapsedTime(true);
		
		if ( fraction >= 1.0f )
		{
			CollectMovementComplete();
			return;
		}
		
		PlayerBase player = PlayerBase.Player;
		
		// The player is read every frame, so the target follows a moving player. The target is the
		// player's position plus half of the capsule top. The XZ curve drives the blend from the
		// start point, and the Y curve adds the arc scaled by m_MaxYHeight.
		Vector3 pos = Vector3.Lerp(m_CollectedPosition, player.transform.position + player.CharacterController().CapsuleTop() * 0.5f, m_CollectXZCurve.Evaluate(fraction));
		
		pos += Vector3.up * m_CollectYCurve.Evaluate(fraction) * m_MaxYHeight;
		
		transform.position = pos;	
	}
	
	protected virtual void CollectMovementComplete()
	{
		RewardAndDestroy();	
	}

	protected virtual void CheckRewardAndDestroy()
	{
		RewardAndDestroy();		
	}

	public virtual void RewardAndDestroy()
	{
		UITutorialController.FirePickupTutorialIfRequired();
		
		if ( m_ActiveEntry.m_CollectCompleteVFX != 0 )
		{
			TriggerCollectVFX(m_ActiveEntry.m_CollectCompleteVFX, m_ActiveEntry.m_PickupType);
		}
		
		if ( m_ActiveEntry.m_CollectCompleteSFX != 0 )
		{
			GameCoreClient.AudioManager.PlaySFX2D(m_ActiveEntry.m_CollectCompleteSFX);
		}
		
		InitiateDestroy();
	}
	
	public virtual void InitiateDestroy()
	{
		Renderer renderer = m_ActiveEntry.GetRenderer();
		
		if ( renderer != null )
		{
			renderer.enabled = false;
		}
		
		m_VFXHandler.DisableEmission();
		m_IsFadingOut = true;
	}
	
	public void PlayCollectVFXAndSFX()
	{
		if ( m_ActiveEntry.m_CollectInitiatedVFX != 0 )
		{
			TriggerCollectVFX(m_ActiveEntry.m_CollectInitiatedVFX, CollectibleType.None);
		}
		
		if ( m_ActiveEntry.m_CollectInitiatedSFX != 0 )
		{
			GameCoreClient.AudioManager.PlaySFX2D(m_ActiveEntry.m_CollectInitiatedSFX);
		}		
	}	

	protected virtual void Collect()
	{
		PlayerBase player = PlayerBase.Player;
		float distance = Vector3Ext.MagnitudeXZ(player.transform.position - transform.position);

        // Example: at an XZ distance of 9 the square root is 3, so the height is 3 and the travel
        // time is 3 × m_CollectTravelTimeMult, clamped to 0.5–2 (2 s with a multiplier of 1). At a
        // distance of 1 the height clamps up to 2 and the time is 1 s.
        m_MaxYHeight = Mathf.Clamp(Mathf.Sqrt(distance), 2.0f, 5.0f) ;

        m_IsCollected = true;
		m_CollectedTimer.Start( Mathf.Clamp(Mathf.Sqrt(distance) * m_CollectTravelTimeMult, 0.5f, 2.0f) );
		
		// The rigidbody is made kinematic and the collider disabled so physics doesn't fight the
		// scripted flight set in UpdateCollectedMovement.
		m_RigidBody.isKinematic = true;
		m_RigidBody.velocity = Vector3.zero;
		m_Collider.enabled = false;
		
		m_CollectedPosition = transform.position;
	}
	
	/// <summary>
	/// Builds a vertical segment of ±m_ClickHeight around the visual and tests the given ray
	/// against it. It collects only when the line distance is under m_ClickWidth and the returned
	/// intersection's y is within 0.001 of zero. It returns true only when Collect was called.
	/// </summary>
	public bool CollectIfRayIntersects(Vector3 RayStart, Vector3 RayEnd)
	{
		if ( m_IsCollectible == false || m_IsCollected )
		{
			return false;
		}

		Vector3 lineIntersection;
		Vector3 rayS = m_ActiveEntry.m_GameObject.transform.position - Vector3.up * m_ClickHeight;
		Vector3 rayE = m_ActiveEntry.m_GameObject.transform.position + Vector3.up * m_ClickHeight;

		float distanceFromLine = MathUtil.LineToLineDistance(RayStart, RayEnd, rayS, rayE, out lineIntersection);

		if ( Mathf.Abs(lineIntersection.y) < 0.001f && distanceFromLine < m_ClickWidth )
		{
			Collect();
			return true;			
		}
		
		return false;
	}	
	
	public float RemainingTime()
	{
		// Collected or fading pickups report float.MaxValue instead of their lifetime remainder.
		if ( m_IsCollected || m_IsFadingOut )
		{
			return float.MaxValue;	
		}
		
		return m_LifeTimer.RemainingTime();
	}
	
	protected void TriggerCollectVFX(int AssetID, CollectibleType Type)
	{
		// The pooled effect spawns at the visual's position and is reparented to the instance
		// root. A Type of None, which PlayCollectVFXAndSFX passes, skips every HUD effect.
		PooledItemHandler handler = GameCoreClient.PoolInstantiate(AssetID, m_ActiveEntry.m_GameObject.transform.position, Quaternion.identity, true);
		handler.transform.SetParent(GameCoreClient.InstancedObjectRoot);

		switch(Type)
		{
		case CollectibleType.Health:
			UIVfx._DoHUDHealthVFX(m_ActiveEntry.m_GameObject.transform.position);
			break;
		case CollectibleType.Mana:
			UIVfx._DoHUDManaVFX(m_ActiveEntry.m_GameObject.transform.position);
			break;
		case CollectibleType.XP:
			UIVfx._DoHUDXPVFX(m_ActiveEntry.m_GameObject.transform.position);
			break;
		}
	}
	
	protected bool IsPlayerCloseEnoughToCollect()
	{
		PlayerBase player = PlayerBase.Player;
		
		if ( player != null && player.IsDead() == false )
		{
			//--- can't use the player's collider, as the size and position are scaled for designers
			if ( (player.transform.position - transform.position).magnitude < 2.0f )
			{
				return true;
			}
		}	
		
		return false;
	}
}
