/*
 * Scene element the player can press. It registers itself with InteractableItem while enabled, and
 * Distance measures how near a pick ray passes to the element's position. Pressing sets the Press
 * animator flag. Releasing clears it, sets Alert and walks the player to the bound owner at the
 * configured proximity, optionally turning to face it. On arrival Alert is cleared and, if the
 * player is alive, a control-flow task for the owner and interactID is created. Bind must be
 * called before a release with a config set, because owner is dereferenced then.
 */
using Framework;
using UnityEngine;

// Represents an element of the environment that the player can interact with, such as doors and levers.
public class InteractableElementHandler : MonoBehaviour, IInteractable
{
	private static readonly int alertAnimID = Animator.StringToHash("Alert");
    private static readonly int pressAnimID = Animator.StringToHash("Press");
    const float rotateToTargetRate = 10;
	public InteractableElementConfiguration config;
	int interactID;
    IImportantItem owner = null;

    private Animator animator = null;

    private void Start()
    {
        // May stay null if no child has an Animator; every use checks for that.
        animator = GetComponentInChildren<Animator>();
    }

    private void OnEnable()
    {
        InteractableItem.RegisterInteractable(this);
    }

    private void OnDisable()
    {
        InteractableItem.UnRegisterInteractable(this);
    }

    public void Bind(IImportantItem owner, int interactID)
    {
        this.owner = owner;
        this.interactID = interactID;
    }

    public float Distance(Vector3 rayStart, Vector3 rayEnd)
	{
		Ray ray = new Ray(rayStart, rayEnd - rayStart);

		float? result = ray.Distance(transform.position, 1.0f);

		// A null result maps to float.MaxValue, which CheckInteractables never picks because it
		// needs a strictly smaller distance.
		return result != null ? result.Value : float.MaxValue;
	}

	public void OnInteract()
	{
        if(animator != null)
        {
            animator.SetBool(pressAnimID, true);
        }
	}

	public void OnEndInteract()
	{
        if (animator != null)
        {
            animator.SetBool(pressAnimID, false);
        }

        if (config != null)
        {
            if (animator != null)
            {
                animator.SetBool(alertAnimID, true);
            }

            // faceItem turns toward the target at rate 10; otherwise the rate is 0.
            float rate = config.faceItem ? rotateToTargetRate : 0f;
            PlayerBase.Player.AutoNavigator().InitialiseNavToTarget(owner.GameObject, config.proximity, OnNavigationComplete, null, rate);
        }
    }

    public void OnCancelInteract()
    {
        if (animator != null)
        {
            animator.SetBool(pressAnimID, false);
        }
    }

    private void OnNavigationComplete()
    {
        if (animator != null)
        {
            animator.SetBool(alertAnimID, false);
        }

        if (!PlayerBase.Player.IsDead())
        {
            // arrived ready to interact with the item
            ControlFlowTaskManagerClient.Instance.CreateTask(owner, interactID);
        }
    }
}
