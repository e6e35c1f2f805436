/*
 * Covers the client's platform hooks. These are the AppsFlyer setup and the events that server
 * RPCs trigger, the timed telemetry RPCs the client sends to the server, the account-linking
 * dialog for the old and the new device, the replies the linking calls give offline, and
 * daily-reward reminders sent through the Android Java bridge. ExpectEvent sends one server RPC
 * and waits for the SDK's last event. OpenAccountLinking moves through the front end to the
 * dialog. JavaCalls filters the bridge's recorded calls. Several pieces of state are shared across
 * tests: server RPC handlers, Startup.LinkingCodeSeconds, the log-out callback, Input.touches and
 * the bridge's call list. Each test sets these back in its finally block.
 */
using System.Collections.Generic;
using System.Linq;
using Framework;
using UnityEngine;
using Xunit;

public class PlatformTests
{
    /// <summary>
    /// Takes alternating keys and values. For example, Values("af_level", "7") gives { af_level:
    /// "7" }. An odd count throws when pairs[i + 1] is read, and a repeated key makes Add throw.
    /// </summary>
    static Dictionary<string, string> Values(params string[] pairs)
    {
        var values = new Dictionary<string, string>();
        for (int i = 0; i < pairs.Length; i += 2) values.Add(pairs[i], pairs[i + 1]);
        return values;
    }

    /// <summary>The server calls an AppsFlyerClient RPC on the player; the SDK gets the event.</summary>
    static void ExpectEvent(string rpcName, object[] parameters, string eventName, Dictionary<string, string> values)
    {
        var connection = Engine.Server.Connections.Last();
        // Records a placeholder event first. Without it, the wait below could be met by an earlier
        // event with the same name, since several calls in a row expect af_purchase.
        AppsFlyer.trackRichEvent("none", null);
        Engine.Server.SendRPC(connection, connection.networkEntity, rpcName, null, parameters);
        Assert.True(Engine.RunUntil(() => AppsFlyer.lastEventName == eventName));
        // The dictionaries are compared entry by entry, so extra or missing keys fail the test as
        // well as wrong values.
        Assert.Equal(values, AppsFlyer.lastEventValues);
    }

