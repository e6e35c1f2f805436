/*
 * Admin console commands that change logging verbosity at runtime, either for the framework's
 * Logging or for Unity's UNet LogFilter.
 */
using System;
using Framework;
using UnityEngine;
using UnityEngine.Networking;

public class LoggingOverrideAdminCommands {

    [Command( "setlogginglevel", "Set the logging level to the specified value" )]
    public static void SetNetworkLoggingLevel( string[] args, AdminCommandManager commandManager, CommandContext commandContext )
    {
        // Accepts "level" to set the global override or "logger level" to set one named logger.
        // The level is always the last argument.
        if( args.Length < 1 || args.Length > 2 )
        {
            commandContext.Log( "Expected 1/2 arguments - [logger] [logLevel]" );
            return;
        }
        
        try
        {
            // The parse ignores case, so "error" selects LogType.Error. An unknown name throws and
            // is reported by the catch below.
            LogType logLevel = (LogType)Enum.Parse( typeof( LogType ), args[ args.Length - 1 ], true );
            
            if( args.Length == 1 )
            {
                Logging.OverrideLoggingLevel = logLevel;
                commandContext.Log( "Set override logging level to " + logLevel );
            }
            else
            {
                string loggerName = args[ 0 ];
                // When the filter call returns false, the command logs no reply.
                if( Logging.OverrideLoggingLevelFilter( loggerName, logLevel ) )
                {
                    commandContext.Log( "Set " + loggerName + " logging level to " + logLevel );
                }
            }
        }
        catch(Exception)
        {
            commandContext.Log( "Unknown log level: " + args[ args.Length - 1 ] );
        }
    }
    
    [Command( "setunetlogginglevel", "Set the network logging level for Unity's network subsystem to the specified value" )]
    public static void SetNetworkLoggingLevelUnity( string[] args, AdminCommandManager commandManager, CommandContext commandContext )
    {
        if( args.Length != 1 )
        {
            commandContext.Log( "Expected one argument of the UNet log level to select" );
            return;
        }
        
        try
        {
            // The parsed FilterLevel is stored as its integer value, which is how
            // LogFilter.currentLogLevel holds it.
            LogFilter.FilterLevel logLevel = (LogFilter.FilterLevel)Enum.Parse( typeof( LogFilter.FilterLevel ), args[ 0 ], true );
            LogFilter.currentLogLevel = (int)logLevel;
            commandContext.Log( "Set UNet logging level to " + logLevel );
        }
        catch(Exception)
        {
            commandContext.Log( "Unknown UNet log level: " + args[ 0 ] );
        }
    }
}
