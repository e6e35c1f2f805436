/*
 * Keeps a per-slot record of what a character holds in its left hand, right hand and back, spawns
 * each item's asset under the matching bone, and keeps combat, animation and UI in step. Create
 * must run first, since it allocates the slot array and finds the bones that the other methods
 * read. Attaching runs OnItemAttached, which clears the slot through RemoveItem, records it in
 * AttachItem, drops clashing hand items, refreshes the stance and raises events; detaching runs
 * DetachItem and then RemoveItem. A slot index is an AttachmentPoint minus one, so the code relies
 * on AttachSlot counting LeftHand, RightHand, Back from zero.
 */
using UnityEngine;
using System;

[Serializable]
public class CharacterAttachmentHandler
{
	// Private references ---------------------------------------------------------------------------------------

	AttachedItem[] m_AttachedItems				= null;
	/// <summary>
	/// Set by AttachItem to the slot most recently filled; RemoveItem does not reset it, so it can
	/// name a slot that is now empty.
	/// </summary>
	AttachSlot m_LastAttachedItemSlot			= AttachSlot.LeftHand;

	/// <summary>
	/// GetInventoryItem passes this one instance to MakeInventoryItem and returns it on every call,
	/// so results from separate calls are the same object.
	/// </summary>
	InventoryItem	m_WorkInventoryItem = new InventoryItem();

	CharacterBase			m_CharacterBase		= null;

	/// <summary>
	/// Filled by SetupAttachmentBones; OnItemAttached skips spawning an asset when the bone it
	/// picks is null.
	/// </summary>
	protected Transform		m_LeftHandAttachmentBone	= null;
	protected Transform		m_LeftElbowAttachmentBone	= null;
	protected Transform		m_RightHandAttachmentBone	= null;
	protected Transform		m_RightElbowAttachmentBone	= null;
	protected Transform		m_BackAttachmentBone		= null;

	// Public interface ---------------------------------------------------------------------------------------

	public AttachSlot	LastAttachedItemSlot()			{ return m_LastAttachedItemSlot;	}
	public AttachedItem	LastAttachedItem()				{ return AttachedItem(m_LastAttachedItemSlot);		}
	public AttachedItem AttachedItem(AttachSlot Slot)	{ return m_AttachedItems[(int)Slot];			}
	public AttachedItem[] AttachedItems()				{ return m_AttachedItems;						}

	public InventoryItem	GetInventoryItem(AttachSlot Slot)
	{
		// Builds the inventory view of the slot's record into the shared work object.
		m_AttachedItems[(int)Slot].MakeInventoryItem(m_WorkInventoryItem);
		return m_WorkInventoryItem;
	}

	public Transform LeftHandAttachmentBone()		{ return m_LeftHandAttachmentBone;	}
	public Transform LeftElbowAttachmentBone()		{ return m_LeftElbowAttachmentBone; }
	public Transform RightHandAttachmentBone()		{ return m_RightHandAttachmentBone;	}
	public Transform RightElbowAttachmentBone()		{ return m_RightElbowAttachmentBone; }
	public Transform BackAttachmentBone()			{ return m_BackAttachmentBone;		}			

	// Create/init

	public void Create(CharacterBase _CharacterBase)
	{
		m_CharacterBase = _CharacterBase;

		// Setup attached item data
		m_AttachedItems = new AttachedItem[(int)AttachSlot.Num];
		// One entry per slot; for a character that is not a PlayerBase the cast gives null, so
		// each entry is built with a null owner.
		for(int i = 0; i < (int)AttachSlot.Num; i++){
			m_AttachedItems[i] = new AttachedItem(_CharacterBase as PlayerBase);
		}
		// Setup attachment bone refs
		SetupAttachmentBones();
	}
	private void SetupAttachmentBones()
	{
		m_LeftHandAttachmentBone  = m_CharacterBase.gameObject.FindChildTransformContaining("lWristAttachment");
		m_LeftElbowAttachmentBone = m_CharacterBase.gameObject.FindChildTransformContaining("lElbowAttachment");
		m_RightHandAttachmentBone = m_CharacterBase.gameObject.FindChildTransformContaining("rWristAttachment");
		m_RightElbowAttachmentBone = m_CharacterBase.gameObject.FindChildTransformContaining("rElbowAttachment");
		m_BackAttachmentBone      = m_CharacterBase.gameObject.FindChildTransformContaining("BackAttachment");
	}

