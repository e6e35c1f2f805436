using System;
using System.Linq;
using Framework;
using UnityEngine;

/// <summary>
/// A structure to identify a (globally-defined) parameter used in Aquifer feeds.
/// </summary>
[Serializable]
public struct AquiferParameterId
{
    /// <summary>
    /// This value may be used generally in feed parameters.
    /// </summary>
    public static readonly AquiferParameterId random0To1 = new AquiferParameterId("random0To1");

    /// <summary>
    /// Arguments are name, default value, then min and max range, then range flags; only the name
    /// and the default are stored.
    /// </summary>
    public static readonly AquiferParameterId level = new AquiferParameterId(
        "level",
        1,
        0, 1,
        RangeExtFlags.None);

    /// <summary>
    /// This value may be used by time-sequence feeds; see also https://docs.unity3d.com/ScriptReference/AudioSource-spatialBlend.html.
    /// </summary>
    public static readonly AquiferParameterId spatialBlend = new AquiferParameterId(
        "spatialBlend",
        1,
        0, 1,
        RangeExtFlags.None);

    /// <summary>
    /// This value may be used by time-sequence feeds; see also https://docs.unity3d.com/ScriptReference/AudioSource-dopplerLevel.html.
    /// </summary>
    public static readonly AquiferParameterId dopplerLevel = new AquiferParameterId(
        "dopplerLevel",
        1,
        0, 10,
        RangeExtFlags.None);

    /// <summary>
    /// This value may be used by channel feeds; see also https://docs.unity3d.com/ScriptReference/AudioSource-panStereo.html.
    /// </summary>
    public static readonly AquiferParameterId panStereo = new AquiferParameterId(
        "panStereo",
        0,
        -1, 1,
        RangeExtFlags.None);

    /// <summary>
    /// This value may be used by AquiferChannel and AquiferSplitter feeds; see also https://docs.unity3d.com/ScriptReference/AudioSource-pitch.html.
    /// </summary>
    public static readonly AquiferParameterId pitch = new AquiferParameterId(
        "pitch",
        1,
        0.01f, 100,
        RangeExtFlags.ExponentialWithNegative);

    /// <summary>
    /// This value may be used by channel feeds; see also https://docs.unity3d.com/ScriptReference/AudioSource-reverbZoneMix.html.
    /// </summary>
    public static readonly AquiferParameterId reverbZoneMix = new AquiferParameterId(
        "reverbZoneMix",
        1,
        0, 1.1f, // theoretically it ranges from 0 to 1.1
        RangeExtFlags.None);

    /// <summary>
    /// This value may be used by channel feeds; see also https://docs.unity3d.com/ScriptReference/AudioSource-spread.html.
    /// </summary>
    public static readonly AquiferParameterId spread = new AquiferParameterId(
        "spread",
        0,
        0, 360,
        RangeExtFlags.None);

    /// <summary>
    /// This property specifies the parameter name.
    /// </summary>
    public string name;

    /// <summary>
    /// Constructs a parameter id using a given parameter name.
    /// </summary>
    public AquiferParameterId(string name)
    {
        // This overload registers no default, so a name built with it never appears in
        // AquiferParameterHelper.defaults.
        this.name = name;
    }

    /// <summary>
    /// Constructs a parameter id using a given parameter name and given a default value for use in an unconfigured feed.
    /// </summary>
    public AquiferParameterId(string name, float def)
    {
        this.name = name;
        // Dictionary.Add throws if another id with this name has already registered a default.
        AquiferParameterHelper.defaults.Add(name, def);
    }

    /// <summary>
    /// Constructs a parameter id using a given parameter name and given a default value for use in an unconfigured feed.
    /// </summary>
    public AquiferParameterId(string name, float def, float min, float max, RangeExtFlags flags = RangeExtFlags.None)
    {
        this.name = name;
        // min, max and flags are accepted but not stored; only the default reaches the shared
        // dictionary.
        AquiferParameterHelper.defaults.Add(name, def);
    }
}
