/*
 * Serves a console over a websocket, giving each session its own command context, log buffer,
 * command history and log-level filter. WebConsole creates a WebConsoleUserState when a session
 * opens, dispatches incoming JSON messages on their type field, and passes tokenised command lines
 * to that state. The state looks the command up in the shared WebCommandManager and invokes it
 * with itself as context. WebCommandManager extends delegate creation so command methods can take
 * the web manager and user state directly. Unity log messages go to each session whose filter
 * holds the message's level, and every log change resends that session's whole log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using UnityEngine;
using WebSocketSharp;

namespace Framework
{
    /// <summary>
    /// User state for the web console which recreates a full command context to have its own command history
    /// and log
    /// </summary>
    public class WebConsoleUserState : CommandContext
    {
        private const string COMMAND_OUTPUT_PREFIX = "> ";
        /// <summary>
        /// The log keeps at most 200 entries and the command history at most 20; in both, the
        /// oldest entry is dropped first once the limit is passed.
        /// </summary>
        private const int MAX_HISTORY_LINES = 200;
        private const int MAX_HISTORY = 20;

        private string id;
        private WebConsole webConsole;

        /// <summary>
        /// Contains a queue of previously run commands for this user up to the MAX_HISTORY count
        /// </summary>
        public List<string> commandHistory = new List<string>();

        /// <summary>
        /// Log history recorded for this user up to the MAX_HISTORY_LINES count
        /// </summary>
        public List<string> logHistory = new List<string>();

        /// <summary>
        /// User controllable state listing which log classification types should be shown in the log for this user
        /// </summary>
        public HashSet<LogType> validLogLevels = new HashSet<LogType>();

        /// <summary>
        /// Every Unity log level starts enabled; the client turns levels on and off with logLevel
        /// messages.
        /// </summary>
        public WebConsoleUserState(string _id, WebConsole _webConsole)
        {
            this.id = _id;
            this.webConsole = _webConsole;

            // Log all levels by default
            this.validLogLevels.Add(LogType.Exception);
            this.validLogLevels.Add(LogType.Error);
            this.validLogLevels.Add(LogType.Assert);
            this.validLogLevels.Add(LogType.Warning);
            this.validLogLevels.Add(LogType.Log);
        }

        private void LogInner(string text)
        {
            // Each entry is stamped with local time; a message containing newlines counts as one
            // entry toward the cap, so the text sent can run to more than 200 lines.
            logHistory.Add($"{DateTime.Now:yyyy/MM/dd HH:mm:ss}: {text}");
            if (logHistory.Count > MAX_HISTORY_LINES)
            {
                logHistory.RemoveAt(0);
            }
        }

        /// <summary>
        /// Each call resends the whole log, so logging many lines one at a time sends many full
        /// updates; LogMulti adds them all and sends once.
        /// </summary>
        public override void Log(string text)
        {
            LogInner(text);
            SendLogUpdate();
        }

        public void LogCommand(string command)
        {
            // The leading newline puts a blank line before each echoed command, so "help" shows as
            // an empty line followed by "> help".
            Log($"\n{COMMAND_OUTPUT_PREFIX}{command}");
        }

        public void LogMulti(IEnumerable<string> lines)
        {
            foreach (var line in lines)
            {
                LogInner(line);
            }

            SendLogUpdate();
        }

        public void Clear()
        {
            this.logHistory.Clear();
            SendLogUpdate();
        }

        /// <summary>
        /// The full history is joined with newlines and sent every time, not just the newest entry.
        /// </summary>
        public void SendLogUpdate()
        {
            webConsole.SendJsonToSession(this.id, "updateLog", new JObject(
                new JProperty("logData", string.Join("\n", logHistory.ToArray()))
            ));
        }

        public void RunCommand(string[] commandTokens)
        {
            // An empty token array, as from a blank line, does nothing. Only the command name is
            // recorded, and only when the command exists; the newest entry sits at index 0, which
            // is what the commandHistory message's index refers to.
            if (commandTokens.Length > 0)
            {
                if (!webConsole.commandManager.commands.TryGetValue(commandTokens[0], out var cmd))
                {
                    this.Log($"Command {commandTokens[0]} not found");
                    return;
                }

                commandHistory.Insert(0, commandTokens[0]);
                if (commandHistory.Count > MAX_HISTORY)
                {
                    commandHistory.RemoveAt(commandHistory.Count - 1);
                }

                // Arguments exclude the command name: "spawn a b" calls the command with ["a",
                // "b"], the shared manager and this state as its context.
                cmd.commandAction(commandTokens.Skip(1).ToArray(), webConsole.commandManager, this);
            }
        }
    }

    /// <summary>
    /// Command manager extension to the admin framework which supports notifying the subscribing web client of
    /// responses and results via the user state.
    /// </summary>
    public class WebCommandManager : AdminCommandManager
    {
        public delegate void NoArgsWebCommandDelegate(WebCommandManager webCommandManager, WebConsoleUserState userState);

        public delegate void WebCommandDelegate(string[] args, WebCommandManager webCommandManager, WebConsoleUserState userState);

        public WebConsole webConsole;

        public WebCommandManager(WebConsole _webConsole)
        {
            this.webConsole = _webConsole;
        }

        /// <summary>
        /// Base delegate creation is tried first; only when it returns null are the two web
        /// signatures tried, the one with args before the one without, each binding without
        /// throwing on a mismatch.
        /// </summary>
        public override Command.CommandDelegate CreateDelegate(System.Reflection.MethodInfo method)
        {
            var myDelegate = base.CreateDelegate(method);

            if (myDelegate == null)
            {
                // Inject WebCommandManager into the callee if this is WebCommandDelegate type call
                if (Delegate.CreateDelegate(typeof(WebCommandDelegate), method, false) is WebCommandDelegate msgDelegate)
                {
                    // The wrapper casts the manager and context back to the web types, so the
                    // command must be run with a WebCommandManager and a WebConsoleUserState, as
                    // RunCommand does; any other pair throws InvalidCastException.
                    myDelegate =
                        (args, commandManager, commandContext) =>
                        {
                            msgDelegate((string[])args, (WebCommandManager)commandManager, (WebConsoleUserState)commandContext);
                        };
                }
                else if (Delegate.CreateDelegate(typeof(NoArgsWebCommandDelegate), method, false) is
                    NoArgsWebCommandDelegate noArgsMsgDelegate)
                {
                    myDelegate =
                        (args, commandManager, commandContext) =>
                        {
                            noArgsMsgDelegate((WebCommandManager)commandManager, (WebConsoleUserState)commandContext);
                        };
                }
            }

            return myDelegate;
        }
    }

    /// <summary>
    /// Web socket handler which tracks console interactions
    /// </summary>
    public class WebConsole : MainThreadWebSocketBehaviour
    {
        private Dictionary<string, WebConsoleUserState> userStatesById = new Dictionary<string, WebConsoleUserState>();

        public WebCommandManager commandManager;

        public WebConsole()
        {
            // From here on, every Unity log message from anywhere in the game reaches
            // HandleUnityLogging.
            this.commandManager = new WebCommandManager(this);
            Application.logMessageReceived += HandleUnityLogging;
        }

        public override void OnOpen(string id)
        {
            var newUserState = new WebConsoleUserState(id, this);
            this.userStatesById.Add(id, newUserState);
        }

        public override void OnMessage(string id, MessageEventArgs e)
        {
            // The indexer needs OnOpen to have run for this id; a message for an unknown id throws
            // KeyNotFoundException.
            var userState = this.userStatesById[id];

            JObject msg = Json.ParseJObject(e.Data);
            switch (msg.Value<string>("type"))
            {
                case "command":
                    var command = msg.Value<string>("command");
                    userState.LogCommand(command);


                    // A token is either a double-quoted run or a run of non-whitespace, and quotes
                    // are then stripped, so say "hi there" x becomes ["say", "hi there", "x"].
                    Regex re = new Regex("\".*?\"|[^\\s]+");
                    MatchCollection mc = re.Matches(command);
                    string[] args = new string[mc.Count];
                    for (int i = 0; i < args.Length; i++)
                    {
                        args[i] = mc[i].Value.Replace("\"", string.Empty);
                    }

                    userState.RunCommand(args);
                    break;
                case "commandHistory":
                    int index = msg.Value<int>("index");
                    // Out-of-range indexes, including negative ones, are ignored and no reply is
                    // sent.
                    string selectedHistoricCommand = index < userState.commandHistory.Count && index >= 0 ? userState.commandHistory[index] : null;
                    if (selectedHistoricCommand != null)
                    {
                        SendJsonToSession(id, "updateCommand", new JObject(
                            new JProperty("index", index),
                            new JProperty("command", selectedHistoricCommand)
                        ));
                    }

                    break;
                case "autocomplete":
                    var partialCommand = msg.Value<string>("partialCommand");
                    List<string> restMatchingCommands = new List<string>();
                    foreach (Command cmd in commandManager.commands.Values)
                    {
                        // This is a case-sensitive prefix test on command names; an empty partial
                        // matches every command.
                        if (cmd.Name.StartsWith(partialCommand))
                        {
                            restMatchingCommands.Add(cmd.Name);
                        }
                    }

                    // A single match is completed in place with a trailing space ready for
                    // arguments; zero or several matches instead echo the partial and log the
                    // candidates, which for zero matches leaves only the echo.
                    if (restMatchingCommands.Count == 1)
                    {
                        SendJsonToSession(id, "autocomplete", new JObject(
                            new JProperty("command", $"{restMatchingCommands[0]} ")
                        ));
                    }
                    else
                    {
                        userState.LogCommand(partialCommand);
                        userState.LogMulti(restMatchingCommands);
                    }

                    break;
                case "logLevel":
                    // The integer is cast to LogType without a range check, so a value outside the
                    // enum is stored in the filter but matches no real message.
                    var logLevel = (LogType)msg.Value<int>("logLevel");
                    var targetState = msg.Value<bool>("state");
                    if (targetState)
                    {
                        userState.validLogLevels.Add(logLevel);
                    }
                    else
                    {
                        userState.validLogLevels.Remove(logLevel);
                    }

                    break;
            }
        }

        public override void OnClose(string id, CloseEventArgs e)
        {
            this.userStatesById.Remove(id);
        }

        /// <summary>
        /// Each session applies its own filter; errors, exceptions and asserts are wrapped in
        /// [e]...[/e], warnings in [w]...[/w], and plain logs are left unwrapped, each with the
        /// stack trace after the message.
        /// </summary>
        private void HandleUnityLogging(string condition, string stackTrace, LogType logType)
        {
            foreach (var userState in this.userStatesById.Values)
            {
                if (userState.validLogLevels.Contains(logType))
                {
                    if (logType == LogType.Exception || logType == LogType.Error || logType == LogType.Assert)
                    {
                        userState.Log($"[e]{condition}\n{stackTrace}[/e]");
                    }
                    else if (logType == LogType.Warning)
                    {
                        userState.Log($"[w]{condition}\n{stackTrace}[/w]");
                    }
                    else if (logType == LogType.Log)
                    {
                        userState.Log($"{condition}\n{stackTrace}");
                    }
                }
            }
        }

        /// <summary>
        /// Its parameters match NoArgsWebCommandDelegate, the no-argument form that
        /// WebCommandManager.CreateDelegate can bind.
        /// </summary>
        [Command("clear", "Clears the console")]
        public static void Clear(WebCommandManager commandManager, WebConsoleUserState userState)
        {
            userState.Clear();
        }

        [Command("help", "Lists all console commands")]
        public static void ListCommands(WebCommandManager commandManager, WebConsoleUserState userState)
        {
            userState.Log("\nCommands:\n");
            // Each registered command is listed as "name : help text" in one batched log update.
            userState.LogMulti(commandManager.commands.Values.Select(c => $"{c.Name} : {c.HelpText}"));
        }
    }
}