	// Events, updates	

	public void OnEnable()
	{
		// Only player characters follow the global attach and detach events; other characters rely
		// on direct calls such as AttachItemToIntendedSlot.
		if(m_CharacterBase.IsPlayer())
		{
			GameEventManager.OnItemAttached.AddListener(OnPlayerItemAttached);
			GameEventManager.OnItemDetached.AddListener(OnPlayerItemDetached);
		}
	}

	public void OnDisable()
	{
		if(m_CharacterBase.IsPlayer())
		{
			GameEventManager.OnItemAttached.RemoveListener(OnPlayerItemAttached);
			GameEventManager.OnItemDetached.RemoveListener(OnPlayerItemDetached);
		}
		else
		{
			// Non-players never subscribed, so their slot records are cleared on disable instead;
			// players keep theirs.
			for(int i = 0; i < (int)AttachSlot.Num; i++)
			{
				m_AttachedItems[i].Clear();
			}
		}
	}

	// Attachment handlng

	public void OnPlayerItemAttached(int AttachmentInventoryIndex, CharacterBase.AttachmentPoint AttachPoint, bool ShowDialog = true)
	{
		// Assumes a PlayerBase; this handler is only subscribed to the event when IsPlayer is
		// true.
		PlayerBase player = m_CharacterBase as PlayerBase;
		PlayerInventoryClient playerInventory = player.GetCharacterInventory();
		// Ignores a missing inventory, an index past the attachment list or an empty entry (ItemID
		// 0), leaving the slot as it is.
		if(playerInventory != null && AttachmentInventoryIndex < playerInventory.Attachments().Count && playerInventory.Attachments()[AttachmentInventoryIndex].ItemID != 0)
		{
			OnItemAttached(playerInventory.Attachments()[AttachmentInventoryIndex].ItemID, AttachPoint, AttachmentInventoryIndex, ShowDialog);
		}
	}

