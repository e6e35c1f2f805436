/*
 * Drives client login. ThirdPartyAuthProvider turns the Google Play sign-in state into an auth
 * result and is meant to be polled. SystemClient starts a GameLoginRequest coroutine in TryLogin,
 * then Update polls its LoginResult until a value appears. When it does, Update records the login
 * state, invokes the single pending callback once and clears the request. Update also creates the
 * network client lazily, and Awake's auto-login waits for that to finish. Update notices a dropped
 * connection while logged in and raises OnDisconnectionLogOut. Logout and CancelLogin coordinate
 * through that same pending callback while a login is still running.
 */
using Framework;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class ThirdPartyAuthProvider
{
	public class ThirdPartyAuthResult
	{
		public ThirdPartyAuthStatus Status {
			get;
			private set;
		}

		public ThirdPartyAuthData Data {
			get;
			private set;
		}

		public ThirdPartyAuthResult(ThirdPartyAuthStatus status, ThirdPartyAuthData data = null)
		{
			Status = status;
			Data = data;
		}
	}

	public enum ThirdPartyAuthStatus
	{
		FAILED_REJECTED_BY_USER,
		FAILED_ACCEPTED_BY_USER,
		FAILED_TRANSIENT,
		FAILED_TRY_NON_QUIET,
		SUCCEEDED
	}

	public static Logger logger = Logging.GetLogger(typeof(ThirdPartyAuthProvider));

	/// <summary>
	/// Logout calls this, so the next login starts with a newly created API client.
	/// </summary>
	public static void ResetThirdPartyAuthState()
	{
		GooglePlay.Instance.CreateApiClient(SharedConfig.Instance.googlePlayServerClientId);
	}

	/// <summary>
	/// A null return means sign-in was just started or is still running, so the caller must call
	/// again later. Every non-null failure carries an empty GooglePlayAuthData.
	/// </summary>
	public static ThirdPartyAuthResult LoadThirdPartyAuthData(bool requestQuietLogin)
	{
		GooglePlay.GooglePlaySignInStatus signInStatus = GooglePlay.Instance.GetSignInStatus();

		if (signInStatus == GooglePlay.GooglePlaySignInStatus.NOT_STARTED) {
			if (!GooglePlay.Instance.IsGooglePlayServicesAvailable()) {
				logger.Log("Failed to log in to Google Play: Google play needs updating");
				return new ThirdPartyAuthResult(ThirdPartyAuthStatus.FAILED_TRANSIENT, new GooglePlayAuthData());
			} else {
				logger.Log("GooglePlay attempting login (quiet = " + requestQuietLogin);
				GooglePlay.Instance.AttemptLogin(true);
				return null;
			}
		} else if (signInStatus == GooglePlay.GooglePlaySignInStatus.IN_PROGRESS) {
			return null;
		} else if (signInStatus == GooglePlay.GooglePlaySignInStatus.FAILED_TRY_NON_QUIET_MODE) {
			if (requestQuietLogin) {
				logger.Log("Failed to log in to Google Play: Needs non-quiet login");
				return new ThirdPartyAuthResult(ThirdPartyAuthStatus.FAILED_TRY_NON_QUIET, new GooglePlayAuthData());
			} else {
				GooglePlay.Instance.AttemptLogin(false);
				return null;
			}
		} else if (signInStatus == GooglePlay.GooglePlaySignInStatus.FAILED_REJECTED_BY_USER) {
			logger.Log("Failed to log in to Google Play: Rejected by user");
			return new ThirdPartyAuthResult(ThirdPartyAuthStatus.FAILED_REJECTED_BY_USER, new GooglePlayAuthData());
		} else if (signInStatus == GooglePlay.GooglePlaySignInStatus.FAILED) {
			logger.Log("Failed to log in to Google Play: " + GooglePlay.Instance.GetErrorCode() + " (" + GooglePlay.Instance.GetErrorMessage() + ")");
			return new ThirdPartyAuthResult(ThirdPartyAuthStatus.FAILED_TRANSIENT, new GooglePlayAuthData());
		} else if (signInStatus == GooglePlay.GooglePlaySignInStatus.SUCCEEDED) {
			logger.Log("Logged into GooglePlay: auth code: " + GooglePlay.Instance.GetServerAuthCode());
			// The success data pairs the server auth code with the configured server client id.
			return new ThirdPartyAuthResult(ThirdPartyAuthStatus.SUCCEEDED, new GooglePlayAuthData(GooglePlay.Instance.GetServerAuthCode(), SharedConfig.Instance.googlePlayServerClientId));
		} 

		// Reached only for a status that none of the branches above handles; it is treated as a
		// transient failure.
		logger.Log("GooglePlay sign in status: " + signInStatus);

		return new ThirdPartyAuthResult(ThirdPartyAuthStatus.FAILED_TRANSIENT, new GooglePlayAuthData());
	}
}