    [Fact]
    public void TheTitleSetsUpAnalyticsAndLoginTheServersEventsAndTheTelemetryFollow()
    {
        // The four checks that follow compare the SDK's settings with the client config, the
        // bundle ID and the debug flag.
        Engine.Boot();
        Assert.Equal(ClientConfig.Instance.appsFlyerDevKey, AppsFlyer.appsFlyerKey);
        Assert.Equal(Application.bundleIdentifier, AppsFlyer.appID);
        Assert.Equal(Debug.isDebugBuild, AppsFlyer.isDebug);
        Assert.True(AppsFlyer.appLaunchTracked);

        var fps = new List<int>();
        var moves = new List<Vector4>();
        var clicks = new List<string>();
        // Each handler reads its fields in the order the client wrote them and returns null, so no
        // reply goes back.
        Engine.Server.OnRPC("FPS", (connection, reader) => { fps.Add(reader.ReadInt32()); return null; });
        Engine.Server.OnRPC("MovementType", (connection, reader) =>
        {
            // Position x, y and z and then the joystick flag are packed into one Vector4. The flag
            // becomes w, checked below as 1 or 0.
            moves.Add(new Vector4(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadInt32()));
            return null;
        });
        Engine.Server.OnRPC("UIClick", (connection, reader) => { clicks.Add((string)NetworkInternal.DeserialiseObject(typeof(string), reader)); return null; });
        try
        {
            // Showing the character list is what logs af_login, and that event carries no values.
            var select = CharacterSelectTests.ShowList(CharacterSelectTests.Overview(1, "Hero", FigureId.INVALID, 100));
            Assert.Equal("af_login", AppsFlyer.lastEventName);
            Assert.Empty(AppsFlyer.lastEventValues);

            ExpectEvent("LevelAchieved", new object[] { 7 }, "af_level_achieved", Values("af_level", "7"));
            ExpectEvent("ClaimedToyForTheFirstTime", new object[] { 3 }, "af_purchase",
                Values("af_revenue", "43", "af_content_type", "figure", "af_content_id", "3", "af_currency", "USD", "af_quantity", "1"));
            // The two accessory calls differ in both arguments. The expected content type carries
            // the first argument and the content ID the second, and the expected revenue differs
            // between them.
            ExpectEvent("AccessoryAttachedForTheFirstTime", new object[] { 4u, 12u }, "af_purchase",
                Values("af_revenue", "5", "af_content_type", "accessory_4", "af_content_id", "12", "af_currency", "USD", "af_quantity", "1"));
            ExpectEvent("AccessoryAttachedForTheFirstTime", new object[] { 2u, 9u }, "af_purchase",
                Values("af_revenue", "7", "af_content_type", "accessory_2", "af_content_id", "9", "af_currency", "USD", "af_quantity", "1"));
            ExpectEvent("ClaimedCardForTheFirstTime", new object[0], "af_purchase",
                Values("af_revenue", "0.15", "af_content_type", "card", "af_currency", "USD", "af_quantity", "1"));
            ExpectEvent("CompletedTutorial", new object[] { "Combat" }, "af_tutorial_completion", Values("af_success", "1", "af_content_id", "Combat"));

            // The frame rate goes to the server every 5 seconds: 60 frames a second here.
            fps.Clear();
            float start = Time.unscaledTime;
            // After the clear, the first report can arrive at any time up to 5 seconds, and the
            // second comes 5 seconds after it. The elapsed time therefore falls between 5 and 10
            // seconds, plus a little slack for frames.
            Assert.True(Engine.RunUntil(() => fps.Count == 2));
            Assert.InRange(Time.unscaledTime - start, 5f, 10.1f);
            Assert.InRange(fps[1], 59, 60);

            // In the zone, the player's position and whether the joystick is on, every 2 seconds.
            Engine.Press(select.m_PlayButton);
            Assert.True(Engine.RunUntil(() => PlayerBase.Player != null && !GameCoreClient.isLoading));
            moves.Clear();
            // Waiting for two reports after the clear means the one checked was sent after the
            // player was placed in the zone.
            Assert.True(Engine.RunUntil(() => moves.Count == 2));
            // The player settles on the floor between the report and now.
            var position = PlayerBase.Player.transform.position;
            Assert.InRange(Vector3.Distance(position, new Vector3(moves[1].x, moves[1].y, moves[1].z)), 0f, 0.05f);
            // w is 1 when the joystick is enabled and 0 when it is not.
            Assert.Equal(InputHub.IsJoystickEnabled ? 1f : 0f, moves[1].w);

            // A tap in the open is over no UI; a tap on the HUD's side bar, found by the HUD canvas's
            // raycaster: the name of the object under it.
            foreach (var tap in new[] { new Vector2(640f, 360f), new Vector2(40f, 300f) })
            {
                // Each touch is set for exactly one frame and then cleared, so each tap is seen
                // once as a Began phase.
                Input.touches = new[] { new Touch { phase = TouchPhase.Began, position = tap } };
                EngineHost.RunFrames(1);
                Input.touches = null;
            }
            // Only one report is expected: the first tap, in the middle of the screen, hits no UI
            // and sends nothing.
            Assert.True(Engine.RunUntil(() => clicks.Count == 1));
            Assert.Equal("SideBarMenu", clicks.Single());
            ZoneTests.QuitToTitle();
        }
        finally
        {
            Input.touches = null;
            // The handlers are replaced with ones that record nothing, so later tests do not add
            // to these lists.
            Engine.Server.OnRPC("UIClick", (connection, reader) => null);
            Engine.Server.OnRPC("FPS", (connection, reader) => null);
            Engine.Server.OnRPC("MovementType", (connection, reader) => null);
        }
    }

    static string Text(AccountLinkingUI.AccountLinkingUIText text) { return AccountLinkingUI.GetText(text); }

    /// <summary>The player presses the button that gives that answer in the layout shown.</summary>
    static void Press(AccountLinkingUI ui, string answer) { Engine.Press(ui.ButtonGroups.Single(group => group.activeSelf), answer); }

