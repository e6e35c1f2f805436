using UnityEngine;

/// <summary>
/// Something the player can pick with a ray and interact with.
/// </summary>
public interface IInteractable
{
	float Distance(Vector3 rayStart, Vector3 rayEnd);
	void OnInteract();
	void OnEndInteract();
	void OnCancelInteract();
}
