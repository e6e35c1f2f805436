using UnityEngine;
using Framework;
using System;

public class CharacterBase : MonoBehaviour {
	public enum AttachmentPoint
	{
		None,
		LeftHand,
		RightHand,
		Back,
	};

	public enum CharacterCategory
	{
		Player,
		NPC,
		Pet,
		UI,
	};
	public enum PetType
	{
		None					= 0,
		PlayerSummoned			= 1,
		StandardWarstone		= 2,
		StandardSpiritAndBattleStone 	= 3,
		CardFollower			= 4,
		Mercenary				= 5,
		NPCSummoned             = 6,
	};

	// Cached transform, set on create
	private Transform		thisTransform;
	/// <summary>
	/// Hides Component.transform with the copy cached in Create; it is null until Create runs.
	/// </summary>
	public  Transform		transform { get { return thisTransform;}}

	public PetType m_PetType			= PetType.None;

	// Character visual appearance and associated data
	public CharacterConfig	m_CharacterConfig;		// DB config for entire character (race, stats, level, etc)
	public int m_CharacterLevel = 1;
	
	// Setup
	Order					m_Order;					// sets action order for action execution, units on the same order will execute at the same time

	// Character animation
	protected CharacterBase.CharacterCategory m_CharacterCategory;

	protected Animator 			m_Animator  			= null;
	protected bool 				m_AreAnimsMirrored 		= false;

	// Transforms for VFX hookups
	protected Transform[]		m_VFXAttachBones		= null;
	SkinnedMeshRenderer			m_Renderer				= null;
	public RaceConfig			m_RaceConfig				= null;

	// Attachments
	[Separator]
	[SerializeField] protected CharacterAttachmentHandler		m_CharacterAttachmentHandler = new CharacterAttachmentHandler();

	public CharacterRace		Race() 				{ return m_CharacterConfig.race;		}
	public Order				Order() 			{ return m_Order;						}
	public Element				BaseElement()		{ return m_CharacterConfig.baseElement; }
	public virtual int			CharacterLevel()	{ return m_CharacterLevel;				}
	public bool	IsNPC()						{ return m_CharacterCategory == CharacterBase.CharacterCategory.NPC; 	}
	public bool	IsPlayer()					{ return m_CharacterCategory == CharacterBase.CharacterCategory.Player; }
	public bool	IsPet()						{ return m_CharacterCategory == CharacterBase.CharacterCategory.Pet; }
	public bool IsNPCPet()					{ return m_CharacterCategory == CharacterBase.CharacterCategory.Pet && m_PetType == PetType.NPCSummoned;}
	public bool IsPlayerPet()				{ return m_CharacterCategory == CharacterBase.CharacterCategory.Pet && m_PetType != PetType.NPCSummoned;}
	public bool	IsUICharacter()				{ return m_CharacterCategory == CharacterBase.CharacterCategory.UI; 		}
	public bool				AreAnimsMirrored() 	{ return m_AreAnimsMirrored; }

	public Transform		VFXAttachBone(VFXAttachPoints Bone)	{ return m_VFXAttachBones[(int)Bone]; }
	public SkinnedMeshRenderer Renderer()		{ return m_Renderer; }

	public bool				IsOnScreen()
	{
		if(m_Renderer != null)
		{
			return m_Renderer.isVisible;
		}

		return false;
	}

	public CharacterAttachmentHandler	CharacterAttachmentHandler() 	{ return m_CharacterAttachmentHandler;}

	// Create/destroy
	public virtual void Create()
	{
		thisTransform = base.transform;

		m_Animator = GetComponent<Animator>();

		// Cache mesh for renderer MUST BE CALLED AFTER VISIBLE OBJECT GETS SET UP (Attaches gameobject)
		m_Renderer = base.GetComponentInChildren<SkinnedMeshRenderer>();

		// Add helper to get info about state of the skinned mesh renderer
		CharacterRenderMessageProxy msg = m_Renderer.gameObject.AddComponent<CharacterRenderMessageProxy>();
		msg.characterBase = this;

		// Runs before the VFX bone array exists; SetupBoneReferences in Initialise needs this
		// array, so Create must come first.
		m_CharacterAttachmentHandler.Create(this);

		// Setup attachment points...
		m_VFXAttachBones 			= new Transform[8];
	}

