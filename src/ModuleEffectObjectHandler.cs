/*
 * Runs ability modules from a spawned effect object over its lifetime. Initialise records the
 * source, ability and origin, resolves components and adjusts the flags, and it must run before
 * Update. After the activation delay, Update enables the trigger and fires the activation module.
 * It then ticks the interval module, wanders within a leash radius, and fires the expire module
 * when the duration ends. Trigger contacts fire the proximity module and use up charges, while
 * physical collisions fire the collision module and either bounce the heading or stop movement.
 * Once DestroyObject clears m_IsActive, ProcessModule ignores every further call.
 */
using Newtonsoft.Json;
using System;
using Framework;
using UnityEngine;

public class ModuleEffectObjectHandler : MonoBehaviour
{
    /// <summary>
    /// Bits combined in m_ObjectFlags and each tested by one of the private helpers below.
    /// </summary>
    [Flags]
    public enum ObjectFlags
    {
        RunsOnInterval = 1,
        HasMovement = 1 << 1,
        ActivateTrigger = 1 << 2,
        CollideWithTerrain = 1 << 3,
        InitialiseToSourceRotation = 1 << 4,
        CanChangeDirection = 1 << 5,
        SetToFloorOnSpawn = 1 << 6,
    }

	[Serializable]
	public class MovementData
	{
		public float m_Speed;
		public float m_DirectionChangeInterval;
		public float m_TurnLerp;
		public float m_VisualTurnLerp;
		public float m_LeashRadius;
		public bool m_RotateToFacing;
	}

	[Serializable]
	public class IntervalData
	{
		public float m_TickInterval;
		public bool m_TickOn0;

		[ModuleAttribute]
		public int m_Module;
	}

	public int m_MaxInstances;
    /// <summary>
    /// Reset to m_MaxUses in Initialise and reduced by one on each trigger contact.
    /// </summary>
    private int m_UsesRemaining;
    public int m_MaxUses = 1;
    public int m_Duration;

    [BitMask(typeof(ObjectFlags))]
    public ObjectFlags m_ObjectFlags;

    [ModuleAttribute]
    public int m_ActivationModule;

    [ModuleAttribute]
    public int m_ProximityModule;

    [ModuleAttribute]
    public int m_ExpireModule;

    [ModuleAttribute]
    public int m_OnCollisionModule;
	
	public float m_ActivationDelay;

	public IntervalData m_IntervalData;
    public MovementData m_MovementData;

	private int m_AssetID;
    private Ability m_SourceAbility;
	private ControllableCharacterBase m_Source;

	private Timer m_DurationTimer;
	private Timer m_ActivationTimer;
    private Timer m_IntervalTimer;
    private Timer m_DirectionChangeTimer;

    private Collider m_TriggerCollider;
    private Vector3 m_Origin;
    private float m_DestinationYRotation;
    private float m_CurrentYRotation;
    private float m_VisualRotation;
    private float m_YVelocity;

    private VFXHandler m_VFXHandler;
    private ObjectController m_ObjectController;
    private bool m_IsActive;
    private float m_Speed;
    private float m_ActiveLeashRadius;

    /// <summary>
    /// The timers are built here so they exist before Initialise or OnDisable touches them.
    /// </summary>
    public ModuleEffectObjectHandler()
	{
        m_DurationTimer = new Timer();
		m_ActivationTimer = new Timer();
        m_IntervalTimer = new Timer();
        m_DirectionChangeTimer = new Timer();
    }

	public int AssetID()
    {
        return m_AssetID;
    }

    public ControllableCharacterBase Source()
    {
        return m_Source;
    }

    private bool RunsOnInterval()
    {
        return (m_ObjectFlags & ObjectFlags.RunsOnInterval) != 0;
    }

    private bool ActivateTrigger()
    {
        return (m_ObjectFlags & ObjectFlags.ActivateTrigger) != 0;
    }

    private bool HasMovement()
    {
        return (m_ObjectFlags & ObjectFlags.HasMovement) != 0;
    }

    private bool CollideWithTerrain()
    {
        return (m_ObjectFlags & ObjectFlags.CollideWithTerrain) != 0;
    }

    private bool InitialiseToSourceRotation()
    {
        return (m_ObjectFlags & ObjectFlags.InitialiseToSourceRotation) != 0;
    }
    
    private bool CanChangeDirection()
    {
        return (m_ObjectFlags & ObjectFlags.CanChangeDirection) != 0;
    }

