/*
 * Attaches designer-set UnityEvents to named clips at chosen times. On enable it appends one
 * AnimationEvent per matching m_AnimData entry to the sibling Animator controller's clips, and
 * each event calls EventCallBack with that entry's index. On disable it strips every event from
 * all of the controller's clips, including any not added here, and drops the Animator reference so
 * the next enable rebuilds them.
 */
using UnityEngine;
using UnityEngine.Events;
using System;

public class UIAnimEventCatcher : MonoBehaviour
{

	[Serializable]
	public class UIAnimEvent : UnityEvent { }

	[Serializable]
	public class AnimEventData
	{

		public string Name;
		public float time;
		public UIAnimEvent _event;
	}

	public AnimEventData[] m_AnimData;

	Animator m_animator;

	public void PlayAnim( string name )
	{
		if ( m_animator != null )
		{
			// Does nothing until OnEnable has found the Animator; otherwise it crossfades to the
			// named state over 0.1 seconds.
			m_animator.CrossFadeInFixedTime( name, 0.1f );
		}
	}

	public void OnDisable()
	{
		// Clear all events, as we will add them again in OnEnable (no longer serialized)
		if ( m_animator != null )
		{
			AnimationClip[] clips = m_animator.runtimeAnimatorController.animationClips;

			for ( int i = 0; i < clips.Length; ++i )
			{
				clips[i].events = null;
			}

			m_animator = null;
		}
	}

    public void OnEnable()
    {
        if( m_animator == null )
        {
            m_animator = GetComponent<Animator>();

            AnimationClip[] clips = m_animator.runtimeAnimatorController.animationClips;

            for( int i = 0; i < m_AnimData.Length; ++i )
            {
                // Entries whose clip name is not found are logged and skipped.
                int index = GetClipIndex( clips, m_AnimData[i].Name );
                if( index != -1 )
                {
                    int eventIndex = i;
                    AddEventToClip( clips, index, eventIndex );
                }
                else
                {
                    Debug.Log( "Animation: " + m_AnimData[i].Name + " not found! - Can't add event." );
                }
            }
        }
    }

	public void AddEventToClip( AnimationClip[] clips, int clipindex, int eventindex )
	{
		AnimationEvent[] events = clips[clipindex].events;

		// Add one more, copy
		int num = 0;
		if ( events != null && events.Length > 0 )
		{
			num = events.Length;
		}
		num++;

		AnimationEvent[] newEvents = new AnimationEvent[num];

		if ( events != null && events.Length > 0 )
		{
			for ( int i = 0; i < events.Length; i++ )
			{
				newEvents[i] = events[i];
			}
		}

		// Fill in the latest one.
		AnimationEvent ev = new AnimationEvent();
		// The animation system calls a method with this name on the Animator's object, which is
		// how EventCallBack is reached.
		ev.functionName = "EventCallBack";
		ev.time = m_AnimData[eventindex].time;
		// Passing the entry's index lets EventCallBack look the entry up again in m_AnimData.
		ev.intParameter = eventindex;

		newEvents[num - 1] = ev;

		clips[clipindex].events = newEvents;
	}

	public void EventCallBack( int eventindex )
	{
		m_AnimData[eventindex]._event.Invoke();
	}

	public int GetClipIndex( AnimationClip[] clips, string name )
	{
		var i = 0;
		for ( ; i < clips.Length; i++ )
		{
			// The match is an exact, case-sensitive ordinal comparison.
			if ( string.CompareOrdinal( name, clips[i].name ) == 0 )
				return i;
		}
		return -1;
	}
}