    /// <summary>The player presses the front-end settings' link button.</summary>
    static AccountLinkingUI OpenAccountLinking()
    {
        var frontend = Object.FindObjectOfType<UIFrontend>();
        var settings = frontend.GetComponentInChildren<UIFrontendSettings>(true);
        // The settings panel is closed after LinkAccount is pressed, so the dialog is checked on
        // its own under the front-end root.
        Engine.Press(frontend.m_LoginDialog, "MainMenu/Settings");
        Engine.Press(settings.gameObject, "LinkAccount");
        Engine.Press(settings.gameObject, "Close");
        var ui = Object.FindObjectOfType<AccountLinkingUI>();
        Assert.Equal("FRONTEND_Root", ui.transform.parent.name);
        // Group 4 holds the old-or-new question. Waiting for UserClient as well ensures the
        // linking RPCs have a client to go through.
        Assert.True(Engine.RunUntil(() => ui.ButtonGroups[4].activeSelf && GameCoreClient.UserClient != null));
        Assert.Equal(Text(AccountLinkingUI.AccountLinkingUIText.Title_LinkAccount), ui.TitleText.text);
        Assert.Equal(Text(AccountLinkingUI.AccountLinkingUIText.Prompt_OldOrNew), ui.PromptText.text);
        Assert.Equal("Old Device", ui.LeftButtonText.text);
        Assert.Equal("New Device", ui.RightButtonText.text);
        Assert.True(SystemClient.Instance.IsLoggedIn);
        return ui;
    }

    [Fact]
    public void TheOldDeviceShowsACodeWithItsCountdownAndTheNewDeviceConsumesItAndLinks()
    {
        Engine.Boot();
        int loads = Engine.FrontEndLoads;
        GameCoreClient.QuitToTitle();
        // Returning to the title is confirmed by the front-end load counter going up, not only by
        // the front end existing.
        Assert.True(Engine.RunUntil(() => Engine.FrontEndLoads > loads && Object.FindObjectOfType<UIFrontend>() != null && !GameCoreClient.isLoading));
        // The log-out callback is saved because the linking flow logs out, and it is put back in
        // the finally block.
        var onLogOut = SystemClient.Instance.OnDisconnectionLogOut;
        try
        {
            // The old device: not another Google Play device, so the start's server issues a code,
            // counting down its 2 seconds; once it has expired, OK asks for a fresh one, and OK on
            // that closes and logs out.
            Startup.LinkingCodeSeconds = 2;
            var ui = OpenAccountLinking();
            Press(ui, "Custom1");
            Assert.True(ui.ButtonGroups[2].activeSelf);
            Assert.Equal(Text(AccountLinkingUI.AccountLinkingUIText.Prompt_AnotherGooglePlayDevice), ui.PromptText.text);
            Press(ui, "No");
            Assert.True(ui.LoadingSpinner.activeSelf);
            Assert.True(Engine.RunUntil(() => ui.LargePromptText.gameObject.activeSelf));
            // The first code is kept so the later wait can tell that a new code was issued.
            string expired = ui.LargePromptText.text;
            Assert.Equal(8, expired.Length);
            Assert.Equal(Text(AccountLinkingUI.AccountLinkingUIText.Title_EnterCodeOnOtherDevice), ui.TitleText.text);
            // With a 2-second life, the timer reaches "00:01" before the code expires.
            Assert.True(Engine.RunUntil(() => ui.TimerText.text == "00:01"));
            Assert.True(Engine.RunUntil(() => ui.PromptText.text == Text(AccountLinkingUI.AccountLinkingUIText.Error_CodeExpired)));
            Assert.Equal(Text(AccountLinkingUI.AccountLinkingUIText.Title_Failed), ui.TitleText.text);
            // The lifetime is raised before OK is pressed, so the fresh code does not expire
            // during the rest of the test.
            Startup.LinkingCodeSeconds = 300;
            Press(ui, "Ok");
            Assert.True(Engine.RunUntil(() => ui.TimerText.gameObject.activeSelf && ui.LargePromptText.text != expired));
            string code = ui.LargePromptText.text;
            // With 300 seconds, the timer reads about 05:00, and that starts with "0".
            Assert.StartsWith("0", ui.TimerText.text);
            Press(ui, "Ok");
            // Unity's overloaded equality makes a destroyed dialog compare equal to null.
            Assert.True(Engine.RunUntil(() => ui == null));
            Assert.False(SystemClient.Instance.IsLoggedIn);

            // The new device: a code of the wrong length is refused with no call; the typed code goes
            // upper-cased, and once confirmed the account is linked and the game returns to the title.
            ui = OpenAccountLinking();
            Press(ui, "Custom2");
            Press(ui, "No");
            Assert.True(ui.InputField.gameObject.activeSelf && ui.ButtonGroups[1].activeSelf);
            Assert.Equal(Text(AccountLinkingUI.AccountLinkingUIText.Title_EnterCodeFromOtherDevice), ui.TitleText.text);
            // The placeholder and the character limit both match the eight-character codes the
            // server issues.
            Assert.Equal("XXXXXXXX", ui.PlaceholderText.text);
            Assert.Equal(8, ui.InputField.characterLimit);
            ui.InputField.text = "qx7z";
            Press(ui, "Ok");
            Assert.Equal(Text(AccountLinkingUI.AccountLinkingUIText.Error_CodeNotValid), ui.PromptText.text);
            Press(ui, "Ok");
            // A code the server never issued is refused, and OK asks for the code again.
            ui.InputField.text = "qx7z2kpa";
            Press(ui, "Ok");
            Assert.True(Engine.RunUntil(() => ui.PromptText.text == Text(AccountLinkingUI.AccountLinkingUIText.Error_CodeNotFoundOrExpired)));
            Press(ui, "Ok");
            ui.InputField.text = code.ToLower();
            Press(ui, "Ok");
            Assert.True(Engine.RunUntil(() => ui.PromptText.text == Text(AccountLinkingUI.AccountLinkingUIText.Prompt_AreYouSure)));
            Assert.True(ui.ButtonGroups[1].activeSelf);
            // The load count is read just before the final OK, so the wait below only passes on
            // the reload that the linking causes.
            loads = Engine.FrontEndLoads;
            Press(ui, "Ok");
            Assert.True(Engine.RunUntil(() => Engine.FrontEndLoads > loads && !GameCoreClient.isLoading));
            Assert.True(ui == null);
            Assert.False(SystemClient.Instance.IsLoggedIn);
        }
        finally
        {
            // The code lifetime is reset here too, in case an assertion failed while it was set to
            // 2.
            Startup.LinkingCodeSeconds = 300;
            SystemClient.Instance.OnDisconnectionLogOut = onLogOut;
        }
    }

