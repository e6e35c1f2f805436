/*
 * Plays child Aquifers in sequence without an audio source of its own. onStart plays as a tracked
 * one-shot. main then starts at once, after a delay scaled from onStart's estimated remaining
 * time, or, when mainDelay is 1, only when onStart ends. onStop plays on stopping. Parameters are
 * forwarded to all three children.
 */
using UnityEngine;

[CreateAssetMenu(menuName="Aquifer/MultiAquifer", order=-998)]
public class MultiAquifer : Aquifer {
	public Aquifer onStart;

	[Range(0, 1)]
	public float mainDelay;

	public Aquifer main;

	/// Played when <b>Stop</b> is called, but only if the stop happens after <b>mainDelay</b> elapsed.
	public Aquifer onStop;

	protected override bool WantAudioSource(ref AudioSource templateAudioSource) => false;

	protected override void ApplyParameters(AquiferInstance instance) {
		ForwardParameters(onStart, instance, true);
		ForwardParameters(main, instance, true);
		ForwardParameters(onStop, instance, false);
	}

	protected override void Play(AquiferInstance instance, AquiferMode mode) {
		PlayOnObject(onStart, instance, AquiferMode.OneShotTracking, float.NaN, float.NaN);
		// main starts now unless mainDelay is 1 and onStart is still playing. For example,
		// mainDelay 0.5 with 4 s left on onStart delays main by 2 s.
		if (!IsPlayingTracked(onStart, instance) || mainDelay < 1) {
			PlayOnObject(main, instance, mode, float.NaN, float.NaN);
			if (mainDelay > 0) SetPlayDelay(main, instance, mainDelay * EstimateTimeLeft(onStart, instance));
		}
	}
	
	protected override AquiferStopState Stop(AquiferInstance instance) {
		Stop(onStart, instance);
		Stop(main, instance);
		if (instance.hasReachedScheduledPlayTime)
			PlayOnObject(onStop, instance, AquiferMode.OneShotTracking, float.NaN, float.NaN);
		return AquiferStopState.StoppingFinal;
	}

	protected override AquiferStopState OnClipOrFadeOrChildEnded(AquiferInstance instance, Aquifer child, bool isOngoingLoop) {
		if (mainDelay >= 1 && child == onStart && !instance.hasBeenStopped) {
			PlayOnObject(main, instance, instance.mode, float.NaN, float.NaN);
		}
		return AquiferStopState.Active;
	}

	protected override float EstimateTimeLeft(AquiferInstance instance) {
		if (mainDelay >= 1) {
			var wasMainPlaying = IsPlayingTracked(main, instance);
			// A main that has not started yet is briefly played and given parameters so it can be
			// estimated, then stopped again.
			if (!wasMainPlaying) {
				PlayOnObject(main, instance, instance.mode, float.NaN, float.NaN);
				ForwardParameters(main, instance, false);
			}
			var result = EstimateTimeLeft(onStart, instance) + EstimateTimeLeft(main, instance);
			if (!wasMainPlaying) Stop(main, instance);
			return result;
		} else {
			return Mathf.Max(EstimateTimeLeft(onStart, instance), EstimateTimeLeft(main, instance));
		}
	}
}
