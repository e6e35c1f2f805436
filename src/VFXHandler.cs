using UnityEngine;
using Framework;

public class VFXHandler : PooledItemHandler 
{
	public enum PoolingType
	{
		None,
		Normal,
		DisableObject,
		DisableVFXHandler
	}

	public enum TargetType
	{
		OneShot,
		Continuous
	}

	// Slots of an ability's casting VFX; hands and feet use both, one per side.
	public enum VisualEffectType
	{
		Static_AbilityVFX,
		ChannelledCastEffect,
		MAX_TYPES
	}

	public class ParticleSystemInfo
	{
		public ParticleSystemInfo(ParticleSystem _ParticleSystem)
		{
			m_ParticleSystem		= _ParticleSystem;		
			m_Renderer				= _ParticleSystem.GetComponent<ParticleSystemRenderer>();
			m_RenderState 			= m_Renderer.enabled;
			m_IgnoreParticleLife	= false;

			// This is to take into account the Debris VFX. the large lifetime of the Debris VFX causes it to be alive for the entirety of the game.
			// ignoring mesh emitters, we only need to check the one constant.
			if(m_Renderer.renderMode == ParticleSystemRenderMode.Mesh && 
				m_ParticleSystem.main.startLifetime.constant > 10.0f)
			{
				m_IgnoreParticleLife = true;
			}
		}

		public ParticleSystem			m_ParticleSystem;
		public ParticleSystemRenderer	m_Renderer;
		public bool						m_RenderState;	
		public bool						m_IgnoreParticleLife;
	};

	// Inspector VARIABLES
	public bool				m_MaintainDefaultRotation		= false;	
	public bool				m_ReparentOnEmissionDisabled	= false;
	public bool				m_SetSkinnedMeshRender			= false;
	public TargetType		m_TargetType					= TargetType.OneShot;
	// Private variables
	private PoolingType			m_PoolingType				= PoolingType.Normal;
	private float				m_LifeTime					= 0.0f;				// How long this prefab is alive for. If not zero, we'll destroy after the timer is up
	private float				m_MaxLifeTime				= 0.0f;
	protected ParticleSystemInfo[]		m_ParticleSystems;
	private VFXTargeter			m_VFXTargeter				= null;
	private Vector3				m_LocalPosition				= Vector3.zero;
	private Quaternion			m_LocalRotation				= Quaternion.identity;
	private Renderer			m_MeshRenderer				= null;

	public void SetPoolingType(PoolingType Type)
	{
		m_PoolingType = Type;
	}
	
	public bool HasTargeter()
	{		
		return m_VFXTargeter != null;
	}

	public override void PoolReset() 
	{
		base.PoolReset();

		// Reset VFX lifetime for next spawn.
		m_LifeTime = -1.0f;

		// Reset Position & Rotation
		transform.localPosition = m_LocalPosition;
		transform.localRotation = m_LocalRotation;

		// Restore the render state if it has been changed before.
		foreach(var particleSystem in m_ParticleSystems)
		{
			particleSystem.m_Renderer.enabled = particleSystem.m_RenderState;
		}

		// Reset Mesh Renderer if there is one.
		SetMeshRenderer(null);

		// By enabling ourselves after, we'll run the OnEnable() call.
		enabled = true;
	}
	
	public void Awake()
	{
		m_LocalPosition		= transform.localPosition;
		m_LocalRotation 	= transform.localRotation;
		m_VFXTargeter		= GetComponentInChildren<VFXTargeter>(true);
		m_MeshRenderer		= GetComponentInChildren<MeshRenderer>();
	}

