using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using System.Reflection;

#pragma warning disable 0219

[AttributeUsage(AttributeTargets.Field)]
public sealed class TalentAttribute : PropertyAttribute { }

[Serializable]
public class Talent
{
    [TextAttribute]
    public int m_PlayerFacingName;  //the translated name ID for this

    [TextAttribute]
    public int m_Description; //the translated description for this

    [GameAsset]
    public int m_HudIcon; //the icon for the hud

    [Module]
    public int m_ModuleID;  //the ID of the module for this talent
}

[Serializable] public class TalentDatabase
{
    public const string filename = "Talents";
    public const int version = 1;

    /// <summary>
    /// SyncableTalent.m_Tier values, counted from 0 at the bottom row. Each full row takes 5 points,
    /// so BranchTier3 is reached after 10.
    /// </summary>
    public enum BranchTiers
    {
        BranchTier3 = 2,
    }

    [JsonProperty]
    private Dictionary<int, Talent> talents = new Dictionary<int, Talent>();

    /// <summary>
    /// Id 0 means "none" and returns null silently. An unknown id logs an error and returns null.
    /// </summary>
    public Talent GetTalent(int ID)
    {
        if (ID == 0)
        {
            return null;
        }

        Talent talent;
        if (talents.TryGetValue(ID, out talent) == false)
        {
            Debug.LogError("GetTalent() - Failed to find talent " + ID);
        }
        return talent;
    }
    
    public static TalentDatabase CreateFrom(string filename)
    {
        TalentDatabase database = DataHelper.Load<TalentDatabase>(filename, typeof(TalentDatabase).Name, null, version);
        
        return database;
    }
}
