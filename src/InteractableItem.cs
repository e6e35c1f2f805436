/*
 * Static registry of enabled interactables and of the one currently being pressed.
 * CheckInteractables returns the registered item whose Distance to the pick ray is smallest.
 * Interact records the item, so that a later EndInteraction or CancelInteraction reaches it
 * exactly once.
 */
using System.Collections.Generic;
using UnityEngine;
using Framework;


// represents a collection managing the currently active 'interactable items'
public class InteractableItem
{
	static HashSet<IInteractable> interactables = new HashSet<IInteractable>();
	static IInteractable lastInteractable = null;

	public static void Reset()
	{
		// Replaces the set but leaves lastInteractable as it is.
		interactables = new HashSet<IInteractable>();
	}

	public static void RegisterInteractable(IInteractable item)
	{
		// HashSet ignores duplicate registration, and Remove on an absent item does nothing.
		interactables.Add(item);
	}

	public static void UnRegisterInteractable(IInteractable item)
	{
		interactables.Remove(item);
	}

	public static bool CheckInteractables(Vector3 rayStart, Vector3 rayEnd, out IInteractable closestItem)
	{
		float result = float.MaxValue;
		closestItem = null;
		foreach (var interactableItem in interactables)
		{
			float distance = interactableItem.Distance(rayStart, rayEnd);
			// The strict < keeps the first item met on ties, in set enumeration order; when every
			// distance is float.MaxValue nothing is chosen and false is returned.
			if (distance < result)
			{
				result = distance;
				closestItem = interactableItem;
			}
		}

		return closestItem != null;
	}

	public static void Interact(IInteractable item)
	{
		lastInteractable = item;

		item.OnInteract();
	}

	/// <summary>
	/// Returns false when no press is pending, so a second End or Cancel does nothing.
	/// </summary>
	public static bool EndInteraction()
	{
		if (lastInteractable == null)
		{
			return false;
		}
		
		lastInteractable.OnEndInteract();
		lastInteractable = null;
		return true;
	}

	public static bool CancelInteraction()
	{
		if (lastInteractable == null)
		{
			return false;
		}
		
		lastInteractable.OnCancelInteract();
		lastInteractable = null;
		return true;
	}
}
