/*
 * Drives one tracked card model. While the card is not yet activated, Update periodically switches
 * idle child models into an extra idle animation, and left and right swipes spin the swiped model
 * with a speed that decays each frame. A successful upward swipe asks cameraUI to run its action,
 * then marks the card activated and plays Despawn, which stops idle extras and new spin input.
 * Update must run every frame for both the timer and the spin decay.
 */
using System;
using static AROverlay;
using Framework;
using UnityEngine;

public class ActivatableCard : ARInteractionHandler
{
    /// <summary>
    /// The gap in milliseconds (6 s) after the last IdleExtra ends before another can start.
    /// </summary>
    private const int IDLE_EXTRA_ANIM_INTERVAL = 6000;
    private readonly GameObject root;
    private readonly CameraUI cameraUI;
    /// <summary>
    /// Unix ms time when the last IdleExtra is expected to end; the constructor seeds it with the
    /// current time, so the first extra waits a full interval.
    /// </summary>
    private long lastIdleExtraFinished;
    private bool cardActivated;
    private GameObject rotatingModel;
    /// <summary>
    /// Degrees applied per Update; left swipes make it positive and right swipes make it negative.
    /// </summary>
    private float zRotationSpeed;

    public ActivatableCard(GameObject root, CameraUI cameraUI)
    {
        this.root = root;
        this.cameraUI = cameraUI;
        this.lastIdleExtraFinished = DateTimeExt.UnixTimeMS();
    }

    public void Update()
    {
        // Example: with lastIdleExtraFinished at 10000, the branch runs once the clock passes
        // 16000.
        if (!cardActivated && lastIdleExtraFinished < DateTimeExt.UnixTimeMS() - IDLE_EXTRA_ANIM_INTERVAL)
        {
            Animator[] animators = root.transform.GetComponentsInChildren<Animator>();
            foreach (Animator animator in animators)
            {
                ARAnimatableModel animatable = animator.GetComponent<ARAnimatableModel>();
                if (animatable != null && animatable.hasIdleExtra)
                {
                    // Only animators in the Idle state on layer 0 are switched, so a model already
                    // playing something else is left alone.
                    if (animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
                    {
                        animator.Play("IdleExtra");
                        // The clip length in seconds times 1000 is added, so the interval counts
                        // from the end of the extra animation.
                        lastIdleExtraFinished = DateTimeExt.UnixTimeMS() + (long)(animator.GetCurrentAnimatorStateInfo(0).length * 1000);
                    }
                }
            }
        }
        if (rotatingModel != null && zRotationSpeed != 0)
        {
            ARInteractableModel model = rotatingModel.GetComponent<ARInteractableModel>();
            // The spin axis is forward turned by the model's configured rotationOffset, applied in
            // local space.
            rotatingModel.transform.localRotation *= Quaternion.AngleAxis(zRotationSpeed, Quaternion.Euler(model.configModel.rotationOffset) * Vector3.forward);
            // Example: a speed of 10 drops to 9.09 and then 8.26, and after about 37 frames it
            // falls under 0.3 and snaps to zero.
            zRotationSpeed /= 1.1f;
            if (Math.Abs(zRotationSpeed) < 0.3f)
            {
                zRotationSpeed = 0;
            }
        }
    }

    public void OnTap(GameObject tapped)
    {
    }

    public void OnSwipeUp(GameObject swiped, float swipeMagnitude)
    {
        if (cardActivated) // only make a call once, despite it being called a couple of times because of the sendMessage caching
        {
            return;
        }
        // If the action fails, cardActivated stays false and a later swipe up can retry.
        bool didActivate = cameraUI.OnActionButtonInner(false);
        if (didActivate)
        {
            cardActivated = true;
            Animator animator = swiped.GetComponent<Animator>();
            animator.Play("Despawn");
        }
    }

    public void OnSwipeRight(GameObject swiped, float swipeMagnitude)
    {
        if (!cardActivated)
        {
            rotatingModel = swiped;
            // Opposite swipes cancel. A magnitude of 0.5 shifts the speed by 50, and any speed
            // still left carries over to the newly swiped model.
            zRotationSpeed -= 100f * swipeMagnitude;
        }
    }

    public void OnSwipeDown(GameObject swiped, float swipeMagnitude)
    {
        // do nothing
    }

    public void OnSwipeLeft(GameObject swiped, float swipeMagnitude)
    {
        if (!cardActivated)
        {
            rotatingModel = swiped;
            zRotationSpeed += 100f * swipeMagnitude;
        }
    }
}
