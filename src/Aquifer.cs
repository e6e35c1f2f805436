using System;
using System.Collections.Generic;
using Framework;
using UnityEngine;
using UnityEngine.Audio;
using Object = UnityEngine.Object;


public abstract class Aquifer : ScriptableObject, Framework.ICanChangeType {
	// NOTE: This generic abstract class is designed so the properties can be serialised and edited, both through an Inspector, but also through the
	// Unity project's file backing store. In particular, only specific types are supported. For the available ones, look for abstract derivatives.

	public static AudioMixerGroup defaultMixerGroup; // note: you can leave this unset to use Unity's "most recently seen mixer group in scene" behaviour

	[Tooltip("This will apply to this Aquifer plus any child Aquifer that doesn't set it to something else.")]
	public AudioMixerGroup mixerGroup;

	protected abstract bool WantAudioSource(ref AudioSource templateAudioSource);

	protected abstract void ApplyParameters(AquiferInstance instance);
	protected abstract void Play(AquiferInstance instance, AquiferMode mode);
	protected abstract AquiferStopState Stop(AquiferInstance instance);
	protected abstract AquiferStopState OnClipOrFadeOrChildEnded(AquiferInstance instance, Aquifer child, bool isOngoingLoop);
	protected abstract float EstimateTimeLeft(AquiferInstance instance);

	[Tooltip("The 'level' parameter could come in as a very big or very small number (example: impact speed in metres per frame would be small, while health penalty in % could be big). This multiplier allows you to bring it to a sensible level for use as a volume (0 to 1). If the slider's range is insufficient, you can type bigger or smaller numbers in manually. If you need more complex adjustment, you can also use a ParameterAquifer to adjust the 'level' parameter according to a curve.")]
	[Framework.RangeExt(0.01f, 100.0f, Framework.RangeExtFlags.NonStrict | Framework.RangeExtFlags.Exponential)]
	public float levelMultiplier = 1.0f;

	public static void Play2DOnObject(Aquifer aquifer, Component feed, AquiferMode mode, float level = float.NaN) {
		PlayOnObject(aquifer, feed, mode, level, 0.0f);
	}
	public static void PlayOnObject(Aquifer aquifer, Component feed, AquiferMode mode, float level = float.NaN, float spatialBlend = float.NaN) {
		if (feed == null) {
			Debug.LogError("feed is null");
			return;
		}
		if (Framework.NullOrDestroyed.IsDestroyedOrDisabled(feed)) {
			Debug.LogError("feed is disabled: " + feed.ToStringWithPath(), feed);
			return;
		}
		if (aquifer != null) {
			AquiferInstance instance = AllocateInstance(aquifer, feed, feed.transform.position, mode);
			if (instance != null) {
				// Copies the parent instance's level, blend and named parameters to the new child
				// before its own overrides are applied.
				if (feed is AquiferInstance) ForwardParameters(aquifer, (AquiferInstance)feed, false);
				if (!float.IsNaN(level)) instance.levelRaw = level;
				if (!float.IsNaN(spatialBlend)) instance.spatialBlend = spatialBlend;
				// Parameters are applied right here, so the flag is cleared to avoid a second
				// apply on the next update.
				instance.parametersChanged = false;
				aquifer.ApplyParameters(instance);
				aquifer.Play(instance, mode);
			}
		}
	}

	public static bool IsPlayingTracked(Aquifer aquifer, Component feed) {
		AquiferInstance instance = FindInstance(new AquiferInstance.Key(aquifer, feed));
		return instance != null && !instance.hasBeenStopped;
	}

