/*
 * Controls a client-side pet that follows its owner and fights alongside it. InitialisePet records
 * the owner and walks up any chain of pet owners to find the root owner. It then assigns the
 * configs and calls Initialise, which sets m_PetType from tag flags; PetStatsComponent later
 * chooses how to compute stats from that type. InitialiseSpawn places the pet at a clear spot near
 * a position and starts the spawn animation. Each Update steers the pet toward its owner or its
 * combat target, teleports it back near the owner when it strays, and kills it once the owner is
 * gone.
 */
using UnityEngine;
using Framework;
using Newtonsoft.Json;

public class PetControl : NPCBase
{
	/// <summary>
	/// m_Owner is the direct owner passed to InitialisePet, m_RootOwner is the first owner up that
	/// chain that is not itself a pet, and m_PetTarget is what Update navigates toward.
	/// </summary>
	ControllableCharacterBase	m_Owner;
	ControllableCharacterBase	m_RootOwner;
	ControllableCharacterBase	m_PetTarget;

	public PetControl()
	{
		m_CombatHandler = new PetCombatHandler();
		m_StatsComponent = new PetStatsComponent();
	}

	public ControllableCharacterBase Owner()
	{
		return m_Owner;
	}

	public ControllableCharacterBase RootOwner()
	{
		return m_RootOwner;
	}

	public void SetTarget(ControllableCharacterBase Target)
	{
		m_PetTarget = Target;
	}

	public ControllableCharacterBase PetTarget()
	{
		return m_PetTarget;
	}

	/// <summary>
	/// Returns a profile only when the owner is a player; for any other owner the result is null.
	/// Standard pet stats read the level from this profile.
	/// </summary>
	public SyncablePetProfile PetProfile()
	{
		if (m_Owner.IsPlayer())
		{
			PlayerBase Player = m_Owner as PlayerBase;
			UserProfileClient UserProfile = Player.GetUserProfile();
			return UserProfile.GetPetProfile(m_CharacterConfig.id);
		}

		return null;
	}

	public override void SetupAnimationHandlers()
	{
		base.SetupAnimationHandlers();

		m_CharacterAnimationController.AddAnimationHandler(0, "Spawn", HandleSpawn);
	}

	public override void Create()
	{
		base.Create();
		m_PetType = PetType.None;		// set to none so we can change it to use the correct validation below
	}

	public void AttachPetItems()
	{
		// An item or weapon ID of zero means nothing is configured. The main weapon is attached to
		// the right hand and the off-hand weapon to the left.
		foreach (int ItemID in m_NPCConfig.items)
		{
			CharacterAttachmentHandler().AttachItemToIntendedSlot(ItemID);
		}

		if (m_NPCConfig.mainWeapon.weaponItemID != 0)
		{
			CharacterAttachmentHandler().OnItemAttached(m_NPCConfig.mainWeapon.weaponItemID, PetControl.AttachmentPoint.RightHand);
		}

		if (m_NPCConfig.offHandWeapon.weaponItemID != 0)
		{
			CharacterAttachmentHandler().OnItemAttached(m_NPCConfig.offHandWeapon.weaponItemID, PetControl.AttachmentPoint.LeftHand);
		}
	}


	public override void Initialise(CharacterGenericConfig _CharacterGenericConfig, RaceConfig _BaseRaceConfig, CharacterConfig _CharacterConfig)
	{
		enabled					= true;
		m_CharacterCategory		= CharacterCategory.Pet;

		base.Initialise(_CharacterGenericConfig, _BaseRaceConfig, _CharacterConfig);

		// The tags are tested in order and the first match wins: if both PlayerSummoned and
		// Standard are set, the type is PlayerSummoned. Warstone only counts under Standard. If no
		// tag matches, m_PetType keeps the value it had before.
		if ((NPCConfig().m_PetTags & CharacterTags.Pet_PlayerSummoned) != 0)
		{
			m_PetType = PetType.PlayerSummoned;
		}
		else if ((NPCConfig().m_PetTags & CharacterTags.Pet_NPCSummoned) != 0)
		{
			m_PetType = PetType.NPCSummoned;
		}
		else if ((NPCConfig().m_PetTags & CharacterTags.Pet_CardFollower) != 0)
		{
			m_PetType = PetType.CardFollower;
		}
		else if ((NPCConfig().m_PetTags & CharacterTags.Pet_Standard) != 0)
		{
			if ((NPCConfig().m_PetTags & CharacterTags.Pet_Warstone) != 0)
			{
				m_PetType = PetType.StandardWarstone;
			}
			else
			{
				m_PetType = PetType.StandardSpiritAndBattleStone;
			}
		}

		// Stats and abilities are set up after the type is chosen, because the stats component
		// switches on m_PetType.
		m_StatsComponent.SetInitialStats();
		m_CombatHandler.Initialise(m_NPCConfig.abilities);
	}

