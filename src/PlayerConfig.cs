/*
 * Extends CharacterConfig with player-only data such as attachments, cycle items, one primary and
 * two secondary talent branches, and camera settings. It also builds a dictionary that indexes the
 * abilities entries by ability ID for fast lookup.
 */
using System;
using System.Collections.Generic;
using Framework;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class PlayerConfig : CharacterConfig
{
    public int[] availableAttachments = new int[0];

    public CycleItems[] cycleItems          = new CycleItems[0];
    public PrimaryTalentBranch m_PrimaryTalents = new PrimaryTalentBranch();
    public SecondaryTalentBranch m_SecondaryTalents1 = new SecondaryTalentBranch();
    public SecondaryTalentBranch m_SecondaryTalents2 = new SecondaryTalentBranch();
    public CameraConfig cameraConfig        = new CameraConfig();

    [GameAsset]
    public int flightMinigameAnimController;

    public int m_DefaultComboCard;

    //Constructors
    public PlayerConfig()
    {

    }

    //Public Functions
    [JsonIgnore]
    private Dictionary<int, AbilityListEntry> m_AbilityLookup;

    /// <summary>
    /// Must run before GetAbilityListEntry, which would otherwise find the lookup null. Add throws
    /// if two entries share an m_AbilityID, and each call replaces the previous dictionary.
    /// </summary>
    public void CreateAbilityLookup()
    {
        m_AbilityLookup = new Dictionary<int, AbilityListEntry>();

        for(int i = 0, length = abilities.Length; i < length; ++i)
        {
            m_AbilityLookup.Add(abilities[i].m_AbilityID, abilities[i]);
        }
    }

    public AbilityListEntry GetAbilityListEntry(int AbilityID)
    {
        AbilityListEntry result = null;

        // An unknown ID leaves result at null, so callers get null rather than an exception.
        m_AbilityLookup.TryGetValue(AbilityID, out result);

        return result;
    }
}
