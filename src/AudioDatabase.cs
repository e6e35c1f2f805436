/*
 * Declares marker attributes for audio fields and a JSON-loaded database that finds audio
 * definitions by integer ID or by exposed string name. A string lookup goes through exposedItems
 * to get an ID, then through audioDefinitions to get the definition. LoadMixers fills a separate
 * cache of mixer groups from the "Master" mixer resource. MixerGroup only reads that cache, so
 * LoadMixers must run first.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

[System.AttributeUsage(System.AttributeTargets.Field)]
public sealed class AudioAttribute : PropertyAttribute
{
    public AudioAttribute() { }
}

[System.AttributeUsage(System.AttributeTargets.Field)]
public sealed class SFXAttribute : PropertyAttribute
{
    public SFXAttribute() { }
}

[System.AttributeUsage(System.AttributeTargets.Field)]
public sealed class MusicAttribute : PropertyAttribute
{
    public MusicAttribute() { }
}

[System.AttributeUsage(System.AttributeTargets.Field)]
public sealed class AmbienceAttribute : PropertyAttribute
{
    public AmbienceAttribute() { }
}

[System.AttributeUsage(System.AttributeTargets.Field)]
public sealed class ClipCollectionAttribute : PropertyAttribute
{
    public ClipCollectionAttribute() { }
}

[Serializable]
public class AudioDatabase
{
    [JsonProperty]
    private Dictionary<int, AudioDefinition> audioDefinitions = new Dictionary<int, AudioDefinition>();

    [JsonProperty]
    public Dictionary<string, int> exposedItems = new Dictionary<string, int>(); 

    public int m_AudioControllerAsset;
    public int m_AudioPlayerAsset;
    public AudioMixer m_MasterMixer;
    public const string filename = "AudioDefinitions";
    private const int version = 1;

    private Dictionary<string, AudioMixerGroup> m_MixerGroups = new Dictionary<string, AudioMixerGroup>(4);

    public AudioDatabase()
    {
    }

    public static AudioMixerGroup FindAudioMixerGroup(AudioMixer _Mixer, string GroupName)
    {
        // Searches only groups on the given mixer whose path matches "Master", then returns the
        // one with the exact, case-sensitive name, or null if none match.
        AudioMixerGroup[] group = _Mixer.FindMatchingGroups("Master");

        foreach(var temp in group)
        {
            if(temp.name.Equals(GroupName, System.StringComparison.Ordinal))
            {
                return temp;
            }
        }
        return null;
    }

    public void LoadMixers()
    {
        m_MasterMixer = Resources.Load<AudioMixer>("Master");
        AudioMixerGroup[] group = m_MasterMixer.FindMatchingGroups("Master");
        foreach (var temp in group)
        {
            // Dictionary.Add throws on a repeated group name, so calling LoadMixers a second time
            // without clearing the cache throws.
            m_MixerGroups.Add(temp.name, temp);
        }
    }

    public AudioMixerGroup MixerGroup(string Group)
    {
        AudioMixerGroup output;
        // An unknown group, or one looked up before LoadMixers runs, leaves output at null.
        m_MixerGroups.TryGetValue(Group, out output);
        return output;
    }

    // **********************************
    // AUDIO DEFINITIONS
    // **********************************

    public AudioDefinition GetAudioDefinition(int id)
    {
        if (id == 0)
            return null;

        AudioDefinition definition = null;
        if (!audioDefinitions.TryGetValue(id, out definition))
            Debug.LogError("Failed to find audio definition: " + id);
        return definition;
    }

    public int GetAudioDefinitionID(string id)
    {
        int audId;
        // On a miss, audId stays 0 after the error is logged.
        if (!exposedItems.TryGetValue(id, out audId))
            Debug.LogError("Failed to find audio definition: " + id);
        return audId;
    }

    public AudioDefinition GetAudioDefinition(string id)
    {
        // An unknown name yields 0, which the ID overload turns into null without logging a second
        // error.
        int audId = GetAudioDefinitionID(id);
        return GetAudioDefinition(audId);
    }

    public static AudioDatabase CreateFrom(string filename)
    {
        var file = DataHelper.Load<AudioDatabase>(filename, typeof(AudioDatabase).Name, integerVersion: version);

        return file;
    }
}