	/// <summary>
	/// Returns the spawned visual object, or null when none was spawned. Items that are not an
	/// AttachableItem are ignored. An item with no bone or no asset is still recorded in the slot,
	/// just without a visible object.
	/// </summary>
	public GameObject OnItemAttached(int ItemID, CharacterBase.AttachmentPoint AttachPoint, int AttachmentInventoryIndex = -1, bool ShowDialog = true)
	{
		AttachableItem item = GameCoreClient.UserInventoryClient.GetItem(ItemID) as AttachableItem;
		if(item == null)
			return null;

		// AttachmentPoint starts with None, so LeftHand (1) maps to slot 0, RightHand (2) to slot
		// 1 and Back (3) to slot 2.
		int      attachmentSlot	= (int)AttachPoint - 1;
		GameObject attachedObject   = null;

		if(item.m_AttachmentBone != AttachmentBone.None && item.asset != 0)
		{
			Transform attachTransform = null;

			switch(AttachPoint)
			{
				case CharacterBase.AttachmentPoint.LeftHand:	
					// An item on the Hand bone goes to the wrist; any other bone choice on a hand
					// point uses the elbow.
					attachTransform = (item.m_AttachmentBone == AttachmentBone.Hand) ? LeftHandAttachmentBone() : LeftElbowAttachmentBone();
					break;

				case CharacterBase.AttachmentPoint.RightHand:	
					attachTransform = (item.m_AttachmentBone == AttachmentBone.Hand) ? RightHandAttachmentBone() : RightElbowAttachmentBone();
					break;

				case CharacterBase.AttachmentPoint.Back:	
					// A non-back item offered to the Back point returns null before any slot state
					// changes, so the current back item stays.
					if(item.m_AttachmentBone != AttachmentBone.Back)
						return attachedObject;
					
					attachTransform = BackAttachmentBone();
					break;
			}

			if(attachTransform != null)
			{
				attachedObject = GameCoreClient.GameAssetDatabase.Instantiate(item.asset, attachTransform, false) as GameObject;
			}
		}

		// Detach any currently attached item
		RemoveItem(attachmentSlot);

		// Attach the new item
		AttachItem(attachmentSlot, ItemID, item, AttachmentInventoryIndex, attachedObject);
		// Remove potential conflicting items (two-handed weapons will prevent shield etc)
		CheckConflictingHandItems(item, AttachPoint);

		// Update the states contionally on attachment state
		m_CharacterBase.UpdateAnimationStanceAndMirrorState();
		
		// Filling the Back point raises the jetpack attachment event with true for players;
		// DetachItem raises it with false.
		if(m_CharacterBase.IsPlayer() && AttachPoint == CharacterBase.AttachmentPoint.Back)
		{
			GameEventManager.OnJetpackAttachmentChanged.Invoke(true);
		}

		// Show dialog if relevant
		if(m_CharacterBase.IsPlayer() && ShowDialog)
		{
			// The dialog reads the synced attachment entry for the same slot index, cast to
			// InventorySlot, not the local record.
			SyncableAttachmentItem SyncedItem = GameCoreClient.PlayerInventoryClient.GetAttachmentInventoryItem( (InventorySlot)((int)AttachPoint - 1) );
			ShowItemAttachedDialog(SyncedItem);
		}
		
		// Trigger internal dirty event
		InvokeInventoryChangedEvent();	// Sends off to character manager

		// A change of weapon cancels any running auto attacks on controllable characters.
		ControllableCharacterBase CCB = m_CharacterBase as ControllableCharacterBase;
		if(CCB != null)
		{
			CCB.CombatHandler().CancelAutoAttacks();
		}

		return attachedObject;
	}
	public void ShowItemAttachedDialog(SyncableAttachmentItem SyncedItem)
	{
		AttachableItem BaseItem = GameCoreClient.UserInventoryClient.GetItem(SyncedItem.ItemID) as AttachableItem;
		if(BaseItem == null)
		{
			return;
		}
		// Used when the item has no player-facing text id.
		string ItemName = "...";
		if(BaseItem.playerFacingName != 0)
		{
			ItemName = GameCoreClient.TextDatabase.Text( BaseItem.playerFacingName );
		}
		// Casts to PlayerBase; OnItemAttached only calls this for players.
		string PlayerName	= ((PlayerBase)m_CharacterBase).GetCharacterClient().BaseCharacterName;
		UIWeaponConnected.ShowWeaponAttachedDialog(m_CharacterBase.m_CharacterConfig.id, PlayerName, ItemName, SyncedItem.m_Level, SyncedItem.ItemID);
	}
	/// <summary>
	/// Picks the point from the item itself: back-bone items go to Back, items intended for the
	/// left go to LeftHand and all others to RightHand. The inventory index passed is -1.
	/// </summary>
	public void AttachItemToIntendedSlot(int ItemID)
	{
		AttachableItem item = GameCoreClient.UserInventoryClient.GetItem(ItemID) as AttachableItem;
		if(item == null)
			return;
		
		if(item.m_AttachmentBone == AttachmentBone.Back)
		{
			OnItemAttached(ItemID, CharacterBase.AttachmentPoint.Back, -1); 			
			return;
		}

		OnItemAttached(ItemID, 
			(item.m_IntendedSide == IntendedSide.Left) ? CharacterBase.AttachmentPoint.LeftHand : CharacterBase.AttachmentPoint.RightHand, -1);	
	}

	public void OnPlayerItemDetached(CharacterBase.AttachmentPoint AttachPoint)
	{
		OnItemDetached(AttachPoint);
	}

	public void OnItemDetached(CharacterBase.AttachmentPoint AttachPoint)
	{
		int Slot = (int)AttachPoint - 1;
		// Only a filled slot is detached, so emptying an empty slot raises no inventory event.
		if(m_AttachedItems[Slot].ItemID != 0)
		{
			DetachItem(AttachPoint, true);	
			InvokeInventoryChangedEvent();
		}
	}

