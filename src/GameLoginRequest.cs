/*
 * Runs one client login as a coroutine: it picks a game server, either from a load balancer HTTP
 * POST or from static config, gathers third-party auth data, connects the network client, then
 * sends a login message and waits for the reply. Each stage waits on a nullable flag set by a
 * callback, yielding one frame at a time. The outcome is exposed through LoginResult, which stays
 * null until Login assigns it. Construct the object, drive Login as a coroutine, then read
 * LoginResult and ThirdPartyAuthData.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using Framework;
using Newtonsoft.Json.Linq;

public class GameLoginRequest
{
    /// <summary>
    /// Holds the server endpoint plus the token sent as the first field of the login message.
    /// </summary>
    private class GameServerDetails
    {
        public readonly string address;
        public readonly int port;
        /// <summary>
        /// Comes from the load balancer's "accessKey" in balanced mode, or is a fresh random GUID
        /// per login in static mode.
        /// </summary>
        public readonly string accessToken;

        public GameServerDetails(string address, int port, string accessToken) {
            this.address = address;
            this.port = port;
            this.accessToken = accessToken;
        }
    }
    
    /// <summary>
    /// Set during Login, either from the third-party provider or as an empty instance when the
    /// player previously rejected third-party auth.
    /// </summary>
    public ThirdPartyAuthData ThirdPartyAuthData { get; private set; }

    /// <summary>
    /// Null until Login reaches an exit point. Every early exit and the normal end of Login assign
    /// it.
    /// </summary>
    public LoginResultCode? LoginResult { get; private set; }

    private readonly NetworkClient networkClient;
    private readonly string deviceId;
    private readonly string deviceKey;
    private readonly ClientConfig.ServerLocation forceServerLocation;
    private readonly AuthConflictResolution authConflictResolution;
    private readonly bool orphanUserOnly;
    

    static Logger logger = Logging.GetLogger( typeof( GameLoginRequest ) );


    /// <summary>
    /// Only the client, device id and device key are null-checked, and each failure throws a plain
    /// System.Exception. The remaining arguments are stored as given.
    /// </summary>
    public GameLoginRequest( NetworkClient _networkClient, string _deviceId, string _deviceKey, ClientConfig.ServerLocation _forceServerLocation, AuthConflictResolution _authConflictResolution, bool _orphanUserOnly )
    {
        if( _networkClient == null )
        {
            throw new System.Exception( "NetworkClient invalid" );
        }
        if( _deviceId == null )
        {
            throw new System.Exception( "DeviceId invalid" );
        }
        if( _deviceKey == null )
        {
            throw new System.Exception( "DeviceKey invalid" );
        }
        
        networkClient = _networkClient;
        deviceId = _deviceId;
        deviceKey = _deviceKey;
        forceServerLocation = _forceServerLocation;
        authConflictResolution = _authConflictResolution;
        orphanUserOnly = _orphanUserOnly;
    }

    public IEnumerator Login()
    {
        // The reachability check is skipped for a static loopback server, so local testing works
        // offline.
        if( ! UsingLocalServer() && Application.internetReachability == NetworkReachability.NotReachable )
        {
            LoginResult = LoginResultCode.FAILED_CLIENT_NO_INTERNET;
            yield break;
        }
        
        GameServerDetails gameServer = null;

        // Get the address of the game server we want to use.
        if( ClientConfig.Instance.loadBalancedMode )
        {
	        // Connect to the load-balancer to get the server's address and access key.
            logger.Log( "Connecting to load balancer at: " + ClientConfig.Instance.loadBalancerURL );
#pragma warning disable CC0022 // DisposeObjectsBeforeLosingScope
            UnityWebRequest request = UnityWebRequest.Post( ClientConfig.Instance.loadBalancerURL, CreateLoadBalancerRequest() );
            // Yielding the send suspends the coroutine until the HTTP request finishes.
            yield return request.Send();
#pragma warning restore CC0022 // DisposeObjectsBeforeLosingScope
            
            // Catch any errors connecting to the load balancer   
		    if (request.isError || request.responseCode != 200) {
                // Transport errors and any non-200 status both end the login here. A 404 maps to a
                // distinct no-servers result.
                LoggerExt.LogError( logger, "Error connecting to load balancer: " + request.error + "(status code: " + request.responseCode + ")" );

                // 404 status code specifically signifies that we connected but there just weren't any game servers available.
                if( request.responseCode == 404 )
                {
                    LoginResult = LoginResultCode.FAILED_CLIENT_LOAD_BALANCER_NO_SERVERS;
                }
                else
                {
                    LoginResult = LoginResultCode.FAILED_CLIENT_LOAD_BALANCER_ERROR;
                }

                yield break;
            }
            
            // Parse the response from load balancer.
			string outputString       = request.downloadHandler.text;
            // The body must be a JSON object with worldAddress, worldPort and accessKey.
            JObject loadBalancerOutput = JObject.Parse(outputString);
            
            // Get the server address details.
            string serverAddress      = loadBalancerOutput.Value<string>( "worldAddress" );
            int serverPort            = loadBalancerOutput.Value<int>( "worldPort" );
            string accessKey          = loadBalancerOutput.Value<string>( "accessKey" );
            logger.Log( "Got access key from load balancer" );
            
            gameServer = new GameServerDetails( serverAddress, serverPort, accessKey );
        }
        else
        {
            // Otherwise use the statically configured server address.
            gameServer = new GameServerDetails( ClientConfig.Instance.staticConnectAddress, ClientConfig.Instance.staticConnectPort, System.Guid.NewGuid().ToString() );
        }

        // Both branches leave gameServer non-null from here on.
        logger.Log( "Using game server: " + gameServer.address + ":" + gameServer.port );
        
        // GetInt returns 0 for a missing key, so a fresh install tries third-party auth. Once the
        // user rejects it, later logins skip straight to an empty ThirdPartyAuthData.
        if( PlayerPrefs.GetInt( "RejectedThirdPartyAuth" ) == 0 )
        {
            logger.Log( "Obtaining third party auth data" );
            ThirdPartyAuthProvider.ThirdPartyAuthResult thirdPartyAuthResult = null;
            // The provider is polled once per frame until it returns a non-null result.
            while( thirdPartyAuthResult == null )
            {
                thirdPartyAuthResult = ThirdPartyAuthProvider.LoadThirdPartyAuthData( false );
                yield return null;
            }

            ThirdPartyAuthData = thirdPartyAuthResult.Data;
            
            // Statuses not listed here leave the stored rejection flag unchanged.
            switch( thirdPartyAuthResult.Status )
            {
            case ThirdPartyAuthProvider.ThirdPartyAuthStatus.FAILED_ACCEPTED_BY_USER:
            case ThirdPartyAuthProvider.ThirdPartyAuthStatus.SUCCEEDED:
                PlayerPrefs.SetInt( "RejectedThirdPartyAuth", 0 );
                break;

            case ThirdPartyAuthProvider.ThirdPartyAuthStatus.FAILED_REJECTED_BY_USER:
                PlayerPrefs.SetInt( "RejectedThirdPartyAuth", 1 );
                break;
            }
        }
        else
        {
            ThirdPartyAuthData = new ThirdPartyAuthData();
        }

        logger.Log( "Connecting to server" );
        // Stays null until the connect callback runs. Then it is true on NetworkError.Ok and false
        // otherwise, with LoginResult set to match the error.
        bool? connectionSucceeded = null;

        // Connect to the gameserver.
        networkClient.Connect( gameServer.address, gameServer.port, ( errorCode, connection ) =>
        {
            connectionSucceeded = true;
            
            // Handle error.
            if( errorCode != NetworkError.Ok )
            {
                connectionSucceeded = false;
                switch( errorCode )
                {
                    case NetworkError.VersionMismatch:
                    // A version or CRC mismatch both report as a network version mismatch. Only
                    // unrecognised codes are logged as errors.
                    case NetworkError.CRCMismatch:
                        LoginResult = LoginResultCode.FAILED_CLIENT_NETWORK_VERSION_MISMATCH;
                        break;
                    case NetworkError.Timeout:
                        LoginResult = LoginResultCode.FAILED_CLIENT_CONNECTION_TIMED_OUT;
                        break;
                    default:
                        LoggerExt.LogError( logger, "Failed to connect to server with error code " + errorCode );
                        LoginResult = LoginResultCode.FAILED_CLIENT_FAILED_TO_CONNECT;
                        break;
                }
            }
        } );

        while( ! connectionSucceeded.HasValue )
        {
            yield return null;
        }

        // A failed connection has already set LoginResult in the callback, so nothing more is
        // needed before exiting.
        if( connectionSucceeded == false )
        {
            yield break;
        }

        logger.Log( "Logging in to server" );
        bool? loginRequestComplete = null;

        // Make the server login request.
        networkClient.Login(
            loginRequest => {
                // Fields are written in a fixed order (token, client version, device id, device
                // key, conflict resolution, orphan flag, third-party auth, device details) that
                // the reader must consume in the same sequence.
                loginRequest.Write( gameServer.accessToken );
                loginRequest.Write( ClientConfig.Instance.clientVersion );
                loginRequest.Write( deviceId );
                loginRequest.Write( deviceKey );
                loginRequest.WriteEnum( authConflictResolution );
                loginRequest.Write( orphanUserOnly );
                ThirdPartyAuthData.Serialise( loginRequest );
                
                // Add the device details for analytics / error logging.
                new DeviceDetails().Serialize( loginRequest );
            },
            loginResponse => {
                LoginResult loginResult = new LoginResult();
                loginResult.Deserialise( loginResponse );
                LoginResult = loginResult.ResultCode;
                // The flag holds whether the login succeeded, not merely whether it finished. The
                // wait loop only checks HasValue, so a failure reply also ends the wait.
                loginRequestComplete = LoginResult == LoginResultCode.SUCCEEDED;
                logger.Log( "Received login result: " + LoginResult );
            } );

        while( ! loginRequestComplete.HasValue )
        {
            // If the connection drops before any reply arrives, the result is reported as a
            // timeout.
            if( ! networkClient.IsConnected )
            {
                LoginResult = LoginResultCode.FAILED_CLIENT_CONNECTION_TIMED_OUT;
                yield break;
            }

            yield return null;
        }

        if( LoginResult != LoginResultCode.SUCCEEDED )
        {
            logger.Log( "Login failed. Disconnecting" );
            // On a failed login the open connection is closed, so the caller starts any retry from
            // a disconnected client.
            networkClient.Disconnect();
        }
        else
        {
            logger.Log( "Login success" );

            MonoSingleton<AppsFlyerIntegration>.Instance.Login();
        }
    }


    /// <summary>
    /// Builds the form fields POSTed to the load balancer: the numeric game id, the client version,
    /// coordinates when a location was obtained, and an optional forced location.
    /// </summary>
    private WWWForm CreateLoadBalancerRequest()
    {
        // Send a login request to the load balancer.
        WWWForm form = new WWWForm();
        form.AddField( "gameId", ( (int)( GameIDs.GameIDEnum.Dragon_BigWorld ) ).ToString() );
        form.AddField( "version", ClientConfig.Instance.clientVersion );

        if( GeoLocationForLoginProvider.Instance.ObtainedLocation )
        {
            form.AddField( "latitude", GeoLocationForLoginProvider.Instance.Latitude.ToString() );
            form.AddField( "longitude", GeoLocationForLoginProvider.Instance.Longitude.ToString() );
        }
        
        if( forceServerLocation != ClientConfig.ServerLocation.None )
        {
            // The enum name has underscores turned into hyphens, so a value named A_B is sent as
            // "A-B". ServerLocation.None sends no field.
            form.AddField( "forceServerLocation", forceServerLocation.ToString().Replace( '_', '-' ) );
        }

        return form;
    }
    
    private bool UsingLocalServer()
    {
        // True only in static mode with the IPv4 loopback address. A hostname such as "localhost"
        // does not match.
        return ! ClientConfig.Instance.loadBalancedMode && ClientConfig.Instance.staticConnectAddress == "127.0.0.1";
    }
}
