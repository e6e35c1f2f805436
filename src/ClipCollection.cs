/*
 * Concrete audio definition kinds: a clip collection, a single-clip music entry, an ambience entry
 * that reuses the music layout, and a sound effect with playback settings and a sequence of
 * entries. Each kind fixes its type value by overriding the property, and that value is how other
 * code tells the kinds apart.
 */
using System;

[Serializable]
public sealed class ClipCollection : AudioDefinition
{
    public ClipEntry[] m_Clips = new ClipEntry[0];

    public override AudioDefinition.Type type { get { return AudioDefinition.Type.Collection; } }
}

[Serializable]
public class MusicAudioDefinition : AudioDefinition
{
    public ClipEntry m_Clip = new ClipEntry();

    public override AudioDefinition.Type type { get { return AudioDefinition.Type.Music; } }
}

[Serializable]
public sealed class AmbienceAudioDefinition : MusicAudioDefinition
{
    public override AudioDefinition.Type type { get { return AudioDefinition.Type.Ambience; } }
}

[Serializable]
public sealed class SFXAudioDefinition : AudioDefinition
{
    /// <summary>
    /// The values are bit positions, not a sequence: Is2D is 1, IsLooping 2, ApplyLowPass 256,
    /// ApplyHighPass 512 and BypassReverb 1048576, so an m_Flags of 3 makes both Is2D and IsLooping
    /// return true.
    /// </summary>
    public enum Flags
    {
        Is2D           = (1 << 0),
        IsLooping      = (1 << 1),
        ApplyLowPass   = (1 << 8),
        ApplyHighPass  = (1 << 9),
        BypassReverb   = (1 << 20),
    }

    public override AudioDefinition.Type type { get { return AudioDefinition.Type.SFX; } }
    public Flags m_Flags;
    public int m_SequenceComplete;
    public int m_SequenceCancelled;
    public int m_MaxInstances; 

    public float m_FadeInTime;
    public float m_FadeOutTime; 
    public float m_LowPassFrequency = 5000;
    public float m_HighPassFrequency = 5000;

    public float m_InnerRadius = 20f;
    public float m_OuterRadius = 50f;
    public SFXSequenceEntry[] m_Sequence = new SFXSequenceEntry[0];
    public bool Is2D() { return (m_Flags & Flags.Is2D) != 0; }
    public bool IsLooping() { return (m_Flags & Flags.IsLooping) != 0; }
    public bool ApplyLowPass() { return (m_Flags & Flags.ApplyLowPass) != 0; }
    public bool ApplyHighPass() { return (m_Flags & Flags.ApplyHighPass) != 0; }
    public bool BypassReverb() { return (m_Flags & Flags.BypassReverb) != 0; }
}
