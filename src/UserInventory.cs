/*
 * Per-user inventory kept on both server and client. The base class holds synced arrays for bag
 * slots, unclaimed items, currencies and the rewards loot table and quantities. It also keeps a
 * dictionary from currency id to currency entry that all balance lookups read. That dictionary
 * must be rebuilt with CreateCurrencyLookup whenever the currency array changes; the client does
 * this from the array's OnModified event. Item ids below zero resolve through the runtime item
 * database, others through the global item database. The client subclass builds its arrays in
 * client mode, turns bag and unclaimed changes into the game's inventory-changed event, and sends
 * every user action to the server as a named RPC, passing replies to caller callbacks.
 */
using System;
using System.Collections.Generic;
using Framework;
using UnityEngine;

public abstract class UserInventory : NetworkBehaviour
{
    static public int MAX_NUM_BAG_ITEMS     = 36;
    static public int MAX_NUM_UNCLAIMED_ITEMS = 6;

	/// <summary>
	/// The client fills this in OnEnable from a component on the same GameObject; GetItem needs it
	/// for negative ids.
	/// </summary>
	protected RuntimeItemDatabase m_RuntimeItemDatabase;    //Only used on the server side but needs to be accessible from client.
    
    [SyncAuto][SerializeField] protected SyncInventoryItemArray m_BagItemInventory;
	[SyncAuto][SerializeField] protected SyncCurrencyItemArray m_CurrencyInventory;

    [SyncAuto][SerializeField] protected SyncInventoryItemArray m_UnclaimedInventory;
	//0 stands for low value spin (bronze tier)
	//1 stands for high value spin (gold tier)
	//1 is the priority - once both are available, only the high value spin is available
	//when high value is claimed, low value becomes available.

    [SyncAuto][SerializeField] protected SyncArrayInt m_RewardsLootTable;
    [SyncAuto][SerializeField] protected SyncArrayInt m_RewardsLootQuantities;

	/// <summary>
	/// This is filled only by CreateCurrencyLookup. Until that runs, every balance reads 0 and
	/// GetCurrency(int) returns null.
	/// </summary>
	protected Dictionary<int, SyncableCurrencyItem> m_CurrencyLookUp = new Dictionary<int, SyncableCurrencyItem>();

	//---------------------------------------------------------------------------------------
	// CONSTRUCTION
	//---------------------------------------------------------------------------------------

    //---------------------------------------------------------------------------------------
    public SyncArrayInt RewardsLootTable()
    {
        return m_RewardsLootTable;
    }

    //---------------------------------------------------------------------------------------
    public SyncArrayInt RewardsLootQuantities()
    {
        return m_RewardsLootQuantities;
    }

    //---------------------------------------------------------------------------------------
    public SyncInventoryItemArray BagItems()
    {
        return m_BagItemInventory;
    }

	//---------------------------------------------------------------------------------------
	public SyncCurrencyItemArray Currencies()
	{
		return m_CurrencyInventory;
	}

    //---------------------------------------------------------------------------------------
    public SyncInventoryItemArray UnclaimedItems()
    {
        return m_UnclaimedInventory;
    }

	//---------------------------------------------------------------------------------------
	public Item GetItem(int ID)
	{
		// Negative ids are runtime items; zero and positive ids go to the global database.
		if(ID < 0)
		{
			return m_RuntimeItemDatabase.GetItem(ID);
		}

		return GameCore.ItemDatabase.GetItem(ID);
	}

	//---------------------------------------------------------------------------------------
	public int GetNumFreeBagSlots()
	{
		// Only entries already in the array are checked. Slots beyond its Count are not counted,
		// and MAX_NUM_BAG_ITEMS is not consulted.
		int NumItems	= m_BagItemInventory.Count;
		int NumFreeSlots= 0;
		for(int Index = 0; Index < NumItems; ++Index)
		{
			if(m_BagItemInventory[Index].IsEmpty)
			{
				NumFreeSlots++;
			}
		}

		return NumFreeSlots;
	}

