/*
 * Holds animation metadata for each animator controller, loaded from versioned JSON through
 * DataHelper.Load and looked up by state name. Each controller maps names to AnimationInfoEntry
 * records, and the single-argument lookup always reads controller 0.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

[System.AttributeUsage(System.AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
public sealed class AnimationAttribute : PropertyAttribute
{
    public AnimationAttribute() { }
}

[System.Serializable]
public class AnimationDatabase
{
    [System.Serializable]
    public class ControllerInfo
    {
        public Dictionary<string, AnimationInfoEntry> animations = new Dictionary<string, AnimationInfoEntry>();
    }

    [JsonProperty]
    private ControllerInfo[] controllers = new ControllerInfo[0];

    public const string filename = "Animations";
    const int version = 1;

    public AnimationDatabase()
    {
    }

    public AnimationInfoEntry GetAnimInfo(string id)
    {
        return GetAnimInfo(0, id);

    }

    public AnimationInfoEntry GetAnimInfo( int controllerIndex, string id)
    {
        // A missing name logs an error and returns null instead of throwing.
        if (!controllers[controllerIndex].animations.TryGetValue(id, out var info))
            Debug.LogError("Failed to find animation info: " + id);
        return info;
    }

    public static AnimationDatabase CreateFrom(string filename)
    {
        var file = DataHelper.Load<AnimationDatabase>(filename, typeof(AnimationDatabase).Name, integerVersion: version);

        return file;
    }
}