	public static float EstimateTimeLeft(Aquifer aquifer, Component feed) {
		AquiferInstance instance = FindInstance(new AquiferInstance.Key(aquifer, feed));
		if (instance == null || instance.hasBeenStopped) return 0;
		if (instance.mode == AquiferMode.Loop) return float.PositiveInfinity;
		float timeLeft = aquifer.EstimateTimeLeft(instance);
		// Before the first update the start is not yet resolved, so only the play delay counts;
		// afterwards the remaining wait is the scheduled time minus the DSP clock.
		float playWait = instance.scheduledPlayTime < 0 ? instance.playDelay : (float)(instance.scheduledPlayTime - AudioSettings.dspTime);
		if (playWait > 0) timeLeft += playWait;
		return timeLeft;
	}

	public static float GetLevel(Aquifer aquifer, Component feed) {
		AquiferInstance instance = FindInstance(new AquiferInstance.Key(aquifer, feed));
		return instance != null ? instance.levelRaw : 0.0f;
	}
	public static void SetLevel(Aquifer aquifer, Component feed, float level) {
		AquiferInstance instance = FindInstance(new AquiferInstance.Key(aquifer, feed));
		if (instance != null) {
			if (level != instance.levelRaw) { // optimisation
				instance.levelRaw = level;
				instance.parametersChanged = true;
			}
		}
	}
	public static float GetSpatialBlend(Aquifer aquifer, Component feed) {
		AquiferInstance instance = FindInstance(new AquiferInstance.Key(aquifer, feed));
		return instance != null ? instance.spatialBlend : 0.0f;
	}
	public static void SetSpatialBlend(Aquifer aquifer, Component feed, float spatialBlend) {
		AquiferInstance instance = FindInstance(new AquiferInstance.Key(aquifer, feed));
		if (instance != null) {
			if (spatialBlend != instance.spatialBlend) { // optimisation
				instance.spatialBlend = spatialBlend;
				instance.parametersChanged = true;
			}
		}
	}

	public static float GetParameter(Aquifer aquifer, Component feed, AquiferParameterId parameter) {
		AquiferInstance instance = FindInstance(new AquiferInstance.Key(aquifer, feed));
		if (instance != null) {
			return instance.GetParameter(parameter, false);
		} else {
			return 0.0f;
		}
	}
	public static void SetParameter(Aquifer aquifer, Component feed, AquiferParameterId parameter, float value) {
		AquiferInstance instance = FindInstance(new AquiferInstance.Key(aquifer, feed));
		if (instance != null) {
			instance.SetParameter(parameter, value);
		}
	}

	public static void SetScheduledPlayTime(Aquifer aquifer, Component feed, double scheduledPlayTime) {
		AquiferInstance instance = FindInstance(new AquiferInstance.Key(aquifer, feed));
		if (instance != null) {
			instance.playDelay = 0.0f;
			// Negative values would mean "not yet resolved" in UpdateInstance, so they are clamped
			// to zero.
			if (scheduledPlayTime < 0) scheduledPlayTime = 0;
			if (scheduledPlayTime != instance.scheduledPlayTime) {
				instance.scheduledPlayTime = scheduledPlayTime;
				instance.parametersChanged = true;
				if (instance.audioSource && instance.audioSource.isPlaying) { // return from infinity delay if in one
					instance.audioSource.SetScheduledStartTime(instance.scheduledPlayTime);
				}
			}
		}
	}
	public static void SetPlayDelay(Aquifer aquifer, Component feed, float playDelay) {
		AquiferInstance instance = FindInstance(new AquiferInstance.Key(aquifer, feed));
		if (instance != null) {
			if (playDelay < 0) playDelay = 0;
			if (playDelay != instance.playDelay) {
				// Once a start is scheduled, the old delay is swapped for the new one, e.g. start
				// 5.0 with delay 1.0 changed to 0.5 gives 4.5.
				if (instance.scheduledPlayTime >= 0) {
					instance.scheduledPlayTime -= instance.playDelay;
					instance.scheduledPlayTime += playDelay;
					if (instance.audioSource && instance.audioSource.isPlaying) { // return from infinity delay if in one
						instance.audioSource.SetScheduledStartTime(instance.scheduledPlayTime);
					}
				}
				instance.playDelay = playDelay;
				instance.parametersChanged = true;
			}
		}
	}

