/*
 * Copies the mixer group set in the inspector into the static Aquifer.defaultMixerGroup during
 * Awake. Each such component that wakes overwrites it, so the last one to wake wins.
 */
using UnityEngine;
using UnityEngine.Audio;

public class AquiferDefaults : MonoBehaviour {
	[Tooltip("This will apply to all Aquifers that don't set it to something else. For example, you may want everything to be considered to be a sound effect (as opposed to music) unless specified otherwise,and you can do this by having a mixer group hierarchy with both SFX and Music underneath Master, with SFX as the default.")]
	public AudioMixerGroup defaultMixerGroup;

	void Awake() {
		Aquifer.defaultMixerGroup = defaultMixerGroup;
	}
}
