/*
 * Marks the carousel active on state entry. The animator's object must have a CarouselActiveState
 * component.
 */
using UnityEngine;
using static CardCarousel;

public class TriggerCarouselActive : StateMachineBehaviour {
	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
        CarouselActiveState state = animator.GetComponent<CarouselActiveState>();
        state.CarouselActive = true;
	}
}
