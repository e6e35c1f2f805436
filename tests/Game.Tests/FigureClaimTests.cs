using System.Linq;
using System.Reflection;
using Framework;
using UnityEngine;
using Xunit;
using static Framework.FusionCoreMessageUtil;
using ClaimStage = CharacterListClient.ClaimRequest.ClaimStage;

public class FigureClaimTests
{
    /// <summary>The figure that the desktop bridge reports on the base at 127.0.0.1:8080.</summary>
    static readonly FigureId TheFigure = FigureId.FromFusableId(new FusableId(0, 1, 1, 0));

    /// <summary>The figure's character as the server keeps it before anyone claims it.</summary>
    static CharacterOverview Unclaimed()
    {
        return new CharacterOverview { characterDatabaseID = 1, characterName = new DisplayName("Tyrax", 1), figureId = TheFigure, level = 1,
            figureBonusStat = new StatsArrayEntry(StatsComponent.Stat.Health) { m_Value = 5 } };
    }

    /// <summary>A base with the figure on it; its claim code is 0 (ask again) until the test sets one.</summary>
    static FusionCoreDevice StartBase()
    {
        var device = new FusionCoreDevice();
        device.Slots[FusableSlot.Figure] = new FusionCoreDevice.SlotRecord { Id = TheFigure, Signature = Enumerable.Range(0, 48).Select(i => (byte)i).ToArray() };
        device.Start();
        return device;
    }

