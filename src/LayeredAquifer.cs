using System;
using System.Linq;
using UnityEngine;
using Framework;

/// <summary>
/// All children play at once; each child's level depends on where the parameter lies between its
/// neighbours' useForValue values.
/// </summary>
[CreateAssetMenu(menuName="Aquifer/LayeredAquifer", order=-999)]
public class LayeredAquifer : Aquifer {
	public AquiferParameterId parameter;

	[Range(0, 1)]
	public float linearVsRms = 1;

	public Child[] children = EmptyArray<Child>.value;

	[Serializable]
	public struct Child {
		[AquiferParameterValue("parameter")]
		public float useForValue;
		public Aquifer aquifer;
	}

	/// <summary>
	/// Requests no audio source of its own; sound comes only from the children.
	/// </summary>
	protected override bool WantAudioSource(ref AudioSource templateAudioSource) => false;

	protected override void ApplyParameters(AquiferInstance instance) {
		if (children.IsNullOrEmpty()) return;
		var parameterValue = instance.GetParameter(parameter, true);
		foreach (var child in children) {
			ForwardParameters(child.aquifer, instance, true);
			SetLevel(child.aquifer, instance, GetChildLevel(child, instance, parameterValue));
		}
	}

	/// Calculates a volume with the right behaviour as the play parameter is changed.
	/// Consider an inputParameter that has a value varying between 0 (left) and 100 (right). We have two child Aquifers: one at 70 and one at 80.
	/// The main purpose is so the volume for each of the child Aquifers:
	/// <ul>
	/// <li>smoothly transitions from full at some relevant parameter value, to zero at the next parameter value
	/// <li>is zero at the left end up to left child's parameter value
	/// <li>is zero at the right end after the rightmost child's parameter value
	/// <li>linearly traverses the same range for all parameter values - in this example, Left is 70-B, Right is 80-C,
	///		and any parameter value between 70 and 80 yields increasing volumes for Right and decreasing volumes for Left.
	/// </ul>
	/// Examples:
	/// Consider a depth parameter.
	/// 0 - Surface, 35 - Low Ocean, 50 - Critical depth, 90 - High Ocean, 200 - Deep Ocean, 250 - Super deep ocean.
	/// Say we want normal music above 35 meters, low-pitch music for 35-50, high-pitch music for 50-90, then more aggressive music after that.
	/// </summary>
	public float GetRawChildLevel(Child child, float parameterValue) {
		// find what value is on the left of this child's and on the right of this child's
		// e.g. for 70 with children 60 80 110, left is 60
		var left = float.NegativeInfinity;
		var right = float.PositiveInfinity;
		// Neighbours are found with strict comparisons, so children sharing this child's
		// useForValue (itself included) never become its bounds and get the same level.
		foreach (var child2 in children) {
			var v = child2.useForValue;
			if (v < child.useForValue && v > left) {
				left = v;
				continue;
			}
			if (v > child.useForValue && v < right) {
				right = v;
				continue;
			}
		}

		float amount;
		// E.g. children 60, 70, 80 and parameter 65: child 70 gets 1 - 5/10 = 0.5 and child 60
		// gets 0.5. With no neighbour on a side the bound is infinite, so the outermost children
		// stay at 1 beyond their own value.
		if (parameterValue <= left || parameterValue >= right) {
			amount = 0;
		} else if (parameterValue < child.useForValue) {
			amount = 1 - (child.useForValue - parameterValue) / (child.useForValue - left);
		} else {
			amount = 1 - (parameterValue - child.useForValue) / (right - child.useForValue);
		}
		// linearVsRms 0 keeps the linear amount; 1 takes its square root, so two crossing children
		// keep constant summed power (0.5 becomes about 0.707).
		return Mathf.Pow(amount, 1 - linearVsRms * 0.5f);
	}

	float GetChildLevel(Child child, AquiferInstance instance, float parameterValue) => instance.levelMultiplied * GetRawChildLevel(child, parameterValue);

	protected override void Play(AquiferInstance instance, AquiferMode mode) {
		if (children.IsNullOrEmpty()) return;
		var parameterValue = instance.GetParameter(parameter, true);
		foreach (var child in children) {
			PlayOnObject(child.aquifer, instance, mode, GetChildLevel(child, instance, parameterValue), float.NaN);
		}
	}

	protected override AquiferStopState Stop(AquiferInstance instance) {
		if (children != null) {
			foreach (var a in children) Stop(a.aquifer, instance);
		}
		return AquiferStopState.Active;
	}

	protected override AquiferStopState OnClipOrFadeOrChildEnded(AquiferInstance instance, Aquifer child, bool isOngoingLoop) => AquiferStopState.Active;

	/// <summary>
	/// Layers play in parallel, so the longest child decides; 0 when there are no children.
	/// </summary>
	protected override float EstimateTimeLeft(AquiferInstance instance) {
		var maxSoFar = 0f;
		if (children != null) {
			foreach (var child in children) {
				maxSoFar = Math.Max(maxSoFar, EstimateTimeLeft(child.aquifer, instance));
			}
		}
		return maxSoFar;
	}
}
