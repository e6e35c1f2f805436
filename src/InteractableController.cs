/*
 * Runs on the spawned interact UI. Each frame it shows or hides element icons whose conditions
 * change under the current control-flow context. It then re-spreads the visible icons on the same
 * arc InteractableConfiguration uses. In LateUpdate it turns itself to face the way the main
 * camera faces.
 */
using Framework;
using UnityEngine;
using UnityEngine.Networking;

public class InteractableController : MonoBehaviour {

    private const float radius = 4.25f;
    private const float halfRadius = 2.125f;
    private const float angularSpacing = 27.5f;
    private InteractableConfiguration config;

    /// <summary>
    /// Only the configuration is kept. It must be bound before the first Update, which reads it
    /// without a null check.
    /// </summary>
    public void Bind(InteractableConfiguration config, IImportantItem owner) {
        this.config = config;
    }

    void Update() {
        // Nothing updates until a task manager exists to supply the condition context.
        if (ControlFlowTaskManagerClient.Instance == null) {
            return;
        }

        var elements = config.elements;
        if (elements == null) {
            return;
        }

        var sortLabels = false;
        for (int index = 0; index < elements.Count; ++index) {
            var element = elements[index];
            // Elements without conditions keep whatever visibility they already have.
            if (element.config.conditions.IsNullOrEmpty() == false) {
                var visible = element.config.conditions.Test(ControlFlowTaskManagerClient.Instance.Context);
                if (element.gameObject.activeSelf != visible) {
                    element.gameObject.SetActive(visible);
                    sortLabels = true;
                }
            }
        }

        // The layout is redone only on a frame where some visibility changed. For example, if one
        // of three icons hides, the two left move to −13.75° and 13.75°.
        if (sortLabels) {
            var activeElementCount = 0;
            for (int index = 0; index < elements.Count; index++) {
                if (elements[index].gameObject.activeSelf) {
                    activeElementCount++;
                }
            }
            if (activeElementCount > 0) {
                var angle = (activeElementCount - 1) * -(angularSpacing * 0.5f * Mathf.Deg2Rad);
                for (int index = 0; index < elements.Count; index++) {
                    if (elements[index].gameObject.activeSelf) {
                        elements[index].gameObject.transform.localPosition = new Vector3(radius * Mathf.Sin(angle),
                                                                                         radius * Mathf.Cos(angle) - halfRadius,
                                                                                         0.0f);
                        angle += angularSpacing * Mathf.Deg2Rad;
                    }
                }
            }
        }
    }

    void LateUpdate() {
        var mainCamera = Camera.main;
        if (mainCamera != null) {
            // -Vector3.back is forward, so the object's forward and up match the camera's. The
            // icons stay parallel to the screen instead of pointing at the camera position.
            transform.LookAt(transform.position + (mainCamera.transform.rotation * -Vector3.back),
                                                    mainCamera.transform.rotation * Vector3.up);
        }
    }
}