    private bool SetToFloorOnSpawn()
    {
        return (m_ObjectFlags & ObjectFlags.SetToFloorOnSpawn) != 0;
    }

    public float RemainingTime()
	{
		if(m_ActivationTimer.IsRunning())
        {
			// Before activation, the remaining time counts the unspent delay plus the full
			// duration, so 0.5 s of delay left with a duration of 10 gives 10.5.
			return m_ActivationTimer.RemainingTime() + m_Duration;
		}

		return m_DurationTimer.RemainingTime();
	}

    public void OnDisable()
    {
		m_DurationTimer.Stop();
		m_ActivationTimer.Stop();
        m_IntervalTimer.Stop();
        m_DirectionChangeTimer.Stop();
    }

    public void Initialise(int AssetID, ControllableCharacterBase Source, Ability SourceAbility)
    {
        m_AssetID = AssetID;
        m_Source = Source;
        m_Origin = Source.transform.position;
		m_SourceAbility = SourceAbility;
        m_Speed = m_MovementData.m_Speed;

        m_ActivationTimer.Start(m_ActivationDelay, false);

        m_TriggerCollider = GetComponent<Collider>();

        if(m_TriggerCollider != null)
        {
            // The trigger stays off until activation; Update turns it on only if ActivateTrigger
            // is set.
            m_TriggerCollider.enabled = false;
        }

        m_VFXHandler = GetComponent<VFXHandler>();
        if(m_VFXHandler == null)
        {
            Debug.LogError("Failed to find VFXHandler for object " + gameObject.name);
        }
        m_ObjectController = GetComponentInChildren<ObjectController>();

        if(m_ObjectController == null)
        {
            // Without an ObjectController the terrain flag is cleared, so the code paths that use
            // the controller are never taken.
            m_ObjectFlags &= ~ObjectFlags.CollideWithTerrain;
        }
        if(!CollideWithTerrain())
        {
            if(m_ObjectController != null)
            {
                m_ObjectController.Disable();
            }
        }
		if(CollideWithTerrain())
		{
			m_ObjectController.SetRotateToFacing(m_MovementData.m_RotateToFacing);
		}

		if(HasMovement())
        {
            m_ActiveLeashRadius = m_MovementData.m_LeashRadius;
            if(Source.IsNPC())
            {
                NPCBase npc = Source as NPCBase;
                NPCCombatHandler combatHandler = npc.CombatHandler() as NPCCombatHandler;
                m_Origin = combatHandler.LeashOrigin();
                float distanceFromLeashOrigin = (transform.position - m_Origin).magnitude;
                // For an NPC source, the leash is centred on the NPC's leash origin and widened to
                // reach the spawn point. For example, a radius of 5 with the object 8 away becomes
                // 9.
                m_ActiveLeashRadius = Mathf.Max(m_MovementData.m_LeashRadius, distanceFromLeashOrigin + 1.0f);
            }

            if(InitialiseToSourceRotation())
            {
                m_DestinationYRotation = Source.transform.rotation.eulerAngles.y;
            }
            else
            {
                // Without CanChangeDirection, the destination heading keeps its existing value.
                SetNewTargetPosition();
            }
            // Starting all three headings equal means the object doesn't turn on its first frame.
            m_CurrentYRotation = m_VisualRotation = m_DestinationYRotation;
        }

        if(SetToFloorOnSpawn())
        {
            Vector3 position = transform.position;
            SetYPositionToFloor(ref position);
            transform.position = position;
        }

		// The duration timer starts only when activation happens in Update.
		m_DurationTimer.Disable();
		m_UsesRemaining = m_MaxUses;
        m_IsActive = true;
    }

