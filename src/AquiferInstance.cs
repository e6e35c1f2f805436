using System.Collections.Generic;
using System.Reflection;
using Framework;
using UnityEngine;

/// <summary>
/// The playing state of one Aquifer on one feed: a pooled hidden object, with an AudioSource for the
/// Aquifers that want one, that follows the feed and holds the level, blend, parameters and fade.
/// </summary>
public class AquiferInstance : MonoBehaviour {
	public struct Key {
		public readonly Aquifer aquifer;
		public readonly PooledRef<Component> feed;

		public Key(Aquifer aquifer, Component feed) {
			this.aquifer = aquifer;
			this.feed = new PooledRef<Component>(feed);
		}
	}

	/// <summary>
	/// Compares aquifers by reference, so a destroyed aquifer still matches only its own key.
	/// </summary>
	public class KeyComparer : IEqualityComparer<Key> {
		public static readonly KeyComparer instance = new KeyComparer();

		public bool Equals(Key x, Key y) {
			return ReferenceEquals(x.aquifer, y.aquifer) && x.feed.Equals(y.feed);
		}

		public int GetHashCode(Key key) {
			return (ReferenceEquals(key.aquifer, null) ? 0 : key.aquifer.GetHashCode()) * 31 + key.feed.GetHashCode();
		}
	}

	public Key key;
	public AudioSource audioSource;
	public AudioSource templateAudioSource;
	public Rigidbody instanceRigidbody;
	public Rigidbody feedRigidbody;
	public AquiferMode mode;

	public float levelRaw;
	public float levelMultiplied { get { return levelRaw * key.aquifer.levelMultiplier; } }
	public float spatialBlend;
	public bool parametersChanged;

	public float playDelay;
	public double scheduledPlayTime; // < 0 until resolved on the next update
	public bool hasBeenStopped;
	public bool shouldStart;
	public bool hasReachedScheduledPlayTime { get { return scheduledPlayTime >= 0 && AudioSettings.dspTime >= scheduledPlayTime; } }

	// The fade position moves by fadeGradient per second and reaches fadeTarget at fadeEndTime; a
	// fadeEndTime of 0 means no fade is running.
	public double fadeEndTime;
	public float fadeGradient;
	public float fadeTarget;
	public float unfadedVolume;
	public bool hasFadedOut { get { return fadeEndTime == 0 && fadeTarget == 0; } }

	public int numChildInstances;

	public Vector3 velocity;
	public Vector3 lastPositionDynamic;
	public Vector3 lastPositionFixed;
	public AquiferVelocityUpdateType velocityUpdateType;

	// Values set on this instance or forwarded from its parent, by parameter name.
	readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
	// Fields of the feed read by parameter name (null when the feed has no such field), and their last values.
	readonly Dictionary<string, FieldInfo[]> namedFieldInfos = new Dictionary<string, FieldInfo[]>();
	readonly Dictionary<string, float> namedValues = new Dictionary<string, float>();

	public void PoolReset() {
		ResetParameters();
		hasBeenStopped = false;
		shouldStart = false;
		fadeEndTime = 0;
		fadeGradient = 0;
		fadeTarget = 1;
		numChildInstances = 0;
		feedRigidbody = null;
		velocity = Vector3.zero;
		velocityUpdateType = AquiferVelocityUpdateType.None;
		if (audioSource != null) {
			audioSource.Stop();
			audioSource.clip = null;
		}
	}

	public void ResetParameters() {
		levelRaw = AquiferParameterHelper.defaults[AquiferParameterId.level.name];
		spatialBlend = AquiferParameterHelper.defaults[AquiferParameterId.spatialBlend.name];
		playDelay = 0;
		scheduledPlayTime = -1;
		parametersChanged = false;
		parameters.Clear();
		namedFieldInfos.Clear();
		namedValues.Clear();
		parameters[AquiferParameterId.random0To1.name] = Random.value;
	}

	public float GetParameter(AquiferParameterId parameter, bool useDefault) {
		float value;
		TryGetParameter(parameter, out value, useDefault);
		return value;
	}

	/// <summary>
	/// Looks in order at the level and spatial blend, the values set or forwarded, the feed's field
	/// of that name, then (if useDefault) the parameter's default.
	/// </summary>
	public bool TryGetParameter(AquiferParameterId parameter, out float value, bool useDefault) {
		string name = parameter.name;
		value = 0;
		if (name.IsNullOrEmpty()) return false;
		if (name == AquiferParameterId.level.name) { value = levelRaw; return true; }
		if (name == AquiferParameterId.spatialBlend.name) { value = spatialBlend; return true; }
		if (parameters.TryGetValue(name, out value)) return true;
		if (!namedFieldInfos.ContainsKey(name)) {
			FieldInfo[] fieldInfos = AquiferParameterHelper.GetFieldInfos(this, name);
			namedFieldInfos.Add(name, fieldInfos);
			if (fieldInfos != null && AquiferParameterHelper.TryGetValue(this, fieldInfos, out value)) namedValues[name] = value;
		}
		if (namedValues.TryGetValue(name, out value)) return true;
		return useDefault && AquiferParameterHelper.defaults.TryGetValue(name, out value);
	}

	public void SetParameter(AquiferParameterId parameter, float value) {
		string name = parameter.name;
		if (name.IsNullOrEmpty()) return;
		if (name == AquiferParameterId.level.name) {
			if (value != levelRaw) {
				levelRaw = value;
				parametersChanged = true;
			}
		} else if (name == AquiferParameterId.spatialBlend.name) {
			if (value != spatialBlend) {
				spatialBlend = value;
				parametersChanged = true;
			}
		} else {
			float oldValue;
			if (!parameters.TryGetValue(name, out oldValue) || oldValue != value) {
				parameters[name] = value;
				parametersChanged = true;
			}
		}
	}

	/// <summary>
	/// Fade-in example: 2 seconds at gradient 0.5 towards 1 gives 0.5 with one second left.
	/// </summary>
	public float GetFadePosition() {
		if (fadeEndTime == 0 || AudioSettings.dspTime >= fadeEndTime) return fadeTarget;
		return fadeTarget - fadeGradient * (float)(fadeEndTime - AudioSettings.dspTime);
	}

	public void SetUnfadedVolume(float volume) {
		unfadedVolume = volume;
		if (fadeEndTime != 0 && AudioSettings.dspTime >= fadeEndTime) fadeEndTime = 0; // fade done
		audioSource.volume = volume * GetFadePosition();
	}

	/// <summary>
	/// Re-reads the feed fields used as parameters so far; a changed value re-applies the parameters.
	/// </summary>
	public void Internal_UpdateNamedParameters() {
		foreach (KeyValuePair<string, FieldInfo[]> pair in namedFieldInfos) {
			float value, oldValue;
			if (pair.Value != null && AquiferParameterHelper.TryGetValue(this, pair.Value, out value)) {
				if (!namedValues.TryGetValue(pair.Key, out oldValue) || oldValue != value) {
					namedValues[pair.Key] = value;
					parametersChanged = true;
				}
			}
		}
	}

	public static void Internal_ForwardNamedParameters(AquiferInstance from, AquiferInstance to) {
		foreach (KeyValuePair<string, float> pair in from.parameters) {
			to.parameters[pair.Key] = pair.Value;
		}
	}
}