	/// <summary>
	/// A Back detach returns early, raising the jetpack event with false for players and never
	/// updating the stance, whatever UpdateStance says.
	/// </summary>
	public void DetachItem(CharacterBase.AttachmentPoint AttachPoint, bool UpdateStance)
	{
		int Slot = (int)AttachPoint-1;
		RemoveItem(Slot);
		
		if(AttachPoint == CharacterBase.AttachmentPoint.Back)
		{
			if(m_CharacterBase.IsPlayer())
			{
				GameEventManager.OnJetpackAttachmentChanged.Invoke(false);
			}
			return;
		}

		// Update the states contionally on attachment state
		if(UpdateStance)
		{
			m_CharacterBase.UpdateAnimationStanceAndMirrorState();
		}
	}
	/// <summary>
	/// Overwrites the slot record without clearing it; OnItemAttached calls RemoveItem first so old
	/// muzzle and trail links are reset.
	/// </summary>
	public void AttachItem(int Slot, int ItemID, Item Item, int AttachmentInventoryIndex, GameObject VisibleObject)
	{
		// Track
		m_AttachedItems[Slot].ItemID		= ItemID;
		m_AttachedItems[Slot].m_VisibleObject	= VisibleObject;
		m_AttachedItems[Slot].AttachmentInventoryIndex = AttachmentInventoryIndex;
		m_LastAttachedItemSlot				= (AttachSlot)Slot;

		// Track a couple of commonly needed items on the character for performance
		if(VisibleObject != null)
		{
			m_AttachedItems[Slot].m_WeaponTrail	= VisibleObject.GetComponentInChildren<VFXTrail>();

			ControllableCharacterBase CCB = m_CharacterBase as ControllableCharacterBase;
			WeaponItem Weapon = Item as WeaponItem;
			// Weapons with a projectile, and jetpacks, fire from a child tagged Muzzle and get no
			// trail; anything else on a controllable character gets the trail and no muzzle. With
			// no visible object neither is set, leaving RemoveItem's nulls in place.
			if(CCB != null && 
				Weapon != null && (Weapon.m_ProjectileID != 0 || Weapon.IsJetpack()))
			{
				CCB.CombatHandler().AutoAttackHandler().SetMuzzleTransform(Slot, VisibleObject.FindChildTransformByTag("Muzzle"));
				CCB.CombatHandler().AutoAttackHandler().SetWeaponTrail(Slot, null);
			}
			else if(CCB != null)
		    {
				CCB.CombatHandler().AutoAttackHandler().SetMuzzleTransform(Slot, null);
				CCB.CombatHandler().AutoAttackHandler().SetWeaponTrail(Slot, m_AttachedItems[Slot].m_WeaponTrail);
			}
		}

		// Hand slots only (indices below Back). The slot index is cast straight to the ability
		// button type, so the button sent matches the slot's index.
		if(m_CharacterBase.IsPlayer() && Slot < (int)AttachSlot.Back)
		{
			AttachableItem AtttachableItem = Item as AttachableItem;
			if(AtttachableItem != null)
			{
				GameEventManager.OnWeaponSpecialUpdated.Invoke((AbilityButton.ButtonType)Slot, WeaponSpecial.UpdateType.Reset, AtttachableItem.m_SpecialCharge, AtttachableItem.m_SpecialAbility);
			}
			// Hides or shows the new hand visual to match a gathering animation that may already
			// be playing.
			SetGatheringWeaponState();
		}
	}
	/// <summary>
	/// Clears one slot record and its combat links; called before each attach made by
	/// OnItemAttached and by DetachItem. For a player's hand slots the special display is reset
	/// with charge -1 and ability 0.
	/// </summary>
	public void RemoveItem(int Slot)
	{
		// Clear data
		m_AttachedItems[Slot].Clear();
			
		ControllableCharacterBase CCB = m_CharacterBase as ControllableCharacterBase;
		if(CCB != null)
		{
			CCB.CombatHandler().AutoAttackHandler().SetMuzzleTransform(Slot, null);
			CCB.CombatHandler().AutoAttackHandler().SetWeaponTrail(Slot, null);
		}

		if(m_CharacterBase.IsPlayer() && Slot < (int)AttachSlot.Back)
		{
			GameEventManager.OnWeaponSpecialUpdated.Invoke((AbilityButton.ButtonType)Slot, WeaponSpecial.UpdateType.Reset, -1f, 0);
		}
	}
	/// <summary>
	/// Resolves the slot's item through the user inventory client; the callers below treat a null
	/// result as an empty slot.
	/// </summary>
	public Item GetItem(AttachSlot AttachPoint)
	{
		return m_AttachedItems[(int)AttachPoint].Item(GameCoreClient.UserInventoryClient);
	}
	/// <summary>
	/// Decides whether the attachment at SpectralIndex may go into a hand. Example: left empty,
	/// right holding a one-handed sword, inserting a one-handed item into the left gives true; if
	/// either item is two-handed, false.
	/// </summary>
	public bool CanReplaceSpectralWeapon(CharacterBase.AttachmentPoint AttachPoint, int SpectralIndex)
	{
		// Only replace if not attached
		AttachSlot AttachSlot = AttachPoint == CharacterBase.AttachmentPoint.LeftHand ? AttachSlot.LeftHand : AttachSlot.RightHand;
		if(m_AttachedItems[(int)AttachSlot].ItemID != 0)
			return false;

		// If we are trying to equip a twohanded weapon
		bool InsertingTwoHanded = false;;
		// Reads the static local player's inventory, not this character's.
		PlayerInventoryClient playerInventory = PlayerBase.Player.GetCharacterInventory();
		if(playerInventory != null && 
			SpectralIndex < playerInventory.Attachments().Count && 
			playerInventory.Attachments()[SpectralIndex].ItemID != 0)
		{
			Item item = GameCoreClient.UserInventoryClient.GetItem(playerInventory.Attachments()[SpectralIndex].ItemID);
			// If the inventory check fails, the inserted item is treated as one-handed.
			InsertingTwoHanded = item.IsTwoHandedWeapon();
		}

		// Always replace if slot and opposite slot are empty
		AttachSlot OppositeAttachSlot = AttachPoint == CharacterBase.AttachmentPoint.LeftHand ? AttachSlot.RightHand : AttachSlot.LeftHand;
		// An empty opposite hand cannot clash, so even a two-handed item passes here.
		if(m_AttachedItems[(int)OppositeAttachSlot].ItemID == 0)
		{
			return true;
		}

		// No replacing if either the inserted or the opposite weapon is two handed
		if(InsertingTwoHanded || m_AttachedItems[(int)OppositeAttachSlot].Item(GameCoreClient.UserInventoryClient).IsTwoHandedWeapon())
		{
			return false;
		}

		// Ok we can replace this item without conflict
		return true;
	}

