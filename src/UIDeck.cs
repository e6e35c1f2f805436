/*
 * Drives a paged card collection screen. On enable it builds per-order card lists from the card
 * database once, counts owned and total cards for each order toggle, and starts a coroutine that
 * fills up to eight card slots per page over several frames. The order toggles pick the list, the
 * all-cards toggle switches between the combo-only list and the full order list, and the page
 * methods step pagenum. Clicking a slot opens the deck overlay for that card. The coroutine's page
 * math reads the cached lists before its own CreateFilteredCards call, so PopulateOrderToggleStats
 * must run first, as OnEnable does.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;

public class UIDeck : MonoBehaviour 
{

    public ToggleGroup m_OrderToggleGroup;
    public UIDeckOrderEntry[] m_OrderToggles;
    public UI3DCard[] m_Cards;
    public UIDeckOverlay m_DeckOverlay;
    public Toggle m_AllCardsToggle;
    public GameObject m_LoadingSpinner;
    public GameObject m_NoCardsMessage;
    public Text PageCounter;

    /// <summary>
    /// Every card ID from GetCards, built on first use and then kept; null means the per-order
    /// lists below have not been built yet.
    /// </summary>
    int[] m_allcards;

    /// <summary>
    /// Indexed like the order toggles: 0 Astral, 1 Dread, 2 Mountain, 3 Nature, 4 Storm, 5 Tech, 6
    /// none. Each m_ComboCards entry is the combo-type subset of the matching m_OrderCards entry.
    /// </summary>
    int[][] m_ComboCards = new int[7][];
    int[][] m_OrderCards = new int[7][];

    Button[] m_CardButtons;

    int m_SelectedOrderIndex = 0;
    /// <summary>
    /// True shows only combo cards; it takes the all-cards toggle value directly.
    /// </summary>
    bool comboonly = true;

    int pagenum = 0;
    /// <summary>
    /// Page count for the list last passed to CalcMaxPages; zero when that list is empty.
    /// </summary>
    int maxpages;


    public void Start()
    {
        // Set up card buttons
        m_CardButtons = new Button[m_Cards.Length];
        for (int i = 0; i < m_Cards.Length; i++)
        {
            // Copy of the loop counter so each click listener keeps its own slot index instead of
            // sharing i.
            int cardindex = i;
            m_CardButtons[i] = m_Cards[i].gameObject.GetComponentInChildren<Button>(true);
            m_CardButtons[i].onClick.AddListener(()=> { OnCardClicked(cardindex); });
        }

        // Turn off all the order toggles first
        m_OrderToggleGroup.SetAllTogglesOff();

        // Default to first Order toggle
        for (int i = 0; i < m_OrderToggles.Length; i++)
        {
            // These are set before the listeners are hooked below, so the assignments do not call
            // onToggleOrder.
            m_OrderToggles[i].GetToggle().isOn = (i == 0);
        }

        // Hook order change buttons
        for (int i = 0; i < m_OrderToggles.Length; i++)
        {

            m_OrderToggles[i].GetToggle().onValueChanged.AddListener(onToggleOrder);
        }

        comboonly = true;
        // Set before its listener is added, so it does not trigger a repopulate. Unity runs
        // OnEnable before Start on first activation, so the first fill has already happened with
        // comboonly at its default.
        m_AllCardsToggle.isOn = true;
        m_AllCardsToggle.onValueChanged.AddListener(OnToggleAllCards);
        m_SelectedOrderIndex = 0;
    }

    /// <summary>
    /// The toggle counts and the page contents both depend on the combo filter, so both are redone
    /// and paging restarts at the first page.
    /// </summary>
    public void OnToggleAllCards(bool bToggle)
    {
        comboonly = bToggle;
        PopulateOrderToggleStats();
        pagenum = 0;
        PopulateCards();
    }

    /// <summary>
    /// Reads the ID and ownership that DoTrickle stored on the slot.
    /// </summary>
    public void OnCardClicked(int cardindex)
    {
        int CardID = m_Cards[cardindex].m_CardID;
        bool owned = m_Cards[cardindex].IsCardOwned();
   
        SetDeckOverlayCard(CardID, owned);
        ShowDeckOverlay(true);
    }

    public void onToggleOrder(bool bToggle)
    {
        // Toggle groups raise onValueChanged for the toggle turning off as well. Only the one
        // turning on is acted on, and its index is found by matching the group's active toggle
        // against the entries.
        if ( bToggle == true )
        {
            Toggle selectedtoggle = m_OrderToggleGroup.ActiveToggles().FirstOrDefault();
            for (int i = 0; i < m_OrderToggles.Length; i++)
            {
                if (selectedtoggle == m_OrderToggles[i].GetToggle())
                {
                    // Reselecting the current order keeps the page as it is.
                    if (m_SelectedOrderIndex != i)
                    {
                        m_SelectedOrderIndex = i;
                        
                        pagenum = 0;
                        // populate cards
                        PopulateCards();
                    }


                }
            }
        }
    }
    public void PopulateCards()
    {
        // first turn off all cards...
        for (int i = 0; i < m_Cards.Length; i++)
        {
            // Hides every slot first, so slots past the end of a short page do not keep showing
            // cards from the previous page.
            UIHelpers.ShowGameObject(m_Cards[i].gameObject, false);
        }

        // Cancels any trickle still running from an earlier call, so two coroutines never write
        // the slots at once.
        StopAllCoroutines();
        StartCoroutine(DoTrickle());
    }

    IEnumerator DoTrickle()
    {
        bool nocards = true;

        int index = m_SelectedOrderIndex;
        if (comboonly)
        {
            // Reads the cached lists before CreateFilteredCards below, so they must already exist;
            // OnEnable makes sure of this through PopulateOrderToggleStats.
            CalcMaxPages(m_ComboCards[index]);
        }
        else
        {
            CalcMaxPages(m_OrderCards[index]);
        }

        if (maxpages == 0)
        {
            PageCounter.text = "0/0";
        }
        else
        {
            // Shown one-based: pagenum 0 with 3 pages reads 1/3.
            PageCounter.text = (pagenum + 1).ToString() + "/" + maxpages.ToString();
        }

        // Show spinner
        ShowSpinner(true);
        // Waits a frame so the spinner is drawn before the work starts.
        yield return null;

        UIHelpers.ShowGameObject(m_NoCardsMessage, false);

        // create filtered list of cards for the selected order
        CreateFilteredCards();

        // spin one more time so we can see the spinner
        yield return null;
        System.GC.Collect();
        yield return null;

        if (comboonly)
        {
            int[] cardarray = GetPageOfCards(m_ComboCards[index]);
            if (cardarray != null)
            {
                for (int i = 0; i < cardarray.Length; i++)
                {
                    int CardID = cardarray[i];

                    m_Cards[i].m_CardID = CardID;
                    UIHelpers.ShowGameObject(m_Cards[i].gameObject, true);
                    m_Cards[i].SetOwnership(DoesUserOwnCard(CardID));
                    nocards = false;
                    // Sets up one card per frame, so a full page of eight takes eight frames.
                    yield return null;
                }
            }
        }
        else
        {
            int[] cardarray = GetPageOfCards(m_OrderCards[index]);
            if (cardarray != null)
            {
                for (int i = 0; i < cardarray.Length; i++)
                {
                    int CardID = cardarray[i];

                    m_Cards[i].m_CardID = CardID;
                    UIHelpers.ShowGameObject(m_Cards[i].gameObject, true);
                    m_Cards[i].SetOwnership(DoesUserOwnCard(CardID));

                    nocards = false;
                    yield return null;
                }
            }
        }

        //clean up
        System.GC.Collect();
        yield return null;

        // hide spinner
        UIHelpers.ShowGameObject(m_NoCardsMessage, nocards);
        ShowSpinner(false);
    }

    public void IncrementCardPage()
    {
        // A maxpages of zero also fails this test, since pagenum is never below 0.
        if (pagenum < (maxpages-1) )
        {
            pagenum++;
            PopulateCards();
        }
    }

    public void DecreaseCardPage()
    {
        if (pagenum > 0)
        {
            pagenum--;
            PopulateCards();
        }
    }

    /// <summary>
    /// Ceiling division by the page size of eight. With 19 cards, 19 / 8 = 2 and the remainder 3
    /// adds one, giving 3 pages; with 16 cards it is exactly 2.
    /// </summary>
    public void CalcMaxPages(int[] sourcecards)
    {
        int n = 8;

        int srcsize = sourcecards.Length;
        maxpages = srcsize / n;
        if( (srcsize % n) > 0 )
        {
            maxpages++;
        }
    }

    public int[] GetPageOfCards( int[] sourcecards ) 
    {
        int[] cardarray = null;

        int n = 8; // number of cards to show.

        int srcsize = sourcecards.Length;
        // An empty list gives null, which DoTrickle treats as no cards.
        if( srcsize == 0 )
        {
            return cardarray;
        }

        // Clamps pagenum into the valid range in case it points past the end of a shorter list.
        int pagetoload = Mathf.Clamp( pagenum, 0, maxpages-1);
        // The last page holds only the remainder. With 19 cards, page 2 gets 19 % 8 = 3 cards
        // starting at index 16, so the IDs at 16, 17 and 18 are copied.
        int nsize = n;
        // if the cards we need to show is just one page with a small number... resize down.
        if( ( pagetoload == (maxpages-1)) && ((srcsize%n) > 0) )
        {
            nsize = srcsize % n;
        }

        cardarray = new int[nsize];

        //===
        // Create a section in srccards to copy to cardarray
        int nindex = pagetoload * n;

        for( int i = 0; i < nsize; i++ )
        {
            cardarray[i] = sourcecards[nindex];
            nindex++;
        }

        return cardarray;

    }

    public void ShowSpinner(bool bFlag)
    {
        UIHelpers.ShowGameObject(m_LoadingSpinner, bFlag);
    }

    public bool DoesUserOwnCard( int CardID )
    {
        bool bOwn = false;

        // The card counts as unowned when there is no user client, no ownership component, or no
        // entry for the card; TryGetValue leaves amount at 0 on a miss.
        UserClient userclient = GameCoreClient.UserClient;
        CardOwnershipClient cardowner = null;
        if (userclient != null)
        {
            cardowner = userclient.GetComponent<CardOwnershipClient>();
        }

        if (cardowner != null)
        {
            int amount = 0;
            cardowner.cardOwnership.TryGetValue(CardID, out amount);
            bOwn = amount > 0;
        }
        
        return bOwn;
    }
    public void SetDeckOverlayCard( int CardID, bool owned )
    {
        m_DeckOverlay.SetSelectedCardID(CardID, owned);
    }

    public void ShowDeckOverlay( bool bShow )
    {
        UIHelpers.ShowGameObject(m_DeckOverlay.gameObject, bShow);
    }

    /// <summary>
    /// Each time the screen is shown, the overlay is closed, counts are refreshed against current
    /// ownership, and paging restarts.
    /// </summary>
    public void OnEnable()
    {
        ShowDeckOverlay(false);
        PopulateOrderToggleStats();
        pagenum = 0;
        PopulateCards();
    }

    public void CreateFilteredCards()
    {
        // The lists are built once and reused by every later call.
        if (m_allcards == null)
        {
            m_allcards = GetCards();

            // A card with two orders, or with an order plus an element that maps to another order,
            // lands in more than one list.
            m_OrderCards[ 0 ] = FilterCardsByOrder(m_allcards, Order.Astral);
            m_ComboCards[0] = FilterComboCards(m_OrderCards[0]);

            m_OrderCards[1] = FilterCardsByOrder(m_allcards, Order.Dread);
            m_ComboCards[1] = FilterComboCards(m_OrderCards[1]);

            m_OrderCards[2] = FilterCardsByOrder(m_allcards, Order.Mountain);
            m_ComboCards[2] = FilterComboCards(m_OrderCards[2]);

            m_OrderCards[3] = FilterCardsByOrder(m_allcards, Order.Nature);
            m_ComboCards[3] = FilterComboCards(m_OrderCards[3]);

            m_OrderCards[4] = FilterCardsByOrder(m_allcards, Order.Storm);
            m_ComboCards[4] = FilterComboCards(m_OrderCards[4]);

            m_OrderCards[5] = FilterCardsByOrder(m_allcards, Order.Tech);
            m_ComboCards[5] = FilterComboCards(m_OrderCards[5]);

            m_OrderCards[6] = FilterCardsByOrder(m_allcards, Order.None);
            m_ComboCards[6] = FilterComboCards(m_OrderCards[6]);
        }
    }

    public void PopulateOrderToggleStats()
    {
        CreateFilteredCards();

        // Assumes seven order toggles matching the seven lists; the owned and total counts feed
        // each toggle's bar and text.
        for( int i = 0; i < 7; i++ )
        {
            int ownedcards = 0;
            int totalcards = 0;

            if (comboonly)
            {
                for (int j = 0; j < m_ComboCards[i].Length; j++)
                {
                    int CardID = m_ComboCards[i][j];
                    if (DoesUserOwnCard(CardID))
                    {
                        ownedcards++;
                    }
                    totalcards++;
                }
            }
            else
            {
                for (int j = 0; j < m_OrderCards[i].Length; j++)
                {
                    int CardID = m_OrderCards[i][j];
                    if (DoesUserOwnCard(CardID))
                    {
                        ownedcards++;
                    }
                    totalcards++;
                }
            }
           

            m_OrderToggles[i].SetStats(ownedcards, totalcards);
        }
    }
    
    /// <summary>
    /// Counts first to size the array, then fills it in two passes: cards with no second order come
    /// first, then those with one. Because the filters keep input order, single-order cards lead
    /// each filtered list.
    /// </summary>
    public static int[] GetCards()
    {
        CardDatabase database = GameCore.CardDatabase;

        int total = 0;
        foreach (KeyValuePair<int, CardDefinition> entry in database.cards)
        {
            total++;
        }

        int[] AllCards = new int[total];
        int i = 0;
        
        foreach (KeyValuePair<int, CardDefinition> entry in database.cards)
        {
            CardDefinition tempCardDef = database.CardDefinition(entry.Key);

            if (tempCardDef.order2 == Order.None)
            {
                AllCards[i] = entry.Key;
                i++;
            }
        }

        foreach (KeyValuePair<int, CardDefinition> entry in database.cards)
        {
            CardDefinition tempCardDef = database.CardDefinition(entry.Key);

            if (tempCardDef.order2 != Order.None)
            {
                AllCards[i] = entry.Key;
                i++;
            }
        }

        return AllCards;
    }

    public static int[] FilterCardsByOrder(int[] cards, Order order)
    {
        int cardsize = 0;
        int[] arrayOfCards = null;
        CardDatabase database = GameCore.CardDatabase;

        // The first pass only counts matches so the result array is sized exactly; the second pass
        // fills it in the same order.
        for (int i = 0; i < cards.Length; i++)
        {
            if ( TestOrder(database.CardDefinition(cards[i]), order) )
            {
                cardsize++;
            }
        }

        arrayOfCards = new int[cardsize];

        cardsize = 0;
        for (int i = 0; i < cards.Length; i++)
        {
            if (TestOrder(database.CardDefinition(cards[i]), order))
            {
                arrayOfCards[cardsize] = cards[i];
                cardsize++;
            }
        }

        return arrayOfCards;
    }

    public static bool TestOrder(CardDefinition card, Order order)
    {
        // A null definition never matches.
        if (card != null)
        {
            // filter out the promo and tribute cards.
            if (order == Order.None)
            {
                // The none bucket takes only cards with no order in either slot and no element,
                // and leaves out tribute and promo types.
                if ((card.type != CardDefinition.Type.Tribute) &&
                    (card.type != CardDefinition.Type.Promo) &&
                    (card.order1 == Order.None) && (card.order2 == Order.None) &&
                    (card.element == Element.None))
                {
                    return true;
                }
            }
            else
            {
                // Any other order matches on either order slot, or on the order that the card's
                // element maps to.
                if (card.order1 == order || card.order2 == order)
                {
                    return true;
                }

                if (CombatData.GetOrderFromElement(card.element) == order)
                {
                    return true;
                }
            }

        }
        return false;
    }

    /// <summary>
    /// Keeps only the three combo types, in input order, with the same count-then-fill pattern as
    /// FilterCardsByOrder; IDs with no definition are dropped.
    /// </summary>
    public static int[] FilterComboCards(int[] cards)
    {
        int cardsize = 0;
        int[] arrayOfCards = null;
        CardDatabase database = GameCore.CardDatabase;

        for (int i = 0; i < cards.Length; i++)
        {
            CardDefinition cardDef = database.CardDefinition(cards[i]);
            if (cardDef != null)
            {
                if ((cardDef.type == CardDefinition.Type.ComboAtt) ||
                   (cardDef.type == CardDefinition.Type.ComboBuf) ||
                   (cardDef.type == CardDefinition.Type.ComboDef))
                {

                    cardsize++;
                }
            }
        }

        arrayOfCards = new int[cardsize];

        cardsize = 0;
        for (int i = 0; i < cards.Length; i++)
        {
            CardDefinition cardDef = database.CardDefinition(cards[i]);
            if (cardDef != null)
            {
                if ((cardDef.type == CardDefinition.Type.ComboAtt) ||
                    (cardDef.type == CardDefinition.Type.ComboBuf) ||
                    (cardDef.type == CardDefinition.Type.ComboDef))
                {
                    arrayOfCards[cardsize] = cards[i];
                    cardsize++;
                }
            }
        }

        return arrayOfCards;
    }

}
