/*
 * Base scene component for an important item. It is keyed by its object's name, stays inactive
 * after load until activated, and on activation enables itself and builds its interaction UI from
 * a sibling InteractableConfiguration. When enabled, it hands itself to the animator's
 * ImportantAnimationStateResolver so saved user states can be replayed. Subclasses override
 * OnActivate and OnDeactivate to change what activation creates.
 */
using Framework;
using UnityEngine;

public class ImportantItemHandler : MonoBehaviour, IImportantItem {
    public string key {
        get {
            return gameObject.name;
        }
    }

    [Tooltip("This determines the initial activation state of this item.")]
    public bool startActive = true;
    public bool StartActive {
        get {
            return startActive;
        }
    }

    public Vector3 Position {
        get {
            return transform.position;
        }
    }

    public Quaternion Rotation {
        get {
            return transform.rotation;
        }
    }

    public GameObject GameObject {
        get {
            return gameObject;
        }
    }

    private int hash;
    /// <summary>
    /// The name hash is computed on first use and cached, with zero meaning not yet computed. It
    /// matches ImportantItemState.StringToHash, so lookups by name and by item find the same entry.
    /// </summary>
    public int Key {
        get {
            if (hash == 0) {
                hash = ImportantItemState.StringToHash(key);
            }
            return hash;
        }
    }

    public InteractableConfiguration InteractConfig { get; private set; }

    protected bool enabledPostLoad;
    private bool componentsCached;

    private Animator animator;
    private ImportantAnimationStateResolver behaviour;
    private GameObject interactUI;

    private void CacheComponents() {
        if (componentsCached == false) {
            animator = gameObject.GetComponentInChildren<Animator>();
            InteractConfig = GetComponent<InteractableConfiguration>();

            componentsCached = true;
        }
    }

    private void Awake() {
        CacheComponents();
        // Objects not yet activated switch themselves off as soon as they wake.
        if (!enabledPostLoad) {
            gameObject.SetActive(false);
        }
    }

    void OnEnable() {
        if (animator != null) {
            behaviour = animator.GetBehaviour<ImportantAnimationStateResolver>();
            if (behaviour != null) {
                behaviour.owner = this;
            }
            // Advances the animator by one frame right after the owner is set, so its state
            // behaviours run against this item.
            animator.Update(Time.deltaTime);
        }
    }

    protected void Enable() {
        // The flag is set before SetActive, so the Awake that activation triggers does not switch
        // the object off again.
        enabledPostLoad = true;
        gameObject.SetActive(true);
        CacheComponents();
    }

    public virtual void OnActivate() {
        Enable();
        CreateInteractionUI(gameObject);
    }

    public virtual void OnDeactivate() {
        DestroyInteractIconUI();
        gameObject.SetActive(false);
    }

    public void OnInteract() {
        EnableInteractIconUI();
    }

    public void SetAnimatorProperty(string name, bool value) {
        if (animator != null) {
            animator.SetBool(name, value);
        }
    }

    protected void CreateInteractionUI(GameObject rootObject) {
        // At most one UI exists at a time, and repeated activation reuses it.
        if (InteractConfig != null && interactUI == null) {
            interactUI = InteractConfig.CreateUI(rootObject, this);
        }
    }

    protected void DestroyInteractIconUI() {
        if (interactUI != null) {
            Destroy(interactUI);
            interactUI = null;
        }
    }

    protected void EnableInteractIconUI() {
        if (interactUI != null) {
            // The first child of the UI root is the part shown on interaction.
            var firstChild = interactUI.FirstChild();
            if (firstChild != null) {
                firstChild.SetActive(true);
            }
        }
    }
}