	/// <summary>
	/// Runs after the new item is recorded. A two-handed item empties the other hand with a stance
	/// update; a one-handed item only detaches a two-handed item from the other hand, without a
	/// stance update, since OnItemAttached updates it next.
	/// </summary>
	private void CheckConflictingHandItems(Item NewItem, CharacterBase.AttachmentPoint NewItemAttachPoint)
	{
		if(NewItemAttachPoint == CharacterBase.AttachmentPoint.Back)
			return;

		CharacterBase.AttachmentPoint ConflictingItemAttachPoint = NewItemAttachPoint == CharacterBase.AttachmentPoint.LeftHand ? CharacterBase.AttachmentPoint.RightHand : CharacterBase.AttachmentPoint.LeftHand;

		// common attach routine for New item in weapon slot
		if(NewItem.IsTwoHandedWeapon())
		{
			DetachItem(ConflictingItemAttachPoint, true);
			return;
		}

		// Attaching one handed item - remove a two handed weapon from the other hand
		AttachSlot Slot = NewItemAttachPoint == CharacterBase.AttachmentPoint.LeftHand ? AttachSlot.RightHand : AttachSlot.LeftHand;

		if(m_AttachedItems[(int)Slot].ItemID != 0 && m_AttachedItems[(int)Slot].Item(GameCoreClient.UserInventoryClient).IsTwoHandedWeapon())
		{
			DetachItem(ConflictingItemAttachPoint, false);
		}
	}