    static CharacterListClient.ClaimRequest Claim(UIFrontendLinkFigure dialog)
    {
        return (CharacterListClient.ClaimRequest)typeof(UIFrontendLinkFigure).GetField("claimRequest", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
    }

    /// <summary>Lets the base go and stops it.</summary>
    static void LetGo(Figure figure, FusionCoreDevice device)
    {
        if (figure != null) figure.WantsConnection = false;
        device.Stop();
        if (figure != null) Engine.RunUntil(() => figure.FusionCore.ConnectionState == FusionCore.FusionCoreConnectionState.Discovered);
    }

    static UICharacterSlot Slot(UICharacterSelect select, int index)
    {
        return select.m_contentroot1.transform.GetChild(index).GetComponent<UICharacterSlot>();
    }

    static string Text(string key, string name)
    {
        return string.Format(GameCoreClient.TextDatabase.Text(key), name);
    }

    [Fact]
    public void TheTitlesLinkButtonClaimsTheFigureOnTheBaseForANewCharacterOnASecondTryAfterARefusal()
    {
        Engine.Boot();
        Startup.Characters.Clear();
        Startup.Characters.AddRange(new[] { CharacterSelectTests.Overview(1, "Rex", FigureId.INVALID, 100), Unclaimed() });
        Startup.GenuineToys.Add(TheFigure);
        var device = StartBase();
        Figure figure = null;
        try
        {
            // Back at the title, logged out, the base is connected and its figure read: no one verifies it yet.
            int loads = Engine.FrontEndLoads;
            GameCoreClient.QuitToTitle();
            Assert.True(Engine.RunUntil(() => Engine.FrontEndLoads > loads && Object.FindObjectOfType<UIFrontend>() != null));
            Assert.True(Engine.RunUntil(() => FigureTable.Instance.TryGetFigure(TheFigure, out figure)));
            figure.WantsConnection = true;
            Fusable fusable = null;
            Assert.True(Engine.RunUntil(() => figure.FusionCore.TryGetFusable(FusableSlot.Figure, out fusable) && fusable.EcdsaSignature != null));
            EngineHost.RunFrames(5);
            Assert.Equal(FusableVerificationState.CanVerify, fusable.VerificationState);

            // The link button logs in and opens the dialog; the player's verifier verifies the figure.
            var frontend = Object.FindObjectOfType<UIFrontend>();
            var dialog = frontend.m_LinkFigureRoot.GetComponent<UIFrontendLinkFigure>();
            Engine.Press(frontend.m_LoginDialog, "MainMenu/LinkFigure");
            Assert.True(Engine.RunUntil(() => dialog.isActiveAndEnabled && Claim(dialog) != null && fusable.IsVerified));
            var claim = Claim(dialog);
            EngineHost.RunFrames(1);
            Assert.Equal(GameCoreClient.TextDatabase.Text("CharacterSelect.Scanning"), dialog.m_statustext.text);

            // The claim finds the figure and asks for its code, which is 0 until the button is pressed:
            // the client asks again. The base reports its buttons up.
            Assert.True(Engine.RunUntil(() => claim.CurrentClaimStage == ClaimStage.ObtainingClaimCode));
            int asked = device.Told(COMMAND_GET_CLAIM_CODE).Count;
            device.SendStatus();
            Assert.True(Engine.RunUntil(() => device.Told(COMMAND_GET_CLAIM_CODE).Count > asked + 1
                && dialog.m_statustext.text == Text("CharacterSelect.PressButton", "Tyrax")));
            Assert.Equal(ClaimStage.ObtainingClaimCode, claim.CurrentClaimStage);
            device.ClaimCode = 0x1234;

            // Rex is a digital character of the figure's kind: the player chooses a new character. The
            // server refuses it once, the figure lights red and the claim starts again: the retry is claimed,
            // and the server reports the figure's first claim (character type 1) to analytics.
            AppsFlyer.trackRichEvent("none", null);
            var popup = Object.FindObjectOfType<UIPopupDialog>();
            bool refused = false;
            Engine.Server.OnRPC("ClaimFigureLinkedCharacter", (connection, reader) => { refused = true; Startup.ServeCharacters(Engine.Server); return CharacterActionReplyCode.FailedDefault; }, typeof(CharacterActionReplyCode));
            for (int attempt = 0; attempt < 2; attempt++)
            {
                Assert.True(Engine.RunUntil(() => claim.CurrentClaimStage == ClaimStage.WaitingForUserInput && popup.m_DialogCanvas.activeSelf
                    && popup.m_DialogText.text.Contains("Rex")));
                Assert.Equal(0x1234u, claim.claimCode);
                Engine.Press(popup.m_DialogCanvas, "Custom2/Custom2");
                Assert.True(Engine.RunUntil(() => refused && claim.CurrentClaimStage != ClaimStage.ValidatingClaimCode));
            }
            Assert.True(Engine.RunUntil(() => dialog.m_AdvanceButton.activeSelf));
            Assert.Equal(ClaimStage.Done, claim.CurrentClaimStage);
            Assert.Equal(Text("CharacterSelect.Claimed", "Tyrax"), dialog.m_statustext.text);
            Assert.Equal(GameCoreClient.TextDatabase.Text(4201) + "+5", dialog.m_stattext.text);
            Assert.True(Engine.RunUntil(() => AppsFlyer.lastEventName == "af_purchase"));
            Assert.Equal(("figure", "1"), (AppsFlyer.lastEventValues["af_content_type"], AppsFlyer.lastEventValues["af_content_id"]));

            // The figure lights green, which it does once verified.
            Assert.True(Engine.RunUntil(() => device.Told(COMMAND_LED_SET).Any(led => led.Payload.Take(3).SequenceEqual(new byte[] { 0, 255, 0 }))));
            Assert.Contains(device.Told(COMMAND_LED_SET), led => led.Payload.Take(3).SequenceEqual(new byte[] { 255, 0, 0 }));

            // Advance: the character list holds the figure's character, the player's own.
            Engine.Press(dialog.m_AdvanceButton.GetComponent<UnityEngine.UI.Button>());
            var select = Object.FindObjectOfType<UICharacterSelect>();
            Assert.True(Engine.RunUntil(() => select.m_DialogCanvas.activeSelf));
            var owned = NetworkClient.ActiveClient.PlayerNetworkEntity.GetComponent<CharacterListClient>().OwnedCharacters.Single(c => c.figureId == TheFigure);
            Assert.Equal(CharacterOverview.CharacterOwnershipState.ClaimedBySelfPresent, owned.OwnershipState);
            Assert.Equal("Tyrax", Slot(select, 1).m_NameText.text);
            Assert.False(Slot(select, 2).gameObject.activeSelf);
        }
        finally
        {
            LetGo(figure, device);
            Startup.GenuineToys.Clear();
        }
    }

    [Fact]
    public void AFigureNotMarkedGenuineIsNotVerifiedAndItsLinkIsRefusedBackToFindingTheFigure()
    {
        var device = StartBase();
        Figure figure = null;
        try
        {
            // From the list, the player links Rex, a digital character, to the figure on the base.
            var select = CharacterSelectTests.ShowList(CharacterSelectTests.Overview(1, "Rex", FigureId.INVALID, 100), Unclaimed());
            Assert.True(Engine.RunUntil(() => Slot(select, 1).gameObject.activeSelf));
            Slot(select, 0).m_ToggleObject.isOn = true;
            Assert.Equal("Rex", select.m_CharacterNameText.text);
            Assert.True(FigureTable.Instance.TryGetFigure(TheFigure, out figure));
            Engine.Press(select.m_LinkToToyButton);
            var dialog = select.m_LinkFigureDialog;
            Assert.True(Engine.RunUntil(() => Claim(dialog) != null));
            var claim = Claim(dialog);

            // No test marked the figure genuine: the server does not verify it and refuses the link. The
            // claim resets to finding the figure, and finds it again (its code now 0, ask again).
            Fusable fusable = null;
            Assert.True(Engine.RunUntil(() => figure.FusionCore.TryGetFusable(FusableSlot.Figure, out fusable)
                && fusable.VerificationState == FusableVerificationState.VerifiedFailed));
            device.ClaimCode = 0x1234;
            Assert.True(Engine.RunUntil(() => claim.CurrentClaimStage == ClaimStage.ValidatingClaimCode));
            device.ClaimCode = 0;
            Assert.True(Engine.RunUntil(() => claim.CurrentClaimStage == ClaimStage.FindingFigure));
            Assert.Null(claim.characterToClaim);
            Assert.Null(claim.claimSuccess);
            EngineHost.RunFrames(1);
            Assert.Equal(GameCoreClient.TextDatabase.Text("CharacterSelect.Scanning"), dialog.m_statustext.text);
            Assert.True(Engine.RunUntil(() => claim.CurrentClaimStage == ClaimStage.ObtainingClaimCode));
            Assert.True(Startup.Characters.Single(c => c.characterName.BaseName == "Rex").IsDigitalOnly);

            // Back closes the dialog and ends the claim; the list stays.
            Engine.Press(dialog.m_BackButton.GetComponent<UnityEngine.UI.Button>());
            Assert.False(dialog.gameObject.activeSelf);
            Assert.True(select.m_DialogCanvas.activeSelf);
            Assert.False(figure.WantsConnection);
        }
        finally
        {
            LetGo(figure, device);
        }
    }
}
