/*
 * Checks that bug reports and client error reports are posted as JSON to a local listener.
 * WithListener boots the client and saves the two report URLs from ClientConfig. It then starts a
 * listener, runs the test body, and in a finally block restores the URLs and stops the listener.
 * Received filters the listener's reports by path ("bug" or "error") and parses each body, so the
 * tests can assert on fields such as short_message, level and the device id.
 */
using System;
using System.Linq;
using Framework;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class ReportTests
{
    /// <summary>Runs the action with the client's report URLs pointing at a listener, and restores them.</summary>
    static void WithListener(Action<ReportListener> action)
    {
        Engine.Boot();
        // Both URLs are read before the listener starts, so the finally block can put them back.
        string bugURL = ClientConfig.Instance.bugReportURL, errorURL = ClientConfig.Instance.clientErrorReportURL;
        var listener = Startup.StartReportListener();
        try
        {
            action(listener);
        }
        finally
        {
            ClientConfig.Instance.bugReportURL = bugURL;
            ClientConfig.Instance.clientErrorReportURL = errorURL;
            listener.Stop();
        }
    }

    static JObject[] Received(ReportListener listener, string path)
    {
        // Keys are the paths posted to; each value is parsed as a JSON object, so a body that
        // isn't JSON throws here.
        return listener.Reports.Where(r => r.Key == path).Select(r => JObject.Parse(r.Value)).ToArray();
    }

    [Fact]
    public void ABugReportFromTheHudPostsTheTypedTextWithTheDeviceAndThePlayer()
    {
        WithListener(listener =>
        {
            ZoneTests.EnterZone();
            try
            {
                // The in-game settings' bug button opens the form under the HUD.
                var settings = SettingsTests.OpenSettings();
                InGame.Press(settings, "BugReportButton");
                var form = UnityEngine.Object.FindObjectOfType<BugReportingClient>();
                // The form hangs under the HUD root, not under the settings screen.
                Assert.Equal("_HUD_Root", form.transform.parent.name);
                form.ReportInput.text = "The door does not open";
                InGame.Press(form, "SubmitButton");
                InGame.Press(settings, "CloseButton");
                // Closing the settings also hides the reporter.
                Assert.False(BugReportingClient.ShowReporter);
                // Comparing form to null uses Unity's destroyed-object equality, so this also
                // waits for the form to be destroyed.
                Assert.True(Engine.RunUntil(() => Received(listener, "bug").Length == 1 && form == null));

                var report = Received(listener, "bug")[0];
                Assert.Equal("The door does not open", (string)report["short_message"]);
                // Bug reports carry level 6, while the logged error in the next test carries level
                // 3.
                Assert.Equal(6, (int)report["level"]);
                Assert.Equal("", (string)report["_reproduction"]);
                Assert.Equal(0, (int)report["_bug_severity"]);
                Assert.Equal(SystemInfo.deviceModel, (string)report["_device_model"]);
                Assert.Equal(DeviceId.GetDeviceId(1), (string)report["_device_id"]);
                Assert.Equal(DeviceId.GetDeviceKey(1), (string)report["_device_key"]);
                Assert.Equal(ClientConfig.Instance.clientVersion, (string)report["_version"]);
                Assert.Equal("UIGameScene", (string)report["_active_scene"]);
                Assert.Equal("Hero (1)", (string)report["_character_name"]);
                Assert.Equal(1, (int)report["_character_db_id"]);
            }
            finally
            {
                ZoneTests.QuitToTitle();
            }
        });
    }

    [Fact]
    public void AnErrorLoggedThroughAFrameworkLoggerPostsAClientErrorReport()
    {
        WithListener(listener =>
        {
            // An error logged through the Framework logger, not straight through Unity, still
            // reaches the error report.
            Logging.GetLogger(typeof(ReportTests)).LogError("Something broke");
            Assert.True(Engine.RunUntil(() => Received(listener, "error").Length == 1));

            var report = Received(listener, "error")[0];
            Assert.Equal("Something broke", (string)report["short_message"]);
            // full_message includes the name of the class that logged.
            Assert.Contains("ReportTests", (string)report["full_message"]);
            Assert.Equal("Error", (string)report["_log_type"]);
            Assert.Equal(3, (int)report["level"]);
            Assert.Equal(DeviceId.GetDeviceId(1), (string)report["_device_id"]);
            Assert.Equal(ClientConfig.Instance.clientVersion, (string)report["_version"]);
            Assert.Equal("UIFrontend", (string)report["_active_scene"]);

            // Warnings stay at home: the logger's extended level lets only errors through.
            Logging.GetLogger(typeof(ReportTests)).LogWarning("Something odd");
            // Ten frames give a warning time to be posted; the count must still be one.
            EngineHost.RunFrames(10);
            Assert.Single(Received(listener, "error"));
        });
    }

    [Fact]
    public void OnADeviceWithNoIdTheFirstErrorReportSavesTheNewIdAndReportsTheMissingIdOnce()
    {
        WithListener(listener =>
        {
            // The pref key is the prefix plus device index 1, matching GetDeviceId(1).
            const string key = DeviceId.DEVICE_ID_PREF_PREFIX + "1";
            // The id is saved and then deleted, so the device has none; the finally block restores
            // it.
            string saved = PlayerPrefs.GetString(key);
            PlayerPrefs.DeleteKey(key);
            try
            {
                Logging.GetLogger(typeof(ReportTests)).LogError("First error");
                // Two reports are expected: the logged error and one about the missing id.
                Assert.True(Engine.RunUntil(() => Received(listener, "error").Length == 2));
                // Extra frames let any further report arrive, so the check below proves there are
                // exactly two.
                EngineHost.RunFrames(10);

                var reports = Received(listener, "error");
                // The messages are sorted because the order of arrival isn't fixed.
                Assert.Equal(new[] { "Failed to get a device ID", "First error" }, reports.Select(r => (string)r["short_message"]).OrderBy(m => m));
                string id = PlayerPrefs.GetString(key);
                Assert.NotEqual("", id);
                // Both reports carry the newly saved id, including the one about the missing id.
                Assert.All(reports, r => Assert.Equal(id, (string)r["_device_id"]));
            }
            finally
            {
                PlayerPrefs.SetString(key, saved);
            }
        });
    }
}
