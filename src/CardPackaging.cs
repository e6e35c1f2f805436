/*
 * Connects AR interaction events for a packaging target to a carousel on its card rig child,
 * shuffled, filtered by the given orders and showing in-game info. Taps open info, left and right
 * swipes rotate, and up and down swipes do nothing. Update must be forwarded each frame so
 * auto-rotation runs.
 */
using System.Collections.Generic;
using UnityEngine;

public class CardPackaging : ARInteractionHandler
{
    private readonly CardCarousel cardCarousel;

    public CardPackaging(GameObject root, AROverlay arOverlay, List<Order> orders)
    {
        GameObject cardRig = root.FindChildGameObjectByName("ARTrackedModel-Interactive card rig");
        if (cardRig == null)
        {
            throw new System.InvalidProgramException("Missing ARTrackedModel-Interactive card rig in AR config for card packaging");
        }
        // A null orders shows every named card. The carousel constructor throws if the starting
        // cards are filtered out.
        cardCarousel = new CardCarousel(cardRig, CardCarousel.CarouselOrder.RANDOM_ORDER, orders, CardCarousel.CardInfoPopupType.INGAME_INFO, arOverlay);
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
        cardCarousel.RotateRight(swiped);
    }

    public void OnSwipeDown(GameObject swiped, float swipeMagnitude)
    {
        // do nothing
    }

    public void OnSwipeLeft(GameObject swiped, float swipeMagnitude)
    {
        cardCarousel.RotateLeft(swiped);
    }
}
