/*
 * Exposes the framework and UNet logging levels as editable "Logging" properties, reading and
 * writing the same globals the admin commands change.
 */
using Framework;
using UnityEngine;
using UnityEngine.Networking;

public class LoggingOverrideMenu {
    
    [Expose( "Logging" )]
    public static LogType OverrideLoggingLevel { get { return Logging.OverrideLoggingLevel; } set { Logging.OverrideLoggingLevel = value; } }
    
    [Expose( "Logging" )]
    public static LogFilter.FilterLevel OverrideUNetLoggingLevel { get { return (LogFilter.FilterLevel)LogFilter.currentLogLevel; } set { LogFilter.currentLogLevel = (int)value; } }
}
