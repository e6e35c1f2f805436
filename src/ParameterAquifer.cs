/*
 * Wraps one child Aquifer and sets parameters on it. Fixed values come from hardValuedParameters,
 * then further values come from evaluating each curve at one of this instance's own parameters.
 * These are applied after forwarding, so for the same id they are set last. Play applies them
 * again after starting the child. Stopping and time estimates are passed on to the child.
 */
using UnityEngine;
using Framework;

[CreateAssetMenu(menuName="Aquifer/ParameterAquifer", order=-997)]
public class ParameterAquifer : Aquifer {
	public Aquifer childAquifer;

	[System.Serializable] public struct CurveBasedParameter {
		public AquiferParameterId input;
		[AquiferOutputParameter] public AquiferParameterId output;
		[CurveExt] public AnimationCurve curve;
	}
	public CurveBasedParameter[] curveBasedParameters = EmptyArray<CurveBasedParameter>.value;

	[System.Serializable] public struct HardValuedParameter {
		[AquiferOutputParameter] public AquiferParameterId parameter;
		[AquiferParameterValue("parameter")] public float value;
	}
	public HardValuedParameter[] hardValuedParameters = EmptyArray<HardValuedParameter>.value;

	protected override bool WantAudioSource(ref AudioSource templateAudioSource) => false;

	protected override void ApplyParameters(AquiferInstance instance) {
		ForwardParameters(childAquifer, instance, true);
		ApplyOurParameters(instance);
	}
	void ApplyOurParameters(AquiferInstance instance) {
		foreach (var hardValued in hardValuedParameters) {
			SetParameter(childAquifer, instance, hardValued.parameter, hardValued.value);
		}
		// Curve parameters run after the hard values, so a curve output with the same id as a hard
		// value is set last.
		foreach (var cbp in curveBasedParameters) {
			var input = instance.GetParameter(cbp.input, true);
			var output = cbp.curve.EvaluateExt(input);
			SetParameter(childAquifer, instance, cbp.output, output);
		}
	}

	protected override void Play(AquiferInstance instance, AquiferMode mode) {
		PlayOnObject(childAquifer, instance, mode, float.NaN, float.NaN);
		// Applied again after PlayOnObject so the child that has just started receives these
		// values.
		ApplyOurParameters(instance);
	}

	protected override AquiferStopState Stop(AquiferInstance instance) {
		Stop(childAquifer, instance);
		return AquiferStopState.Active;
	}

	protected override AquiferStopState OnClipOrFadeOrChildEnded(AquiferInstance instance, Aquifer child, bool isOngoingLoop) => AquiferStopState.Active;
	protected override float EstimateTimeLeft(AquiferInstance instance) {
		return EstimateTimeLeft(childAquifer, instance);
	}
}
