using System;
using System.Collections.Generic;
using UnityEngine;

public static class GameObjectExt {
	/// Identical to GetComponent<T>, but does not return null. If the component does not exist, the component will be added to the gameObject.
	public static T GetComponentAddIfNotExist<T>(this GameObject gameObject) where T : Component {
		var component = gameObject.GetComponent<T>();
		return component != null ? component : gameObject.AddComponent<T>();
	}

	/// As GetComponentInChildren, but with optional includeInactive flag to enable searching objects that are disabled.
	public static T GetComponentInChildren<T>(this GameObject gameObject, bool includeInactive) where T : Component
	{
		if(includeInactive) {
			var ret = gameObject.GetComponent<T>();
			if(ret == null) {
				foreach(Transform t in gameObject.transform) {
					ret = t.gameObject.GetComponentInChildren<T>(includeInactive);
					if(ret != null) {
						break;
					}
				}
			}
			return ret;
		} else {
			return gameObject.GetComponentInChildren<T>();
		}
	}

	/// Search up the hierarchy to find the first parent with this component type attached. includeSelf controls whether we check for this type of component on the source gameObject.
	public static T GetComponentInParents<T>(this GameObject gameObject, bool includeSelf = true) where T : Component
	{
		// Walks from this object up to the root, so the nearest match wins.
		for(var t = gameObject.transform; t != null; t = t.parent)
		{
			if(!includeSelf && (t == gameObject.transform))
			{continue;}

			var res = t.GetComponent<T>();
			if(res != null)
			{
				return res;
			}
		}
		return null;
	}

	/// Perform the search for components with hierarchy in unspecified order, checking parents first, then children.
	public static T GetComponentInParentsOrChildren<T>(this GameObject gameObject, bool includeInactive)
		where T : Component
	{
		var c = GameObjectExt.GetComponentInParents<T>(gameObject);
		// Relies on Unity's bool conversion, which also treats destroyed components as missing.
		if(!c) {
			c = gameObject.GetComponentInChildren<T>(includeInactive);
		}
		return c;
	}

	/// Search up the hierarchy to find the all parents with this component type attached.
	public static T[] GetComponentsInParents<T>(this GameObject gameObject) where T : Component
	{
		var l = new List<T>();
		for(var t = gameObject.transform; t != null; t = t.parent)
		{
			// Collects the object itself first, then each ancestor upward.
			l.AddRange(t.GetComponents<T>());
		}
		return l.ToArray();
	}

	/// A function to quickly set the enabled state of a component.
	public static void SetComponentEnabled<T>(this GameObject gameObject, bool enabled) where T : Behaviour
	{
		var component = gameObject.GetComponent<T>();
		if(component)
		{
			component.enabled = enabled;
		}
		else
		{
			Debug.Log("No " + typeof(T) + " component on " + gameObject);
		}
	}

	/// A function to recursively set the enabled state of all child components, as well as this gameobject.
	public static void SetComponentEnabledRecursively(this GameObject gameObject, bool enabled) {
		// Only Behaviours and Colliders are toggled; other components such as Renderers have no
		// shared enabled property here.
		var comps = gameObject.GetComponentsInChildren(typeof(Component), true);
		for (var i = 0; i < comps.Length; ++i) {
			var b = comps[i] as Behaviour;
			if(b) {
				b.enabled = enabled;
			} else {
				var c = comps[i] as Collider;
				if(c) {
					c.enabled = enabled;
				}
			}
		}
	}

	/// Check if the given gameObject is a parent of child (i.e. may not be in direct ancestry)
	public static bool IsParentOf(this GameObject parent, GameObject child) {
		var p = parent.transform;
		// Also true when both are the same object, since the walk starts at child itself.
		for(var t = child.transform; t != null; t = t.parent) {
			if(t == p) {
				return true;
			}
		}
		return false;
	}

	/// Check if the given gameObject is a child of parent (i.e. may not be in direct ancestry)
	public static bool IsChildOf(this GameObject child, GameObject parent) {
		var p = parent.transform;
		for(var t = child.transform; t != null; t = t.parent) {
			if(t == p) {
				return true;
			}
		}
		return false;
	}

	/// Find first child gameObject with the given name
	public static GameObject FindChildGameObjectByName(this GameObject gameObject, string name, bool includeInactive = true) {
		// Includes the object itself, so it can be returned if its own name matches.
		var comps = gameObject.GetComponentsInChildren(typeof(Transform), includeInactive);
		for (var i = 0; i < comps.Length; ++i) {
			var go = comps[i].gameObject;
			if(go.name == name) {
				return go;
			}
		}
		return null;
	}

	/// Find first child gameObject with the given tag
	public static GameObject FindChildGameObjectByTag(this GameObject gameObject, string tag, bool includeInactive = true) {
		var comps = gameObject.GetComponentsInChildren(typeof(Transform), includeInactive);
		for (var i = 0; i < comps.Length; ++i) {
			var go = comps[i].gameObject;
			// Compares tags with ==, which accepts any string rather than requiring a defined tag.
			if(go.tag == tag) {
				return go;
			}
		}
		return null;
	}

