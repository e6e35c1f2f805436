/*
 * Plays the configured 2D sound effect, chosen by its integer id, each time the animator enters
 * this state.
 */
using UnityEngine;
using Framework;

public class SingleAudioDefinition : StateMachineBehaviour {
    [SFX]
    public int Definition;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        // play the clip
        GameCoreClient.AudioManager.PlaySFX2D(Definition);
    }
}