public class SystemClient : MonoSingleton<SystemClient>
{
    void Awake()
    {
        NetworkBootstrap.Instance.OnClientEnabled += (bool autoLoginClient) => {
            if (autoLoginClient) {
                // networkClient is set by Update through InitialiseNetwork, so the auto-login
                // waits until that has happened before starting.
                Async.Instance.Wait(() => networkClient != null, () => {
                    TryLogin(AuthConflictResolution.NONE, null);
                });
            }
        };

		GooglePlay.Instance.CreateApiClient(SharedConfig.Instance.googlePlayServerClientId);

		GeoLocationForLoginProvider.Instance.StartLookup();

        NotificationsClient.Instance.RegisterForNotifications(true, false, false);
    }

    public void OnEnable()
    {
        BugReporter.Instance.OnExtraInfoNeeded += AddReportingInfo;
        // OnDisable checks the same flag, so the unsubscribe matches this subscribe as long as the
        // setting stays the same while enabled.
        if (ClientConfig.Instance.reportClientErrors) {
            ClientErrorReporter.Instance.OnExtraInfoNeeded += AddReportingInfo;
        }
    }

    public void OnDisable()
    {
        BugReporter.Instance.OnExtraInfoNeeded -= AddReportingInfo;
        if (ClientConfig.Instance.reportClientErrors) {
            ClientErrorReporter.Instance.OnExtraInfoNeeded -= AddReportingInfo;
        }
    }

