using UnityEngine;
using Framework;

public class RandomAudioClip : StateMachineBehaviour {
    public AudioClip[] Clips;
    public int chanceToPlay = 100;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        // when entering the state, play a random sound if our animator has an audio source
        AudioSource source = animator.GetComponent<AudioSource>();
        if (source != null) {
            // Random.Range with ints excludes the max, so the roll is 0..100; a chanceToPlay of
            // 100 plays every roll except 100, and 0 never plays.
            if (Random.Range(0,101) < chanceToPlay) {
                // get a random sound clip
                int index = Random.Range(0, Clips.Length);

                // play the sound clip
                source.spatialBlend = 0.0f;
                // PlayOneShot lets overlapping state entries layer their clips instead of cutting
                // each other off.
                source.PlayOneShot(Clips[index]);
            }
        }
    }
}