	//---------------------------------------------------------------------------------------
	public bool CanAfford(int CurrencyID, int Amount)
	{
		// An unknown currency has amount 0. Example: CanAfford(x, 0) is true and CanAfford(x, 1)
		// is false.
		return GetCurrencyAmount(CurrencyID) >= Amount;
	}

	//---------------------------------------------------------------------------------------
	public int GetCurrency(string CurrencyName)
	{
		// The name is turned into an id first, then looked up like any other currency.
		int CurrencyID = GameCore.ItemDatabase.GetItemID(CurrencyName);
		return GetCurrencyAmount(CurrencyID);
	}

	//---------------------------------------------------------------------------------------
	public int GetCurrencyAmount(int CurrencyID)
	{
		SyncableCurrencyItem Item = null;
		// A missing currency yields 0 rather than an error.
		if(!m_CurrencyLookUp.TryGetValue(CurrencyID, out Item))
		{
			return 0;
		}
		
		return Item.m_Count;
	}
	
	//---------------------------------------------------------------------------------------
	public SyncableCurrencyItem GetCurrency(int CurrencyID)
	{
		// Unlike the string overload, which returns an amount, this returns the entry itself, or
		// null if the id is absent.
		SyncableCurrencyItem Item = null;
		if(!m_CurrencyLookUp.TryGetValue(CurrencyID, out Item))
		{
			return null;
		}
		
		return Item;
	}


	//---------------------------------------------------------------------------------------
	protected void DirtyCurrencyElement(int CurrencyID)
	{
		// A linear scan marks only the first element with this id as dirty, so it gets resent. If
		// the id is absent, nothing is marked.
		int NumCurrencies = m_CurrencyInventory.Count;
		for (int Index = 0; Index < NumCurrencies; ++Index)
		{
			if (m_CurrencyInventory[Index].m_ID == CurrencyID)
			{
				m_CurrencyInventory.DirtyElement(Index);
				break;
			}
		}
	}

    //---------------------------------------------------------------------------------------
    public void CreateCurrencyLookup()
    {
        // The map is rebuilt from scratch. Add throws if two array entries share a currency id.
        m_CurrencyLookUp.Clear();
        int NumCurrencies = m_CurrencyInventory.Count;
        for (int Index = 0; Index < NumCurrencies; ++Index)
        {
            m_CurrencyLookUp.Add(m_CurrencyInventory[Index].m_ID, m_CurrencyInventory[Index]);
        }
    }
    
    //-------------------------------------------------------------------------
    public int ItemCount(int ItemID)
    {
        // Counts are summed across every bag slot with this id; unclaimed items are not included.
        // Example: two slots of id 7 holding 3 and 4 give 7.
        int Qnty = 0;

        int NumItems = m_BagItemInventory.Count;
        for(int Index = 0; Index < NumItems; ++Index)
        {
            if ( m_BagItemInventory[Index].ItemID == ItemID )
            {
                Qnty += m_BagItemInventory[Index].Count;
            }
        }

        return Qnty;
    }
}

//---------------------------------------------------------------------------------------
[NetworkSyncId("UserInv")]
public class UserInventoryClient : UserInventory
{
	//---------------------------------------------------------------------------------------
	// CONSTRUCTION
	//---------------------------------------------------------------------------------------

	//---------------------------------------------------------------------------------------
	private void OnEnable()
	{
		// The instance is published globally, and the runtime database is taken from the same
		// GameObject. If that component is absent, GetItem with a negative id throws
		// NullReferenceException.
		GameCoreClient.UserInventoryClient = this;

		m_RuntimeItemDatabase = GetComponent<RuntimeItemDatabaseClient>();
	}

	//---------------------------------------------------------------------------------------
	private void OnDisable()
	{
		GameCoreClient.UserInventoryClient = null;
	}