    /// <summary>
    /// Adds underscore-prefixed keys to a bug or error report. JObject.Add throws if one of these
    /// keys is already present in the report.
    /// </summary>
    private void AddReportingInfo(JObject result)
    {
        result.Add("_version", ClientConfig.Instance.clientVersion);
        result.Add("_active_scene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        result.Add("_game_id", 0);

        CharacterClient characterClient = GameCoreClient.CharacterClient;

        if (characterClient != null) {
            result.Add("_character_db_id", characterClient.m_CharacterDatabaseID.Value);
            result.Add("_character_name", characterClient.characterName.Value.ToString());
            if (characterClient.AvailableFigure != null) {
                result.Add("_figure_id", characterClient.AvailableFigure.FigureId.ToString());
            }
        }

        // thirdPartyAuthData is set only by Update after a successful login, so this section is
        // skipped before the first login.
        if (thirdPartyAuthData != null) {
            if (thirdPartyAuthData.Type == ThirdPartyAuthType.GAME_CENTER_IOS
                || thirdPartyAuthData.Type == ThirdPartyAuthType.GAME_CENTER_OSX) {

                GameCenterAuthData gameCenterData = (GameCenterAuthData) thirdPartyAuthData;
                if (gameCenterData.Available) {
                    result.Add("_game_center_id", gameCenterData.GameCenterID);
                    result.Add("_game_center_display_name", gameCenterData.GameCenterDisplayName);
                }
            }
        }
    }

    public void TryLogin(AuthConflictResolution authConflictResolution, Action<LoginResultCode> _onLoginComplete)
    {
        TryLogin(authConflictResolution, false, _onLoginComplete);
    }

    /// <summary>
    /// While a request is running, the new callback replaces the old one, which is then never
    /// called, and no second request starts. When already logged in, the callback gets SUCCEEDED at
    /// once.
    /// </summary>
    public void TryLogin(AuthConflictResolution authConflictResolution, bool orphanUserOnly, Action<LoginResultCode> _onLoginComplete)
    {
        if (loginRequest != null) {
            this.onLoginComplete = _onLoginComplete;
            return;
        } else if (isLoggedIn) {
            if (_onLoginComplete != null)
                _onLoginComplete(LoginResultCode.SUCCEEDED);
            return;
        }

        // Any existing connection is closed before a new request is made.
        if (NetworkClient.ActiveClient.IsConnected) {
            NetworkClient.ActiveClient.Disconnect();
        }

        // Precedence is the static ForceServerLocation, then the config value, otherwise None.
        ClientConfig.ServerLocation forceServerLocation = ClientConfig.ServerLocation.None;

        if (ForceServerLocation != ClientConfig.ServerLocation.None) {
            forceServerLocation = ForceServerLocation;
        } else if (ClientConfig.Instance.forceServerLocation != ClientConfig.ServerLocation.None) {
            forceServerLocation = ClientConfig.Instance.forceServerLocation;
        }

        this.onLoginComplete = _onLoginComplete;
        // Uses the network client, device id and device key that InitialiseNetwork sets up.
        this.loginRequest = new GameLoginRequest(networkClient, deviceId, deviceKey, forceServerLocation, authConflictResolution, orphanUserOnly);

        // The coroutine only produces LoginResult. Update acts on that result on a later frame.
        StartCoroutine(this.loginRequest.Login());
    }

    //User pressed cancel while server was still processing
    public void CancelLogin()
    {
        //Whatever is still pending, think we're definitely screwed - bail out
        if (onLoginComplete != null) {
            onLoginComplete(LoginResultCode.FAILED_UNKNOWN_ERROR);
        }

        // Update calls this handler and then clears it, so the logout runs at most once for the
        // pending request.
        onLoginComplete = delegate(LoginResultCode loginResult) {
            //If we get a successful login result, immediately fire off a logout so
            //that we don't process automatic character selection, state restore messages, lot spawning, etc
            if (loginResult == LoginResultCode.SUCCEEDED) {
                Logout();
            }
        };
    }

    /// <summary>
    /// The callback receives whether to retry and which conflict resolution to retry with.
    /// </summary>
    public void ShowLoginFailureDialog(LoginResultCode loginResultCode, Action<bool, AuthConflictResolution> onUserRetryDecision)
    {
        if (loginResultCode == LoginResultCode.FAILED_AUTH_DEVICE_AND_THIRD_PARTY_CONFLICT) {
            string dialogTitle = GameCoreClient.TextDatabase.Text("Login_Conflict_Title");
            string authType = "GOOGLE_PLAY";
            string dialogInfo = GameCoreClient.TextDatabase.Text("Login_Conflict_Body_" + authType);
            string buttonLeft = GameCoreClient.TextDatabase.Text("Login_Conflict_LINK_DEVICE_TO_EXISTING_THIRD_PARTY");
            string buttonRight = GameCoreClient.TextDatabase.Text("Login_Conflict_CONTINUE_WITH_DEVICE_RECORD");
            UIPopupDialog.ShowDialogTwoButton(
                dialogTitle,
                dialogInfo,
                buttonLeft,
                buttonRight,
                (UIPopupDialog.DialogResponse response) => {
                    // Custom1 is the left button. Both buttons in the conflict dialog lead to a
                    // retry and differ only in the resolution.
                    if (response == UIPopupDialog.DialogResponse.Custom1) {
                        onUserRetryDecision(true, AuthConflictResolution.LINK_DEVICE_TO_EXISTING_THIRD_PARTY);
                    } else {
                        onUserRetryDecision(true, AuthConflictResolution.CONTINUE_WITH_DEVICE_RECORD);
                    }
                });
        } else if (loginResultCode == LoginResultCode.FAILED_USER_ORPHANED) {
            string dialogTitle = GameCoreClient.TextDatabase.Text("LoginResultCode_UserOrphaned");
            string dialogInfo = GameCoreClient.TextDatabase.Text("LoginResultCode." + loginResultCode.ToString());
            UIPopupDialog.ShowDialog(dialogTitle, dialogInfo, UIPopupDialog.DialogMode.Ok, 
                (UIPopupDialog.DialogResponse response) => {
                    // An orphaned user is given only an OK button, and the result is always no
                    // retry.
                    onUserRetryDecision(false, AuthConflictResolution.NONE);
            });
        } else {
            // The title key depends on IsClientErrorResponse, so a code valued above 100 uses the
            // client title.
            string dialogTitle = GameCoreClient.TextDatabase.Text(loginResultCode.IsClientErrorResponse()
                ? "LoginResultCode_Client"
                : "LoginResultCode_Server");
            string dialogInfo = GameCoreClient.TextDatabase.Text("LoginResultCode." + loginResultCode.ToString());
            string buttonLeft = GameCoreClient.TextDatabase.Text("Login_TryAgain");
            string buttonRight = GameCoreClient.TextDatabase.Text("Cancel");
            UIPopupDialog.ShowDialogTwoButton(dialogTitle, dialogInfo, buttonLeft, buttonRight, (UIPopupDialog.DialogResponse response) => {
                    // Only Custom1, the "Try again" button, leads to a retry; any other response
                    // cancels.
                    onUserRetryDecision(response == UIPopupDialog.DialogResponse.Custom1, AuthConflictResolution.NONE);
            });
        }
    }

    public void ShowDisconnectionLogoutDialog()
    {
        UIPopupDialog.ShowDialog(
            "Disconnected",
            "You have been disconnected from the Lightseekers game server.\n\nPlease check your connection and try again.",
            UIPopupDialog.DialogMode.Ok, null);
    }

    public void Logout()
    {
        if (loginRequest != null) {
            //Weren't able to cancel - logout happens once the pending login succeeds
            if (!loginRequest.LoginResult.HasValue) {
                CancelLogin();
                return;
            }
        }

        // isLoggedIn is cleared before disconnecting so that Update's drop check does not treat a
        // user logout as a lost connection.
        if (networkClient != null && networkClient.IsConnected) {
            isLoggedIn = false;
            networkClient.Disconnect();
        }

        // Restarts the geolocation lookup that Update stopped after the last successful login.
        GeoLocationForLoginProvider.Instance.StartLookup();

        ThirdPartyAuthProvider.ResetThirdPartyAuthState();
    }

    [Expose("GameLogin")]
    public static ClientConfig.ServerLocation ForceServerLocation { get; set; }

    [Expose("GameLogin")]
    public static void ReattemptLinkToThirdParty()
    {
        // Sets the stored "RejectedThirdPartyAuth" preference to 0 and returns to the title screen
        // only when a user is logged in.
        PlayerPrefs.SetInt("RejectedThirdPartyAuth", 0);
        if (Instance.isLoggedIn) {
            GameCoreClient.QuitToTitle();
        }
    }

    public bool IsLoggedIn {
        get { return isLoggedIn; }
    }

    /// <summary>
    /// True from TryLogin until Update sees the request's result and clears it.
    /// </summary>
    public bool IsLoggingIn {
        get { return loginRequest != null; }
    }

    private NetworkClient networkClient;
    private string deviceId;
    private string deviceKey;

    private ThirdPartyAuthData thirdPartyAuthData;

    private GameLoginRequest loginRequest;
    private bool isLoggedIn = false;

    /// <summary>
    /// Every write to it in this class uses plain assignment, so it holds at most one handler at a
    /// time.
    /// </summary>
    private event Action<LoginResultCode> onLoginComplete;
    /// <summary>
    /// Invoked by Update when the connection drops while logged in; it is not invoked for Logout.
    /// </summary>
    public Action OnDisconnectionLogOut;

    void Update()
    {
        // Retried every frame until the factory returns a client.
        if (networkClient == null) {
            InitialiseNetwork();
        }

        if (loginRequest != null) {

            // Nothing happens until the coroutine sets a result.
            if (loginRequest.LoginResult.HasValue) {
                if (loginRequest.LoginResult.Value == LoginResultCode.SUCCEEDED) {
                    isLoggedIn = true;
                    thirdPartyAuthData = loginRequest.ThirdPartyAuthData;
                    GeoLocationForLoginProvider.Instance.StopLookup();
                }

                // On any failure the API client is recreated. The extra argument is true only for
                // FAILED_AUTH_NEEDS_REFRESH_TOKEN.
                if (loginRequest.LoginResult.Value != LoginResultCode.SUCCEEDED) {
                    GooglePlay.Instance.CreateApiClient(SharedConfig.Instance.googlePlayServerClientId,
                        loginRequest.LoginResult.Value == LoginResultCode.FAILED_AUTH_NEEDS_REFRESH_TOKEN);
                }

                if (onLoginComplete != null) {
                    onLoginComplete(loginRequest.LoginResult.Value);
                    // The callback is cleared after its call, so each request's result reaches it
                    // only once.
                    onLoginComplete = null;
                }
                loginRequest = null;
            }
        }

        // Test if we got disconnected
        if (networkClient != null && isLoggedIn && !networkClient.IsConnected) {
            isLoggedIn = false;

            if (OnDisconnectionLogOut != null)
            {
                OnDisconnectionLogOut();
            }
        }
    }

    private void InitialiseNetwork()
    {
        if (networkClient == null) {
            // Requires a NetworkClientFactory component on the same GameObject.
            var networkClientFactory = GetComponent<NetworkClientFactory>();
            networkClient = networkClientFactory.CreateNetworkClient();

            if (networkClient == null) {
                return;
            }

            // Get a device ID used for logging in
            deviceId = DeviceId.GetDeviceId(networkClient.ClientId);
            deviceKey = DeviceId.GetDeviceKey(networkClient.ClientId);
        }
    }

}
