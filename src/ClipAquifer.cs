/*
 * Plays clips from a list through a per-instance AudioSource, taking them in a shuffled order that
 * is lightly reshuffled after each full pass. Play loads the next clip, lets the source loop
 * natively only when a single clip loops, and can start a continuous loop at a random offset with
 * a fade-in. Stop and OnClipOrFadeOrChildEnded decide whether to end at once, fade out, or chain
 * the next clip, and EstimateTimeLeft reports the remaining play or fade time.
 */
using System;
using Framework;
using UnityEngine;

public class ClipAquifer : Aquifer
{
	public AudioClip[] clips;
	public AquiferLoopMode loopMode;
	public float fadeInTime;
	public float fadeOutTime;
	[AquiferTemplateAudioSource]
	public AudioSource templateAudioSource;

	/// <summary>
	/// order is a permutation of clip indices, and next is the position in it to play next; both
	/// belong to this object, so every instance it plays shares them.
	/// </summary>
	int[] order;
	int next;

	void PrepareOrder()
	{
		if (clips == null)
		{
			order = null;
			return;
		}
		// The order is rebuilt only when the clip count changes, using a Fisher-Yates shuffle in
		// which slot i swaps with a random slot from i to the end (the upper bound of the int
		// Range is exclusive).
		if (order == null || order.Length != clips.Length)
		{
			order = new int[clips.Length];
			for (int i = 0; i < order.Length; i++)
				order[i] = i;
			for (int i = 0; i < order.Length; i++)
			{
				int j = UnityEngine.Random.Range(i, clips.Length);
				int k = order[i];
				order[i] = order[j];
				order[j] = k;
			}
		}
		// A rebuild does not reset next, so it is wrapped here if the order shrank.
		if (next >= order.Length)
			next = 0;
	}

	AudioClip NextClip()
	{
		PrepareOrder();

		// in very weird circumstances, we could have an array of null clips
		for (int i = order.Length * 2; i > 0; i--)
		{
			AudioClip audioClip = clips[order[next++]];
			if (next == order.Length)
			{
				next = 0;
				ShuffleSlightly();
			}
			if (audioClip)
				return audioClip;
		}
		return null;
	}

	/// <summary>
	/// After each full pass, this makes about half as many adjacent-pair swaps as there are clips;
	/// for example, 4 clips get 2 swaps, each at a pair starting at index 0 or 1.
	/// </summary>
	void ShuffleSlightly()
	{
		if (order.Length >= 4)
		{
			for (int i = 0; i < order.Length; i += 2)
			{
				int j = UnityEngine.Random.Range(0, order.Length - 2);
				int k = j + 1;
				int t = order[j];
				order[j] = order[k];
				order[k] = t;
			}
		}
	}

	protected override bool WantAudioSource(ref AudioSource templateAudioSource)
	{
		templateAudioSource = this.templateAudioSource;
		return true;
	}

	protected override void ApplyParameters(AquiferInstance instance)
	{
		instance.SetUnfadedVolume(instance.levelMultiplied);
		instance.audioSource.spatialBlend = instance.spatialBlend;
		// A change in pitch sign reverses playback, so the position is mirrored: with 1000
		// samples, sample 200 becomes 799, which keeps the same spot in the audio.
		bool wasNegative = instance.audioSource.pitch < 0f;
		float x;
		if (instance.TryGetParameter(AquiferParameterId.dopplerLevel, out x, true))
			instance.audioSource.dopplerLevel = x;
		if (instance.TryGetParameter(AquiferParameterId.panStereo, out x, true))
			instance.audioSource.panStereo = x;
		if (instance.TryGetParameter(AquiferParameterId.pitch, out x, true))
			instance.audioSource.pitch = x;
		if (instance.TryGetParameter(AquiferParameterId.reverbZoneMix, out x, true))
			instance.audioSource.reverbZoneMix = x;
		if (instance.TryGetParameter(AquiferParameterId.spread, out x, true))
			instance.audioSource.spread = x;
		if (wasNegative != instance.audioSource.pitch < 0f)
		{
			if (instance.shouldStart && instance.audioSource.clip)
			{
				instance.audioSource.timeSamples = instance.audioSource.clip.samples - 1 - instance.audioSource.timeSamples;
			}
		}
	}

