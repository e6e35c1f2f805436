/*
 * Makes an Animator state finish in a requested time by writing a speed multiplier into a float
 * parameter. Activate records one request per parameter name and holds that parameter at 0.
 * Update, called every frame, waits until the target state is current or next on its layer and its
 * length is readable. It then writes the computed speed once and retires the request. A negative
 * desired length cancels a request and restores speed 1.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Pending request for one speed parameter; m_IsActive stays true until Update has written a final
/// speed or the request is cancelled.
/// </summary>
public class AnimationPlaybackSpeedEntry
{
    public bool m_IsActive;
    public float m_DesiredAnimationLength;
    public float m_AnimPercentageBeforeModification;

    public int m_AnimStateHash;
    public string m_AnimationParameter;

    public int m_Layer;
    
    public AnimationPlaybackSpeedEntry(string AnimationParameter)
    {
        m_IsActive = false;
        m_AnimationParameter = AnimationParameter;
    }
}
    
// Animation Playback Controller based on a dynamic parameter
public class AnimationPlaybackSpeedController
{
    private Animator m_Animator;

    private List<AnimationPlaybackSpeedEntry> m_List;
    /// <summary>
    /// Maps parameter names to the same entry objects held in m_List; the list gives index-based
    /// iteration in Update, and the dictionary gives lookup in Activate.
    /// </summary>
    private Dictionary<string, AnimationPlaybackSpeedEntry> m_LookUp;

    public AnimationPlaybackSpeedController(Animator _Animator)
    {
        m_Animator = _Animator;

        m_List = new List<AnimationPlaybackSpeedEntry>(4);
        m_LookUp = new Dictionary<string, AnimationPlaybackSpeedEntry>(4);
    }

    /// <summary>
    /// Dictionary.Add throws on a duplicate name; Activate only calls this after TryGetValue has
    /// failed.
    /// </summary>
    private AnimationPlaybackSpeedEntry RegisterEntry(string AnimationParameter)
    {
        AnimationPlaybackSpeedEntry Entry = new AnimationPlaybackSpeedEntry(AnimationParameter);
        m_List.Add(Entry);
        m_LookUp.Add(AnimationParameter, Entry);
        return Entry;
    }

    public void Activate(AnimationInfoEntry AnimInfo, float DesiredLength, float AnimPercentageBeforeModification, int Layer)
    {
        AnimationPlaybackSpeedEntry Entry = null;
        if (m_LookUp.TryGetValue(AnimInfo.m_PlaybackSpeedParameter, out Entry) == false)
        {
            Entry = RegisterEntry(AnimInfo.m_PlaybackSpeedParameter);
        }

        // A negative length cancels: the parameter goes back to normal speed 1 and Update stops
        // tracking the entry.
        if (DesiredLength < 0f)
        {
            m_Animator.SetFloat(AnimInfo.m_PlaybackSpeedParameter, 1f);
            Entry.m_IsActive = false;
            return;
        }

        Entry.m_IsActive = true;
        Entry.m_DesiredAnimationLength = DesiredLength;
        Entry.m_AnimPercentageBeforeModification = AnimPercentageBeforeModification;

        Entry.m_AnimStateHash = Animator.StringToHash(AnimInfo.m_AnimationState);
        Entry.m_Layer = Layer;
        // Speed stays at 0 until Update can read the state's length and replace it.
        m_Animator.SetFloat(AnimInfo.m_PlaybackSpeedParameter, 0f);
    }

    public void Update()
    {
        int Count = m_List.Count;
        for (int i = 0; i < Count; ++i)
        {
            AnimationPlaybackSpeedEntry Entry = m_List[i];
            if (Entry.m_IsActive)
            {
                // -1 remains when the state is neither current nor next on the layer, which fails
                // the check below, so the entry stays active and is retried next frame.
                float AnimationLength = -1f;

                AnimatorStateInfo StateInfo = m_Animator.GetCurrentAnimatorStateInfo(Entry.m_Layer);
                if (StateInfo.shortNameHash == Entry.m_AnimStateHash)
                {
                    AnimationLength = StateInfo.length;
                }
                else
                {
                    AnimatorStateInfo NextStateInfo = m_Animator.GetNextAnimatorStateInfo(Entry.m_Layer);
                    if (NextStateInfo.shortNameHash == Entry.m_AnimStateHash)
                    {
                        AnimationLength = NextStateInfo.length;
                    }
                }

                // Only a finite, positive length resolves the request; anything else is retried on
                // a later frame.
                if (float.IsInfinity(AnimationLength) == false &&
                    float.IsNaN(AnimationLength) == false &&
                    AnimationLength > 0f)
                {
                    Entry.m_IsActive = false;
                    // Only speeds up: a clip already no longer than the desired length plays at 1.
                    // Example: length 2 s, desired 1 s, percentage 1 gives speed 2.
                    if (AnimationLength > Entry.m_DesiredAnimationLength)
                    {
                        float AnimationSpeed = 1f;

                        if (Entry.m_AnimPercentageBeforeModification >= 1f)
                        {
                            AnimationSpeed = AnimationLength / Entry.m_DesiredAnimationLength;
                        }
                        else
                        {
                            // With a percentage below 1, only that leading portion must fit.
                            // Example: length 2 s at 0.5 gives 1 s, so desired 0.5 s gives speed
                            // 2, while desired 1.5 s leaves speed 1.
                            float TruncatedAnimationLength = (AnimationLength * Entry.m_AnimPercentageBeforeModification);
                            if (Entry.m_DesiredAnimationLength < TruncatedAnimationLength)
                            {
                                AnimationSpeed = TruncatedAnimationLength / Entry.m_DesiredAnimationLength;
                            }
                        }

                        m_Animator.SetFloat(Entry.m_AnimationParameter, AnimationSpeed);
                    }
                    else
                    {
                        m_Animator.SetFloat(Entry.m_AnimationParameter, 1f);
                    }
                }
            }
        }
    }
}
