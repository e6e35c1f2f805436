/*
 * Tracks which quest tab animation clip is playing. On the first enable it adds a start event to
 * every clip in the Animator's controller, carrying that clip's index, and AnimStartCallBack turns
 * that index into an AnimIndex, so clip order in the controller must match the enum. Later enables
 * replay the last known state by its enum name, so the state names must match the enum names too.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIQuestTabAnimation : MonoBehaviour 
{
    public enum AnimIndex
    {
		None = -1,

		QuestSlideOff = 0,
		QuestSlideIn,
        QuestOff,
        QuestOn
    }

	Animator m_animator;
	/// <summary>
	/// Stays None until a clip's start event fires.
	/// </summary>
	AnimIndex m_CurrentAnim = AnimIndex.None;

	void Start()
	{
	}

	public void OnEnable()
	{
		if (m_animator == null)
		{
			m_CurrentAnim = AnimIndex.None;

			m_animator = this.GetComponent<Animator>();

			var myClips = m_animator.runtimeAnimatorController.animationClips;
			for (int ClipIndex = 0; ClipIndex <  myClips.Length; ClipIndex++)
			{
				var events = CreateAnimationEvents(ClipIndex);
				if (events != null)
				{
					// Assigning the array replaces any events the clip already had.
					myClips[ClipIndex].events = events;
				}
			}
		}
		else if (m_CurrentAnim != AnimIndex.None)
		{
			PlayAnim( m_CurrentAnim.ToString() );
		}
	}

	public AnimIndex GetCurrentAnim()
	{
		return m_CurrentAnim;
	}

	public void PlayAnim(string name)
	{
		if (m_animator != null)
		{
			// A zero-length crossfade switches states at once; before the first enable finds the
			// Animator, nothing plays.
			m_animator.CrossFadeInFixedTime(name, 0.0f);
		}
	}

	public void ForceSetAnim(AnimIndex animindex)
	{
		// Applies only when the Animator is not active and enabled; otherwise the start events
		// keep m_CurrentAnim up to date.
		if (!m_animator.isActiveAndEnabled)
		{
			m_CurrentAnim = animindex;
		}
	}
	
	AnimationEvent[] CreateAnimationEvents(int ClipIndex)
	{
		AnimationEvent[] events = null;
		int NumEvents = 1;

		events = new AnimationEvent[NumEvents];
		events[0] = CreateAnimStartEvent(ClipIndex);
		
		return events;
	}

	AnimationEvent CreateAnimStartEvent(int ClipIndex)
	{
		AnimationEvent evt1 = new AnimationEvent()
		{
			functionName = "AnimStartCallBack",
			time = 0.0f,
			intParameter = ClipIndex
		};
		
		return evt1;
	}
	
	public void AnimStartCallBack(int index)
	{
		m_CurrentAnim = (AnimIndex)index;      
	}
}