	public static void Stop(Aquifer aquifer, Component feed) {
		AquiferInstance instance = FindInstance(new AquiferInstance.Key(aquifer, feed));
		if (instance != null) {
			AquiferStopState result = StopInstance(instance);
			DoStopUnindexing(instance, result, false);
		}
	}

	protected static void ForwardParameters(Aquifer child, AquiferInstance instance, bool forwardPlayTime) {
		AquiferInstance childInstance = FindInstance(new AquiferInstance.Key(child, instance));
		if (childInstance != null) {
			childInstance.levelRaw = instance.levelMultiplied;
			childInstance.spatialBlend = instance.spatialBlend;
			AquiferInstance.Internal_ForwardNamedParameters(instance, childInstance);
			if (forwardPlayTime && instance.scheduledPlayTime >= 0) {
				childInstance.scheduledPlayTime = instance.scheduledPlayTime + childInstance.playDelay;
				if (childInstance.audioSource && childInstance.audioSource.isPlaying) { // return from infinity delay if in one
					childInstance.audioSource.SetScheduledStartTime(childInstance.scheduledPlayTime);
				}
			}
			childInstance.parametersChanged = true;
		}
	}

	private static Dictionary<AquiferInstance.Key, AquiferInstance> trackedInstances = new Dictionary<AquiferInstance.Key, AquiferInstance>(AquiferInstance.KeyComparer.instance);
	private static List<AquiferInstance> trackedAndLooseInstances = new List<AquiferInstance>();
	private static Queue<AquiferInstance> unusedInstancesWithoutAudioSources = new Queue<AquiferInstance>();
	private static Queue<AquiferInstance> unusedInstancesWithAudioSources = new Queue<AquiferInstance>();
	private static Dictionary<AudioSource, Queue<AquiferInstance>> unusedInstancesWithTemplatedAudioSources = new Dictionary<AudioSource, Queue<AquiferInstance>>();

	private static AquiferInstance FindInstance(AquiferInstance.Key key) {
		if (key.feed.IsNullOrDestroyedOrRepooled()) { Debug.LogError("feed is null"); return null; }
		if (key.aquifer == null) return null;
		AquiferInstance instance;
		trackedInstances.TryGetValue(key, out instance);
		return instance;
	}