	public override void OnEnable()
	{
		base.OnEnable();
		m_AbilityEffectHandler.AddPassives();
		GameEventManager.OnXPAwarded.AddListener(OnXPAwarded);
	}

	public override void OnDisable()
	{
		base.OnDisable();
		GameEventManager.OnXPAwarded.RemoveListener(OnXPAwarded);
	}


	void OnXPAwarded(float Amount, int CharacterID)
	{
		if (CharacterID == m_CharacterConfig.id)		// NPCID passed down from server
		{
			// The marker appears at the top of the capsule, and the amount is truncated, so 12.7
			// XP shows as 12.
			UIHitMarkManager.CreateHitMark(this.transform.position + CharacterController().CapsuleTop(), Vector3.up, UIHitMarkManager.HitmarkType.XP, 1, (int)Amount, null);
		}
	}


	Vector3 FindSafeSpawnPosition(Vector3 Position, float MinDistance)
	{
		Vector3 SafeTargetPosition = Position;

		// Up to 60 random horizontal directions are tried, each MinDistance away and one unit up,
		// then dropped to the floor. The first candidate whose 0.39-radius capsule back to the
		// source point hits no terrain or navmesh wall is used. If every try fails, Position
		// itself is kept.
		for (int Index = 0; Index < 60; ++Index)
		{
			Vector3 PositionWorking = Position + Vector3.up + (RandomNumber.InsideUnitSphere().WithY(0.0f).normalized * MinDistance);
			Vector3 ValidatedPosition = PositionWorking.WithY(PhysicsUtil.GetFloorHeightWithCeilingFirst(PositionWorking, Layers.TerrainMask));

			if (!PhysicsUtil.CheckCapsule(ValidatedPosition + Vector3.up, Position + Vector3.up, 0.39f, Layers.TerrainMask | Layers.NavMeshWallsMask))
			{
				SafeTargetPosition = ValidatedPosition;
				break;
			}
		}

		// Just use owner's position instead
		Vector3 OwnerPosition = m_Owner.transform.position;
		Vector3 ValidatedOwnerPosition = SafeTargetPosition;
		// If the chosen point has no clear capsule path to the owner, the owner's own position is
		// used instead.
		if (PhysicsUtil.CheckCapsule(ValidatedOwnerPosition + Vector3.up, OwnerPosition + Vector3.up, 0.39f, Layers.TerrainMask | Layers.NavMeshWallsMask))
		{
			SafeTargetPosition = OwnerPosition;
		}

		return SafeTargetPosition;
	}


	public void InitialiseSpawn(Vector3 Position, float Radius)
	{
		Vector3 SafeTargetPosition = FindSafeSpawnPosition(Position, Radius);

		Quaternion TargetRotation = Quaternion.identity;
		// The pet turns back toward Position only if it landed more than 0.1 away, so a near-zero
		// vector never reaches LookRotation. Only the yaw is applied below.
		if ((Position - SafeTargetPosition).magnitude > 0.1f)
		{
			TargetRotation = Quaternion.LookRotation(Position - SafeTargetPosition);
		}

		CharacterController().SetPositionAndRotation(SafeTargetPosition, Quaternion.Euler(0.0f, TargetRotation.eulerAngles.y, 0.0f));
		InitialiseRotations();

		// The destination is set to the spawn point itself, so navigation starts with no distance
		// to travel.
		m_NavTargetPosition = SafeTargetPosition;
		m_CharacterNavigationHandler.SetDestination(ref m_NavTargetPosition);

		// Spawn VFX
		PooledItemHandler VFX = m_NPCConfig.spawnVFXID != 0 ? GameCoreClient.PoolInstantiate(m_NPCConfig.spawnVFXID) : null;
		if (VFX					!= null)
		{
			VFX.transform.SetParent(GameCoreClient.InstancedObjectRoot, false);
			// The effect sits on the floor under the spawn point, raised 0.01 units.
			VFX.transform.position = SafeTargetPosition.WithY(PhysicsUtil.GetFloorHeight(SafeTargetPosition + Vector3.up, Layers.TerrainMask)) + (0.01f * Vector3.up);
		}


		transform.localScale = Vector3.one;
		if (m_NPCConfig.applyScale)
		{
			// Each axis group draws its own random fraction: x and z share one value, and y gets
			// an independent one.
			m_WorkScale.x = m_WorkScale.z = m_NPCConfig.xzScale.Lerp(RandomNumber.FloatValue());
			m_WorkScale.y = m_NPCConfig.yScale.Lerp(RandomNumber.FloatValue());

			transform.localScale = m_WorkScale;
		}


		m_CharacterAnimationController.SetAnimation("Spawn", 0, -1.0f);
		SetIdleAnim(1, 0.0f, 0.0f);

		AttachPetItems();

		// Rendering is switched off here; InitialisePet switches it back on.
		gameObject.SetRenderState(false);

		m_JustSpawned = true;
	}