	// Hookup base controlling character resources (from corresponding tables etc)
	public virtual void Initialise(CharacterGenericConfig _CharacterGenericConfig, RaceConfig _BaseRaceConfig, CharacterConfig _CharacterConfig)
	{
		// Setup basic character appearance / config based on race chosen. 
		m_RaceConfig = _BaseRaceConfig;

		// Initialise bone refs from database race entry
		SetupBoneReferences();

		// Set base "Order" from element / race. Used for determining action sequence
		m_Order = CombatData.GetOrderFromElement(BaseElement());
	}
	
	public void ParentTransformToVFXAttachmentPoint(VFXHandler _VFXHandler, VFXAttachPoint AttachPoint, int Index = -1) 
	{
		Transform VFXTransform = VFXAttachmentTransform(AttachPoint, Index);
		
		_VFXHandler.transform.SetParent(VFXTransform, false);
		
		// Inject SMR reference for modifying vertex colours, or any effect needing spawn proximity animation.
		if(AttachPoint == VFXAttachPoint.Root)
		{
			_VFXHandler.SetMeshRenderer(m_Renderer);
		}
	}
	public Transform VFXAttachmentTransform(VFXAttachPoint AttachPoint, int index = -1) 
	{
		switch(AttachPoint)
		{
			case VFXAttachPoint.Head:		return VFXAttachBone(VFXAttachPoints.Head); 
			case VFXAttachPoint.Chest:		return VFXAttachBone(VFXAttachPoints.Chest); 
			// Index 0 picks the left side; any other index, including the default -1, picks the
			// right.
			case VFXAttachPoint.Hands:		return (index == 0) ? VFXAttachBone(VFXAttachPoints.LeftHand) : VFXAttachBone(VFXAttachPoints.RightHand); 
			case VFXAttachPoint.LeftHand:	return VFXAttachBone(VFXAttachPoints.LeftHand); 
			case VFXAttachPoint.RightHand:	return VFXAttachBone(VFXAttachPoints.RightHand); 
			case VFXAttachPoint.Feet:		return (index == 0) ? VFXAttachBone(VFXAttachPoints.LeftFoot)  : VFXAttachBone(VFXAttachPoints.RightFoot); 
			// Indexes 0 to 2 map to left hand, right hand and left foot; anything else gives the
			// right foot.
			case VFXAttachPoint.HandsAndFeet:	return (index == 0) ? VFXAttachBone(VFXAttachPoints.LeftHand) : (index == 1) ? VFXAttachBone(VFXAttachPoints.RightHand) : (index == 2) ? VFXAttachBone(VFXAttachPoints.LeftFoot) : VFXAttachBone(VFXAttachPoints.RightFoot); 
		}
		// VFXAttachPoint.Root -> returns inherited object transform.
		return transform;
	}

	// Private interface ---------------------------------------------------------------------------------------

	// Race bone lookup
	protected void SetupBoneReferences()
	{
		// Without a race config every VFX bone stays null, and VFXAttachmentTransform returns null
		// for all but Root.
		if(m_RaceConfig == null)
		{
			return;
		}

		for(int i = 0; i < 8; i++)
		{
			// If no match in DB, just use root
			if(StringExt.IsNullOrEmpty(m_RaceConfig.vfxAttachBones[i]))
			{
				// Empty names fall back to the character root, so those points never return null.
				m_VFXAttachBones[i] = base.gameObject.transform;
			}
			else
			{
				// Setup per bone lookups in a new GameObject.
				m_VFXAttachBones[i] = base.gameObject.FindChildTransformContaining(m_RaceConfig.vfxAttachBones[i]);
				// A name that matches nothing leaves the entry null, with just a warning.
				if(m_VFXAttachBones[i] == null)
				{
					Debug.LogWarning("Failed to find VFX attachment bone " + m_RaceConfig.vfxAttachBones[i] + " for race " + Race().ToString());
				}
			}
		}
	}

