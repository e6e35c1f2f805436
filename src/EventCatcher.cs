/*
 * Drives one character's attack animations and turns their clip events into game calls. On first
 * enable it writes animation events into every clip of the Animator's controller, building them
 * from the inspector table and pairing table entries with clips by position. A play request goes
 * straight to the animator only while the current clip is Idle. Otherwise the latest request is
 * held until an Idle clip starts or a SecondaryAnimTransition event fires. Impact events pass the
 * clip index on to RobotArm, which resolves the hit.
 */
using UnityEngine;

public class EventCatcher : MonoBehaviour
{
    public RobotArm m_RobotArm;

    [System.Serializable]
    public class AnimEventData
    {
        public AnimIndex AnimIndex;
        public AnimEvent[] events;
    }

    [System.Serializable]
    public class AnimEvent
    {
        public string func;
        public float time;
        public float animstarttime;
    };

    /// <summary>
    /// Needs one entry per controller clip, in the controller's clip order. CreateAnimationEvents
    /// indexes it by clip position, so it must be at least as long as the clip list.
    /// </summary>
    public AnimEventData[] m_AnimWackData;

    public enum AnimIndex
    {
        Idle = 0,
        RightAttack01 = 1,
        LeftAttack01 = 2,
        RightAttack02 = 3,
        LeftAttack02 = 4,
    }

    private Animator m_animator;
    /// <summary>
    /// Only AnimStartCallBack events in the clip data update this. Until one fires it keeps its
    /// default, Idle, so the first PlayAnim plays at once.
    /// </summary>
    private AnimIndex m_CurrentAnim;
    private bool m_isQueuedAnim = false;
    private string m_NextAnim = string.Empty;

    public void OnEnable()
    {
        m_isQueuedAnim = false;
        m_NextAnim = string.Empty;

        // Events are written into the clips only on the first enable, while no animator is cached
        // yet. Later enables keep the events already set.
        if (m_animator == null)
        {
            m_animator = GetComponent<Animator>();
            AnimationClip[] AnimClips = m_animator.runtimeAnimatorController.animationClips;
            for (int clipIndex = 0; clipIndex < AnimClips.Length; clipIndex++)
            {
                AnimationEvent[] eventdata = CreateAnimationEvents(clipIndex);
                if (eventdata != null)
                {
                    AnimClips[clipIndex].events = eventdata;
                }
            }
        }
    }

    private AnimationEvent[] CreateAnimationEvents(int ClipIndex)
    {
        AnimationEvent[] AnimEvents = null;
        int numevents = m_AnimWackData[ClipIndex].events.Length;
        if (numevents > 0)
        {

            AnimEvents = new AnimationEvent[numevents];

            for (int i = 0; i < numevents; i++)
            {
                AnimationEvent eventitem = new AnimationEvent();
                eventitem.functionName = m_AnimWackData[ClipIndex].events[i].func;
                eventitem.time = m_AnimWackData[ClipIndex].events[i].time;
                // SecondaryAnimTransition receives the configured start offset in seconds. Every
                // other callback receives the clip's index, which AnimStartCallBack and AnimImpact
                // cast to AnimIndex, so clip order must match the enum (clip 1 is RightAttack01,
                // and so on).
                if (string.CompareOrdinal(eventitem.functionName, "SecondaryAnimTransition") == 0)
                {
                    eventitem.floatParameter = m_AnimWackData[ClipIndex].events[i].animstarttime;
                }
                else
                {
                    eventitem.intParameter = ClipIndex;
                }

                AnimEvents[i] = eventitem;

            }
        }
        return AnimEvents;
    }

    public void PlayAnim(string name)
    {
        if (m_animator != null)
        {
            if (m_CurrentAnim == AnimIndex.Idle)
            {
                m_animator.CrossFadeInFixedTime(name, 0.1f);
            }
            else
            {
                // A request made during a non-Idle clip overwrites any earlier queued name, so
                // only the last one is kept.
                m_NextAnim = name;
                m_isQueuedAnim = true;
            }
        }
    }

    public void AnimStartCallBack(int index)
    {
        m_CurrentAnim = (AnimIndex)index;
        if (index == (int)AnimIndex.Idle)
        {
            PlayQueuedAnim(0.0f);
        }
    }

    public void AnimImpact(int index)
    {
        switch ((AnimIndex)index)
        {
            case AnimIndex.RightAttack01:
                m_RobotArm.PlayImpactVFX(0);
                break;
            case AnimIndex.LeftAttack01:
                m_RobotArm.PlayImpactVFX(1);
                break;
            case AnimIndex.RightAttack02:
                m_RobotArm.PlayImpactVFX(2);
                break;
            case AnimIndex.LeftAttack02:
                m_RobotArm.PlayImpactVFX(3);
                break;
        }

    }


    public void SecondaryAnimTransition(float animstarttime)
    {
        PlayQueuedAnim(animstarttime);
    }

    public bool PlayQueuedAnim(float animstarttime)
    {

        if (m_isQueuedAnim == true)
        {
            // Layer -1 lets the animator find the named state itself. The offset starts the state
            // part way in; for example, 0.25 skips its first quarter second.
            m_animator.CrossFadeInFixedTime(m_NextAnim, 0.1f, -1, animstarttime);
            m_isQueuedAnim = false;
            return true;
        }

        return false;
    }
}
