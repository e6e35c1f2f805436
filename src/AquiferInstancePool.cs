using UnityEngine;

/// <summary>
/// Parent of the pooled AquiferInstance objects; it also ticks the Aquifer instances, with velocity
/// taken from the frame in Update and from the physics step in FixedUpdate.
/// </summary>
public class AquiferInstancePool : MonoSingleton<AquiferInstancePool> {
	void Update() {
		Aquifer.UpdateInstancesInternal(AquiferVelocityUpdateType.Dynamic);
	}

	void FixedUpdate() {
		Aquifer.UpdateInstancesInternal(AquiferVelocityUpdateType.Fixed);
	}
}
