/*
 * Describes one interaction option on an item: its icon type, the control-flow graph to run, the
 * conditions that make it visible, the required distance and facing, and the graph parameters.
 * Instantiate builds its icon under the UI root and binds the icon's handler to this
 * configuration, the owning item and its slot index.
 */
using UnityEngine;

[AddComponentMenu("Gameplay/Interactable Element")]
public class InteractableElementConfiguration : MonoBehaviour {
    public int type;

    [Tooltip("The control flow graph to invoke.")]
    [ControlFlowGraph]
    public int graph;
    public ControlFlowConditionArray conditions;
    [Range(2.0f, 20.0f)]
    [Tooltip("The distance (in metres) in which the instigator of the interaction needs to be within.")]
    public float proximity = 4.0f;
    [Tooltip("Determines whether we face the interactable item.")]
    public bool faceItem = true;

    public ControlFlowParameters parameters = new ControlFlowParameters();

    public GameObject Instantiate(GameObject root, IImportantItem owner, int interactID) {
        var asset = InteractableIcons.Asset(type);
        // A type with no icon asset produces no icon, and the caller skips that slot.
        if (asset == null) {
            return null;
        }
        var item = Instantiate(asset, root.transform, false) as GameObject;
        if (item != null) {
            var elementHandler = item.GetComponent<InteractableElementHandler>();
            if (elementHandler != null) {
                elementHandler.config = this;
                elementHandler.Bind(owner, interactID);
            }
        }
        return item;
    }
}
