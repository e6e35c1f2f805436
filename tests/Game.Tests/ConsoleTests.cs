/*
 * Tests the logging layer and the browser console that a host serves over WebSockets. The first
 * test gives a logger a level and an extended level, then checks what the engine log and the
 * handlers registered here receive, including under the global override. The other two tests start
 * a WebSocketServer on a free loopback port and connect clients that queue every JSON message.
 * They then advance the engine with RunUntil until the expected reply arrives. Each test restores
 * the shared state it changes in a finally block: the override level, the logger level, the
 * recording flag and the server object.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Framework;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class ConsoleTests
{
    /// <summary>
    /// Gate for Record. It is true only inside the first test's try block, so lines logged by other
    /// tests never land in s_Handled.
    /// </summary>
    static bool s_Recording;
    /// <summary>
    /// Entries read "type message", for example "Warning loud", without the logger's tag.
    /// </summary>
    static readonly List<string> s_Handled = new List<string>();

    /// <summary>Logging keeps its handlers for good: this one records only while a test runs.</summary>
    static void Record(string message, string stackTrace, LogType type)
    {
        if (s_Recording) s_Handled.Add(type + " " + message);
    }

    /// <summary>
    /// The static constructor runs once, before the class is first used, so each of the two
    /// handlers is added only once per process.
    /// </summary>
    static ConsoleTests()
    {
        Logging.AddLogHandler(LogType.Warning, Record);
        Logging.AddLogHandler(LogType.Log, Record);
    }

    [Fact]
    public void ALoggerWritesWhatItsLevelAllowsAndItsHandlersGetWhatItsExtendedLevelLetsThrough()
    {
        Engine.Boot();
        var output = new List<string>();
        Application.LogCallback engineLog = (condition, stackTrace, type) => output.Add(type + " " + condition);
        var level = Logging.OverrideLoggingLevel;
        Application.logMessageReceived += engineLog;
        s_Recording = true;
        try
        {
            // Warnings and worse reach the engine's log and, with the extended level Warning, the handlers.
            var logger = Logging.GetLogger(typeof(ConsoleTests), LogType.Warning, LogType.Warning);
            // Asking again by type alone returns the same instance, so loggers are cached per type
            // and keep the levels they were created with.
            Assert.Same(logger, Logging.GetLogger(typeof(ConsoleTests)));
            logger.Log("quiet");
            logger.LogWarning("loud");
            // The engine line carries the "ConsoleTests: " tag, while the handler got the bare
            // message; "quiet", at Log, was below Warning and reached neither.
            Assert.Equal(new[] { "Warning ConsoleTests: loud" }, output);
            Assert.Equal(new[] { "Warning loud" }, s_Handled);

            // The override level applies to every logger; its filter to the one tag, whatever its case.
            Logging.OverrideLoggingLevel = LogType.Log;
            // With the override at Log, "quiet" now reaches the engine log. The handlers' last
            // entry is still "Warning loud", so the extended level Warning keeps filtering them.
            logger.Log("quiet");
            Assert.Equal("Log ConsoleTests: quiet", output.Last());
            Assert.Equal("Warning loud", s_Handled.Last());
            // The tag matches without regard to case, and a tag that no logger has does not match.
            Assert.True(Logging.OverrideLoggingLevelFilter("consoletests", LogType.Error));
            Assert.False(Logging.OverrideLoggingLevelFilter("NoSuchLogger", LogType.Error));
            output.Clear();
            logger.LogWarning("loud");
            logger.LogError("broken");
            Assert.Equal(new[] { "Error ConsoleTests: broken" }, output);
        }
        finally
        {
            s_Recording = false;
            s_Handled.Clear();
            Application.logMessageReceived -= engineLog;
            // Puts back the override read before the try block, since it applies to every logger
            // in later tests.
            Logging.OverrideLoggingLevel = level;
        }
    }

    /// <summary>The web console as a host starts it: a WebSocketServer on a loopback port with the console
    /// and the scene hierarchy subscriber.</summary>
    static WebSocketServer StartConsole(int port)
    {
        var server = new GameObject("WebConsoleHost").AddComponent<WebSocketServer>();
        // The server listens only on the loopback address, which Connect reaches as 127.0.0.1.
        server.CreateServer(IPAddress.Loopback, port);
        server.AddWebSocketService("/console", new WebConsole());
        server.AddWebSocketService("/scene", new JsonSceneHierarchySubscriber());
        server.StartServer();
        return server;
    }

    static WebSocketSharp.WebSocket Connect(int port, string path, ConcurrentQueue<JObject> received)
    {
        var client = new WebSocketSharp.WebSocket("ws://127.0.0.1:" + port + path);
        // OnMessage runs on the client's own thread, which is why a ConcurrentQueue collects the
        // parsed messages.
        client.OnMessage += (sender, e) => received.Enqueue(JObject.Parse(e.Data));
        client.Connect();
        return client;
    }

    static string LogData(ConcurrentQueue<JObject> received)
    {
        // Yields "" until some "updateLog" message has arrived, so the Contains checks inside
        // RunUntil just stay false instead of throwing.
        return received.LastOrDefault(m => (string)m["type"] == "updateLog")?.Value<string>("logData") ?? "";
    }

    [Fact]
    public void AConsoleClientListsTheCommandsSetsALoggersLevelAndGetsTheSceneTree()
    {
        Engine.Boot();
        int port = Startup.FreePort();
        var server = StartConsole(port);
        var logger = Logging.GetLogger(typeof(GameLoader));
        // Saved so the finally block can undo the setlogginglevel command, which changes this
        // shared logger.
        var level = logger.filterLogType;
        var frontEnd = Object.FindObjectOfType<UIFrontend>().gameObject;
        // Two siblings with one name under the front end check that the scene tree does not merge
        // them.
        var twins = new[] { new GameObject("Twin"), new GameObject("Twin") };
        foreach (var twin in twins) twin.transform.SetParent(frontEnd.transform);
        var received = new ConcurrentQueue<JObject>();
        var scenes = new ConcurrentQueue<JObject>();
        var console = Connect(port, "/console", received);
        var sceneClient = Connect(port, "/scene", scenes);
        try
        {
            console.Send("{\"type\":\"command\",\"command\":\"help\"}");
            Assert.True(Engine.RunUntil(() => LogData(received).Contains("setlogginglevel : Set the logging level to the specified value")));
            Assert.Contains("help : Lists all console commands", LogData(received));
            Assert.Contains("clear : Clears the console", LogData(received));

            // A logger and then its level, as the command's help says.
            console.Send("{\"type\":\"command\",\"command\":\"setlogginglevel GameLoader Error\"}");
            Assert.True(Engine.RunUntil(() => LogData(received).Contains("Set GameLoader logging level to Error")));
            Assert.Equal(LogType.Error, logger.filterLogType);
            console.Send("{\"type\":\"command\",\"command\":\"setlogginglevel GameLoader Loud\"}");
            Assert.True(Engine.RunUntil(() => LogData(received).Contains("Unknown log level: Loud")));

            // The subscriber sends the loaded scenes with their root objects and children.
            Assert.True(Engine.RunUntil(() => scenes.Any(m => (string)m["type"] == "scene")));
            var tree = (JObject)scenes.First(m => (string)m["type"] == "scene")["data"];
            // The tree is keyed by scene name, then object name, and each node's "_id" is the
            // object's instance ID.
            Assert.Equal(frontEnd.GetInstanceID(), (int)tree["UIFrontend"][frontEnd.name]["_id"]);
            Assert.NotNull(tree["UIFrontend"][frontEnd.name]["LoginDialog"]);

            // Siblings that share a name both reach the client.
            var twinIds = ((JObject)tree["UIFrontend"][frontEnd.name]).Properties().Where(p => p.Name.StartsWith("Twin")).Select(p => (int)p.Value["_id"]);
            Assert.Equal(twins.Select(twin => twin.GetInstanceID()), twinIds);
        }
        finally
        {
            console.Close();
            sceneClient.Close();
            // Waits until queued close actions have run and no sessions remain, so destroying the
            // server does not cut a close short.
            Engine.RunUntil(() => server.closeActions.Count == 0 && server.Server.WebSocketServices.SessionCount == 0);
            Object.Destroy(server.gameObject);
            foreach (var twin in twins) Object.Destroy(twin);
            // Object.Destroy takes effect at the end of a frame, so one frame completes it before
            // the next test.
            EngineHost.RunFrames(1);
            logger.filterLogType = level;
        }
    }

    [Fact]
    public void ALineLoggedBeforeALeftClientsCloseIsHandledReachesNoCaller()
    {
        Engine.Boot();
        int port = Startup.FreePort();
        var server = StartConsole(port);
        var received = new ConcurrentQueue<JObject>();
        var console = Connect(port, "/console", received);
        try
        {
            console.Send("{\"type\":\"command\",\"command\":\"help\"}");
            Assert.True(Engine.RunUntil(() => LogData(received).Contains("help : Lists all console commands")));

            // The client has gone and its close waits for the next frame: the line is logged all the same.
            console.Close();
            // SpinWait advances no engine frame, so the session is gone while its close still
            // waits in closeActions when the next line is logged.
            Assert.True(SpinWait.SpinUntil(() => server.Server.WebSocketServices.SessionCount == 0, 10000), "the session is still open");
            Debug.Log("A line while the console client leaves");
            // The test passes when both lines are logged and the close is handled without an
            // exception.
            Assert.True(Engine.RunUntil(() => server.closeActions.Count == 0), "the close was not handled");
            Debug.Log("A line after it left");
        }
        finally
        {
            Object.Destroy(server.gameObject);
            EngineHost.RunFrames(1);
        }
    }
}