	private static AquiferInstance AllocateInstance(Aquifer aquifer, Component feed, Vector3 position, AquiferMode mode) {
		AudioMixerGroup mixerGroup = aquifer.mixerGroup;
		Component f = feed;
		// Walks the chain of parent instances to catch a self-dependency and to inherit the
		// nearest mixerGroup set on a parent aquifer. Afterwards f is the end of the chain.
		while (f is AquiferInstance) {
			AquiferInstance fi = (AquiferInstance)f;
			if (fi.key.aquifer == aquifer) {
				Debug.LogError(aquifer.ToStringWithPath() + " seems to depend on itself!", aquifer);
				return null;
			}
			if (mixerGroup == null) mixerGroup = fi.key.aquifer.mixerGroup;
			f = fi.key.feed;
		}
		if (!mixerGroup) mixerGroup = defaultMixerGroup;
		AquiferInstance instance;
		AquiferInstance.Key key = new AquiferInstance.Key(aquifer, feed);
		AudioSource templateAudioSource = null;
		bool wantAudioSource = aquifer.WantAudioSource(ref templateAudioSource);
		if (!wantAudioSource) templateAudioSource = null;
		AquiferTemplateAudioSourceHelper.Validate(templateAudioSource, delegate(string error) {
			Debug.LogError(error, aquifer);
			templateAudioSource = null;
		});
		if (Framework.NullOrDestroyed.IsNotReallyNull(feed) && trackedInstances.TryGetValue(key, out instance)) {
			if (instance == null) { // can happen when autodetecting the end and using PoolDestroy to find no audioSource there
				trackedInstances.Remove(key);
				instance = Allocate(key, wantAudioSource, templateAudioSource);
			} else if (instance.mode == AquiferMode.OneShot) { // a one-shot is left to play out on its own, so just untrack it
				trackedInstances.Remove(key);
				instance = Allocate(key, wantAudioSource, templateAudioSource);
			} else { // different clip / should reset the progress of a clip, so stop previous instance
				AquiferStopState result = StopInstance(instance);
				// The pooled AudioSource kind is fixed per instance, so a different need or
				// template forces a fresh instance from the matching queue.
				if ((instance.audioSource != null) != wantAudioSource || instance.templateAudioSource != templateAudioSource) { // no PoolReset as we're calling Allocate which does it anyway
					DoStopUnindexing(instance, result, false);
					trackedInstances.Remove(key); // an Active result is not unindexed above, and the new instance takes the key
					instance = Allocate(key, wantAudioSource, templateAudioSource);
				} else if (result == AquiferStopState.Finished) { // mainly relevant for OnEntryDestroy when new Play is on the same tick
					instance.PoolReset();
				} else if (result == AquiferStopState.Active) { // tell still-active instance its new aquifer, no need to unindex it
					instance.ResetParameters();
					instance.hasBeenStopped = false; // value that we want from ResetParameters
				} else { // there may be a fade out queued but we're overriding, so must unindex
					DoStopUnindexing(instance, result, false); // no PoolReset as we currently have a sufficiently capable AudioSource and we're attaching it to a new instance directly
					instance = Allocate(key, wantAudioSource, templateAudioSource);
				}
			}
		} else {
			instance = Allocate(key, wantAudioSource, templateAudioSource);
		}
		instance.transform.position = instance.lastPositionDynamic = instance.lastPositionFixed = position;
		instance.mode = mode;
		if (wantAudioSource) instance.audioSource.outputAudioMixerGroup = mixerGroup;
		// Only a feed that is not itself an instance gets a Rigidbody lookup; instances feeding
		// instances copy velocity from their parent instead.
		if (feed != null && ReferenceEquals(feed, f)) instance.feedRigidbody = feed.GetComponentInParent<Rigidbody>();
		return instance;
	}

	private static Queue<AquiferInstance> GetUnusedInstanceQueue(bool wantAudioSource, AudioSource templateAudioSource) {
		if (templateAudioSource) {
			Queue<AquiferInstance> queue;
			if (!unusedInstancesWithTemplatedAudioSources.TryGetValue(templateAudioSource, out queue)) {
				unusedInstancesWithTemplatedAudioSources.Add(templateAudioSource, queue = new Queue<AquiferInstance>());
			}
			return queue;
		} else {
			return wantAudioSource ? unusedInstancesWithAudioSources : unusedInstancesWithoutAudioSources;
		}
	}