	// OnEnable() is called every time this path is spawned becuase we have "Pool Objects" checked in our instance script
	public virtual void OnEnable() 
	{
		// Awake is not called if the gameobject is not active, so the arrays are setup in the OnEnable()-call.
		if( m_ParticleSystems.IsNullOrEmpty() )
		{
			// Cache the Particle Systems in this path
			var particleSystems = GetComponentsInChildren<ParticleSystem>(true);
			int count	= particleSystems.Length;
			m_ParticleSystems = new ParticleSystemInfo[ count ];

			// Loop through all particleSystems and cache them
			for(int i = 0; i < count; i++)
			{
				m_ParticleSystems[i] = new ParticleSystemInfo( particleSystems[i] );
			}

			// Fix for incorrectly repooling infinitely long lasting objects. Even if user has set the lifetime right.
			FindAndSetMaxLifetimeToFixBugInUnity531();
		}

		// Re-set lifetime
		m_LifeTime = m_MaxLifeTime;

		// Enable emission of Particle Systems in this path
		foreach(var particleSystem in m_ParticleSystems)
		{
			var emission	= particleSystem.m_ParticleSystem.emission;
			emission.enabled= true;
		}

		if( m_MeshRenderer != null )
		{
			m_MeshRenderer.enabled = true;
		}
	}
	
	public virtual void OnDisable() 
	{
		// Repool myself when disabled and we know this is only be enabled by child scripts, not by the pooler
		if(m_PoolingType == PoolingType.Normal) 
		{
			GameCoreClient.PoolDestroy( this );
		}
	}
	
	public void ForceRepool()
	{
		if( gameObject.activeInHierarchy ) 
		{
			// PoolingType is set to None so that OnDisable, fired while PoolDestroy deactivates
			// the object, does not pool it a second time; it goes back to Normal afterwards.
			m_PoolingType = VFXHandler.PoolingType.None;
			GameCoreClient.PoolDestroy( this );
			m_PoolingType = VFXHandler.PoolingType.Normal;
		}
	}

	// Fix for aa bug in Unity 5.6.0 and 5.3.3, probably the other 5.3.x versions.
	// Mesh particle systems jump to max lifetime if its starting lifetime is 0 or smaller.
	// Can/should be removed once fixed in 5.6.x. I dont know the version Unity changed it for.
	private void FindAndSetMaxLifetimeToFixBugInUnity531()
	{
		// -1 means no timer; it stays -1 when every system is looping or has emission disabled.
		m_MaxLifeTime = -1.0f;

		// Find highest lifetime for all systems and set this as max lifetime.
		foreach(var particleSystem in m_ParticleSystems)
		{
			// A single looping system keeps the whole handler at -1, so it is never timed out and
			// only stops when DisableEmission is called.
			if(particleSystem.m_ParticleSystem.main.loop)
			{
				// Positive lifetime will never end. We keep lifetime at -1.0f and return
				m_MaxLifeTime = -1.0f;
				return;
			}
			if(particleSystem.m_ParticleSystem.emission.enabled)
			{
				// A non-looping system's last particle can outlive it by up to duration plus the
				// longest start lifetime, e.g. 2 s + 1.5 s gives 3.5 s.
				float lifetime = particleSystem.m_ParticleSystem.main.duration + particleSystem.m_ParticleSystem.main.startLifetime.constantMax;
				if(lifetime > m_MaxLifeTime)
				{
					m_MaxLifeTime = lifetime;
				}
			}
		}
	}

	// Use this to manually set the particles lifetime to fade into itself pr mergebaked VFX request
	public void SetLifetime(float LifeTime)
	{
		m_LifeTime = LifeTime;
	}

	void LateUpdate()
	{
		// Set the angle based on the default call don't change.
		if (m_MaintainDefaultRotation) 
		{ 
			transform.rotation = m_LocalRotation; 
		}

		// If VFX is lifetime is valid we'll disable the emission after lifetime has passed and leave the particles alive. If all particles are diabled, we'll (re)pool this VFX
		if( m_LifeTime > 0.0f )
		{
			// The countdown only stops emission; existing particles keep playing and the repool
			// happens later, once IsAlive reports nothing left.
			m_LifeTime -= Time.deltaTime;

			if( m_LifeTime <= 0.0f ) 
			{
				DisableEmission();
			}
		}
		else if( !IsAlive() )
		{
			if( m_PoolingType == PoolingType.DisableObject )
			{ 
				gameObject.SetActive( false ); 
			}
			else 
			{ 
				enabled = false; 
			}
		}
	}
	
