using System.Linq;
using Framework;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class DeckTests
{
    const int MountainOrder = 2;

    static NetworkConnection Connection { get { return Engine.Server.Connections.Last(); } }

    static string Text(int id) { return GameCoreClient.TextDatabase.Text(id); }

    /// <summary>The game server gives the user one of each of these cards.</summary>
    static void OwnCards(params int[] cards)
    {
        var ownership = Connection.networkEntity.GetComponent<CardOwnershipClient>().cardOwnership;
        foreach (int card in cards) ownership[card] = 1;
        Engine.Server.UpdateEntities(Connection, Connection.networkEntity);
        var client = GameCoreClient.UserClient.GetComponent<CardOwnershipClient>().cardOwnership;
        Assert.True(Engine.RunUntil(() => cards.All(client.ContainsKey)));
    }

    /// <summary>The deck's cards shown once its page has filled in.</summary>
    static UI3DCard[] ShownCards(UIDeck deck)
    {
        Assert.True(Engine.RunUntil(() => !deck.m_LoadingSpinner.activeSelf));
        return deck.m_Cards.Where(card => card.gameObject.activeSelf).ToArray();
    }

    [Fact]
    public void TheDeckPagesAnOrdersComboCardsAndTheOverlayEquipsACardsCombo()
    {
        ZoneTests.EnterZone();
        OwnCards(1, 1201);
        // The main menu's deck button shows the deck page of the journal's tab.
        InGame.OpenMainMenu();
        InGame.Press(InGame.Screen<UIProxy>().m_MainMenuCanvas.transform, "DeckButton");
        var deck = InGame.Screen<UIDeck>();
        Assert.True(deck.gameObject.activeInHierarchy);
        try
        {
            // Astral first: no combo cards. The Mountain order has 17, over three pages of eight.
            Assert.Empty(ShownCards(deck));
            Assert.True(deck.m_NoCardsMessage.activeSelf);
            Assert.Equal("0/0", deck.PageCounter.text);
            Assert.Equal("2/17", deck.m_OrderToggles[MountainOrder].m_StatsText.text);
            deck.m_OrderToggles[MountainOrder].m_Toggle.isOn = true;
            var cards = ShownCards(deck);
            Assert.Equal(8, cards.Length);
            Assert.Equal("1/3", deck.PageCounter.text);
            Assert.Equal(1201, cards[0].m_CardID);
            Assert.Equal(Text(5501), cards[0].m_CardNameText[0].text);
            Assert.Equal("10", cards[0].m_HealthText.text);
            Assert.True(cards[0].m_PrimaryCardTypeRoots[(int)UI3DCard.PrimaryRoots.ComboAttack].activeSelf);
            Assert.True(cards[0].m_SecondaryCardTypeRoots[(int)UI3DCard.SecondaryRoots.Combo].activeSelf);
            Assert.False(cards[0].m_DimmerObject.activeSelf);
            Assert.True(cards[1].m_DimmerObject.activeSelf);
            InGame.Press(deck, "NextPageButton");
            InGame.Press(deck, "NextPageButton");
            Assert.Equal("3/3", deck.PageCounter.text);
            // A card of two orders comes last.
            Assert.Equal(1, ShownCards(deck).Single().m_CardID);
            InGame.Press(deck, "NextPageButton");
            Assert.Equal("3/3", deck.PageCounter.text);
            InGame.Press(deck, "PreviousPageButton");
            InGame.Press(deck, "PreviousPageButton");

            // An owned combo card opens the overlay with its reward's cooldown (no card activated on this
            // login: none) and the equip button.
            ShownCards(deck)[0].GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();
            var overlay = deck.m_DeckOverlay;
            Assert.True(overlay.gameObject.activeSelf);
            Assert.Equal(1201, overlay.m_Card.m_CardID);
            Assert.Equal(Text(5501), overlay.m_EffectName.text);
            Assert.True(Engine.RunUntil(() => overlay.m_timerroot.activeSelf));
            Assert.Equal("00:00:00", overlay.m_TimerText.text);
            Assert.True(overlay.m_Buttons[2].gameObject.activeSelf);
            Assert.True(overlay.m_Buttons[2].interactable);
            Assert.False(overlay.m_Buttons[1].gameObject.activeSelf);

            // Slots 3 and 4 stay locked below levels 25 and 35; the combo goes into slot 1.
            Engine.Press(overlay.m_Buttons[2]);
            Assert.False(overlay.m_comboslots[3].GetToggle().interactable);
            Assert.False(overlay.m_comboslots[4].GetToggle().interactable);
            Assert.True(overlay.m_comboslots[2].GetToggle().interactable);
            overlay.m_comboslots[1].GetToggle().isOn = true;
            Engine.Press(overlay.m_Buttons2[1]);
            Engine.Press(overlay.m_Buttons2[3]);
            var state = GameCoreClient.PlayerStateClient;
            Assert.True(Engine.RunUntil(() => state.AssignedCombos()[1] == 1));
            Assert.False(overlay.gameObject.activeSelf);

            // Equipped, the card's overlay offers to unequip it.
            ShownCards(deck)[0].GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.True(overlay.m_Buttons[1].gameObject.activeSelf);
            Assert.False(overlay.m_Buttons[2].gameObject.activeSelf);
            Engine.Press(overlay.m_Buttons[1]);
            Assert.True(Engine.RunUntil(() => state.AssignedCombos()[1] == 0));

            // At level 35 every slot is open.
            state.SetLevel(35);
            Assert.True(Engine.RunUntil(() => state.PlayerLevel == 35));
            ShownCards(deck)[0].GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.True(overlay.m_comboslots[4].GetToggle().interactable);
            Engine.Press(overlay.m_Buttons[0]);
        }
        finally
        {
            InGame.Leave();
        }
    }

    [Fact]
    public void TheTitlesStandAloneDeckShowsTheUsersCardsWithoutCombosAndLeavesTheInGameDecksFilterAlone()
    {
        // The title's deck button: the deck's scene signs in by itself and shows the deck once in.
        AudioTests.ShowTitle();
        Engine.Press(Object.FindObjectOfType<UIFrontend>().m_LoginDialog, "MainMenu/Deck");
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Standalone_DeckScreen" && Object.FindObjectOfType<UIDeck>() != null));
        Assert.True(SystemClient.Instance.IsLoggedIn);
        var deck = Object.FindObjectOfType<UIDeck>();
        OwnCards(2);

        // All cards of the Astral order: the hero card, owned, with its three stats, the first premium.
        deck.m_AllCardsToggle.isOn = false;
        var cards = ShownCards(deck);
        Assert.Single(cards);
        Assert.Equal(2, cards[0].m_CardID);
        Assert.False(cards[0].m_DimmerObject.activeSelf);
        Assert.True(cards[0].m_HeroStatGlows[0].activeSelf);
        Assert.False(cards[0].m_HeroStatGlows[1].activeSelf);
        Assert.Equal(UI3DCard.m_StatPremiumCol, cards[0].m_HeroStatSurrounds[0].color);
        Assert.Equal("X", cards[0].m_CornersText[1].text);

        // Its overlay has only the close button and asks for no cooldown.
        cards[0].GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();
        var overlay = deck.m_DeckOverlay;
        Assert.True(overlay.m_Buttons[0].gameObject.activeSelf);
        Assert.False(overlay.m_Buttons[2].gameObject.activeSelf);
        EngineHost.RunFrames(5);
        Assert.False(overlay.m_timerroot.activeSelf);
        overlay.CloseMenu();

        // Back to the title, signed out. Left showing every card, the next in-game deck counts its combo
        // cards only, as its toggle shows.
        Engine.Press(deck.transform.parent.gameObject, "BackButton");
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "UIFrontend" && !GameCoreClient.isLoading));
        Assert.False(SystemClient.Instance.IsLoggedIn);
        ZoneTests.EnterZone();
        InGame.OpenMainMenu();
        InGame.Screen<UIProxy>().NavigateToDeckScreen();
        var inGame = InGame.Screen<UIDeck>();
        try
        {
            Assert.True(Engine.RunUntil(() => inGame.m_AllCardsToggle.isOn));
            Assert.EndsWith("/17", inGame.m_OrderToggles[MountainOrder].m_StatsText.text);
        }
        finally
        {
            InGame.Leave();
        }
    }
}