	private static AquiferInstance Allocate(AquiferInstance.Key key, bool wantAudioSource, AudioSource templateAudioSource) {
		AquiferInstance instance = null;
		// have to retrieve an *AquiferInstance* and not some other kind of component, because otherwise, instances would linger around eternally.
		// for that, we use several queues, to keep the number of AudioSource objects we create to a minimum.
		Queue<AquiferInstance> queue = GetUnusedInstanceQueue(wantAudioSource, templateAudioSource);
		// Destroyed pooled instances compare equal to null and are discarded, so the loop stops at
		// the first live one or at an empty queue.
		while (queue.Count > 0 && (instance = queue.Dequeue()) == null) {
			// just dequeue some more if these ones got destroyed, to avoid chance of stable leak
		}
		if (instance == null) {
			Transform hideParent = AquiferInstancePool.Instance.transform;
			if (templateAudioSource) {
				// A templated instance copies the whole template object, then removes the helper
				// component so the copy is not validated as a template itself.
				AudioSource duplicateAudioSource = Object.Instantiate(templateAudioSource);
				GameObject instanceGameObject = duplicateAudioSource.gameObject;
				instanceGameObject.hideFlags |= HideFlags.DontSave;
				instanceGameObject.transform.parent = hideParent;
				Object.DestroyImmediate(instanceGameObject.GetComponent<AquiferTemplateAudioSourceHelper>());
				instance = instanceGameObject.AddComponent<AquiferInstance>();
				instance.audioSource = duplicateAudioSource;
				instance.templateAudioSource = templateAudioSource;
			} else {
				GameObject instanceGameObject = new GameObject();
				instanceGameObject.hideFlags |= HideFlags.DontSave;
				instanceGameObject.transform.parent = hideParent;
				instance = instanceGameObject.AddComponent<AquiferInstance>();
				if (wantAudioSource) {
					instance.audioSource = instanceGameObject.AddComponent<AudioSource>();
					instance.audioSource.velocityUpdateMode = AudioVelocityUpdateMode.Dynamic;
					// The kinematic Rigidbody carries the velocity set each update, which the
					// AudioSource uses through Dynamic velocity updates for Doppler.
					instance.instanceRigidbody = instanceGameObject.AddComponent<Rigidbody>();
					instance.instanceRigidbody.isKinematic = true;
				}
			}
		}
		instance.key = key;
		trackedAndLooseInstances.Add(instance);
		// Only instances with a real feed are indexed by key; a parent instance counts its live
		// children so sourceless parents know when they may end.
		if (key.feed.IsNotReallyNull()) {
			trackedInstances.Add(key, instance);
			AquiferInstance asPrevFeedInstance = key.feed.item as AquiferInstance;
			if (asPrevFeedInstance != null) asPrevFeedInstance.numChildInstances++;
		}
		instance.PoolReset();
		return instance;
	}

	public static void UpdateInstances() {
		UpdateInstancesInternal(AquiferVelocityUpdateType.None);
	}

	/// <summary>
	/// Exceptions are logged rather than rethrown so one failing instance does not break the
	/// caller's update loop.
	/// </summary>
	internal static void UpdateInstancesInternal(AquiferVelocityUpdateType velocityUpdateType) {
		try {
			UpdateInstances2(velocityUpdateType);
		} catch (Exception e) {
			Debug.LogException(e);
		}
	}

	private static void UpdateInstances2(AquiferVelocityUpdateType velocityUpdateType) {
		// Compacts the list in place, keeping survivors in order and trimming the tail once, which
		// avoids repeated removals from the middle.
		int writeIndex = 0;
		int oldCount = trackedAndLooseInstances.Count;
		for (int i = 0; i < oldCount; i++) {
			AquiferInstance instance = trackedAndLooseInstances[i];
			// A null entry here is a destroyed Unity object, so the overloaded == reports null
			// while the reference remains; its key can still be read to drop a stale tracking
			// entry that points at it.
			if (instance == null) { // leaked trackedAndLooseInstances item; fix it
				if (instance.key.feed.IsNotReallyNull()) trackedInstances.RemoveIfEqual(instance.key, instance);
				continue; // removes from list
			}
			AquiferStopState result = UpdateInstance(instance, velocityUpdateType);
			if (result == AquiferStopState.Finished) { // could have wanted to use a feed or AudioSource and hit null reference; finish properly
				// Clearing the key drops references to the aquifer and feed while the instance
				// waits in its pool queue.
				instance.key = default(AquiferInstance.Key); // reference no longer needed
				instance.PoolReset();
				Queue<AquiferInstance> queue = GetUnusedInstanceQueue(instance.audioSource != null, instance.templateAudioSource);
				queue.Enqueue(instance);
				continue; // removes from list
			}
			trackedAndLooseInstances[writeIndex++] = instance;
		}
		trackedAndLooseInstances.RemoveRange(writeIndex, oldCount - writeIndex);
	}