    //---------------------------------------------------------------------------------------
    public override void NetworkInitialise()
    {
        // All arrays are built in client mode with their handlers attached before any synced data
        // arrives.
        m_BagItemInventory      = new SyncInventoryItemArray(false);
        m_BagItemInventory.OnModified += InvokeInventoryChangedEvent;

        m_CurrencyInventory     = new SyncCurrencyItemArray(false);
        // CreateCurrencyLookup is subscribed here, so callbacks added later through
        // AddCurrencyModifiedCallbacks run after the lookup is rebuilt and read fresh balances.
        m_CurrencyInventory.OnModified += CreateCurrencyLookup;
            
        m_UnclaimedInventory    = new SyncInventoryItemArray(false);
        m_UnclaimedInventory.OnModified += InvokeInventoryChangedEvent;

        // The loot arrays get no change handlers; callers read them through the accessors.
        m_RewardsLootTable      = new SyncArrayInt(false, 0, false);
        m_RewardsLootQuantities = new SyncArrayInt(false, 0, false);
    }

	//---------------------------------------------------------------------------------------
	public void AddCurrencyModifiedCallbacks(Action modifiedCallback)
	{
		m_CurrencyInventory.OnModified += modifiedCallback;
	}

	//---------------------------------------------------------------------------------------
	public void RemoveCurrencyModifiedCallbacks(Action modifiedCallback)
	{
		m_CurrencyInventory.OnModified -= modifiedCallback;
	}

    //---------------------------------------------------------------------------------------
    private void InvokeInventoryChangedEvent()
    {
        // The event fires only once a local player exists.
        if (PlayerBase.Player != null)
        {
            GameEventManager.OnInventoryChanged.Invoke(PlayerBase.Player);
        }
    }
  
    //---------------------------------------------------------------------------------------
    public void ClaimUnclaimedItem(int slot)
    {
        // The slot index is sent unchecked; the server decides whether the claim is valid.
        NetworkRPC("ClaimUnclaimedItem", slot);
    }
    
    //---------------------------------------------------------------------------------------
    public void ClaimDailyReward()
    {
        NetworkRPC("ClaimDailyReward");
    }
    //---------------------------------------------------------------------------------------
    public void SpinRewardsWheel(int tokenID, Action<int> replyAction)
    {
        // The int from the server's reply is passed to replyAction unchanged, so replyAction must
        // not be null.
        NetworkRPCWithReply<int>("SpinRewardsWheel", tokenID).HandleReply(
            delegate(int ok)
            {
                replyAction(ok);    
            }
        );
    }

    /// <summary>
    /// The nudge methods follow the same pattern: a named RPC with a typed reply forwarded to the
    /// caller's callback.
    /// </summary>
    public void NudgeRewardsWheelUp(Action<bool> replyAction)
    {
        NetworkRPCWithReply<bool>("NudgeRewardsWheelUp").HandleReply(
            delegate (bool ok)
            {
                replyAction(ok);
            }
        );
    }
    public void NudgeRewardsWheelDown(Action<bool> replyAction)
    {
        NetworkRPCWithReply<bool>("NudgeRewardsWheelDown").HandleReply(
            delegate (bool ok)
            {
                replyAction(ok);
            }
        );
    }
    public void ClaimReward()
    {
        NetworkRPC("ClaimReward");
    }

    /// <summary>
    /// SpinWheel and the NudgeWheel methods mirror the rewards-wheel calls under different RPC
    /// names, so the server handles them as separate requests.
    /// </summary>
    public void SpinWheel(int tokenID, Action<int> replyAction)
    {
        NetworkRPCWithReply<int>("SpinWheel", tokenID).HandleReply(
            delegate(int ok)
            {
                replyAction(ok);
            }
        );
    }

    public void NudgeWheelUp(Action<bool> replyAction)
    {
        NetworkRPCWithReply<bool>("NudgeWheelUp").HandleReply(
            delegate(bool ok)
            {
                replyAction(ok);    
            }
        );
    }

    public void NudgeWheelDown(Action<bool> replyAction)
    {
        NetworkRPCWithReply<bool>("NudgeWheelDown").HandleReply(
            delegate(bool ok)
            {
                replyAction(ok);
            }
        );
    }

    public void PackBags()
    {
        // No reply is awaited; the bag contents change through the synced array and raise the
        // inventory-changed event.
        NetworkRPC("PackBags");
    }
}