    [Fact]
    public void OfflineTheAccountLinkingCallsFailNotConnectedWithoutAsking()
    {
        Engine.Boot();
        // The entity belongs to no client connection, so the linking calls cannot reach a server.
        var offline = new GameObject("OfflinePlayer");
        offline.AddComponent<NetworkEntity>();
        var client = offline.AddComponent<AccountLinkingClient>();
        try
        {
            CreateAccountLinkingCodeReply create = null;
            ConsumeAccountLinkingCodeReply consume = null;
            LinkAccountReply link = null;
            // The results are checked right after the calls with no waiting, so each callback must
            // already have run by the time its call returns.
            client.CreateAccountLinkingCode(reply => create = reply);
            client.ConsumeAccountLinkingCode("QX7Z2KPA", reply => consume = reply);
            client.LinkAccount(reply => link = reply);
            Assert.Equal(CreateAccountLinkingCodeReplyCode.FailedNotConnectedToServer, create.Result);
            Assert.Null(create.ClaimCode);
            Assert.Equal(-1, create.TtlSeconds);
            Assert.Equal(ConsumeAccountLinkingCodeReplyCode.FailedNotConnectedToServer, consume.Result);
            Assert.Equal(LinkAccountReplyCode.FailedNotConnectedToServer, link.Result);
        }
        finally
        {
            Object.Destroy(offline);
            // Object.Destroy takes effect at the end of the frame, so one frame is run to make
            // sure the object is gone before the next test.
            EngineHost.RunFrames(1);
        }
    }

    static AndroidJavaBridge.JavaCall[] JavaCalls(string member, AndroidJavaObject target = null)
    {
        // A null target matches calls on any Java object. Otherwise only calls made on that exact
        // object are kept.
        return AndroidJavaBridge.Calls.Where(c => c.member == member && (target == null || c.target == target)).ToArray();
    }