	/// Find first child transform with a component containing the given name
	public static Transform FindChildTransformContaining(this GameObject gameObject, string name, bool includeInactive = true) {
		var comps = gameObject.GetComponentsInChildren(typeof(Transform), includeInactive);
		foreach(Transform t in comps) {
			var go = t.gameObject;
			if(go.name.Contains(name)) {
				return t;
			}
		}
		return null;
	}

	/// Find first child transform with the given name
	public static Transform FindChildTransformByName(this GameObject gameObject, string name, bool includeInactive = true) {
		var comps = gameObject.GetComponentsInChildren(typeof(Transform), includeInactive);
		foreach(Transform t in comps) {
			var go = t.gameObject;
			if(go.name == name) {
				return t;
			}
		}
		return null;
	}

	/// Find first child transform with the given tag
	public static Transform FindChildTransformByTag(this GameObject gameObject, string tag, bool includeInactive = true) {
		var comps = gameObject.GetComponentsInChildren(typeof(Transform), includeInactive);
		foreach(Transform t in comps) {
			var go = t.gameObject;
			if(go.tag == tag) {
				return t;
			}
		}
		return null;
	}

	/// Find first parent transform with name matching the given one
	public static Transform FindParentTransformByName(this GameObject gameObject, string name) {
		for(var t = gameObject.transform; t != null; t = t.parent) {
			if(t.name == name) {
				return t;
			}
		}
		return null;
	}

	/// Find first parent transform with a name containing the given substring
	public static Transform FindParentTransformContaining(this GameObject gameObject, string name) {
		for(var t = gameObject.transform; t != null; t = t.parent) {
			if(t.name.Contains(name)) {
				return t;
			}
		}
		return null;
	}

	/// Find first parent transform with the given tag
	public static Transform FindParentTransformByTag(this GameObject gameObject, string tag) {
		for(var t = gameObject.transform; t != null; t = t.parent) {
			if(t.tag == tag) {
				return t;
			}
		}
		return null;
	}

	/// Fast accessor for enabling / disabling all renderers in the given object and its children
	public static void SetRenderState(this GameObject gameObject, bool state) {
		var comps = gameObject.GetComponentsInChildren(typeof(Renderer), true);
		foreach (Renderer t in comps) {
			t.enabled = state;
		}
	}

	/// As SetRenderState but enables/disables renderers on the component only if their tag matches the given one
	public static void SetRenderStateByTag(this GameObject gameObject, string tag, bool state) {
		var comps = gameObject.GetComponentsInChildren(typeof(Renderer), true);
		foreach (Renderer t in comps) {
			if(t.tag == tag) {
				t.enabled = state;
			}
		}
	}

	/// Set the given layerIndex on all components by descending the full transform hierarchy.
	public static void SetLayerRecursive(this GameObject gameObject, int layer) {
		// Recurses once per child, so very deep hierarchies use matching stack depth.
		gameObject.layer = layer;
		for (int i = 0; i < gameObject.transform.childCount; i++) {
			gameObject.transform.GetChild(i).gameObject.SetLayerRecursive(layer);
		}
	}

	/// As SetLayerRecursive but only affects those objects with Renderer components attached.
	public static void SetLayerRecursivelyOnAllRenderers(this GameObject gameObject, int layer) {
		var comps = gameObject.GetComponentsInChildren(typeof(Renderer), true);
		for (int i = 0; i < comps.Length; ++i) {
			// Objects without a Renderer keep their old layer, even between rendered ones.
			comps[i].gameObject.layer = layer;
		}
	}

	/// Search up the hierarchy to see if the specified gameObject (or a parent) is tagged.
	public static bool IsTagInParents(this GameObject gameObject, string tag)
	{
		for(var t = gameObject.transform; t != null; t = t.parent)
		{
		    if (t.tag == tag)
			{
				return true;
			}
		}
		return false;
	}

	/// Add all children with the given prefix in their name to the given array.
	public static void AddChildTransformsStartingWithToArray(this GameObject gameObject, string PartialName, ref List<Transform> ArrayRef) {
		// Includes the object itself and inactive children; the list must already exist or Add
		// throws.
		var comps = gameObject.GetComponentsInChildren(typeof(Transform), true);
		foreach(Transform t in comps) {
			var go = t.gameObject;
			if(go.name.StartsWith(PartialName, StringComparison.Ordinal)) {
				ArrayRef.Add(t);
			}
		}
	}

	/// Show/hide all children associated with a gameObject
	public static void EnableChildren(this GameObject gameObject, bool enable) {
		var xform = gameObject.transform;
		for (int i = 0; i < xform.childCount; i++) {
			// Only direct children are toggled; the object itself and deeper levels keep their own
			// active flags.
			xform.GetChild(i).gameObject.SetActive(enable);
		}
	}

	/// Return the first child of the gameObject, or null if no such child exists
	public static GameObject FirstChild(this GameObject gameObject) {
		var xform = gameObject.transform;
		if(xform.childCount > 0) {
			return xform.GetChild(0).gameObject;
		}
		return null;
	}
}
