/*
 * Tracks one item attached to a character: its spawned visible object, an optional weapon trail
 * and the item and corestone IDs. When a player base is set, both IDs are read live from the
 * character inventory's attachment list at AttachmentInventoryIndex. Without a player base, ItemID
 * lives in a local field and the corestone ID always reads 0. Clear tears down the visuals and
 * detaches the slot.
 */
using UnityEngine;

public class AttachedItem
{
    public PlayerBase           m_PlayerBase;
	public GameObject           m_VisibleObject;

    // can use these if there is no player base as reference.
    private int                 m_ItemID;
    public VFXTrail           m_WeaponTrail;

    /// <summary>
    /// The player base is stored before Clear runs, so the ItemID write inside Clear is ignored and
    /// the index ends at -1.
    /// </summary>
    public AttachedItem( PlayerBase _PlayerBase )
    {
        m_PlayerBase = _PlayerBase;
        Clear();
    }

    /// <summary>
    /// Index into the character inventory's Attachments list; -1, set by Clear, means no slot is
    /// assigned.
    /// </summary>
    public int AttachmentInventoryIndex
    {
        get;
        set;
    }

    // this is used as a safe check for disappearing weapons in the inventory.
    public void MakeInventoryItem(InventoryItem _InventoryItem)
    {
        _InventoryItem.m_Count = 1;
        // Both values come through the getters, so with a player base they copy the inventory
        // slot's current data.
        _InventoryItem.m_ItemID = ItemID;
        _InventoryItem.m_EquippedCorestoneID = EquippedCorestoneID;
    }

    public Item Item( UserInventory _UserInventory )
    {
        if( _UserInventory != null )
        {
            return _UserInventory.GetItem( ItemID );
        }

        return null;
    }
        
    public int ItemID
    { 
        get
        {
            // Without a player base the ID is only what the setter last stored; the corestone ID
            // has no such field.
            if( m_PlayerBase == null )
            {
                // save time by not accessing player inventory if not needed.
                return m_ItemID;
            }
            else if( AttachmentInventoryIndex != -1 && m_PlayerBase.GetCharacterInventory() != null)
            {
                // now we access the player inventory.
                try
                {
                    return m_PlayerBase.GetCharacterInventory().Attachments()[ AttachmentInventoryIndex ].ItemID;
                }
                catch
                {
                    // An out-of-range index is caught here, logged with the list size, and the
                    // getter falls through to return 0.
                    Debug.LogError( "index bad " + AttachmentInventoryIndex + " array " + m_PlayerBase.GetCharacterInventory().Attachments().Count ); 
                }
            }

            return 0;
        }
        set
        {
            // With a player base this assignment is dropped, because the ID is owned by the
            // inventory slot.
            if( m_PlayerBase == null )
            {
                // save time by not accessing player inventory if not needed.
                m_ItemID = value;
            }
        }
    }

    public int EquippedCorestoneID
    { 
        get
        {
            if( m_PlayerBase == null )
            {
                return 0;
            }
            else if( AttachmentInventoryIndex != -1 && m_PlayerBase.GetCharacterInventory() != null)
            {
                return m_PlayerBase.GetCharacterInventory().Attachments()[ AttachmentInventoryIndex ].EquippedCorestoneID;
            }

            return 0;
        }
        set
        {
            if( m_PlayerBase == null )
            {
                return;
            }
            else if( AttachmentInventoryIndex != -1 && m_PlayerBase.GetCharacterInventory() != null)
            {
                m_PlayerBase.GetCharacterInventory().Attachments()[ AttachmentInventoryIndex ].EquippedCorestoneID = value;
            }
        }
    }

    public void Clear()
    {
        if( m_VisibleObject != null )
        {
            Object.Destroy( m_VisibleObject );
            m_VisibleObject = null;
        }

        if( m_WeaponTrail != null )
        {
            m_WeaponTrail = null;
        }

        // Resetting the index to -1 makes both getters return 0 until a new slot is assigned.
        ItemID = 0;
        AttachmentInventoryIndex = -1;
    }
}
