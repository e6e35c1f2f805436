/*
 * Defines the built-in LED and audio sequence prototypes and the per-use FusionCoreSequence that
 * carries their parameters. A prototype is a time-sorted list of events that refer to colors and
 * clips only by integer index. A FusionCoreSequence, made with NewSequence, maps those indices to
 * real Color32 values and clip numbers, and sets priority, speed and repetitions through chainable
 * setters. The sequencer reads these settings during playback and writes HasStarted and
 * HasFinished back, and SetFinishedAction and Reset rely on those two flags.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Framework {

/// <summary>
/// Each collection initializer below goes through FusionCoreSequencePrototype.Add, which keeps
/// events sorted by time and keeps events with equal times in the order written. The constructor's
/// second argument is the pass length in seconds.
/// </summary>
public static class BuiltInFusionCoreSequences {
    /// <summary>
    /// Length 0 means one unlooped pass ends on the first processing call: all three events fire at
    /// time 0, runTime is never below 0, and the default RepetitionCount of 1 is reached.
    /// </summary>
    public static FusionCoreSequencePrototype SingleColorState = new FusionCoreSequencePrototype("_simple", 0) {
        new LedSequenceEvent() { time = 0, ledChannelMask = Led.LedFlag.Led1, targetColorIndex = 0, fadeSpeed = 1 },
        new LedSequenceEvent() { time = 0, ledChannelMask = Led.LedFlag.Led2, targetColorIndex = 1, fadeSpeed = 1 },
        new LedSequenceEvent() { time = 0, ledChannelMask = Led.LedFlag.Led3, targetColorIndex = 2, fadeSpeed = 1 }
    };

    /// <summary>
    /// Fades all LEDs to color 0, then to color 1 at 1s, over a 2s pass. fireOnRepetition 1 plays
    /// clip 0 only on the first pass, because the sequencer compares fireOnRepetition - 1 with its
    /// zero-based repetition.
    /// </summary>
    public static FusionCoreSequencePrototype SingleColorFlash = new FusionCoreSequencePrototype("_singlecolorflash", 2) {
        new LedSequenceEvent() { time = 0, ledChannelMask = Led.LedFlag.Led1_2_3, targetColorIndex = 0, fadeSpeed = 0.25f },
        new AudioSequenceEvent() { time = 0.0f, fireOnRepetition = 1, audioChannel = FusionCore.AudioChannel.Channel1, clipIndex = 0 },
        new LedSequenceEvent() { time = 1, ledChannelMask = Led.LedFlag.Led1_2_3, targetColorIndex = 1, fadeSpeed = 0.25f }
    };

    /// <summary>
    /// The time 3 event equals the pass length, so it fires just before the pass wraps.
    /// </summary>
    public static FusionCoreSequencePrototype MultiColorFill = new FusionCoreSequencePrototype("_multicolorfill", 3) {
        new LedSequenceEvent() { time = 0, ledChannelMask = Led.LedFlag.Led1, targetColorIndex = 0, fadeSpeed = 0.25f },
        new LedSequenceEvent() { time = 1, ledChannelMask = Led.LedFlag.Led2, targetColorIndex = 1, fadeSpeed = 0.25f },
        new LedSequenceEvent() { time = 2, ledChannelMask = Led.LedFlag.Led3, targetColorIndex = 2, fadeSpeed = 0.25f },
        new AudioSequenceEvent() { time = 2.0f, fireOnRepetition = 1, audioChannel = FusionCore.AudioChannel.Channel1, clipIndex = 0 },
        new LedSequenceEvent() { time = 3, ledChannelMask = Led.LedFlag.Led1_2_3, targetColorIndex = 3, fadeSpeed = 0.25f }
    };

    public static FusionCoreSequencePrototype MultiColorChase = new FusionCoreSequencePrototype("_multicolorchase", 3) {
        new LedSequenceEvent() { time = 0, ledChannelMask = Led.LedFlag.Led1, targetColorIndex = 1, fadeSpeed = 0.5f },
        new LedSequenceEvent() { time = 1, ledChannelMask = Led.LedFlag.Led1 | Led.LedFlag.Led3, targetColorIndex = 0, fadeSpeed = 0.5f },
        new LedSequenceEvent() { time = 1, ledChannelMask = Led.LedFlag.Led2, targetColorIndex = 2, fadeSpeed = 0.5f },
        new LedSequenceEvent() { time = 2, ledChannelMask = Led.LedFlag.Led1 | Led.LedFlag.Led2, targetColorIndex = 0, fadeSpeed = 0.5f },
        new LedSequenceEvent() { time = 2, ledChannelMask = Led.LedFlag.Led3, targetColorIndex = 3, fadeSpeed = 0.5f },
        new LedSequenceEvent() { time = 3, ledChannelMask = Led.LedFlag.Led2 | Led.LedFlag.Led3, targetColorIndex = 0, fadeSpeed = 0.5f }
    };

    /// <summary>
    /// The opening Led1 event fires only on the first pass, so on later passes of a looped run,
    /// Led1's color 1 comes from the time 4 event at the end of the previous pass.
    /// </summary>
    public static FusionCoreSequencePrototype MultiColorBounce = new FusionCoreSequencePrototype("_multicolorbounce", 4) {
        new LedSequenceEvent() { time = 0, ledChannelMask = Led.LedFlag.Led1, targetColorIndex = 1, fadeSpeed = 0.5f, fireOnRepetition = 1 },
        new LedSequenceEvent() { time = 1, ledChannelMask = Led.LedFlag.Led1 | Led.LedFlag.Led3, targetColorIndex = 0, fadeSpeed = 0.5f },
        new LedSequenceEvent() { time = 1, ledChannelMask = Led.LedFlag.Led2, targetColorIndex = 2, fadeSpeed = 0.5f },
        new LedSequenceEvent() { time = 2, ledChannelMask = Led.LedFlag.Led1 | Led.LedFlag.Led2, targetColorIndex = 0, fadeSpeed = 0.5f },
        new LedSequenceEvent() { time = 2, ledChannelMask = Led.LedFlag.Led3, targetColorIndex = 3, fadeSpeed = 0.5f },
        new LedSequenceEvent() { time = 3, ledChannelMask = Led.LedFlag.Led1 | Led.LedFlag.Led3, targetColorIndex = 0, fadeSpeed = 0.5f },
        new LedSequenceEvent() { time = 3, ledChannelMask = Led.LedFlag.Led2, targetColorIndex = 2, fadeSpeed = 0.5f },
        new LedSequenceEvent() { time = 4, ledChannelMask = Led.LedFlag.Led2 | Led.LedFlag.Led3, targetColorIndex = 0, fadeSpeed = 0.5f },
        new LedSequenceEvent() { time = 4, ledChannelMask = Led.LedFlag.Led1, targetColorIndex = 1, fadeSpeed = 0.5f }
    };
}

public class FusionCoreSequence {
    public FusionCoreSequencePrototype prototype;
    /// <summary>
    /// Keyed by AudioSequenceEvent.clipIndex and LedSequenceEvent.targetColorIndex. When an event
    /// runs and its index has no entry, the event does nothing.
    /// </summary>
    public Dictionary<int, int> audioClipParameters = new Dictionary<int, int>();
    public Dictionary<int, Color32> colorParameters = new Dictionary<int, Color32>();

    private FusionCoreSequence(FusionCoreSequencePrototype _prototype) {
        prototype = _prototype;
        PlaybackSpeed = 1;
        RepetitionCount = 1;
    }

    public string PrototypeId => prototype.id;
    /// <summary>
    /// A new sequence replaces the one on a slot only when its priority is strictly higher than the
    /// running one's.
    /// </summary>
    public int Priority { get; private set; }
    /// <summary>
    /// TryStartSequence refuses a speed of 0. A negative speed plays events in reverse at the
    /// absolute speed; for example, -1 on MultiColorFill runs its time 3 event at 0s and its time 0
    /// event at 3s.
    /// </summary>
    public float PlaybackSpeed { get; private set; }
    /// <summary>
    /// -1 repeats without end. Any other value stops once the completed pass count reaches it, so
    /// 0, 1 and other negative values all give one pass.
    /// </summary>
    public int RepetitionCount { get; private set; }


    public float SequenceLength => prototype.sequenceLength;

    public bool HasStarted { get; set; }
    public bool HasFinished { get; set; }

    /// <summary>
    /// Each call gives a new instance with empty parameter dictionaries, so sequences built from
    /// one prototype share its events but not its colors or clips.
    /// </summary>
    public static FusionCoreSequence CreateFromPrototype(FusionCoreSequencePrototype _prototype) {
        return new FusionCoreSequence(_prototype);
    }

    /// <summary>
    /// Changes one of the "clip" parameters that the prototype refers to.
    /// E.g. The sequence refers to a 'clip number 1' which you may optionally choose to replace with an actual clip
    /// </summary>
    /// <param name="clipIndex"></param>
    /// <param name="clip"></param>
    /// <returns></returns>
    public FusionCoreSequence SetClip(int clipIndex, int clip) {
        if (audioClipParameters.ContainsKey(clipIndex)) {
            audioClipParameters[clipIndex] = clip;
        }
        else {
            audioClipParameters.Add(clipIndex, clip);
        }
        return this;
    }

    public FusionCoreSequence SetColor(int colorIndex, Color32 color) {
        if (colorParameters.ContainsKey(colorIndex)) {
            colorParameters[colorIndex] = color;
        }
        else {
            colorParameters.Add(colorIndex, color);
        }
        return this;
    }

    public FusionCoreSequence SetPriority(int priority) {
        Priority = priority;
        return this;
    }

    public FusionCoreSequence SetPlaybackSpeed(float playbackSpeed) {
        PlaybackSpeed = playbackSpeed;
        return this;
    }

    public FusionCoreSequence SetRepetitions(int repetitionCount) {
        RepetitionCount = repetitionCount;
        return this;
    }

    /// <summary>
    /// Sets an Action that will be called on completion of the sequence
    /// </summary>
    /// <param name="onFinished"></param>
    /// <returns></returns>
    public FusionCoreSequence SetFinishedAction(System.Action onFinished) {
        // The predicate reads HasFinished, which the sequencer sets when a run completes, when
        // StopSequence is called, or when a higher-priority sequence displaces this one.
        MonoSingleton<Async>.Instance.Wait(() => HasFinished, onFinished, null);
        return this;
    }

    /// <summary>
    /// Sets the sequence to loop indefinitely
    /// </summary>
    /// <returns></returns>
    public FusionCoreSequence Loop() {
        RepetitionCount = -1;
        return this;
    }

    /// <summary>
    /// Clears both flags so that a finished sequence can be started again. TryStartSequence calls
    /// this itself after its in-progress check.
    /// </summary>
    public FusionCoreSequence Reset() {
        HasStarted = HasFinished = false;
        return this;
    }
}

public static class FusionCoreSequenceExt {
    public static FusionCoreSequence NewSequence(this FusionCoreSequencePrototype prototype) {
        return FusionCoreSequence.CreateFromPrototype(prototype);
    }
}
}