    [Fact]
    public void TheServersDailyRewardStateCancelsTheGroupAndSchedulesItsRemindersOnTheAndroidSide()
    {
        LoginTests.LogInOnce();
        Assert.True(Engine.RunUntil(() => NetworkClient.ActiveClient.PlayerNetworkEntity != null));
        var connection = Engine.Server.Connections.Last();
        // Both values are in milliseconds, so one day is 86,400,000.
        long time = 1767225600000, day = 24L * 60 * 60 * 1000;
        var group = new[] { 65537, 65538, 65539, 65540 };
        // Calls recorded earlier are dropped, so the counts below only include this RPC's calls.
        AndroidJavaBridge.ClearCalls();
        try
        {
            // Nothing waits to be claimed: the reward's reminder and the three overdue ones, after the
            // group's four are cancelled.
            Engine.Server.SendRPC(connection, connection.networkEntity, "SetDailyRewardsNotificationState", null, false, time);
            Assert.True(Engine.RunUntil(() => JavaCalls("requestNotification").Length == 4));
            Assert.Equal(group, JavaCalls("cancelNotification").Select(c => (int)c.args[0]));
            // The last cancel comes before the first request, so all four notifications are
            // cancelled before any is scheduled again.
            Assert.True(AndroidJavaBridge.Calls.ToList().FindLastIndex(c => c.member == "cancelNotification") < AndroidJavaBridge.Calls.ToList().FindIndex(c => c.member == "requestNotification"));
            var requests = JavaCalls("requestNotification");
            Assert.Equal(group, requests.Select(c => (int)c.args[0]));
            // The reminders are set at 0, 2, 7 and 14 days after the given time. For example, the
            // second is time + 172,800,000.
            Assert.Equal(new[] { time, time + 2 * day, time + 7 * day, time + 14 * day }, requests.Select(c => (long)c.args[1]));
            Assert.All(requests, c => Assert.True((bool)c.args[2]));

            var texts = new[] { "Your daily reward is ready to claim!", "Your daily reward has been waiting for two days.",
                "Your daily reward has been waiting for a week.", "Your daily reward has been waiting for two weeks." };
            for (int i = 0; i < requests.Length; i++)
            {
                var bundle = (AndroidJavaObject)requests[i].args[3];
                // The string and int extras are taken from the calls made on each request's own
                // bundle, so one reminder's extras cannot stand in for another's.
                var strings = JavaCalls("putString", bundle).ToDictionary(c => (string)c.args[0], c => c.args[1]);
                var ints = JavaCalls("putInt", bundle).ToDictionary(c => (string)c.args[0], c => c.args[1]);
                Assert.Equal("Daily Reward", strings[NotificationsAndroid.EXTRA_CONTENT_TITLE]);
                Assert.Equal(texts[i], strings[NotificationsAndroid.EXTRA_CONTENT_TEXT]);
                // unchecked is needed because the hex literal is a uint above int.MaxValue, and
                // the comparison is against the int the client stores.
                Assert.Equal(unchecked((int)0xFF00A9D9), ints[NotificationsAndroid.EXTRA_LED_COLOUR]);
                Assert.Equal(200, ints[NotificationsAndroid.EXTRA_LED_ON_MS]);
                Assert.Equal(200, ints[NotificationsAndroid.EXTRA_LED_OFF_MS]);
                // Single also asserts that each bundle receives exactly one boolean extra.
                Assert.Equal(false, JavaCalls("putBoolean", bundle).Single().args[1]);
            }

            // A reward waits: only the overdue reminders.
            AndroidJavaBridge.ClearCalls();
            Engine.Server.SendRPC(connection, connection.networkEntity, "SetDailyRewardsNotificationState", null, true, time);
            Assert.True(Engine.RunUntil(() => JavaCalls("requestNotification").Length == 3));
            Assert.Equal(group, JavaCalls("cancelNotification").Select(c => (int)c.args[0]));
            // With a reward waiting, all four notifications are still cancelled, but only the last
            // three in the group are scheduled again.
            Assert.Equal(group.Skip(1), JavaCalls("requestNotification").Select(c => (int)c.args[0]));
        }
        finally
        {
            AndroidJavaBridge.ClearCalls();
        }
    }
}