    public void Update()
    {
        // Nothing else runs until the activation delay has finished.
        if(!m_ActivationTimer.IsFinished())
        {
            return;
        }
        // This branch runs once: the activation timer is stopped inside it, so on later frames it
        // is both finished and stopped.
        if(!m_ActivationTimer.IsStopped())
        {
            if(ActivateTrigger() && m_TriggerCollider != null)
            {
                m_TriggerCollider.enabled = true;
            }
            // Overlap is how far this frame ran past the delay. Subtracting it keeps later timers
            // aligned to the true activation moment, so a 0.02 s overshoot with a duration of 10
            // starts the timer at 9.98.
            float overlapTime = m_ActivationTimer.OverlapTime();
            m_DurationTimer.Start(m_Duration - overlapTime, false);

            ProcessModule(m_ActivationModule, m_Source);
            m_ActivationTimer.Stop();

            if(RunsOnInterval())
            {
                m_IntervalTimer.Start(m_IntervalData.m_TickInterval - overlapTime, false);

                // With m_TickOn0 the interval module also fires at activation; otherwise the first
                // tick comes one interval later.
                if(m_IntervalData.m_TickOn0)
                {
                    ProcessModule(m_IntervalData.m_Module, m_Source);
                }
            }

            if(HasMovement())
            {
				m_DirectionChangeTimer.Start(m_MovementData.m_DirectionChangeInterval - overlapTime, false);
                m_YVelocity = 0.0f;
            }
        }
        if(RunsOnInterval() && m_IntervalTimer.IsFinished())
        {
            ProcessModule(m_IntervalData.m_Module, m_Source);

            float overlapTime = m_IntervalTimer.OverlapTime();
            // Restarting minus the overshoot prevents drift, so an interval of 1 overshot by 0.03
            // next runs for 0.97.
            m_IntervalTimer.Start(m_IntervalData.m_TickInterval - overlapTime, false);
        }

        if(HasMovement())
        {
            UpdateMovement();
        }

        if(m_IsActive && m_DurationTimer.IsFinished())
        {
            // The expire module must run before DestroyObject, because ProcessModule ignores calls
            // once the object is inactive.
            ProcessModule(m_ExpireModule, m_Source);
            DestroyObject();
        }
    }

    private void HandleFlooring(ref Vector3 Position)
    {
        float height = Framework.PhysicsUtil.GetFloorHeight(Position + Vector3.up * 2.0f, Layers.TerrainMask, 20, -1);
        // Within 0.25 above the floor, or anywhere below it, the position snaps to the floor and
        // vertical speed resets. Higher up, it falls with accumulated gravity; for example, a
        // floor at 10 and y = 10.2 snaps.
        if (height + 0.25f > Position.y)
        {
            Position.y = height;
            m_YVelocity = 0.0f;
        }
        else
        {
            m_YVelocity += Physics.gravity.y * Time.deltaTime;
            Position.y += m_YVelocity * Time.deltaTime;
        }
    }

    private void SetYPositionToFloor(ref Vector3 Position)
    {
        // Gives a hard snap with no falling, used at spawn and when pulled back inside the leash.
        Position.y = Framework.PhysicsUtil.GetFloorHeightWithCeilingFirst(Position, Layers.TerrainMask, 100.0f, -1);
        m_YVelocity = 0.0f;
    }

    private void SetNewTargetPosition()
    {
        if(CanChangeDirection())
        {
            // Picks a random point on the leash circle around the origin and heads toward it.
            // Atan2(x, z) gives degrees, with 0 facing +z.
            Vector3 random = RandomNumber.InsideUnitSphere(RandomNumber.Section.Generic).WithY(0.0f).normalized * m_ActiveLeashRadius;
            random += m_Origin;
            Vector3 desiredDirection = random - transform.position;
            m_DestinationYRotation = Mathf.Atan2(desiredDirection.x, desiredDirection.z) * Mathf.Rad2Deg;
        }
    }

    private void UpdateMovement()
    {
        Vector3 distanceFromOrigin = (transform.position - m_Origin).WithY(0.0f);
        // Past the leash, the object takes a new heading immediately and is pulled to just inside
        // the radius, so it is not outside again next frame.
        if(distanceFromOrigin.magnitude > m_ActiveLeashRadius)
        {
            SetNewTargetPosition();
			m_DirectionChangeTimer.Start(m_MovementData.m_DirectionChangeInterval, false);
			m_CurrentYRotation = m_DestinationYRotation;
            Vector3 adjustedPosition = m_Origin + (distanceFromOrigin.normalized * (m_ActiveLeashRadius - 0.001f));
			SetYPositionToFloor(ref adjustedPosition);
            if(CollideWithTerrain())
            {
                m_ObjectController.SetPosition(adjustedPosition);
            }
            else
            {
                transform.position = adjustedPosition;
            }
        }

        if(m_DirectionChangeTimer.IsFinished())
        {
            float overlapTime = m_DirectionChangeTimer.OverlapTime();
            m_DirectionChangeTimer.Start(m_MovementData.m_DirectionChangeInterval - overlapTime, false);
            SetNewTargetPosition();
        }

        // Two-stage smoothing: the movement heading lags the destination, and the visual heading
        // lags the movement heading.
        m_CurrentYRotation = Mathf.LerpAngle(m_CurrentYRotation, m_DestinationYRotation, Framework.FloatExt.FrameCompensatedInterpRate(m_MovementData.m_TurnLerp));
        m_VisualRotation = Mathf.LerpAngle(m_VisualRotation, m_CurrentYRotation, Framework.FloatExt.FrameCompensatedInterpRate(m_MovementData.m_VisualTurnLerp));

        Quaternion moveVector = Quaternion.Euler(0.0f, m_CurrentYRotation, 0.0f);

        if(CollideWithTerrain())
        {
            m_ObjectController.SetForwardRotation(m_VisualRotation);
            m_ObjectController.Move(moveVector * (m_Speed * Vector3.forward));
        }
        else
        {
            Vector3 position = transform.position;

            position += moveVector * (m_Speed * Vector3.forward * Time.deltaTime);

            HandleFlooring(ref position);
            transform.position = position;

            if(m_MovementData.m_RotateToFacing)
            {
                transform.rotation = Quaternion.Euler(transform.rotation.eulerAngles.WithY(m_VisualRotation));
            }
        }
    }

