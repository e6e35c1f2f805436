/*
 * Sets up an interactable item's UI. CreateUI instantiates the InteractController prefab under the
 * item, binds its handler, sizes its trigger collider, and spawns one icon per sibling
 * InteractableElementConfiguration on an arc above the pick point. The element components are
 * cached in config on first use by CreateUI, AutoRun or AllQuests. The spawned handlers are kept
 * in elements for InteractableController to show and hide. AutoRun starts an element's graph
 * without the UI, and AllQuests collects the quest values those elements reference.
 */
using System.Collections.Generic;
using Framework;
using UnityEngine;
using UnityEngine.Assertions;

[AddComponentMenu("Gameplay/Interactable")]
public class InteractableConfiguration : MonoBehaviour {
    public enum TriggerType {
        Sphere,
        Box,
    }

    /// <summary>
    /// These are the arc radius, half of it, and the angle in degrees between neighbouring icons;
    /// InteractableController repeats the same values when it re-spreads icons.
    /// </summary>
    private const float radius = 4.25f;
    private const float halfRadius = 2.125f;
    private const float angularSpacing = 27.5f;

    [Tooltip("The trigger type used to activate the interactable UI.")]
    public TriggerType triggerType;
    [Tooltip("The size of the trigger volume.")]
    public float triggerSize = 8.0f;
    [Tooltip("The height of the pickable area.")]
    public float pickerHeight = 1.0f;
    [Tooltip("The radius of the pickable area.")]
    public float pickerRadius = 1.0f;

    private InteractableElementConfiguration[] config;
    private GameObject uiRoot;
    public List<InteractableElementHandler> elements = new List<InteractableElementHandler>();

    public InteractableElementConfiguration ElementAt(int index) {
        // Out-of-range or uncached indices give null instead of throwing.
        if ((config.IsNullOrEmpty()) || index < 0 || index >= config.Length) {
            return null;
        }
        return config[index];
    }

    public GameObject CreateUI(GameObject rootObject, IImportantItem owner) {
        // Clear out any old handlers
        elements.Clear();
        uiRoot = null;

        // Load the prefab in from resources
        var asset = Resources.Load("InteractController");
        var item = Instantiate(asset, rootObject.transform, false) as GameObject;

        var handler = item.GetComponent<InteractableHandler>();
        if (handler != null) {
            handler.Bind(this, owner);
        }

        switch (triggerType) {
        case TriggerType.Sphere: {
            var collider = item.GetComponent<SphereCollider>();
            collider.radius = triggerSize;
            collider.enabled = true;
            break;
        }
        case TriggerType.Box: {
            var collider = item.GetComponent<BoxCollider>();
            var value = triggerSize;
            // The box is raised by half its size so it rests on the item's origin instead of being
            // centred on it. For example, size 8 gives a centre height of 4 and a span from 0 to
            // 8.
            collider.center = collider.center.WithY(value / 2.0f);
            collider.size = new Vector3(value, value, value);
            collider.enabled = true;
            break;
        }
        }

        // Initialise individual handlers for each child
        if (config == null) {
            config = GetComponents<InteractableElementConfiguration>();
        }
        if (config != null) {
            uiRoot = item.FirstChild();
            if (uiRoot != null) {
                uiRoot.transform.localPosition = Vector3.zero.WithY(pickerHeight);
                uiRoot.transform.localScale = Vector3.one.Div(uiRoot.transform.lossyScale);
                var count = config.Length;
                // The arc is centred on straight up. With 3 elements, the start angle is 2 ×
                // −13.75° = −27.5°, giving −27.5°, 0° and 27.5°. Each icon sits at (4.25·sin a,
                // 4.25·cos a − 2.125), so the middle one lands at (0, 2.125).
                var angle = (count - 1) * -(angularSpacing * 0.5f * Mathf.Deg2Rad);
                for (int index = 0; index < count; ++index) {
                    var child = config[index].Instantiate(uiRoot, owner, index);
                    if (child != null) {
                        child.transform.localPosition = new Vector3(radius * Mathf.Sin(angle),
                                                                    radius * Mathf.Cos(angle) - halfRadius,
                                                                    0.0f);
                        elements.Add(child.GetComponent<InteractableElementHandler>());
                    }
                    // The angle advances even when an element yields no icon, which leaves that
                    // slot empty.
                    angle += angularSpacing * Mathf.Deg2Rad;
                }
            }
        }

        return item;
    }

    public void AutoRun(IImportantItem owner, int graphIndex) {
        if (config == null) {
            config = GetComponents<InteractableElementConfiguration>();
        }

        // graphIndex picks an element slot. A task is created only when that many elements exist,
        // and it is passed the index itself.
        if (config.IsNullOrEmpty() == false && graphIndex < config.Length) {
            ControlFlowTaskManagerClient.Instance.CreateTask(owner, graphIndex);
        }
    }

    public void AllQuests(List<int> list) {
        // The caller's list is cleared first, then filled in element order with the value of every
        // Quest parameter on elements of type 0; duplicates are kept.
        list.Clear();
        if (config == null) {
            config = GetComponents<InteractableElementConfiguration>();
        }

        for (int i = 0; i < config.Length; i++) {
            var element = config[i];
            if (element.type == 0 && element.parameters != null) {
                var parameters = element.parameters.parameters;
                if (parameters.IsNullOrEmpty() == false) {
                    for (int pi = 0; pi < parameters.Length; ++pi) {
                        if (parameters[pi].parameterType == ControlFlowParameter.ParameterType.Quest) {
                            list.Add((int)parameters[pi].value);
                        }
                    }
                }
            }
        }
    }
}
