using System;
using System.Linq;
using Framework;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class CardScanTests
{
    /// <summary>Where the card of category 1 (256x370) lies in the camera image: moved by (192, 50).</summary>
    static readonly double[] s_Homography = { 1, 0, 192, 0, 1, 50, 0, 0, 1 };

    /// <summary>The 48-bit tag with its checksum in the top byte: the byte that negates the sum of the
    /// six tag bytes.</summary>
    static ulong WithChecksum(ulong tag)
    {
        ulong sum = 0;
        for (int i = 0; i < 6; i++) sum += (tag >> (8 * i)) & 0xFF;
        return tag | (((0x100 - sum) & 0xFF) << 48);
    }

    /// <summary>A camera frame of the card: border colour all over, and a dark patch at each of the 56
    /// marks (two columns of 28 along the card's sides) whose bit is 0.</summary>
    static byte[] CardFrame(ulong marks, bool mirrored = false)
    {
        var rgba = Enumerable.Repeat((byte)0xF0, FusionCamPlugin.Width * FusionCamPlugin.Height * 4).ToArray();
        for (int i = 0; i < 56; i++)
        {
            if ((marks & (1UL << i)) != 0) continue;
            int markX = (i < 28 ? 8 : 248) + (int)s_Homography[2], markY = 10 + 12 * (i % 28) + (int)s_Homography[5];
            for (int x = markX - 2; x <= markX + 2; x++)
            {
                for (int y = markY - 2; y <= markY + 2; y++) Paint(rgba, mirrored ? FusionCamPlugin.Width - 1 - x : x, y, 0x20, 0x20, 0x20);
            }
        }
        return rgba;
    }

    static void Paint(byte[] rgba, int x, int y, byte r, byte g, byte b)
    {
        int p = (y * FusionCamPlugin.Width + x) * 4;
        rgba[p] = r;
        rgba[p + 1] = g;
        rgba[p + 2] = b;
    }

    static string Text(string key) { return GameCoreClient.TextDatabase.Text(key); }

    static string ActionText(CameraUI scanner) { return scanner.actionButton.GetComponentInChildren<UIGameText>().text; }

    /// <summary>A card of the first category (the server's "card_0001"), owned by Rex, as the server keeps it.</summary>
    static FusionTagProcessResult Card(FusionTagProcessResult.ResultCode code)
    {
        return new FusionTagProcessResult(code) { externalId = "card_0001", ownerDisplayName = "Rex" };
    }

    /// <summary>From the title, the player presses the camera button: the scanner comes up showing the
    /// message.</summary>
    static CameraUI PressCameraButton(string message)
    {
        Engine.Boot();
        FusionTagLibrary.ClearCard();
        FusionTagLibrary.ClearTracked();
        int loads = Engine.FrontEndLoads;
        GameCoreClient.QuitToTitle();
        Assert.True(Engine.RunUntil(() => Engine.FrontEndLoads > loads && UnityEngine.Object.FindObjectOfType<UIFrontend>() != null));
        Engine.Press(UnityEngine.Object.FindObjectOfType<UIFrontend>().m_LoginDialog, "MainMenu/Camera");
        CameraUI scanner = null;
        Assert.True(Engine.RunUntil(() => (scanner = UnityEngine.Object.FindObjectOfType<CameraUI>()) != null && scanner.messageText.text == Text(message)));
        return scanner;
    }

    /// <summary>The scanner from the title, with its cards loaded, the camera running and no card in view.</summary>
    public static CameraUI OpenScanner(bool frontFacing = false)
    {
        FusionCamPlugin.FrontFacing = frontFacing;
        var scanner = PressCameraButton("FusionTagClient.Message.PreparingMatcher");
        Assert.True(FusionCamPlugin.Capturing);
        return scanner;
    }

    /// <summary>In the game, the player opens the scanner from the side bar: it loads over the zone.</summary>
    static CameraUI OpenScannerInGame()
    {
        FusionTagLibrary.ClearCard();
        InGame.Press(InGame.Screen<UISideBarMenu>(), "CardScannerButton");
        CameraUI scanner = null;
        Assert.True(Engine.RunUntil(() => (scanner = UnityEngine.Object.FindObjectOfType<CameraUI>()) != null
            && scanner.messageText.text == Text("FusionTagClient.Message.PreparingMatcher")));
        Assert.True(GameCoreClient.IsGamePaused());
        Assert.Equal("UIGameScene", SceneManager.GetActiveScene().name);
        return scanner;
    }

    /// <summary>The camera sees the frame until the condition holds. While the screen logs in and until
    /// the player entity that the server sends after the login's reply has come, the card is out of
    /// view: the screen queries through the player entity as soon as the login completes.</summary>
    static bool Show(byte[] frame, Func<bool> condition)
    {
        return Engine.RunUntil(() =>
        {
            bool loggingIn = SystemClient.Instance.IsLoggingIn || (SystemClient.Instance.IsLoggedIn && NetworkClient.ActiveClient.PlayerNetworkEntity == null);
            if (FusionCamPlugin.FramesWaiting == 0 && !loggingIn) FusionCamPlugin.SupplyFrame(frame);
            return condition();
        });
    }

    /// <summary>The card leaves the camera's view: the frames that showed it are gone.</summary>
    static void TakeCardAway()
    {
        FusionTagLibrary.ClearCard();
        Assert.True(Engine.RunUntil(() => FusionCamPlugin.FramesWaiting == 0));
    }

    /// <summary>The player closes the scanner and is back at the title.</summary>
    static void CloseScanner(CameraUI scanner)
    {
        FusionTagLibrary.ClearCard();
        FusionTagLibrary.ClearTracked();
        Engine.Press(scanner.gameObject, "CloseButton");
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "UIFrontend" && !GameCoreClient.isLoading));
        Assert.False(FusionCamPlugin.Capturing);
    }

    [Fact]
    public void ACardIsReadFromItsMarksWhenTheChecksumByteNegatesTheByteSum()
    {
        var scanner = OpenScanner();
        var client = UnityEngine.Object.FindObjectOfType<FusionTagClient>();
        ulong? matched = null;
        int failed = 0;
        client.onCardMatch += (tag, counter) => matched = tag;
        client.onCardChecksumFailed += () => failed++;
        FusionTagLibrary.SetCard(1, s_Homography);

        Assert.True(Show(CardFrame(WithChecksum(0x0123456789AB)), () => matched != null || failed > 0));
        Assert.Equal(0x0123456789ABUL, matched);

        // A wrong checksum byte, and a card whose marks all read 0 (whose checksum would match), fail.
        TakeCardAway();
        FusionTagLibrary.SetCard(1, s_Homography);
        Assert.True(Show(CardFrame(WithChecksum(0x0123456789AB) ^ (1UL << 50)), () => failed == 1));
        TakeCardAway();
        matched = null;
        FusionTagLibrary.SetCard(1, s_Homography);
        Assert.True(Show(CardFrame(0), () => failed == 2));
        Assert.Null(matched);
        CloseScanner(scanner);
    }

    [Fact]
    public void AFramePixelIsReadThroughTheMirrorOfAFrontCameraAndFromABottomLeftOrigin()
    {
        // The camera tells which way it faces when the scanner starts it.
        CameraUI scanner;
        try
        {
            scanner = OpenScanner(frontFacing: true);
        }
        finally
        {
            FusionCamPlugin.FrontFacing = false;
        }
        var camera = UnityEngine.Object.FindObjectOfType<FusionTagClient>().getCamera();
        Assert.True(camera.getActiveDevice().horizontallyMirrored);
        var frame = CardFrame(~0UL);
        Paint(frame, 10, 20, 200, 10, 30);
        FusionCamPlugin.SupplyFrame(frame);
        var red = new Color32(200, 10, 30, 255);

        var request = new FusionTagNativeRequest();
        request.update(camera, 0, 0, 640, 480, FusionCam.ImageOrigin.TOP_LEFT, false);
        Assert.Equal(FusionCam.NativePixelFormat.U8_RGBA, request.imageFormat);
        Assert.Equal(red, request.getRGBA(new Vector2(10, 20)));
        Assert.Equal(new Color32(0xF0, 0xF0, 0xF0, 255), request.getRGBA(new Vector2(11, 20)));
        Assert.Equal(new Color32(), request.getRGBA(new Vector2(640, 20)));
        request.update(camera, 1, 0, 640, 480, FusionCam.ImageOrigin.TOP_LEFT, true);
        Assert.Equal(red, request.getRGBA(new Vector2(629, 20)));
        request.update(camera, 2, 0, 640, 480, FusionCam.ImageOrigin.BOTTOM_LEFT, false);
        Assert.Equal(red, request.getRGBA(new Vector2(10, 459)));

        // The front camera's frame of a card is mirrored; the card is read through the mirror.
        TakeCardAway();
        ulong? matched = null;
        UnityEngine.Object.FindObjectOfType<FusionTagClient>().onCardMatch += (tag, counter) => matched = tag;
        FusionTagLibrary.SetCard(1, s_Homography);
        Assert.True(Show(CardFrame(WithChecksum(0x0000A1B2C3D4), mirrored: true), () => matched != null));
        Assert.Equal(0x0000A1B2C3D4UL, matched);
        CloseScanner(scanner);
    }

    [Fact]
    public void FromTheTitleAScannedCardIsQueriedAfterLoggingInAndClaimedAndThenAsksToBeActivatedInGame()
    {
        Startup.Cards[0x000000000101] = Card(FusionTagProcessResult.ResultCode.CLAIMABLE);
        var scanner = OpenScanner();
        Assert.False(SystemClient.Instance.IsLoggedIn);
        FusionTagLibrary.SetCard(1, s_Homography);
        var frame = CardFrame(WithChecksum(0x000000000101));
        Assert.True(Show(frame, () => scanner.messageText.text == Text("FusionTagClient.Message.CardIsClaimable")));
        Assert.True(SystemClient.Instance.IsLoggedIn);
        Assert.Equal(Text("FusionTagClient.ActionButton.ClaimCard"), ActionText(scanner));
        Assert.True(scanner.cardNameBanner.activeSelf);
        Assert.Equal(GameCoreClient.TextDatabase.Text(5501), scanner.cardInfoCardName.text);
        Assert.Equal(GameCoreClient.TextDatabase.Text(5601), scanner.cardInfoText.text);
        Assert.Equal(Text("FusionTagClient.Cooldown.Ready"), scanner.cardInfoCooldownStatus.text);
        Assert.Equal("00:00:00", scanner.cardInfoCooldownTime.text);

        // Claimed: the card is the user's and, queried again, can only be activated in the game.
        AppsFlyer.trackRichEvent("none", null);
        Engine.Press(scanner.actionButton.GetComponent<UnityEngine.UI.Button>());
        Assert.Equal(Text("FusionTagClient.Message.ClaimingCard"), scanner.messageText.text);
        Assert.True(Show(frame, () => scanner.messageText.text == Text("FusionTagClient.Message.PleaseEnterGameToActivateCards")));
        Assert.Equal(FusionTagProcessResult.ResultCode.ACTIVATABLE, Startup.Cards[0x000000000101].resultCode);
        // The user's first claim goes to the analytics.
        Assert.Equal("af_purchase", AppsFlyer.lastEventName);
        Assert.Equal("card", AppsFlyer.lastEventValues["af_content_type"]);
        // The user owns one of it (card 1), as the deck reads it.
        Assert.True(Engine.RunUntil(() => GameCoreClient.UserClient.GetComponent<CardOwnershipClient>().cardOwnership.Count == 1));
        Assert.Equal(1, GameCoreClient.UserClient.GetComponent<CardOwnershipClient>().cardOwnership[1]);
        Assert.Equal(Text("FusionTagClient.ActionButton.TryAgain"), ActionText(scanner));
        Assert.True(scanner.cardInfoSlidein.activeSelf);
        CloseScanner(scanner);
    }

    [Fact]
    public void InTheGameAnActivatedCardClosesTheScannerAndScannedAgainShowsItsCooldownAsHoursMinutesSeconds()
    {
        ZoneTests.EnterZone();
        Startup.Cards[0x000000000202] = Card(FusionTagProcessResult.ResultCode.ACTIVATABLE);
        var frame = CardFrame(WithChecksum(0x000000000202));
        var scanner = OpenScannerInGame();
        FusionTagLibrary.SetCard(1, s_Homography);
        Assert.True(Show(frame, () => scanner.messageText.text == Text("FusionTagClient.Message.CardIsActivatable")));
        Assert.Equal(Text("FusionTagClient.ActionButton.ActivateCard"), ActionText(scanner));

        Engine.Press(scanner.actionButton.GetComponent<UnityEngine.UI.Button>());
        Assert.Equal(Text("FusionTagClient.Message.ActivatingCard"), scanner.messageText.text);
        Assert.True(Engine.RunUntil(() => !SceneManager.GetSceneByName("ARCamera").isLoaded && !GameCoreClient.IsGamePaused()));
        Assert.False(FusionCamPlugin.Capturing);

        // Its reward (a combo) is on an hour's cooldown from the activation.
        float rewardCooldown = -1f;
        GameCoreClient.PlayerStateClient.RequestRewardCooldown(RewardDefinition.Type.Combo, left => rewardCooldown = left);
        Assert.True(Engine.RunUntil(() => rewardCooldown >= 0f));
        Assert.InRange(rewardCooldown, 3500f, 3600f);

        // Scanned again within the hour: the activation fails and the card's info shows the time left.
        scanner = OpenScannerInGame();
        FusionTagLibrary.SetCard(1, s_Homography);
        Assert.True(Show(frame, () => scanner.messageText.text == Text("FusionTagClient.Message.ActivationFailed")));
        Assert.Equal(Text("FusionTagClient.Cooldown.CardOnCooldown"), scanner.cardInfoCooldownStatus.text);
        Assert.InRange(System.TimeSpan.Parse(scanner.cardInfoCooldownTime.text), System.TimeSpan.FromSeconds(3500), System.TimeSpan.FromSeconds(3599));
        Assert.Equal(Text("FusionTagClient.ActionButton.TryAgain"), ActionText(scanner));
        TakeCardAway();
        Engine.Press(scanner.actionButton.GetComponent<UnityEngine.UI.Button>());
        Assert.Equal(Text("FusionTagClient.Message.ShowCardToCamera"), scanner.messageText.text);
        Assert.False(scanner.actionButton.activeSelf);

        // In the game a card whose checksum fails is reported.
        FusionTagLibrary.SetCard(1, s_Homography);
        Assert.True(Show(CardFrame(WithChecksum(0x000000000202) ^ 1), () => scanner.messageText.text == Text("FusionTagClient.Message.CouldntIdentifyCard")));
        Engine.Press(scanner.gameObject, "CloseButton");
        Assert.True(Engine.RunUntil(() => !SceneManager.GetSceneByName("ARCamera").isLoaded && !GameCoreClient.IsGamePaused()));
    }

    [Fact]
    public void WithoutACameraTheScannerSaysSoAndAServerErrorOffersToTryAgainAndAnUnknownCardRestartsTheVideoOnceItsMessageHasShown()
    {
        AndroidJavaBridge.SetAnswer(FusionCamPlugin.JavaClass, "getCameraCount", (target, args) => 0);
        try
        {
            var noCamera = PressCameraButton("FusionTagClient.Message.NoCameraAvailable");
            Assert.Equal(Text("FusionTagClient.Message.NoCameraAvailableAndroid"), noCamera.messageSubtext.text);
            Assert.False(FusionCamPlugin.Capturing);
            CloseScanner(noCamera);
        }
        finally
        {
            FusionCamPlugin.Install();
        }

        Startup.Cards[0x000000000303] = Card(FusionTagProcessResult.ResultCode.INTERNAL_ERROR);
        var scanner = OpenScanner();
        FusionTagLibrary.SetCard(1, s_Homography);
        Assert.True(Show(CardFrame(WithChecksum(0x000000000303)), () => scanner.messageText.text == Text("FusionTagClient.Message.InternalServerError")));
        Assert.Equal(Text("FusionTagClient.ActionButton.TryAgain"), ActionText(scanner));
        Assert.False(scanner.cardInfoSlidein.activeSelf);

        // A tag that the server doesn't know: no button, "Card not recognised" for its 5 s while the card is
        // held, and then the video runs on, querying the card again.
        int queries = 0;
        Engine.Server.OnRPC("QueryTag", (connection, reader) =>
        {
            queries++;
            return new FusionTagProcessResult(FusionTagProcessResult.ResultCode.INVALID_DATA);
        }, typeof(FusionTagProcessResult));
        try
        {
            Engine.Press(scanner.actionButton.GetComponent<UnityEngine.UI.Button>());
            var frame = CardFrame(WithChecksum(0x000000000404));
            string notRecognised = Text("FusionTagClient.Message.CardNotRecognised");
            Assert.True(Show(frame, () => scanner.messageText.text == notRecognised));
            float shown = Time.realtimeSinceStartup;
            Assert.False(scanner.actionButton.activeSelf);
            Assert.True(Show(frame, () => scanner.messageText.text != notRecognised));
            Assert.InRange(Time.realtimeSinceStartup - shown, 4.9f, 6f);
            Assert.True(Show(frame, () => queries >= 2));
        }
        finally
        {
            Startup.ServeCards(Engine.Server);
        }
        CloseScanner(scanner);
    }

    [Fact]
    public void ATributeCardTakesADonationClampedToTheMilestoneAndThenToWhatThePlayerHas()
    {
        const ulong tag = 0x000000000505;
        var card = Card(FusionTagProcessResult.ResultCode.CONTRIBUTABLE);
        card.scannable = true;
        card.scanCount = 7;
        card.scansAtCurrentMilestone = 5;
        card.scansAtNextMilestone = 10;
        card.nextMilestonePerkPointsBonus = 50;
        card.perkType = TributeCardPerkType.XP;
        card.perkPoints = 5;
        card.totalPerkPoints = 1234;
        card.perkModifier = 0.25f;
        card.score = 9500;
        card.scoreAtCurrentMilestone = 10000;
        Startup.Cards[tag] = card;
        var scanner = OpenScanner();
        FusionTagLibrary.SetCard(1, s_Homography);
        var frame = CardFrame(WithChecksum(tag));
        Assert.True(Show(frame, () => scanner.messageText.text == Text("FusionTagClient.Message.CardIsOpenForContributions")));
        Assert.Equal(Text("FusionTagClient.ActionButton.ContributeToCard"), ActionText(scanner));
        Assert.False(scanner.cardInfoSlidein.activeSelf);
        var inventory = NetworkClient.ActiveClient.PlayerNetworkEntity.GetComponent<UserInventoryClient>();
        Startup.AddCurrency(Engine.Server, Engine.Server.Connections.Last(), 1, 3000 - inventory.GetCurrencyAmount(1));
        Assert.True(Engine.RunUntil(() => inventory.GetCurrencyAmount(1) == 3000));

        // The dialog shows the card's donation chart; 500 more reach the milestone.
        var tribute = scanner.tributeCardInterface;
        Engine.Press(scanner.actionButton.GetComponent<UnityEngine.UI.Button>());
        Assert.True(tribute.gameObject.activeSelf);
        Assert.False(tribute.m_roots[0].activeSelf);
        Assert.True(tribute.m_roots[1].activeSelf);
        Assert.Equal(Text("TributeCardPerkTypes.Type1"), tribute.perkTypeText.text);
        Assert.Equal(new[] { "Rex", "7", "5", "1,234", "+25.0%" }, tribute.m_textobjs.Select(text => text.text));
        Assert.Equal("9,500 / 10,000", tribute.m_DonationChartText[0].text);
        Assert.Equal(0.95f, tribute.m_DonationBar.windowX, 3);
        EngineHost.RunFrames(1);
        tribute.DonationButtons[0].onClick.Invoke();
        Assert.Equal("100", tribute.DonationAmountText.text);
        tribute.DonationButtons[1].onClick.Invoke();
        Assert.Equal("500", tribute.DonationAmountText.text);

        // Donated: the milestone is reached, and the dialog shows the scans to the next one.
        tribute.DonationButtons[5].onClick.Invoke();
        Assert.True(Engine.RunUntil(() => tribute.m_roots[0].activeSelf && inventory.GetCurrencyAmount(1) == 2500));
        Assert.Equal(10000, Startup.Cards[tag].score);
        Assert.Equal(new[] { "3", "+50 POWER" }, tribute.m_ScansRemainingText.Select(text => text.text));
        Assert.Equal(0.4f, tribute.m_ScansRemainingBar.windowX, 3);

        // The next milestone is 10,000 further on: a donation is held to the 2,500 the player has left.
        card.scoreAtPreviousMilestone = 10000;
        card.scoreAtCurrentMilestone = 20000;
        tribute.m_ExitButton.onClick.Invoke();
        Assert.False(tribute.gameObject.activeSelf);
        Assert.True(Show(frame, () => scanner.messageText.text == Text("FusionTagClient.Message.CardIsOpenForContributions")));
        Engine.Press(scanner.actionButton.GetComponent<UnityEngine.UI.Button>());
        Assert.Equal("0 / 10,000", tribute.m_DonationChartText[0].text);
        tribute.DonationButtons[2].onClick.Invoke();
        Assert.Equal("2,500", tribute.DonationAmountText.text);
        tribute.DonationButtons[4].onClick.Invoke();
        Assert.False(tribute.gameObject.activeSelf);
        Assert.Equal(Text("FusionTagClient.Message.ShowCardToCamera"), scanner.messageText.text);
        CloseScanner(scanner);
    }

    [Fact]
    public void AnAlreadyScannedCardsViewStatusShowsItsScansToTheNextMilestone()
    {
        const ulong tag = 0x000000000606;
        var card = Card(FusionTagProcessResult.ResultCode.ALREADY_SCANNED);
        card.scannable = true;
        card.scanCount = 7;
        card.scansAtCurrentMilestone = 5;
        card.scansAtNextMilestone = 10;
        Startup.Cards[tag] = card;
        var scanner = OpenScanner();
        FusionTagLibrary.SetCard(1, s_Homography);
        Assert.True(Show(CardFrame(WithChecksum(tag)), () => scanner.messageText.text == Text("FusionTagClient.Message.AlreadyScanned")));
        Assert.Equal(Text("FusionTagClient.ActionButton.ViewStatus"), ActionText(scanner));

        // The status is this card's: 3 scans to the next milestone.
        var tribute = scanner.tributeCardInterface;
        Engine.Press(scanner.actionButton.GetComponent<UnityEngine.UI.Button>());
        Assert.True(tribute.gameObject.activeSelf);
        Assert.True(tribute.m_roots[0].activeSelf);
        Assert.Equal("3", tribute.m_ScansRemainingText[0].text);
        tribute.m_ExitButton.onClick.Invoke();
        CloseScanner(scanner);
    }

    [Fact]
    public void ATrackedCardPlacesTheOverlayAndItsModelAndLosingItTellsTheServerHowLongItWasTracked()
    {
        ZoneTests.EnterZone();
        var scanner = OpenScannerInGame();
        var overlay = UnityEngine.Object.FindObjectOfType<AROverlay>();
        var frame = CardFrame(~0UL);
        FusionTagLibrary.SetTracked(1, s_Homography);
        Transform tracked = null;
        Assert.True(Show(frame, () => (tracked = GameObject.Find("ARTrackedObject-card_0001")?.transform) != null));
        // The card lies centred across the image, 5 pixels above its middle, facing the camera: its
        // centre is 5 units up at the focal length (554 pixels), and the model sits on it.
        Assert.Equal("arVirtualCamera", tracked.parent.name);
        Assert.Equal(0f, tracked.localPosition.x, 2);
        Assert.Equal(5f, tracked.localPosition.y, 2);
        Assert.Equal(554.26f, tracked.localPosition.z, 2);
        var model = tracked.Find("ARTrackedModel-Card model");
        Assert.Equal(Vector3.zero, model.localPosition);
        Assert.Equal(new Vector3(100f, 100f, 100f), model.localScale);
        Assert.Equal(Layers.ARCameraBit, model.gameObject.layer);
        Assert.NotNull(model.GetComponent<MeshRenderer>());

        // Taken away: the overlay drops it and the server hears how long it was tracked.
        int tracks = Startup.UntaggedTracks.Count;
        FusionTagLibrary.ClearTracked();
        Assert.True(Show(frame, () => Startup.UntaggedTracks.Count > tracks));
        Assert.Equal("card_0001", Startup.UntaggedTracks.Last().Key);
        Assert.InRange(Startup.UntaggedTracks.Last().Value, 0, 5000);
        Assert.True(Engine.RunUntil(() => GameObject.Find("ARTrackedObject-card_0001") == null));
        Engine.Press(scanner.gameObject, "CloseButton");
        Assert.True(Engine.RunUntil(() => !SceneManager.GetSceneByName("ARCamera").isLoaded && !GameCoreClient.IsGamePaused()));
    }

    /// <summary>The scanner's client, deactivated while it tracks a card and prepared and activated
    /// again, has no categories until batches are registered and load: its next frames run on
    /// without the card it tracked before.</summary>
    [Fact]
    public void AClientDeactivatedWhileTrackingACardRunsOnWhenActivatedAgain()
    {
        ZoneTests.EnterZone();
        var scanner = OpenScannerInGame();
        var client = UnityEngine.Object.FindObjectOfType<FusionTagClient>();
        var frame = CardFrame(~0UL);
        FusionTagLibrary.SetTracked(1, s_Homography);
        Assert.True(Show(frame, () => GameObject.Find("ARTrackedObject-card_0001") != null));

        var exceptions = AudioTests.Exceptions(() =>
        {
            client.deactivate();
            client.prepare();
            Assert.True(client.activate());
            int frames = 0;
            Assert.True(Show(frame, () => ++frames == 30));
        });
        Assert.Empty(exceptions);
        FusionTagLibrary.ClearTracked();
        Engine.Press(scanner.gameObject, "CloseButton");
        Assert.True(Engine.RunUntil(() => !SceneManager.GetSceneByName("ARCamera").isLoaded && !GameCoreClient.IsGamePaused()));
    }

    /// <summary>A finger on the screen where the model's middle shows in the AR image (720x540), or lifted.</summary>
    static void Touch(GameObject model, Vector2 moved, TouchPhase phase)
    {
        var camera = GameObject.Find("arVirtualCamera").GetComponent<Camera>();
        var collider = model.GetComponent<BoxCollider>();
        var point = camera.WorldToScreenPoint(model.transform.TransformPoint(collider.center));
        var position = new Vector2(point.x * Screen.width / 720f, point.y * Screen.height / 540f) + moved;
        Input.touches = new[] { new Touch { phase = phase, position = position } };
        EngineHost.RunFrames(1);
        Input.touches = null;
    }

    [Fact]
    public void APackagingCardShowsACarouselOfItsOrderThatTurnsWhenTheFrontCardIsSwipedAndTellsOfTheFrontCardWhenTapped()
    {
        ZoneTests.EnterZone();
        var scanner = OpenScannerInGame();
        var overlay = UnityEngine.Object.FindObjectOfType<AROverlay>();
        FusionTagLibrary.SetTracked(2, s_Homography);
        GameObject rig = null;
        Assert.True(Show(CardFrame(~0UL), () => (rig = GameObject.Find("ARTrackedModel-Interactive card rig")) != null
            && rig.GetComponent<CardCarousel.CarouselActiveState>() != null && rig.GetComponent<CardCarousel.CarouselActiveState>().CarouselActive));
        Func<int, GameObject> card = i => rig.FindChildGameObjectByName("ARTrackedModel-Interactive card0" + i);

        // The Mountain packaging's carousel shows cards 1, 4, 1 and 5 at first. Swiped right, the front card
        // turns away: the fourth comes to the front, and the third, now hidden, is drawn as another card
        // of the Mountain list.
        Touch(card(1), Vector2.zero, TouchPhase.Began);
        Touch(card(1), new Vector2(300f, 0f), TouchPhase.Ended);
        Assert.True(rig.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("SwipeRight01"));
        Assert.True(Engine.RunUntil(() => card(3).GetComponent<Renderer>().materials[0].mainTexture is RenderTexture));
        int hidden = GameObject.Find("cardCamera").GetComponentInChildren<UI3DCard>().m_CardID;
        Assert.Equal(Order.Mountain, GameCore.CardDatabase.CardDefinition(hidden).order1);
        Assert.DoesNotContain(hidden, new[] { 1, 5 });

        // Tapped, the new front card tells what it does in the game.
        Touch(card(4), Vector2.zero, TouchPhase.Began);
        Touch(card(4), Vector2.zero, TouchPhase.Ended);
        var popup = overlay.cardCarouselInfoPopup;
        Assert.True(popup.gameObject.activeSelf);
        Assert.Equal(GameCoreClient.TextDatabase.Text(5501), popup.CardName.text);
        Assert.Equal(Text("CardCarousel.IngameEffect"), popup.PopupDescription.text);
        Assert.StartsWith(GameCoreClient.TextDatabase.Text(5601), popup.CardDescription.text);
        Engine.Press(popup.gameObject, "Close");
        Engine.Press(scanner.gameObject, "CloseButton");
        Assert.True(Engine.RunUntil(() => !SceneManager.GetSceneByName("ARCamera").isLoaded && !GameCoreClient.IsGamePaused()));
    }
}
