/*
 * Animator cross-fade helpers that take a state name or hash: a blend time of exactly zero plays
 * the state at once, and any other value cross-fades over that many seconds.
 */
using UnityEngine;

namespace Framework
{
	public static class AnimatorExt
	{
		public static void CrossFade(this Animator animator, string AnimState, float DestinationTime, float BlendTime, int Layer = 0)
		{
			if(BlendTime == 0.0f)
			{
				animator.Play(AnimState);
			}
			else
			{
				animator.CrossFadeInFixedTime(AnimState, BlendTime, Layer, DestinationTime);
			}
		}

		public static void CrossFade(this Animator animator, int AnimState, float DestinationTime, float BlendTime, int Layer = 0)
		{
			if(BlendTime == 0.0f)
			{
				animator.Play(AnimState);
			}
			else
			{
				animator.CrossFadeInFixedTime(AnimState, BlendTime, Layer, DestinationTime);
			}
		}
	}
}