	private static AquiferStopState UpdateInstance(AquiferInstance instance, AquiferVelocityUpdateType velocityUpdateType) {
		instance.Internal_UpdateNamedParameters();
		if (instance.key.feed.IsNotReallyNull()) {
			// One-shots are untracked on the first update, so a later Play with the same key
			// starts a new instance while this one plays out.
			if (instance.mode == AquiferMode.OneShot) {
				DoStopUnindexing(instance, AquiferStopState.Loose, false);
			} else {
				if (instance.key.feed.IsDestroyedOrRepooledOrDisabled()) {
					StopInstance(instance);
					DoStopUnindexing(instance, AquiferStopState.Loose, false);
				} else {
					// update instance to match feed: position and velocity
					Component item = instance.key.feed.item;
					Vector3 newPosition = item.transform.position;
					instance.transform.position = newPosition;
					AquiferInstance itemAsInstance = item as AquiferInstance;
					if (itemAsInstance) {
						instance.velocity = itemAsInstance.velocity;
					} else {
						if (instance.feedRigidbody) {
							instance.velocity = instance.feedRigidbody.velocity;
						} else {
							if (velocityUpdateType != AquiferVelocityUpdateType.None) {
								// Velocity is recomputed when the same update kind comes round
								// again or the feed has moved; dividing the displacement by
								// Time.deltaTime gives units per second, e.g. 0.5 over 0.02 s is
								// 25.
								if (instance.velocityUpdateType == velocityUpdateType || !newPosition.Equals(instance.velocityUpdateType == AquiferVelocityUpdateType.Fixed ? instance.lastPositionFixed : instance.lastPositionDynamic)) { // optimisation: don't calculate it else
									instance.velocityUpdateType = velocityUpdateType;
									if (velocityUpdateType == AquiferVelocityUpdateType.Fixed) {
										instance.velocity = (newPosition - instance.lastPositionFixed) / Time.deltaTime;
									} else {
										instance.velocity = (newPosition - instance.lastPositionDynamic) / Time.deltaTime;
									}
								}
							}
						}
						if (velocityUpdateType == AquiferVelocityUpdateType.Fixed) {
							instance.lastPositionFixed = newPosition;
						} else if (velocityUpdateType == AquiferVelocityUpdateType.Dynamic) {
							instance.lastPositionDynamic = newPosition;
						}
					}
				}
			}
		}
		// this is after feed reference is destroyed, because we want Start-called children to be able to detect their parent ended properly
		if (instance.scheduledPlayTime < 0) {
			AquiferInstance asPrevFeedInstance = instance.key.feed.item as AquiferInstance;
			instance.scheduledPlayTime = (asPrevFeedInstance != null ? asPrevFeedInstance.scheduledPlayTime : AudioSettings.dspTime) + instance.playDelay;
		}
		bool wasFading = instance.fadeEndTime != 0; // read before ApplyParameters, whose SetUnfadedVolume may end the fade
		if (instance.parametersChanged) {
			instance.parametersChanged = false;
			instance.key.aquifer.ApplyParameters(instance);
		}
		if (instance.audioSource != null) {
			// Start lazily because we have to account for possible parameter changes, which are only computable here
			if (instance.instanceRigidbody) instance.instanceRigidbody.velocity = instance.velocity;
			// An instance that was started and is no longer playing has ended its clip; a looping
			// instance that was not stopped is reported as an ongoing loop, so the aquifer can
			// continue it.
			if (!instance.shouldStart && !instance.audioSource.isPlaying) {
				AquiferStopState result = instance.key.aquifer.OnClipOrFadeOrChildEnded(instance, null, instance.mode == AquiferMode.Loop && !instance.hasBeenStopped);
				DoStopUnindexing(instance, result, true);
				if (result == AquiferStopState.Finished) return result;
			}
			if (instance.shouldStart) {
				if (instance.hasReachedScheduledPlayTime) {
					instance.audioSource.Play();
				} else {
					instance.audioSource.PlayScheduled(instance.scheduledPlayTime);
				}
				// Clearing shouldStart must come after ApplyParameters above, so the start uses
				// the parameters applied on this tick.
				instance.shouldStart = false; // note that this means this must be placed after the parameters are set, i.e. after the block above
			}
			// SetUnfadedVolume advances the fade and may set fadeEndTime to zero; the inner check
			// fires the end handler only on that transition (also when ApplyParameters above made
			// it), never when the value was already zero at the start of this update.
			if (wasFading) {
				instance.SetUnfadedVolume(instance.unfadedVolume);
				if (instance.fadeEndTime == 0) {
					AquiferStopState result = instance.key.aquifer.OnClipOrFadeOrChildEnded(instance, null, instance.mode == AquiferMode.Loop && !instance.hasBeenStopped); // be sure not to call this twice if it's zero from the start (for Aquifers that can have empty clips, or are children of such, specifically)
					DoStopUnindexing(instance, result, true);
					if (result == AquiferStopState.Finished) return result;
				}
			}
		} else {
			// Instances without an AudioSource have no clip to watch; they end once they are not
			// an unstopped loop and no child instances remain.
			if (AutoDetectSourcelessInstanceFinished(instance)) {
				DoStopUnindexing(instance, AquiferStopState.Finished, true);
				return AquiferStopState.Finished;
			}
		}
		return AquiferStopState.Active;
	}

