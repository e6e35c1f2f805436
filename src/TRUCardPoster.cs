/*
 * Handles AR interaction for a poster target that holds a card rig child and two character models.
 * The constructor throws if any of the three is missing. It builds a shuffled, unfiltered carousel
 * with in-game info popups. Taps open card info, and each swipe that actually rotates the carousel
 * may make one character play a random interaction trigger.
 */
using System;
using UnityEngine;

public class TRUCardPoster : ARInteractionHandler
{
    private readonly CardCarousel cardCarousel;
    private readonly GameObject leftCharacter;
    private readonly GameObject rightCharacter;
    private int animsAndVOsPlayed;
    private long lastAnimAndVOPlayed;
    /// <summary>
    /// At least 5 s between character reactions.
    /// </summary>
    private const long ANIM_VO_SPACING_MS = 5000;

    public TRUCardPoster(GameObject root, AROverlay arOverlay)
    {
        GameObject cardRig = root.FindChildGameObjectByName("ARTrackedModel-Interactive card rig");
        if (cardRig == null)
        {
            throw new InvalidProgramException("Missing ARTrackedModel-Interactive card rig in AR config for TRU Poster");
        }
        leftCharacter = root.FindChildGameObjectByName("ARTrackedModel-Jax model");
        rightCharacter = root.FindChildGameObjectByName("ARTrackedModel-Kora model");
        if (leftCharacter == null || rightCharacter == null)
        {
            throw new InvalidProgramException("Missing ARTrackedModel-Jax model or ARTrackedModel-Kora model in AR config for TRU Poster");
        }
        cardCarousel = new CardCarousel(cardRig, CardCarousel.CarouselOrder.RANDOM_ORDER, null, CardCarousel.CardInfoPopupType.INGAME_INFO, arOverlay);
    }

    public void Update()
    {
        cardCarousel.Update();
    }

    public void OnTap(GameObject tapped)
    {
        cardCarousel.ShowInfoDialog(tapped);
    }

    public void OnSwipeUp(GameObject swiped, float swipeMagnitude)
    {
        // do nothing
    }

    public void OnSwipeRight(GameObject swiped, float swipeMagnitude)
    {
        // Only swipes that really rotate return true, so swipes that are ignored cause no
        // reaction.
        if (cardCarousel.RotateRight(swiped))
        {
            playRandomCharacterAnimationAndOrVO();
        }
    }

    public void OnSwipeDown(GameObject swiped, float swipeMagnitude)
    {
        // do nothing
    }

    public void OnSwipeLeft(GameObject swiped, float swipeMagnitude)
    {
        if (cardCarousel.RotateLeft(swiped))
        {
            playRandomCharacterAnimationAndOrVO();
        }
    }

    private void playRandomCharacterAnimationAndOrVO()
    {
        // Range(0, 4) returns 0 to 3, so after two reactions each rotation has a one-in-four
        // chance.
        if (animsAndVOsPlayed < 2 || UnityEngine.Random.Range(0, 4) == 0) // always for the first 2 animations, 25% chance after that
        {
            // Example: after a reaction at 10000, a rotation at 14000 is skipped and not counted,
            // and one at 15001 can play.
            if (lastAnimAndVOPlayed < DateTimeExt.UnixTimeMS() - ANIM_VO_SPACING_MS) // prevent the dialogue from overlapping
            {
                GameObject character = leftCharacter;
                // Range(0, 2) returns 0 or 1, so each character is equally likely.
                if (UnityEngine.Random.Range(0, 2) == 0)
                {
                    character = rightCharacter;
                }
                Animator animator = character.GetComponent<Animator>();
                // Returns 1 to 3, which selects one of the triggers Interact01 to Interact03.
                int action = UnityEngine.Random.Range(1, 4);
                animator.SetTrigger("Interact0" + action);
                animsAndVOsPlayed++;
                lastAnimAndVOPlayed = DateTimeExt.UnixTimeMS();
            }
        }
    }
}