	/// <summary>
	/// With the jetpack active this returns the back weapon's range when there is one; otherwise it
	/// takes the shorter of the two hand ranges, counting an empty or non-weapon hand as 100, and
	/// never returns less than 2. Example: left 1.5, right empty gives min(1.5, 100) = 1.5, raised
	/// to 2.
	/// </summary>
	public float GetWeaponRange()
	{
		ControllableCharacterBase CCB = m_CharacterBase as ControllableCharacterBase;
		if(CCB == null)
		{
			return 0.0f;
		}
		
		WeaponItem weapon = null;
		// With the jetpack active but no back weapon, the hand ranges are used.
		if(CCB.IsJetpackActive())
		{
			weapon = (m_AttachedItems[(int)AttachSlot.Back].ItemID != 0) ? m_AttachedItems[(int)AttachSlot.Back].Item(GameCoreClient.UserInventoryClient) as WeaponItem : null;
			if(weapon != null)
			{
				return weapon.m_Range;
			}
		}

		float LeftRange = 100f;
		weapon = (m_AttachedItems[(int)AttachSlot.LeftHand].ItemID != 0) ? m_AttachedItems[(int)AttachSlot.LeftHand].Item(GameCoreClient.UserInventoryClient) as WeaponItem : null;
		if(weapon != null)
		{
			LeftRange = weapon.m_Range;
		}
		float RightRange = 100f;
		weapon = (m_AttachedItems[(int)AttachSlot.RightHand].ItemID != 0) ? m_AttachedItems[(int)AttachSlot.RightHand].Item(GameCoreClient.UserInventoryClient) as WeaponItem : null;
		if(weapon != null)
		{
			RightRange = weapon.m_Range;
		}
	
		float LowestRange = Mathf.Min(LeftRange, RightRange);
		// hardcode closest range.
		float ClosestAllowedRange = 2f;
		return Mathf.Max(LowestRange, ClosestAllowedRange);
	}

	public bool IsShieldEquippedInSlot(AttachSlot Slot)
	{
		bool SearchCriteria = true;
		Item I = GetItem(Slot);
		return I != null && I.IsShield() == SearchCriteria;
	}

	/// <summary>
	/// Counts shields in the two hand slots only, so the result is 0 to 2.
	/// </summary>
	public int NumShieldsEquipped()
	{
		int ValidItemCount = 0;
		ValidItemCount += IsShieldEquippedInSlot(AttachSlot.LeftHand) ? 1 : 0;
		ValidItemCount += IsShieldEquippedInSlot(AttachSlot.RightHand) ? 1 : 0;
		return ValidItemCount;
	}

	public int NumMelee1HEquipped()
	{
		Item M1 = GetItem(AttachSlot.LeftHand);
		Item M2 = GetItem(AttachSlot.RightHand);
		int Count = 0;
		if(M1 != null && M1.IsM1HWeapon())
			Count++;
		if(M2 != null && M2.IsM1HWeapon())
			Count++;
		return Count;
	}

	public int Num1HEquipped()
	{
		Item M1 = GetItem(AttachSlot.LeftHand);
		Item M2 = GetItem(AttachSlot.RightHand);
		int Count = 0;
		if(M1 != null && M1.IsOneHandedWeapon())
			Count++;
		if(M2 != null && M2.IsOneHandedWeapon())
			Count++;
		return Count;
	}

	/// <summary>
	/// True when either hand holds an item for which IsM2HWeapon is true.
	/// </summary>
	public bool HasMelee2HEquipped()
	{
		Item M1 = GetItem(AttachSlot.LeftHand);
		Item M2 = GetItem(AttachSlot.RightHand);
		if(M1 != null && M1.IsM2HWeapon())
			return true;
		if(M2 != null && M2.IsM2HWeapon())
			return true;
		return false;
	}
	
	// Private interface ---------------------------------------------------------------------------------------

	private void InvokeInventoryChangedEvent()
	{
		// Trigger globalised event for things like character sheet update
		if(m_CharacterBase.IsPlayer())
		{
			GameEventManager.OnInventoryChanged.Invoke(m_CharacterBase); // invoked by character attachments, local and remote.
		}
	}

	/// <summary>
	/// Hand visuals are shown unless a gathering animation is playing, in which case they are
	/// hidden; the back object is never touched. Assumes a PlayerBase.
	/// </summary>
	public void SetGatheringWeaponState()
	{
		PlayerBase player = m_CharacterBase as PlayerBase;
		bool Enable = !player.CharacterAnimationController().IsPlayingGatheringAnim();
		// set effective gathering weapon state here too
		for(int i = 0; i < (int)AttachSlot.Back; i++)
		{
			GameObject go = m_AttachedItems[i].m_VisibleObject;
			if(go != null)
			{
				go.SetActive(Enable);
			}
		}
	}

}