	private static bool AutoDetectSourcelessInstanceFinished(AquiferInstance instance) {
		return (instance.mode != AquiferMode.Loop || instance.hasBeenStopped) && instance.numChildInstances == 0;
	}

	/// <summary>
	/// A second stop returns Active without calling the aquifer again, so stopping is idempotent.
	/// </summary>
	private static AquiferStopState StopInstance(AquiferInstance instance) {
		if (!instance.hasBeenStopped) {
			instance.hasBeenStopped = true;
			AquiferStopState result = instance.key.aquifer.Stop(instance);
			if (result == AquiferStopState.Finished) instance.shouldStart = false;
			return result;
		} else {
			return AquiferStopState.Active;
		}
	}

	private static void DoStopUnindexing(AquiferInstance instance, AquiferStopState result, bool tellParent) {
		// Stop states are ordered, so Loose and above untrack the instance, and Finished and above
		// also detach it from its parent.
		if (result >= AquiferStopState.Loose) {
			if (instance.key.feed.IsNotReallyNull()) {
				trackedInstances.RemoveIfEqual(instance.key, instance);
				if (result >= AquiferStopState.Finished) {
					AquiferInstance itemAsInstance = instance.key.feed.item as AquiferInstance;
					// The feed is cleared after reading the parent, so later updates of this
					// instance skip following its position.
					instance.key = new AquiferInstance.Key(instance.key.aquifer, null);
					instance.feedRigidbody = null;
					if (itemAsInstance != null) {
						itemAsInstance.numChildInstances--;
						if (tellParent) {
							AquiferStopState parentResult = itemAsInstance.key.aquifer.OnClipOrFadeOrChildEnded(itemAsInstance, instance.key.aquifer, itemAsInstance.mode == AquiferMode.Loop && !itemAsInstance.hasBeenStopped);
							// Parents without an AudioSource may never be told to stop by their
							// aquifer, so once their last child ends they are finished here.
							if (itemAsInstance.audioSource == null && AutoDetectSourcelessInstanceFinished(itemAsInstance)) { // CascadeAquifer, etc. don't proactively instruct their children to stop, so we check them here, unless they're presently fading out (including because of the below)
								parentResult = AquiferStopState.Finished; // this may cause a stop order to be queued up and reported in the next tick, back into our top, but that's OK if not ideal, as stopping tends to be fast and dependable
							}
							// Recurses up the chain so ending the last child can end each ancestor
							// in turn.
							DoStopUnindexing(itemAsInstance, parentResult, tellParent);
						}
					}
				}
			}
		}
	}
}
