/*
 * A UI-only character that copies the player's equipment and plays attach animations when enabled.
 * If its config id matches the player's, it rebuilds the left hand, right hand and back
 * attachments and remembers the object matching the player's last attached item. With a player
 * present it moves onto the UI layer and picks an attach animation by item kind, mirroring
 * animations when that item is in the left hand; without one it plays a spawn animation. It also
 * keeps an optional HUD VFX following a parent in LateUpdate and destroys that VFX on disable.
 */
using UnityEngine;
using Framework;

//================================================================================

public class UICharacterControl : CharacterBase
{
	[SerializeField][Separator]
	protected CharacterAnimationMirrorHandler	m_CharacterAnimationMirrorHandler;

	//================================================================================

	PlayerBase			m_Player;

	GameObject			m_HUDVFX_Parent;
	GameObject			m_HUDVFX_VFX;

	GameObject			lastweapon;
	//================================================================================
	//Functions

	public CharacterAnimationMirrorHandler CharacterAnimationMirrorHandler()
	{
		return m_CharacterAnimationMirrorHandler;
	}

	public override void Create()
	{
		base.Create();	
		m_CharacterAnimationMirrorHandler = new CharacterAnimationMirrorHandler();
		m_CharacterAnimationMirrorHandler.SetupMirrorInfo(gameObject);
	}

	public override void Initialise(CharacterGenericConfig _CharacterGenericConfig, RaceConfig _BaseRaceConfig, CharacterConfig _CharacterConfig)
	{
		// Set before calling the base so the UI category is already in place during base
		// initialisation.
		m_CharacterCategory = CharacterCategory.UI;
		base.Initialise(_CharacterGenericConfig, _BaseRaceConfig, _CharacterConfig);
	}

	public override void OnEnable()
	{
		base.OnEnable();

		m_Player = PlayerBase.Player;

		//Check if it's the same character type as the player. 
		//If it is, build the UI Character to match the Player's state
		if (m_Player != null && m_CharacterConfig.id == m_Player.m_CharacterConfig.id)
		{
			MirrorPlayerState();
		}
		
		if ( m_Player == null )
		{
			// With no player it plays only the spawn animation and keeps its current layer.
			m_Animator.CrossFadeInFixedTime("UI Spawn", 0.1f);
		}
		else
		{
			gameObject.SetLayerRecursive(Layers.UIBit);

			AttachedItem attachedItem = m_Player.CharacterAttachmentHandler().LastAttachedItem();

			// Returning here leaves m_AreAnimsMirrored at whatever value it already had.
			if ( attachedItem == null )
				return;

			//Mirror the character animations if the last attached item was in the Left Hand
			m_AreAnimsMirrored = (m_Player.CharacterAttachmentHandler().LastAttachedItemSlot() == AttachSlot.LeftHand);

			Item item = attachedItem.Item(GameCoreClient.UserInventoryClient);

			if ( attachedItem != null && item != null )
			{
				// Only the first matching item kind plays an animation; an item matching none
				// plays nothing.
				if ( item.IsOneHandedWeapon() )
				{
					m_Animator.CrossFadeInFixedTime("UI M1H Attach", 0.1f);
				}
				else if ( item.IsM2HWeapon() )
				{
					m_Animator.CrossFadeInFixedTime("UI M2HWG Attach", 0.1f);
				}
				else if( item.IsR2HWeapon() )
				{
					m_Animator.CrossFadeInFixedTime("UI R2H Attach", 0.1f);
				}
				else if ( item.IsShield() )
				{
					m_Animator.CrossFadeInFixedTime("UI Shield Attach", 0.1f);
				}
				else if ( item.IsJetpack() )
				{
					m_Animator.CrossFadeInFixedTime("UI Back Attach", 0.1f);
				}
			}
		}
	}

	public override void OnDisable()
	{
		base.OnDisable();		
		if ( m_HUDVFX_VFX != null )
		{
			Destroy(m_HUDVFX_VFX);
		}
	}

	//================================================================================

	public void ForcePlayAnim(string name, float transitionDuration)
	{
		m_Animator.CrossFadeInFixedTime(name, transitionDuration);
	}

	public GameObject GetLastWeapon()
	{
		return lastweapon;
	}

	/// <summary>
	/// All three attachment points are cleared first so no stale items remain. Without a player the
	/// character is left bare and lastweapon stays null.
	/// </summary>
	public void MirrorPlayerState()
	{
		lastweapon = null;
		this.CharacterAttachmentHandler().DetachItem(CharacterBase.AttachmentPoint.LeftHand, false);
		this.CharacterAttachmentHandler().DetachItem(CharacterBase.AttachmentPoint.RightHand, false);
		this.CharacterAttachmentHandler().DetachItem(CharacterBase.AttachmentPoint.Back, false);

		if ( m_Player == null )
			return;

		AttachedItem pla = m_Player.CharacterAttachmentHandler().LastAttachedItem();

		Item leftHandItem = m_Player.CharacterAttachmentHandler().GetItem(AttachSlot.LeftHand);
		if ( leftHandItem != null )
		{
			var go = this.CharacterAttachmentHandler().OnItemAttached( leftHandItem.id, AttachmentPoint.LeftHand, -1, true);
			// lastweapon ends as the object from the last slot, in left, right, back order, whose
			// item id equals the player's last attached item.
			if(pla.ItemID == leftHandItem.id)
			lastweapon = go;
		}

		Item rightHandItem = m_Player.CharacterAttachmentHandler().GetItem(AttachSlot.RightHand);
		if ( rightHandItem != null )
		{
			var gora = this.CharacterAttachmentHandler().OnItemAttached( rightHandItem.id, AttachmentPoint.RightHand, -1, true);
			if(pla.ItemID == rightHandItem.id)
			lastweapon = gora;
		}

		Item backItem = m_Player.CharacterAttachmentHandler().GetItem(AttachSlot.Back);
		if ( backItem != null )
		{
			var goru = this.CharacterAttachmentHandler().OnItemAttached( backItem.id, AttachmentPoint.Back, -1, true);
			if(pla.ItemID == backItem.id)
			lastweapon = goru;
		}


	}

	public void Update()
	{

	}

	/// <summary>
	/// The VFX is reparented to the instance root while keeping its world pose; LateUpdate then
	/// copies the parent's position and rotation each frame.
	/// </summary>
	public void SetHUDVFX(GameObject Parent, GameObject VFX)
	{
 		m_HUDVFX_Parent  = Parent;
		m_HUDVFX_VFX     = VFX;
		
		m_HUDVFX_VFX.SetLayerRecursive(Layers.UIBit);
		m_HUDVFX_VFX.transform.SetParent(GameCoreClient.InstancedObjectRoot, true);
	}

	public void LateUpdate()
	{
		// Runs in LateUpdate so mirroring is applied after the animator has posed the character
		// this frame.
		if(m_AreAnimsMirrored)
		{
			m_CharacterAnimationMirrorHandler.HandleMirroring();	
		}
		
		if ( m_HUDVFX_VFX != null && m_HUDVFX_Parent != null )
		{
			m_HUDVFX_VFX.transform.position = m_HUDVFX_Parent.transform.position;
			m_HUDVFX_VFX.transform.rotation = m_HUDVFX_Parent.transform.rotation;
		}
	}
}
