/*
 * Loads reward definitions from a JSON data file into a dictionary keyed by id and returns them by
 * id. Each definition records its kind as an enum stored by name, a text id for its description,
 * and an integer reward value. A missing id logs an error and returns null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;
using System.Reflection;

[AttributeUsage(AttributeTargets.Field)]
public sealed class RewardAttribute : PropertyAttribute { }

#pragma warning disable 0219

[Serializable]
public class RewardDefinition
{
    /// <summary>
    /// NUM_TYPES is a count marker after the real kinds; EditableType lists the same six kinds in
    /// the same order without it, so casts between the two agree for 0 to 5.
    /// </summary>
    public enum Type
    {
        Combo,                    // 0
        Module,                   // 1
        Follower,                 // 2
        Quest,                    // 3
        SpawnEnemy,               // 4
        SpawnLootChest,           // 5
        NUM_TYPES                 // NOT VALID
    };

    public enum EditableType
    {
        Combo,                    // 0
        Module,                   // 1
        Follower,                 // 2
        Quest,                    // 3
        SpawnEnemy,               // 4
        SpawnLootChest,           // 5
    };

    /// <summary>
    /// StringEnumConverter writes the enum as its member name, so renaming a member breaks existing
    /// data while reordering does not.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public Type type;

    [TextAttribute]
    public int m_Description;
    
    public int reward;
}
#pragma warning restore 0219

[Serializable]
public class RewardsDatabase
{
    public const string filename = "Rewards";
    private const int version = 1;
    [JsonProperty]
    private Dictionary<int, RewardDefinition> rewards = new Dictionary<int, RewardDefinition>();

    public RewardDefinition Reward(int id)
    {
        RewardDefinition definition;
        // Id 0 is not treated specially here; if absent it logs an error like any other id.
        if (rewards.TryGetValue(id, out definition) == false)
        {
            Debug.LogError("Failed to find toy reward: " + id);
        }
        return definition;
    }
    
    public static RewardsDatabase CreateFrom(string filename)
    {
        return DataHelper.Load<RewardsDatabase>(filename, typeof(RewardsDatabase).Name, null, version);
    }
}
