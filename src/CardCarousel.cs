/*
 * Runs a four-slot 3D card carousel over a longer list of card ids. The constructor finds the four
 * slot models under the root and reads each slot's starting card. It builds allCardIds from the
 * physical card database, optionally filtered by orders and shuffled, and pins the cards of slots
 * 0, 1 and 3 at indices 0, 1 and last. A rotation plays a swipe animation on the root, moves
 * activeCard and activeCardPointer one step, and refills the front card's hidden slot with the
 * card two steps ahead or behind, queued for rendering. Update auto-rotates left after five idle
 * seconds; tapping the front card opens the info popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static AROverlay;
using Framework;
using UnityEngine;

public class CardCarousel
{
    public class CarouselActiveState : MonoBehaviour
    {
        private bool carouselActive;
        public long CarouselActivatedAt;

        /// <summary>
        /// Every assignment, even of the same value, restamps CarouselActivatedAt, which restarts
        /// Update's five-second delay.
        /// </summary>
        public bool CarouselActive
        {
            get
            {
                return carouselActive;
            }

            set
            {
                carouselActive = value;
                CarouselActivatedAt = DateTimeExt.UnixTimeMS();
            }
        }
    }

    public enum CarouselOrder
    {
        CONFIG_ORDER,
        RANDOM_ORDER
    }

    public enum CardInfoPopupType
    {
        PHYSICAL_INFO,
        INGAME_INFO
    }

    /// <summary>
    /// One entry per slot. The two result fields are the slot that becomes front after a left or
    /// right swipe, and hiddenId is the out-of-view slot refilled next. Example: from slot 0, left
    /// goes to 1, right goes to 3, and slot 2 is refilled.
    /// </summary>
    private readonly CarouselCard[] CAROUSEL_CARDS = new CarouselCard[]
    {
        new CarouselCard(1, 3, "SwipeLeft01", "SwipeRight01", 2),
        new CarouselCard(2, 0, "SwipeLeft02", "SwipeRight02", 3),
        new CarouselCard(3, 1, "SwipeLeft03", "SwipeRight03", 0),
        new CarouselCard(0, 2, "SwipeLeft04", "SwipeRight04", 1)
    };

    private readonly GameObject carouselRoot;
    private readonly CardInfoPopupType popupType;
    private readonly AROverlay arOverlay;
    private readonly GameObject[] cardModels = new GameObject[4];
    private readonly CarouselActiveState activeState;
    /// <summary>
    /// Time of the last tap or rotation, auto-rotations included.
    /// </summary>
    private long lastInteractionTime;
    private CarouselCard activeCard;
    private readonly int[] allCardIds;
    /// <summary>
    /// Index in allCardIds of the front card. It starts at 0 because slot 0's card is pinned there.
    /// </summary>
    private int activeCardPointer;

    public CardCarousel(GameObject carouselRoot, CarouselOrder displayOrder, List<Order> displayOnly, CardInfoPopupType popupType, AROverlay arOverlay)
    {
        this.carouselRoot = carouselRoot;
        this.popupType = popupType;
        this.arOverlay = arOverlay;
        this.activeState = carouselRoot.AddComponent<CarouselActiveState>();
        lastInteractionTime = DateTimeExt.UnixTimeMS();
        activeCard = CAROUSEL_CARDS[0];
        for (int i = 0; i < 4; i++)
        {
            // Slot objects are named from card01 to card04, while the array is zero-based.
            cardModels[i] = carouselRoot.FindChildGameObjectByName("ARTrackedModel-Interactive card0" + (i + 1));
            if (cardModels[i] == null)
            {
                throw new InvalidProgramException("Missing ARTrackedModel-Interactive card0 " + (i + 1) + " in AR config for card carousel");
            }
            CAROUSEL_CARDS[i].currentCardId = cardModels[i].GetComponent<ARInteractableModel>().configModel.cardId;
        }

        // determine all the cards to be displayed on the carousel
        List<int> displayCardIds = new List<int>();
        foreach (CardDefinition card in GameCore.CardDatabase.physicalCards.Values)
        {
            // A frontFacingName of 0 means the card has no name yet, so it is left out.
            if (card.frontFacingName == 0)
            {
                continue;// skip not-yet-designed cards
            }
            int cardId = GameCore.CardDatabase.ID(card);
            // A null displayOnly shows every named card. Otherwise a card is kept if either of its
            // orders, or the order of its element, is listed.
            if (displayOnly == null)
            {
                displayCardIds.Add(cardId);
            }
            else
            {
                if (displayOnly.Contains(card.order1) || displayOnly.Contains(card.order2))
                {
                    displayCardIds.Add(cardId);
                }
                else
                {
                    Order cardElement = CombatData.GetOrderFromElement(card.element);
                    if (displayOnly.Contains(cardElement))
                    {
                        displayCardIds.Add(cardId);
                    }
                }
            }
        }
        if (displayOrder == CarouselOrder.RANDOM_ORDER)
        {
            // Shuffles by sorting on a random key per card.
            displayCardIds = System.Linq.Enumerable.ToList(System.Linq.Enumerable.OrderBy(displayCardIds, card => UnityEngine.Random.value));
        }
        // Example: with 10 cards, slots 0, 1 and 3 go to indices 0, 1 and 9, and the other seven
        // fill indices 2 to 8.
        allCardIds = new int[displayCardIds.Count];
        int remainingCardIndex = 2; // default order is 0-1-2-n-3
        foreach (int card in displayCardIds)
        {
            if (card == CAROUSEL_CARDS[0].currentCardId)
            {
                allCardIds[0] = card;
            }
            else if (card == CAROUSEL_CARDS[1].currentCardId)
            {
                allCardIds[1] = card;
            }
            else if (card == CAROUSEL_CARDS[3].currentCardId)
            {
                allCardIds[allCardIds.Length - 1] = card;
            }
            else if (remainingCardIndex < allCardIds.Length - 1) // allow remainder to be trimmed off the end
            {
                allCardIds[remainingCardIndex++] = card;
            }
        }
        // An entry of 0 counts as empty, so this throws when a starting slot's card was filtered
        // out.
        if (allCardIds[0] == 0 || allCardIds[1] == 0 || allCardIds[allCardIds.Length - 1] == 0)
        {
            throw new InvalidProgramException("Initial cards in carousel not present in filtered list");
        }
    }

    public void Update()
    {
        // Example: if the last interaction was at 20000, auto-rotation fires only after 25000.
        // Resetting lastInteractionTime keeps it to one step every five seconds while the popup
        // stays hidden.
        if (activeState.CarouselActive && activeState.CarouselActivatedAt < DateTimeExt.UnixTimeMS() - 5000
            && lastInteractionTime < DateTimeExt.UnixTimeMS() - 5000
            && !arOverlay.cardCarouselInfoPopup.gameObject.activeSelf)
        {
            lastInteractionTime = DateTimeExt.UnixTimeMS();
            // A null swiped passes RotateLeft's front-card check.
            RotateLeft(null);
        }
    }

    public void ShowInfoDialog(GameObject tapped)
    {
        // Any tap resets the idle timer, even if no popup opens.
        lastInteractionTime = DateTimeExt.UnixTimeMS();
        ARInteractableModel model = tapped.GetComponent<ARInteractableModel>();
        // tapping a card...
        // ...that is the target card...
        CarouselCard tappedType = cardNameToEnum(model.configModel.name);
        // Only a tap on the front slot opens the popup. Names that match no slot make
        // cardNameToEnum throw.
        if (activeState.CarouselActive && tappedType == activeCard)
        {
            // ...while the carousel is active (this should be always for the current use case)
            if (popupType == CardInfoPopupType.PHYSICAL_INFO)
            {
                // this is the jailbreak use case - show information about the physical card
                arOverlay.cardCarouselInfoPopup.ShowPhysicalCardInfo(tappedType.currentCardId);
            }
            else if (popupType == CardInfoPopupType.INGAME_INFO)
            {
                // this is the card packaging/stepping up use case - show information about the card effect in-game
                arOverlay.cardCarouselInfoPopup.ShowIngameCardInfo(tappedType.currentCardId);
            }
            else
            {
                throw new InvalidProgramException("Unknown CardInfoPopupType");
            }
            // The popup is filled before it is shown. While it is visible, Update does not
            // auto-rotate.
            arOverlay.cardCarouselInfoPopup.gameObject.SetActive(true);
        }
    }

    public bool RotateRight(GameObject swiped)
    {
        lastInteractionTime = DateTimeExt.UnixTimeMS();
        CarouselCard from = null;
        if (swiped != null)
        {
            ARInteractableModel model = swiped.GetComponent<ARInteractableModel>();
            from = cardNameToEnum(model.configModel.name);
        }
        // Swipes on a slot other than the front one, or while inactive, change nothing and return
        // false.
        if (activeState.CarouselActive && (swiped == null || from == activeCard))
        {
            // Example: with 10 cards and pointer 0, slot 2 gets index 8, slot 3 becomes front at
            // index 9, and the pointer becomes 9.
            CAROUSEL_CARDS[activeCard.hiddenId].currentCardId = allCardIds[getWrappedCardPointer(activeCardPointer - 2)];
            arOverlay.QueueCardRender(cardModels[activeCard.hiddenId], CAROUSEL_CARDS[activeCard.hiddenId].currentCardId);
            Animator animator = carouselRoot.GetComponent<Animator>();
            animator.Play(activeCard.swipeRightAnim);
            activeCard = CAROUSEL_CARDS[activeCard.swipeRightResult];
            activeCardPointer = getWrappedCardPointer(activeCardPointer - 1);
            return true;
        }
        return false;
    }

    public bool RotateLeft(GameObject swiped)
    {
        lastInteractionTime = DateTimeExt.UnixTimeMS();
        CarouselCard from = null;
        if (swiped != null)
        {
            ARInteractableModel model = swiped.GetComponent<ARInteractableModel>();
            from = cardNameToEnum(model.configModel.name);
        }
        if (activeState.CarouselActive && (swiped == null || from == activeCard))
        {
            // Example: with pointer 0, slot 2 gets index 2, slot 1 becomes front at index 1, and
            // the pointer becomes 1.
            CAROUSEL_CARDS[activeCard.hiddenId].currentCardId = allCardIds[getWrappedCardPointer(activeCardPointer + 2)];
            arOverlay.QueueCardRender(cardModels[activeCard.hiddenId], CAROUSEL_CARDS[activeCard.hiddenId].currentCardId);
            Animator animator = carouselRoot.GetComponent<Animator>();
            animator.Play(activeCard.swipeLeftAnim);
            activeCard = CAROUSEL_CARDS[activeCard.swipeLeftResult];
            activeCardPointer = getWrappedCardPointer(activeCardPointer + 1);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Adds or subtracts the length once. Example with 10 entries: -2 becomes 8 and 11 becomes 1.
    /// </summary>
    private int getWrappedCardPointer(int cardPointer)
    {
        if (cardPointer < 0)
        {
            return cardPointer + allCardIds.Length;
        }
        if (cardPointer >= allCardIds.Length)
        {
            return cardPointer - allCardIds.Length;
        }
        return cardPointer;
    }

    private CarouselCard cardNameToEnum(string name)
    {
        if (name == "Interactive card01")
        {
            return CAROUSEL_CARDS[0];
        }
        if (name == "Interactive card02")
        {
            return CAROUSEL_CARDS[1];
        }
        if (name == "Interactive card03")
        {
            return CAROUSEL_CARDS[2];
        }
        if (name == "Interactive card04")
        {
            return CAROUSEL_CARDS[3];
        }
        throw new InvalidProgramException("Unknown interactive element: " + name);
    }

    /// <summary>
    /// Only currentCardId changes after construction.
    /// </summary>
    private class CarouselCard
    {
        public readonly int swipeLeftResult;
        public readonly int swipeRightResult;
        public readonly string swipeLeftAnim;
        public readonly string swipeRightAnim;
        public readonly int hiddenId;
        public int currentCardId;

        public CarouselCard(int swipeLeftResult, int swipeRightResult, string swipeLeftAnim, string swipeRightAnim, int hiddenId)
        {
            this.swipeLeftResult = swipeLeftResult;
            this.swipeRightResult = swipeRightResult;
            this.swipeLeftAnim = swipeLeftAnim;
            this.swipeRightAnim = swipeRightAnim;
            this.hiddenId = hiddenId;
        }
    }
}