	public override void Update()
	{
		base.Update();

		if (IsDead())
		{
			return;
		}

		if (m_Owner == null || m_Owner.IsDead())	// Owner may have gone away
		{
			m_PetTarget = null;
			// The pet kills itself with zero damage, naming itself as the source.
			HandleKillingBlowReceived(this, 0.0f, Element.None, -1);
			return;
		}

		// While the owner is fighting, the pet follows its own combat target, which may be null so
		// that no new destination is set. Otherwise it follows the owner.
		if (m_Owner.CombatHandler().IsInCombat())
		{
			m_PetTarget					= CombatHandler().CurrentTarget();
		}
		else
		{
			m_PetTarget					= m_Owner;
		}

		if (m_PetTarget != null)
		{
			m_CharacterNavigationHandler.SetDestination(m_PetTarget.transform.position);
		}
		HandleGroundMovementWithTargetPoint(true);

		if (!CombatHandler().IsInCombat())
		{
			// Out of combat, the pet snaps to within 2 units of the owner if the owner teleported,
			// the path is longer than 50, or the path is incomplete. Clearing Teleported makes
			// that trigger fire only once.
			if (m_Owner.Teleported || m_CharacterNavigationHandler.DistanceToTravel() > 50.0f || !m_CharacterNavigationHandler.PathComplete)
			{
				m_Owner.Teleported = false;
				Vector3 SafeTargetPosition = FindSafeSpawnPosition(m_Owner.transform.position, 2);
				m_CharacterController.SetPositionAndRotation(SafeTargetPosition, m_Owner.transform.rotation);
				m_CharacterNavigationHandler.CancelNavigation();
			}
		}
	}

	void OnDestroy()
	{

	}

	public override float GetDestinationYRotation()
	{
		// When rotation is disabled by animation rather than by an ability, the pet keeps its
		// locomotion yaw.
		if (CharacterAnimationController().IsRotationDisabled() && !CombatHandler().RotationDisabledByAbility())
		{
			return m_LocomotionRotation.eulerAngles.y;
		}

		if (m_PetTarget != null && m_CombatHandler.HasReachedTarget())
		{
			// The pet faces its target only after reaching it and while still more than about 0.32
			// units away, since the squared distance must exceed 0.1.
			if ((m_PetTarget.transform.position - transform.position).sqrMagnitude > 0.1f)
			{
				return Quaternion.LookRotation(m_PetTarget.transform.position - transform.position, Vector3.up).eulerAngles.y;
			}
		}

		return m_LocomotionRotation.eulerAngles.y;
	}

	public override void HandleSpawn(int Layer)
	{
		// Once the spawn clip is 95% done, the idle animations take over, starting at a random
		// offset.
		if (m_CharacterAnimationController.NormalisedAnimTimeOnLayer(Layer) > 0.95f)
		{
			SetIdleAnim(0, 0.5f, RandomNumber.Range(0.0f, 1.0f));
			SetIdleAnim(1, 0.0f, 0.0f);
		}
	}

    public override void OnDeath()
    {
        base.OnDeath();

        m_CharacterAnimationController.SetAnimation("Death", 0, -1.0f);
        SetIdleAnim(1, -1.0f, 0.0f);

        // Collisions are disabled so the corpse does not block other characters.
        m_CharacterController.DisableCollisions();

        int NPCDeathVFX = NPCConfig().deathVFXID;
        if (NPCDeathVFX != 0)
        {
            PooledItemHandler VFX = GameCoreClient.PoolInstantiate(NPCDeathVFX);
            if (VFX != null)
            {
                VFX.transform.SetParent(GameCoreClient.InstancedObjectRoot, false);
                VFX.transform.position = transform.position;
            }
        }
    }

	public void InitialisePet(NPCGenericConfig _NPCGenericConfig, RaceConfig _NPCRaceConfig, NPCConfig _NPCConfig, ControllableCharacterBase Owner)
	{
		m_Owner						= Owner;
		m_RootOwner					= Owner;
		// The loop climbs through pet owners: for a pet owned by a pet owned by a player, the root
		// owner is the player. Each owner reporting IsPet is treated as a PetControl.
		while (m_RootOwner.IsPet())
		{
			PetControl Control = m_RootOwner as PetControl;
			m_RootOwner = Control.Owner();
		}

		// These fields are assigned before Initialise, which reads NPCConfig() and
		// m_NPCConfig.abilities.
		m_CharacterGenericConfig	= _NPCGenericConfig;
		m_CharacterConfig			= _NPCConfig;
		m_NPCConfig					= _NPCConfig;
		m_CharacterLocomotionConfig	= m_CharacterConfig.locomotion;
		m_CharacterControllerConfig	= m_CharacterConfig.controller;
		m_ControllableCharacterConfig= m_CharacterGenericConfig.character;

		Initialise(_NPCGenericConfig, _NPCRaceConfig, _NPCConfig);

		gameObject.SetRenderState(true);
	}

}
