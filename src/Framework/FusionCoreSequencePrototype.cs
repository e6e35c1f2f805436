using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Framework {

#region Sequence events

/// <summary>
/// A sequence is made from up multiple different sequence events. Each event is then triggered by the sequencer.
/// 
/// Note: Each event can be repeated by specifying a multiples of the time property.
/// E.g. if time = 1, it can fire against timestamps 1, 2, 3, 4...
/// </summary>
public abstract class SequenceEvent {
    /// <summary>
    /// The time that this event should occur
    /// </summary>
    public float time;
    /// <summary>
    /// Type Led, Audio, Vib
    /// </summary>
    public abstract void RunEvent(Fusable targetFusable, FusionCore fusionCore, FusionCoreSequence sequence);
    /// <summary>
    /// Specify a repetition on which you would like this event to fire
    /// E.g. Set to 1 on a looping sequence, will fire the event against the first run-through of the event.
    /// </summary>
    public int fireOnRepetition = -1;
}

/// <summary>
/// SequenceEvent that controls LED colors
/// </summary>
public class LedSequenceEvent : SequenceEvent {
    /// <summary>
    /// The Led1|Led2|Led3 channels that this event should apply to
    /// </summary>
    public Led.LedFlag ledChannelMask;

    /// <summary>
    /// An integer index into the indexed colors list that this event should apply
    /// </summary>
    public int targetColorIndex;

    /// <summary>
    /// The speed of transition to new color
    /// </summary>
    public float fadeSpeed;

    public override void RunEvent(Fusable targetFusable, FusionCore fusionCore, FusionCoreSequence sequence) {
        Color32 targetColor;
        if (sequence.colorParameters.TryGetValue(targetColorIndex, out targetColor)) {
            fusionCore.UpdateLedState(targetFusable, ledChannelMask, targetColor, fadeSpeed);
        }
    }
}

public class AudioSequenceEvent : SequenceEvent {
    /// <summary>
    /// The audio channel that the event should run against
    /// </summary>
    public FusionCore.AudioChannel audioChannel;

    /// <summary>
    /// An integer index into the indexed clips that this event should apply
    /// </summary>
    public int clipIndex;

    /// <summary>
    /// The volume of the clip
    /// </summary>
    public float volume = 1f;

    public override void RunEvent(Fusable tagetFusable, FusionCore fusionCore, FusionCoreSequence sequence) {
        // Audio clips are referenced by keys in a dictionary for the sequence. We resolve that index value into an actual clip here.
        // This may fail if the key isn't supplied by the parent sequence instance.
        if (sequence.audioClipParameters.TryGetValue(clipIndex, out int clip)) {
            fusionCore.PlayAudioClip(audioChannel, clip, FusionCore.AudioCommandFlags.None, volume);
        }
    }
}

public class VibrationSequenceEvent : SequenceEvent {
    /// <summary>
    /// The 'power' of the vibration
    /// </summary>
    public float intensity;

    /// <summary>
    /// The length of the vibration in seconds
    /// </summary>
    public float duration;

    public override void RunEvent(Fusable tagetFusable, FusionCore fusionCore, FusionCoreSequence sequence) {
        fusionCore.Vibrate(intensity, duration);
    }
}
#endregion Sequence events

[System.AttributeUsage(System.AttributeTargets.Field)]
public sealed class FusionCoreSequencePrototypeAttribute : PropertyAttribute { }

public class FusionCoreSequencePrototype: IEnumerable<SequenceEvent> {
    public string id;
    /// <summary>
    /// Length that the timeline of this sequence is expected to last. In seconds
    /// Whilst the sequence is running, we measure its time in seconds, delta-time based (not based on any 'beat-tick' system).
    /// </summary>
    public float sequenceLength;
    public List<SequenceEvent> sequence = new List<SequenceEvent>();

    private FusionCoreSequencePrototype() { }
    public FusionCoreSequencePrototype(string _id, float _sequenceLength) {
        id = _id;
        sequenceLength = _sequenceLength;
    }

    public FusionCoreSequencePrototype Add(SequenceEvent sEvent) {
        // Insert the event in a sorted manner into the array
        var insertionIndex = sequence.FindIndex(checkEvent => checkEvent.time > sEvent.time);
        if (insertionIndex == -1) {
            sequence.Add(sEvent);
        }
        else {
            sequence.Insert(insertionIndex, sEvent);
        }
        return this;
    }

    public IEnumerator<SequenceEvent> GetEnumerator() {
        return sequence.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() {
        return sequence.GetEnumerator();
    }
}

public class FusionCoreSequencer {

    private static readonly Logger logger = Logging.GetLogger(typeof(FusionCoreSequencer));

    private FusionCore fusionCore;
    private Dictionary<FusableSlot, RunningFusionCoreSequence> currentSequences = new Dictionary<FusableSlot, RunningFusionCoreSequence>();

    public FusionCoreSequencer(FusionCore _fusionCore) {
        fusionCore = _fusionCore;
    }

    /// <summary>
    /// Tries to trigger a sequence on the supplied target
    /// Target is supplied as a target FusableSlot.
    /// </summary>
    public bool TryStartSequence(FusableSlot slot, FusionCoreSequence newSequence) {
        // A sequence object that is already running cannot be started twice.
        if (newSequence.HasStarted && !newSequence.HasFinished) {
            return false;
        }

        newSequence.Reset();

        if (newSequence.PlaybackSpeed == 0) {
            logger.LogError($"FusionCoreSequencer: Could not start sequence with invalid playback speed 0. Type: {newSequence.prototype.id}");
            return false;
        }

        if (!fusionCore.TryGetFusable(slot, out Fusable fusable)) {
            return false;
        }

        if (currentSequences.TryGetValue(slot, out RunningFusionCoreSequence existingSequence)) {
            // Expire the currently running sequence if the target has one
            // Unless higher priority is set on the sequence
            if (existingSequence.Sequence.Priority >= newSequence.Priority) {
                return false;
            }

            existingSequence.HasFinished = true;
            currentSequences.Remove(slot);
        }

        // Create and start a new sequence
        currentSequences.Add(slot, new RunningFusionCoreSequence(slot, newSequence));

        return true;
    }

    /// <summary>
    /// Stops the current sequence (if any) on the supplied Fusable target
    /// </summary>
    public void StopSequence(FusableSlot slot) {
        if (currentSequences.TryGetValue(slot, out RunningFusionCoreSequence cleanupSequence)) {
            cleanupSequence.HasFinished = true;
            currentSequences.Remove(slot);
        }
    }

    public void ProcessSequence() {

        // Slots are processed in enum order, so events in one frame happen in that order.
        foreach (FusableSlot slot in System.Enum.GetValues(typeof(FusableSlot))) {
            if (currentSequences.TryGetValue(slot, out RunningFusionCoreSequence seq)) {
                var finishedSequence = seq.ProcessSequence(fusionCore);

                if (finishedSequence) {
                    seq.HasFinished = true;
                    currentSequences.Remove(slot);

                    continue;
                }
            }
        }
    }
}

/// <summary>
/// Represents an in-progress sequence on an FusionCore instance
/// </summary>
class RunningFusionCoreSequence {
    private float startTime;
    private int seqIdx;
    private int repetition;

    public RunningFusionCoreSequence(FusableSlot slot, FusionCoreSequence sequence) {
        Slot = slot;
        Sequence = sequence;
        HasStarted = true;
        seqIdx = 0;
        repetition = 0;
        startTime = Time.realtimeSinceStartup;
    }

    public FusableSlot Slot { get; private set; }
    public FusionCoreSequence Sequence { get; private set; }

    private bool hasStarted;
    public bool HasStarted {
        get => hasStarted;
        set {
            // The setter ignores the value passed and always sets true; assigning false does
            // nothing.
            hasStarted = true;
            Sequence.HasStarted = true;
        }
    }

    private bool hasFinished;
    public bool HasFinished {
        get => hasFinished;
        set {
            // Also sets true whatever value is assigned; this is what triggers SetFinishedAction.
            hasFinished = true;
            Sequence.HasFinished = true;
        }
    }

    /// <summary>
    /// Runs the current sequence.
    /// Returns true when the sequence is complete
    /// </summary>
    public bool ProcessSequence(FusionCore fusionCore) {
        
        // Check specified target for an actual Fusable that it's referring to
        if (!fusionCore.TryGetFusable(Slot, out Fusable currentFusable)) {
            // If the fusable slot is empty, the sequence ends at once.
            return true;
        }

        // The loop fires every event whose time has passed, so after a long frame it catches up on
        // all of them.
        while (true) {
            // The total length of time the sequence has been playing
            float runTime = (Time.realtimeSinceStartup - startTime) * Mathf.Abs(Sequence.PlaybackSpeed);

            if (seqIdx == Sequence.prototype.sequence.Count) {
                if (runTime < Sequence.SequenceLength) {
                    break;
                }
                // Sequence is complete - start again?
                ++repetition;

                if (Sequence.RepetitionCount != -1 && repetition >= Sequence.RepetitionCount) {
                    return true;
                }
                seqIdx = 0;

                // The start time moves forward by one length in real time, so there is no drift:
                // with length 4 at speed 2, it moves 2 s.
                startTime += (Sequence.SequenceLength / Mathf.Abs(Sequence.PlaybackSpeed));
                runTime = (Time.realtimeSinceStartup - startTime) * Mathf.Abs(Sequence.PlaybackSpeed);

                if (Sequence.prototype.sequence.Count == 0) {
                    break;
                }
            }

            // Calculate the appropriate index into the current sequence (depending if sequence is playing reversed or not)
            int actualSeqIdx = Sequence.PlaybackSpeed > 0 ? seqIdx : Sequence.prototype.sequence.Count - 1 - seqIdx;
            // Time at specified index (depending if sequence is playing reversed or not)
            float runTimeAtIdx = Sequence.PlaybackSpeed > 0 ? Sequence.prototype.sequence[actualSeqIdx].time : Sequence.SequenceLength - Sequence.prototype.sequence[actualSeqIdx].time;

            // Should this event be triggering yet? (To the millisecond)
            if (runTimeAtIdx > runTime) {
                // Nope...
                break;
            }

            // Fire sequence event (FusionCore instance plays back that sequence event)
            var sequenceEvent = Sequence.prototype.sequence[actualSeqIdx];

            // fireOnRepetition counts from 1 and repetition from 0, so a value of 1 fires only on
            // the first run.
            if (sequenceEvent.fireOnRepetition == -1 || sequenceEvent.fireOnRepetition - 1 == repetition) {
                sequenceEvent.RunEvent(currentFusable, fusionCore, Sequence);
            }

            seqIdx++;
        }

        return false;
    }
}
}