	protected override void Play(AquiferInstance instance, AquiferMode mode)
	{
		if (clips.IsNullOrEmpty())
			return;
		AudioClip clip = NextClip();
		if (!clip)
			return;
		instance.audioSource.clip = clip;
		// With several clips, looping is done by OnClipOrFadeOrChildEnded, which chains the next
		// clip.
		instance.audioSource.loop = mode == AquiferMode.Loop && clips.Length == 1;
		if (loopMode == AquiferLoopMode.Continuous && mode == AquiferMode.Loop)
		{
			instance.audioSource.timeSamples = UnityEngine.Random.Range(0, clip.samples);
		}
		instance.shouldStart = true;
		if (fadeInTime > 0f)
		{
			instance.fadeEndTime = AudioSettings.dspTime + fadeInTime;
			// A 2 s fade-in gives a gradient of 0.5 per second, taking the fade from 0 to 1.
			instance.fadeGradient = 1f / fadeInTime;
		}
	}

	protected override AquiferStopState Stop(AquiferInstance instance)
	{
		if (instance.hasReachedScheduledPlayTime)
		{
			// The current clip is left to play to its end, with looping turned off.
			if (loopMode == AquiferLoopMode.WholePlaythroughsOnly)
			{
				instance.audioSource.loop = false;
				return AquiferStopState.StoppingFinal;
			}
			else if (fadeOutTime > 0f)
			{
				// fade out this last time through, regardless of where we are in the clip
				float oldFadePos = instance.GetFadePosition();
				instance.fadeTarget = 0f;
				instance.fadeEndTime = AudioSettings.dspTime + fadeOutTime;
				// The fade runs from the current position down to zero, so 0.8 over 2 s gives a
				// gradient of -0.4 per second.
				instance.fadeGradient = -oldFadePos / fadeOutTime;
				return AquiferStopState.StoppingFinal;
			}
		}
		instance.audioSource.Stop();
		return AquiferStopState.Finished;
	}

	protected override AquiferStopState OnClipOrFadeOrChildEnded(AquiferInstance instance, Aquifer child, bool isOngoingLoop)
	{
		if (instance.hasFadedOut)
			return AquiferStopState.Finished;
		if (instance.audioSource.isPlaying)
			return AquiferStopState.Active;
		if (isOngoingLoop)
		{
			// we got to the end of a loop
			if (clips.IsNullOrEmpty())
				return AquiferStopState.Finished;
			AudioClip clip = NextClip();
			if (!clip)
				return AquiferStopState.Finished;
			instance.audioSource.clip = clip;
			// With negative pitch, the clip starts at its last sample.
			instance.audioSource.timeSamples = instance.audioSource.pitch < 0f ? clip.samples - 1 : 0;
			instance.audioSource.Play();
			return AquiferStopState.Active;
		}
		return AquiferStopState.Finished;
	}

	protected override float EstimateTimeLeft(AquiferInstance instance)
	{
		AudioClip currentClip = instance.audioSource.clip;
		if (currentClip == null)
			return 0f;
		// Remaining length is scaled by pitch: a 10 s clip at 4 s with pitch 2 leaves 3 s, and a
		// fade toward zero can shorten this.
		float timeLeft = (currentClip.length - instance.audioSource.time) / instance.audioSource.pitch;
		if (instance.fadeTarget == 0f)
		{
			float timeLeftFade = (float)(instance.fadeEndTime - AudioSettings.dspTime);
			if (timeLeftFade < 0f)
				timeLeftFade = 0f;
			if (timeLeftFade < timeLeft)
				timeLeft = timeLeftFade;
		}
		return timeLeft;
	}
}
