/*
 * At first enable, caches the Animator and replaces each animation clip's events with ones built
 * from inspector data, so that the clips call back into this component. Start events pass the clip
 * index to AnimStartCallBack, which records the current animation. Landing back on Idle (index 0)
 * plays any animation queued by PlayAnim. SecondaryAnimTransition events play the queued animation
 * early, starting at a given offset. PlayAnim crossfades at once only while Idle and otherwise
 * holds the name in a one-slot queue.
 */
using UnityEngine;

public class DanEventCatcher : MonoBehaviour {

	public SimonSaysPlayerController m_RobotArm;

	[System.Serializable]
	public class AnimEventData {
		public AnimIndex AnimIndex;
		public AnimEvent[] events;
	}

	[System.Serializable]
	public class AnimEvent {
		public string func;
		public float time;
		public float animstarttime;
	}

	public AnimEventData[] m_AnimWackData;

	public enum AnimIndex
	{
	Idle,
	RightAttack01,
	LeftAttack01,
	RightAttack02,
	LeftAttack02,
	};

	Animator m_animator;
	AnimIndex m_CurrentAnim;
	string m_NextAnim = string.Empty;
	bool m_isQueuedAnim = false;

	public void OnEnable() {
		m_isQueuedAnim = false;
		m_NextAnim = string.Empty;
		// Events are rebuilt only on the first enable, when the Animator is not yet cached; later
		// enables just clear the queue.
		if (m_animator==null)
		{
			m_animator = GetComponent<Animator>();
			AnimationClip[] Anims = m_animator.runtimeAnimatorController.animationClips;
			
			for (int i=0; i<Anims.Length; i++) {
				AnimationEvent[] SetEvents = CreateAnimationEvents(i);
				// A clip whose data lists no events keeps its existing events.
				if (SetEvents!=null) {
					Anims[i].events = SetEvents;
				}
			}
		}
	}

	AnimationEvent[] CreateAnimationEvents(int ClipIndex) {
		AnimationEvent[] re = null;

		int length = m_AnimWackData[ClipIndex].events.Length;

		if (length>0) {

			re = new AnimationEvent[length];
		
			for (int i=0; i<length; i++) {
	
				AnimationEvent TempEvent = new AnimationEvent();
			

				TempEvent.functionName = m_AnimWackData[ClipIndex].events[i].func;
				TempEvent.time = m_AnimWackData[ClipIndex].events[i].time;

				// SecondaryAnimTransition receives the start offset as its float argument; every
				// other function receives the clip index, so a start event on clip 2 sets
				// m_CurrentAnim to LeftAttack01.
				if (string.CompareOrdinal(TempEvent.functionName,"SecondaryAnimTransition")==0) {
					TempEvent.floatParameter = m_AnimWackData[ClipIndex].events[i].animstarttime;
				} else {
					TempEvent.intParameter = ClipIndex;
				}
				re[i] = TempEvent;
			}
		}

		return re;
	}

	public void PlayAnim(string name) {
		if (m_animator!=null) {
			// A later call while busy overwrites an earlier queued name, since only one name is
			// held.
			if (m_CurrentAnim==AnimIndex.Idle) {
				m_animator.CrossFadeInFixedTime(name,0.1f);
			} else {
				m_NextAnim = name;
				m_isQueuedAnim = true;
			}
		}
	}

	public void AnimStartCallBack(int index) {
		m_CurrentAnim = (AnimIndex)index;
		if (index==0) {
			PlayQueuedAnim(0.0f);
		}
	}

	public void AnimImpact(int index) {
		switch((AnimIndex)index) {

		case AnimIndex.RightAttack01: 
			break;
		case AnimIndex.LeftAttack01:
			break;
		case AnimIndex.RightAttack02:
			break;
		case AnimIndex.LeftAttack02:
			break;

		}
	
	}

	public void SecondaryAnimTransition(float animstarttime) {
		PlayQueuedAnim(animstarttime);
	}

	public bool PlayQueuedAnim(float animstarttime) {
		if (m_isQueuedAnim) {
			// Layer -1 with a fixed-time offset starts the queued state animstarttime seconds in,
			// after a 0.1 second blend.
			m_animator.CrossFadeInFixedTime(m_NextAnim,0.1f,-1,animstarttime);
			m_isQueuedAnim = false;
			return true;
		}
		return false;
	}
}
