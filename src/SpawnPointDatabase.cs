/*
 * Holds spawn point data for NPCs and gathering nodes, keyed by id and loaded from JSON, plus
 * global gathering settings per order. A list of up to 32 tag names is stored with the data; after
 * loading, CreateFrom passes it to SpawnPointTags, which turns the position of "ValidateCondition"
 * into a bit mask held in a static field. Getters treat id 0 as "none" and log other misses before
 * returning null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public sealed class NPCSpawnPointAttribute : PropertyAttribute { }

[AttributeUsage(AttributeTargets.Field)]
public sealed class GatheringSpawnPointAttribute : PropertyAttribute { }

#pragma warning disable 0219

//--------------------------------------------------
public static class SpawnPointTags
{
    /// <summary>
    /// 0 when the tag is absent, so any AND with it is zero; being static, the most recently loaded
    /// database sets it for all callers.
    /// </summary>
    public static int ValidateCondition;

    public static void Initialise(string[] tags)
    {
        int index = Array.IndexOf(tags, "ValidateCondition");
        // The tag's index becomes its bit: at index 3 the mask is 1 << 3 = 8.
        ValidateCondition = index != -1 ? 1 << index : 0;
    }
}

//--------------------------------------------------
[Serializable] public class SpawnPoint_NPC
{
    /// <summary>
    /// 60 when the data leaves it out.
    /// </summary>
    public int m_RespawnTime = 60;    
    public SpawnPointEntry_NPC[] m_Entries = new SpawnPointEntry_NPC[0];
}

//--------------------------------------------------
public class SpawnPointEntry_NPC
{
    public int m_ID;
    public float m_ChanceToSpawn;
    public int m_Tags;
    public GenericConditionArray m_Conditions = new GenericConditionArray();
	   	
	public SpawnPointEntry_NPC()
	{
        m_ID = 0;
        // Parameterless entries default to a spawn chance of 1.0.
        m_ChanceToSpawn = 1.0f;
	}
	
	public SpawnPointEntry_NPC(int ID, float Chance)
	{
        m_ID = ID;
        m_ChanceToSpawn = Chance;
	}
}

//--------------------------------------------------
[Serializable] public class SpawnPoint_Gathering
{
    public enum Rarity
    { 
        Common,        // 0
        Uncommon,      // 1
        Rare,          // 2 
    };

    public int m_CommonWeight;
    public int m_UncommonWeight;
    public int m_RareWeight;

    public int m_Quantity;
    public int m_Tags;

    public GenericConditionArray m_Conditions = new GenericConditionArray();
}

//--------------------------------------------------

[Serializable] public class GlobalGatheringInfo 
{
    public int m_AstralGroupDuration;
    public int m_AstralProjectile;
    public int m_AstralProjectileModule;
    public int m_AstralProjectileLarge;
    public int m_AstralProjectileLargeModule;
    public OrderGatheringEntry[] m_OrderGatheringEntries = new OrderGatheringEntry[0];
    /// <summary>
    /// Six slots by default, indexed by Order value minus one.
    /// </summary>
    public int[] m_OrderGatheringNames = new int[6];

    public int GetGatheringSkillTextID(Order _Order)
    {
        // Order value 1 reads slot 0 and value 6 reads slot 5; with the default six slots, any
        // value outside 1 to 6 throws IndexOutOfRangeException.
        return m_OrderGatheringNames[((int)_Order) - 1];
    }
}

[Serializable] public class OrderGatheringEntry 
{
    public Order m_Order;
    /// <summary>
    /// One slot per rarity: Rare is 2, so each array has length 3, indexed Common 0, Uncommon 1,
    /// Rare 2.
    /// </summary>
    public int[] m_Prefab = new int[(int)SpawnPoint_Gathering.Rarity.Rare + 1];
    public int[] m_Currencies = new int[(int)SpawnPoint_Gathering.Rarity.Rare + 1];
    public int[] m_XP = new int[(int)SpawnPoint_Gathering.Rarity.Rare + 1];
}

//--------------------------------------------------
[Serializable] public class SpawnPointDatabase
{  
    public const string filename = "SpawnPoints";
    public const int version = 1;

    [JsonProperty] 
    private Dictionary<int, SpawnPoint_NPC> npcSpawnPoints = new Dictionary<int, SpawnPoint_NPC>();
    [JsonProperty] 
    private Dictionary<int, SpawnPoint_Gathering> gatheringSpawnPoints = new Dictionary<int, SpawnPoint_Gathering>();

    public GlobalGatheringInfo m_GlobalAssets = new GlobalGatheringInfo();

    /// <summary>
    /// 32 slots by default, one per bit of an int mask; a name's index is its bit position.
    /// </summary>
    [JsonProperty] private string [] tags = new string[32];
        
    public SpawnPoint_NPC GetNPCSpawnPoint(int ID)
    {
        // Id 0 means "no spawn point" and returns null without logging.
        if(ID == 0)
        {
            return null;
        }

        SpawnPoint_NPC spawnPoint;
        if (npcSpawnPoints.TryGetValue(ID, out spawnPoint) == false)
        {
            Debug.LogError("GetNPCSpawnPoint() - Failed to find spawnPoint " + ID);
        }
        return spawnPoint;
    }

    public SpawnPoint_Gathering GetGatheringSpawnPoint(int ID)
    {
        if(ID == 0)
        {
            return null;
        }

        SpawnPoint_Gathering spawnPoint;
        if (gatheringSpawnPoints.TryGetValue(ID, out spawnPoint) == false)
        {
            Debug.LogError("GetGatheringSpawnPoint() - Failed to find spawnPoint " + ID);
        }
        return spawnPoint;
    }

    public static SpawnPointDatabase CreateFrom(string filename)
    {
        SpawnPointDatabase database = DataHelper.Load<SpawnPointDatabase>(filename, typeof(SpawnPointDatabase).Name, null, version);
        if (database != null)
        {
            // fill lookups
            SpawnPointTags.Initialise(database.tags);
        }

        return database;
    }
}
