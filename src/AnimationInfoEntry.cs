using Newtonsoft.Json;
using System;
using UnityEngine;

[Serializable]
public class AnimationInfoEntry
{
    [Flags]
    public enum AnimFlags
    {
        AllowHitReacts = (1 << 0),
        HasUpperBodyAnimation = (1 << 1), // Has an upper body animation
        DisableLocomotion = (1 << 2), // Disables locomotion while active
        IsIdleAnim = (1 << 3), // Is a Idle (e.g. StopRunning, change anim when got to Idle)
        DoNotPlayOnFullBody = (1 << 4), // Animation should not play on full body
        IsLeftAttack = (1 << 5), // Considered a left weapon attack, used to match with DPS stats
        IsRightAttack = (1 << 6), // Considered a right attack, used to match with DPS stats
        DisableRotation = (1 << 7), // Disable ability rotation aiming
        ManualAttack = (1 << 8), // Treated as a manual attack to match with DPS stats
        IsStunAnim = (1 << 9), // Is a stun animation, will be automatically triggered when the entity is stunned, if they have this animation
        IsGatheringAnim = (1 << 10)
    }

    // this class describes an animation in the AnimationDatabase
    public string m_AnimationState; // the animation state; MUST MATCH THE ANIMATION IN THE CONTROLLER 
    /// <summary>
    /// Cached hash of m_AnimationState, computed only by the constructor; changing the state name
    /// afterwards leaves it stale.
    /// </summary>
    public int hashCode;
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    [BitMask(typeof(AnimationInfoEntry.AnimFlags))]
    public AnimFlags m_Flags; // meta data relating the behaviour of the animation

    // this is for one shot animations that if they're playing, they should blend to the next animation over this time
    public float m_DefaultBlendTime = 0.2f;

    // this is for dynamic animation speed based on certain metrics. The target must be a float parameter in the Animator
    [JsonConverter(typeof(AnimatorParameterJsonConverter))]
    public string m_PlaybackSpeedParameter = string.Empty;

    // this is the time that an animation will override the locomotion disable flag by forcibly changing animations at this point to whatever it should be.
    // used to play to the end of certain animations (e.g. abilities) but champion can move on to something else (e.g. move state).
    public float m_OverrideLocomtionDisableTime = 1;

    /// <summary>
    /// Setting the state through here keeps hashCode consistent with it.
    /// </summary>
    public AnimationInfoEntry(string state)
    {
        m_AnimationState = state;
        hashCode = Animator.StringToHash(state);
    }

    public bool AllowHitReacts() { return (m_Flags & AnimFlags.AllowHitReacts) != 0; }
    public bool HasUpperBodyAnimation() { return (m_Flags & AnimFlags.HasUpperBodyAnimation) != 0; }
    public bool DoNotPlayOnFullBody() { return (m_Flags & AnimFlags.DoNotPlayOnFullBody) != 0; }
    public bool DisableLocomotion() { return (m_Flags & AnimFlags.DisableLocomotion) != 0; }
    public bool IsLeftAttack() { return (m_Flags & AnimFlags.IsLeftAttack) != 0; }
    public bool IsRightAttack() { return (m_Flags & AnimFlags.IsRightAttack) != 0; }
    public bool DisableRotation() { return (m_Flags & AnimFlags.DisableRotation) != 0; }
    public bool IsManualAttack() { return (m_Flags & AnimFlags.ManualAttack) != 0; }
    public bool IsIdleAnim() { return (m_Flags & AnimFlags.IsIdleAnim) != 0; }
    public bool IsStunAnim() { return (m_Flags & AnimFlags.IsStunAnim) != 0; }
    public bool IsGatheringAnim() { return (m_Flags & AnimFlags.IsGatheringAnim) != 0; }
}