	/// <summary>
	/// Disables the emission and reparents the VFXHandler transform to InstancedObjectRoot
	/// </summary>
	/// 
	public void DisableEmission()
	{
		if (!gameObject.activeInHierarchy)
		{
			//When setting MeshRenderer.enabled = false, the object goes into Standby. When setting it to true again, it has the opposite effect.
			return;
		}

		if( m_MeshRenderer != null )
		{
			m_MeshRenderer.enabled = false;
		}

		// Reset lifetime
		m_LifeTime = -1.0f;
		// Disable emission of Particle Systems in this path
		foreach(var particleSystem in m_ParticleSystems)
		{
			var emission	= particleSystem.m_ParticleSystem.emission;
			emission.enabled	= false;
		}

		//Reparent this VFX to the ObjectRoot, keeps the gameobject from be deactivated if the parent the VFX was spawned on is deactivated.
		if (m_ReparentOnEmissionDisabled)
		{
			// The world position is kept so the effect stays in place when it moves out of the
			// spawning parent.
			transform.SetParent(GameCoreClient.InstancedObjectRoot, true);
		}		
	}

    public void EnableEmission() {
        if ( !gameObject.activeInHierarchy ) {
            // Reactivating the object fires OnEnable, which restarts the lifetime; the -1 below
            // then cancels that countdown.
            gameObject.SetActive( true );
        }
        if (m_MeshRenderer != null) {
            m_MeshRenderer.enabled = true;
        }
        // Reset lifetime
        m_LifeTime = -1.0f;       
        // Enable emission of Particle Systems in this path
        foreach(var particleSystem in m_ParticleSystems) {
            var emission = particleSystem.m_ParticleSystem.emission;
            emission.enabled = true;
        }
    }
	
	// Return true if any particle system is emitting or have particles alive
	private bool IsAlive()
	{
		// Mesh Renderer is:	
		// Only enabled when running an animation like VFX_Spawn_Deselect_Circle.
		// Only enabled when emitting or have child particles with remaining life. Parent will only have child if we 
		if( m_MeshRenderer != null && m_MeshRenderer.enabled)
		{
			return true;
		}

		// Loop through systems
		foreach(var ParticleSystem in m_ParticleSystems) 
		{
			// Error avoidance - just for safety if VFX Handler has changed and Awake has not been called.
			if(ParticleSystem == null)
			{
				continue;
			}

			// Inactive child systems cannot emit, so they are skipped instead of keeping the
			// handler alive.
			if(!ParticleSystem.m_ParticleSystem.gameObject.activeInHierarchy)
			{
				continue;
			}

			//Ignore particle life for special particles.
			bool IgnoreParticleCheck = ParticleSystem.m_IgnoreParticleLife;

			// If there is not more emission and no more particles, we'll ignore it.
			bool Emission		= ParticleSystem.m_ParticleSystem.emission.enabled;
			int numParticles = ParticleSystem.m_ParticleSystem.particleCount;
			// Emission is off here, so leftover particles keep the instance alive unless this
			// system ignores particle life.
			if(!Emission && !IgnoreParticleCheck && numParticles > 0)
			{ 
				// At least 1 particle system is not empty, so this instance is still alive
				return true;
			}

			// Emission is active, so this instance is still alive
			if(Emission)
			{
				return true;
			}			
		}

		return false;
	}

	public void SetTarget(Vector3 Position, bool OneShot = true)
	{
		// A OneShot handler accepts only one-shot targets; a Continuous one also accepts repeated
		// updates.
		if(m_VFXTargeter == null || (m_TargetType == TargetType.OneShot && OneShot == false))
		{
			return;
		}

		 m_VFXTargeter.SetToTarget(Position);
	}

    public void SetMeshRenderer( SkinnedMeshRenderer _MeshRenderer ) 
    {
        // Does nothing unless enabled in the Inspector, which includes the null reset made during
        // PoolReset.
        if(!m_SetSkinnedMeshRender)
        {
            return;
        }

        // Loop through systems
        foreach(var ParticleSystem in m_ParticleSystems) 
        {
            if(ParticleSystem.m_ParticleSystem.shape.shapeType == ParticleSystemShapeType.SkinnedMeshRenderer)
            {
                var shape = ParticleSystem.m_ParticleSystem.shape;
                shape.skinnedMeshRenderer = _MeshRenderer;
            }
        }
    }
};
