/*
 * Hands out one UnityEngine.Logger per type, keyed by the namespace-qualified type name. Each
 * logger's handler prefixes messages with that tag and writes them to Unity's default handler. It
 * then passes them to extra callbacks registered per LogType with AddLogHandler, if the logger's
 * extended filter allows that type. OverrideLoggingLevel retunes every logger created so far, and
 * OverrideLoggingLevelFilter retunes a single tag. LoggerExt adds shorthand log methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Logger = UnityEngine.Logger;

namespace Framework
{
    public static class Logging
    {
        /// <summary>
        /// Holds a Unity logger together with the extended filter that controls forwarding to the
        /// registered callbacks.
        /// </summary>
        private class Logger
        {
            public UnityEngine.Logger unityLogger;
            public LogType extendedLogFilterType;
        }

        private class LogHandlerWithType : ILogHandler
        {
            private readonly string typePrefix;
            private readonly Framework.Logging.Logger logger;

            public LogHandlerWithType(string _typePrefix, Framework.Logging.Logger _logger)
            {
                // The tag is stored with ": " appended, so "Framework.Logging" produces messages
                // like "Framework.Logging: text".
                typePrefix = _typePrefix + ": ";
                logger = _logger;
            }

            public void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args)
            {
                Debug.logger.logHandler.LogFormat(logType, context, typePrefix + format, args);
                // Unity orders LogType as Error 0, Assert 1, Warning 2, Log 3, Exception 4. With
                // the default extended filter Error, only Error messages reach the callbacks; with
                // Warning, Error, Assert and Warning do. A filter of Exception turns forwarding
                // off here.
                if (logger.extendedLogFilterType != LogType.Exception && logger.extendedLogFilterType >= logType)
                {
                    Action<string, string, LogType> handler = logHandlersPerLogType[(int)logType];
                    if (handler != null)
                    {
                        // Forwards the formatted message, or the format itself when there are no
                        // arguments.
                        handler(args == null || args.Length == 0 ? format : string.Format(format, args), StackTraceUtility.ExtractStackTrace(), logType);
                    }
                }
            }

            /// <summary>
            /// Exceptions go to the Exception callbacks whatever the extended filter is set to, and
            /// Unity's default logger writes them without the tag prefix.
            /// </summary>
            public void LogException(Exception exception, UnityEngine.Object context)
            {
                Debug.logger.LogException(exception, context);

                Action<string, string, LogType> handler = logHandlersPerLogType[(int)LogType.Exception];
                if (handler != null)
                {
                    handler(exception.Message, exception.StackTrace, LogType.Exception);
                }
            }
        }

        /// <summary>
        /// This default filter is used by GetLogger(Type): at Warning, Unity's logger lets Error,
        /// Assert, Warning and Exception through and drops Log.
        /// </summary>
        private static LogType overrideLoggingLevel = LogType.Warning;
        public static LogType OverrideLoggingLevel
        {
            get { return overrideLoggingLevel; }
            set
            {
                overrideLoggingLevel = value;
                // Only loggers created so far are changed here; later ones take the new value
                // through GetLogger(Type).
                foreach (var logger in loggers.Values.Select(l => l.unityLogger))
                {
                    logger.filterLogType = value;
                }
            }
        }

        /// <summary>
        /// Matches the tag without regard to case and stops at the first match. It returns false
        /// when no logger exists yet for that tag, so a level cannot be set before the logger is
        /// created.
        /// </summary>
        public static bool OverrideLoggingLevelFilter(string filter, LogType loggingLevel)
        {
            foreach (var tag in loggers)
            {
                if (tag.Key.Equals(filter, StringComparison.CurrentCultureIgnoreCase))
                {
                    tag.Value.unityLogger.filterLogType = loggingLevel;
                    return true;
                }
            }
            return false;
        }

        private static readonly Dictionary<string, Logger> loggers = new Dictionary<string, Logger>();

        /// <summary>
        /// Indexed by (int)LogType; the size Exception+1 gives one slot for each of the five
        /// values.
        /// </summary>
        private static readonly Action<string, string, LogType>[] logHandlersPerLogType = new Action<string, string, LogType>[(int)LogType.Exception+1];

       
        /// <summary>
        /// The first handler fills an empty slot, and later ones are combined into a multicast
        /// delegate, so all of them are called in the order they were added.
        /// </summary>
        public static void AddLogHandler(LogType type, Action<string, string, LogType> logHandler)
        {
            Action<string, string, LogType> handler = logHandlersPerLogType[(int) type];
            if (handler == null)
            {
                logHandlersPerLogType[(int) type] = logHandler;
            }
            else
            {
                logHandlersPerLogType[(int) type] += logHandler;
            }
        }
        
        /// <summary>
        /// Only the first call for a tag sets its filter levels. Later calls return the existing
        /// logger unchanged, even if they pass different levels.
        /// </summary>
        public static UnityEngine.Logger GetLogger(Type type, LogType filterLogType, LogType extendedFilterLogType = LogType.Error)
        {
            lock (typeof(Logging))
            {
                // For example, a type Foo in namespace A.B gets the tag "A.B.Foo", and a type with
                // no namespace just gets "Foo".
                var tag = String.IsNullOrEmpty(type.Namespace) ? type.Name : type.Namespace + "." + type.Name;

                Logger holder;
                if (!loggers.TryGetValue(tag, out holder))
                {
                    holder = new Logger();
                    var logger = new LogHandlerWithType(tag, holder);
                    holder.unityLogger = new UnityEngine.Logger(logger);
                    holder.unityLogger.filterLogType = filterLogType;
                    holder.extendedLogFilterType = extendedFilterLogType;
                    loggers.Add(tag, holder);
                }

                return holder.unityLogger;
            }
        }

        /// <summary>
        /// Uses the current override level and the default extended filter Error.
        /// </summary>
        public static UnityEngine.Logger GetLogger(Type type)
        {
            return GetLogger(type, overrideLoggingLevel);
        }
    }

    /// <summary>
    /// Logger here is the UnityEngine.Logger alias, so these extension methods apply to loggers
    /// from Logging.GetLogger.
    /// </summary>
    public static class LoggerExt
    {
        public static void LogWarning(this Logger logger, object message)
        {
            logger.Log(LogType.Warning, message);
        }

        public static void LogError(this Logger logger, object message)
        {
            logger.Log(LogType.Error, message);
        }

        /// <summary>
        /// Logs at LogType.Log only in debug builds; in release builds the message is dropped.
        /// </summary>
        public static void LogDev(this Logger logger, object message)
        {
            if (Debug.isDebugBuild)
            {
                logger.Log(LogType.Log, message);
            }
        }
    }
}