	private void ProcessModule(int ModuleID, ControllableCharacterBase _Character)
    {
        if(!m_IsActive)
        {
            return;
        }

		// A module ID of 0 means none. Effects are added through the given character's handler,
		// but m_Source stays the source passed along.
		if(ModuleID != 0 && m_Source != null)
        {
            _Character.AbilityEffectHandler().AddModuleExternal(m_SourceAbility, m_Source, transform.position, transform.rotation, ModuleID, null, -1);
        }
    }

    public void DestroyObject()
    {
        // Clearing the flag first blocks any further module processing for this object.
        m_IsActive = false;

        GameCoreClient.ModuleEffectObjectManager.Dereference(this);
		
		if(m_VFXHandler != null && m_VFXHandler.enabled)
		{
            m_VFXHandler.DisableEmission();
		}

	}

    public void OnTriggerEnter(Collider collider)
    {
        ControllableCharacterBase character = GameCoreClient.NPCManager.FindCharacterByCollider(collider);
        if (character != null)
        {
            ProcessModule(m_ProximityModule, character);
        }

        // Every trigger contact uses a charge, whether or not a character was found. With
        // m_MaxUses 1 the first contact destroys the object, and with 0 contacts never do.
        if(m_UsesRemaining > 0)
        {
            --m_UsesRemaining;
            if (m_UsesRemaining < 1)
            {
                DestroyObject();
            }
        }
    }

    public void RemoveObject(bool ApplyExpireModules)
    {
        // The guard stops a second expire module or dereference on an object that is already
        // inactive.
        if (m_IsActive)
        {
            if(ApplyExpireModules)
            {
                ProcessModule(m_ExpireModule, m_Source);
            }
            DestroyObject();
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (m_OnCollisionModule != 0)
        {
            ProcessModule(m_OnCollisionModule, m_Source);
        }

        if (CanChangeDirection())
        {
            Vector3 normal = collision.contacts[0].normal;
            Vector3 incomingDirection = new Vector3(Mathf.Sin(m_CurrentYRotation * Mathf.Deg2Rad), 0.0f, Mathf.Cos(m_CurrentYRotation * Mathf.Deg2Rad));
            // Projects the heading onto the contact normal. Subtracting that projection twice
            // mirrors the heading off the surface.
            var projection = Vector3.Dot(incomingDirection, normal) / Vector3.Dot(normal, normal) * normal;
            var laser_outDir = incomingDirection - projection;
            var newDirection = laser_outDir - projection;
            // Scaling the vector doesn't change the Atan2 heading computed from it.
            newDirection = newDirection * 5.0f; // Kind of an arbitrary length

            // rotate a bit randomly
            Quaternion randomErrorOffset2 = Quaternion.Euler(0, RandomNumber.Range(-20.0f, 20.0f), 0);
            newDirection = randomErrorOffset2 * newDirection;

            // The bounce heading, with up to ±20° of random yaw, replaces both the current and the
            // destination heading, so there is no turn lerp.
            m_CurrentYRotation = m_DestinationYRotation = Mathf.Atan2(newDirection.x, newDirection.z) * Mathf.Rad2Deg;
            randomErrorOffset2 = Quaternion.Euler(0.0f, m_CurrentYRotation, 0.0f);
            if (CollideWithTerrain())
            {
                // The controller gets an immediate push along the new heading.
                m_ObjectController.Move(randomErrorOffset2 * (m_Speed * Vector3.forward));
            }
        }
        else
        {
            // Objects that can't change direction stop moving at their first collision but keep
            // their other timers.
            m_Speed = 0;
        }
    }
}
