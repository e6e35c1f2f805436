/*
 * Links scene items that carry a hashed key to their networked State flags. Extension methods read
 * and write an item's flags through the static ImportantItemStateClient. ImportantItem.Initialise
 * registers every item in the loaded scenes and activates those already flagged Active. The
 * animator behaviour replays the user-state bits onto an item's animator the first time it enters
 * a state.
 */
using System;
using Framework;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Each call goes through the item's hashed Key. When no client instance exists, GetState yields no
/// flags and the setters do nothing.
/// </summary>
public static class IImportantItemExt {
    public static ImportantItem.State GetState(this IImportantItem item) {
        return ImportantItemStateClient.GetItemState(item.Key);
    }

    public static void SetState(this IImportantItem item, ImportantItem.State state) {
        ImportantItemStateClient.SetItemState(item.Key, state);
    }

    public static void ClearState(this IImportantItem item, ImportantItem.State state) {
        ImportantItemStateClient.ClearItemState(item.Key, state);
    }
}

public class ImportantAnimationStateResolver : StateMachineBehaviour {
    private static readonly int resetParameterID = Animator.StringToHash("Reset");
    public IImportantItem owner;
    private bool entered;
    private bool exited;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        if (owner != null) {
            // The replay runs only on the first entry after an owner is set; later entries just
            // leave entered true.
            if (!entered) {
                int state = (int)owner.GetState();
                if ((state & ImportantItem.userStateMask) != 0) {
                    AnimatorControllerParameter[] parameters = animator.parameters;
                    // 0x10000 is bit 16, the first user-state bit, so loop step i tests userState
                    // i against animator parameter i. For example, with bits 16 and 18 set,
                    // parameters 0 and 2 are set true. The first numUserStates animator parameters
                    // must be booleans in that order.
                    int mask = 0x10000;
                    for (int index = 0; index < ImportantItem.numUserStates; ++index) {
                        if ((state & mask) != 0) {
                            if (parameters[index].type != AnimatorControllerParameterType.Bool) {
                                Debug.LogError("Expecting a boolean parameter!");
                            } else {
                                animator.SetBool(parameters[index].nameHash, true);
                            }
                        }
                        mask <<= 1;
                    }
                    // While the states replay, Reset is raised and the object's rendering is
                    // hidden, until OnStateExit undoes both.
                    animator.SetBool(resetParameterID, true);
                    animator.gameObject.SetRenderState(false);
                }
            }
            entered = true;
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        // Runs at most once per behaviour, and undoes the entry work only when user bits are set,
        // the same test OnStateEnter uses.
        if (!exited && owner != null) {
            int state = (int)owner.GetState();
            if ((state & ImportantItem.userStateMask) != 0) {
                animator.SetBool(resetParameterID, false);
                animator.gameObject.SetRenderState(true);
            }
        }
        exited = true;
    }
}

public class ImportantItem {
    [Flags]
    public enum State : uint {
        Active = 1 << 0,
        Completed = 1 << 1,
        Interacted = 1 << 2,
        Interacting = 1 << 3,
        Visited = 1 << 4,
        Visiting = 1 << 5,

        userState0 = 1 << userStateStartBit,
        userState1 = 1 << (userStateStartBit + 1),
        userState2 = 1 << (userStateStartBit + 2),
        userState3 = 1 << (userStateStartBit + 3),
    }

    public const int numUserStates = 4;
    public const int userStateStartBit = 16;
    /// <summary>
    /// Four bits shifted up by 16 give 0xF0000, which covers userState0 through userState3.
    /// </summary>
    public const int userStateMask = ((1 << numUserStates) - 1) << userStateStartBit;

    public static void Initialise() {
        var itemsState = ImportantItemStateClient.Instance;
        for (int index = 0; index < SceneManager.sceneCount; ++index) {
            var scene = SceneManager.GetSceneAt(index);
            if (scene.isLoaded) {
                var rootObjects = scene.GetRootGameObjects();
                for (int rootObjectIndex = 0; rootObjectIndex < rootObjects.Length; ++rootObjectIndex) {
                    var rootObject = rootObjects[rootObjectIndex];
                    // Inactive children are included, because ImportantItemHandler switches its
                    // object off in Awake until it is enabled post load.
                    var items = rootObject.GetComponentsInChildren<IImportantItem>(true);
                    foreach (var item in items) {
                        itemsState.Register(item);

                        State state;
                        // Items with no synced entry yet are only registered; their activation
                        // then arrives through the client's state-change callbacks.
                        if (itemsState.states.TryGetValue(item.Key, out state)) {
                            if ((state & State.Active) == State.Active) {
                                item.OnActivate();
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clears only the client's item registries; the synced state flags are untouched here.
    /// </summary>
    public static void Reset() {
        var itemsState = ImportantItemStateClient.Instance;
        if (itemsState != null) {
            itemsState.Reset();
        }
    }

    public static IImportantItem Find(string name) {
        var itemsState = ImportantItemStateClient.Instance;
        if (itemsState != null) {
            return itemsState.Find(name);
        }
        return null;
    }
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class ImportantItemAttribute : PropertyAttribute {
}
