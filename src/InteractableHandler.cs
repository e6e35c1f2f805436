/*
 * Interactable wrapper for an important item. It registers with InteractableItem while enabled and
 * accepts a pick ray only when the ray passes within pickerRadius of a vertical segment from the
 * object's position up to pickerHeight. A press is forwarded straight to the owner; release and
 * cancel do nothing.
 */
using System;
using Framework;
using UnityEngine;

// Represents an IImportantItem that has the possibility of being interactable, ie. an item that can be 'activated' in some way.
public class InteractableHandler : MonoBehaviour, IInteractable
{
	InteractableConfiguration config;
	IImportantItem owner;

	private void OnEnable()
	{
		InteractableItem.RegisterInteractable(this);
	}

	private void OnDisable()
	{
		InteractableItem.UnRegisterInteractable(this);
	}

	public void Bind(InteractableConfiguration config, IImportantItem owner)
	{
		this.config = config;
		this.owner = owner;

        // Searches inactive children too, so a disabled controller still receives the binding.
        var interactableController = GetComponentInChildren<InteractableController>(true);
        if (interactableController != null) {
            interactableController.Bind(config, owner);
        }
	}

	public float Distance(Vector3 rayStart, Vector3 rayEnd)
	{
		if (config != null)
		{
			Vector3 pointA;
			float distance = MathUtil.LineToLineDistance(rayStart, rayEnd, LineStart, LineEnd, out pointA);
			// Accepted only when the out point's y is within 0.001 of zero and the distance is
			// under pickerRadius; otherwise MaxValue drops it from the closest search.
			if (Math.Abs(pointA.y) < 0.001f && distance < Radius)
			{
				return distance;
			}
		}

		return float.MaxValue;
	}

	public void OnInteract()
	{
		owner.OnInteract();
	}

	public void OnEndInteract() {}

	public void OnCancelInteract() {}

	Vector3 LineStart { get { return transform.position; } }
	/// <summary>
	/// Dereferences config, so it is only safe after Bind; Distance checks config first.
	/// </summary>
	Vector3 LineEnd {   get { return transform.position + Vector3.up * config.pickerHeight; } }
	float Radius {      get { return config.pickerRadius; } }
}