	// Events, updates

	public virtual void OnEnable()	
	{
		m_CharacterAttachmentHandler.OnEnable();
	}
	public virtual void OnDisable()	
	{	
		m_CharacterAttachmentHandler.OnDisable();
	}

	// This should be called to remap the animation state to take into account the currently attached items.
	public virtual void SetAnimationStance(
		bool				IsDualWielding, 
		AttachableItem		LeftHandItem, 
		AttachableItem		RightHandItem, 
		AttachableItem		BackItem)
	{
	}

	// Work out the correct animation state based on what's on the character
	public void UpdateAnimationStanceAndMirrorState()
	{
		const bool DualWielding = true;
		AttachableItem BackItem		= m_CharacterAttachmentHandler.GetItem(AttachSlot.Back)		as AttachableItem;
		AttachableItem LeftHandItem = m_CharacterAttachmentHandler.GetItem(AttachSlot.LeftHand) as AttachableItem;
		AttachableItem RightHandItem= m_CharacterAttachmentHandler.GetItem(AttachSlot.RightHand)as AttachableItem;

		// Empty hands are right hand by default.
		int LeftHandIsOn = (LeftHandItem == null) ? 1 : LeftHandItem.m_IntendedSide == IntendedSide.Left  ? 1 : 0;
		int RightHandIsOn= (RightHandItem== null) ? 1 : RightHandItem.m_IntendedSide == IntendedSide.Right ? 1 : 0;

		// Mirror animations, huzzah!
		bool TwoWeaponsEquipped = LeftHandItem != null && LeftHandItem.IsOneHandedWeapon() && 
								RightHandItem != null && RightHandItem.IsOneHandedWeapon() == DualWielding;

		// Only players and UI characters mirror: they do when some hand holds an item meant for
		// the other side, unless both hands hold one-handed weapons.
		m_AreAnimsMirrored = (IsPlayer() || IsUICharacter()) && ((LeftHandIsOn & RightHandIsOn) == 0) && TwoWeaponsEquipped == false;

		if(IsPlayer())
		{
			PlayerBase PlayerBase = this as PlayerBase;
			// A nearly still player snapshots the whole pose; a moving one keeps the legs and
			// snapshots only the upper body.
			if(PlayerBase.CurrentSpeedLerp() < 0.01f)
			{
				PlayerBase.CharacterAnimationSnapshotHandler().SnapshotAll();
			}
			else
			{
				PlayerBase.CharacterAnimationSnapshotHandler().SnapshotUpperBody();
			}
		}

		ControllableCharacterBase CCB = this as ControllableCharacterBase;
		if(CCB != null)
		{
			if(LeftHandItem != null && LeftHandItem.IsShield())
			{
				// 3 marks a shield; the parameter swaps sides when animations are mirrored so it
				// follows the item on screen.
				CCB.CharacterAnimationController().SetFloatParameter( !m_AreAnimsMirrored ? "LeftHandAttackType" : "RightHandAttackType", 3);
			}
			if(RightHandItem != null && RightHandItem.IsShield())
			{
				CCB.CharacterAnimationController().SetFloatParameter(!m_AreAnimsMirrored ? "RightHandAttackType" : "LeftHandAttackType", 3);
			}
		}

		SetAnimationStance(TwoWeaponsEquipped, LeftHandItem, RightHandItem, BackItem);
	}

	// This event gets raised when the character has skin being rendered on the current frame. 
	// Controller subclasses use this to emit events for local boots off ground effects
	// or push trail streamers on detected movement after un-hid by the renderer on one frame
	public virtual void OnWillRenderObject()
	{
	}
}
