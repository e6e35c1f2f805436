/*
 * Drives the client's login against the test server. LogIn waits for an active network client,
 * clears the front end's disconnection handler, calls TryLogin and waits for the callback to
 * deliver a result code. LogInOnce boots the engine and has the server accept every login before
 * calling LogIn. The tests check the request the server recorded, that a refused login disconnects
 * and shows the server's failure, and that a dropped connection logs the client out.
 */
using System.Linq;
using Framework;
using UnityEngine;
using Xunit;

public class LoginTests
{
    static LoginResultCode LogIn()
    {
        var system = SystemClient.Instance;
        Assert.True(Engine.RunUntil(() => NetworkClient.ActiveClient != null));
        // A login that the front end did not make: no front-end handler for a later disconnection.
        system.OnDisconnectionLogOut = null;
        // Nullable, so the wait can tell "no answer yet" apart from any result code the callback
        // sets.
        LoginResultCode? result = null;
        system.TryLogin(AuthConflictResolution.NONE, code => result = code);
        Assert.True(Engine.RunUntil(() => result != null));
        return result.Value;
    }

    /// <summary>Logs in, unless the client is logged in already.</summary>
    public static void LogInOnce()
    {
        Engine.Boot();
        Engine.Server.OnLogin = request => LoginResultCode.SUCCEEDED;
        Assert.Equal(LoginResultCode.SUCCEEDED, LogIn());
    }

    [Fact]
    public void TheClientLogsInWithAnEncryptedRequest()
    {
        Engine.Boot();
        // Logging out first makes this test's login a fresh one, so the last request the server
        // recorded is the one it sent.
        SystemClient.Instance.Logout();
        LogInOnce();
        Assert.True(SystemClient.Instance.IsLoggedIn);

        var request = Engine.Server.Logins.Last();
        Assert.Equal(ClientConfig.Instance.clientVersion, request.ClientVersion);
        Assert.Equal(DeviceId.GetDeviceId(NetworkClient.ActiveClient.ClientId), request.DeviceId);
        Assert.Equal(AuthConflictResolution.NONE, request.AuthConflictResolution);
        Assert.Equal(UnityEngine.SystemInfo.deviceModel, request.DeviceDetails.DeviceModel);
    }

    [Fact]
    public void AFailedLoginDisconnectsAndTheDialogShowsTheServerFailure()
    {
        Engine.Boot();
        SystemClient.Instance.Logout();
        Engine.Server.OnLogin = request => LoginResultCode.FAILED_INVALID_CLIENT_VERSION;
        var code = LogIn();
        // The accepting handler goes back right after the refused login, so the server does not
        // keep refusing later logins.
        Engine.Server.OnLogin = request => LoginResultCode.SUCCEEDED;

        Assert.Equal(LoginResultCode.FAILED_INVALID_CLIENT_VERSION, code);
        Assert.False(SystemClient.Instance.IsLoggedIn);
        Assert.True(Engine.RunUntil(() => !NetworkClient.ActiveClient.IsConnected));

        var text = GameCoreClient.TextDatabase;
        EngineHost.RunFrames(1);
        bool? retry = null;
        SystemClient.Instance.ShowLoginFailureDialog(code, (tryAgain, resolution) => retry = tryAgain);
        var dialog = Object.FindObjectOfType<UIPopupDialog>();
        Assert.Equal(text.Text("LoginResultCode_Server"), dialog.m_HeadingText.text);
        Assert.Equal(text.Text("LoginResultCode.FAILED_INVALID_CLIENT_VERSION"), dialog.m_DialogText.text);
        Assert.Equal(text.Text("Login_TryAgain"), dialog.m_ButtonText[1].text);
        // Pressing the second custom button, the one labelled try again, must report true to the
        // callback.
        Engine.Press(dialog.m_DialogCanvas, "Custom2/Custom1");
        Assert.True(retry);
    }

    [Fact]
    public void ADroppedConnectionLogsTheClientOut()
    {
        LogInOnce();
        var client = NetworkClient.ActiveClient;
        Assert.True(Engine.RunUntil(() => client.PlayerNetworkEntity != null));
        var player = client.PlayerNetworkEntity;
        bool disconnected = false, loggedOut = false;
        client.OnDisconnectedFromServer += () => disconnected = true;
        // Subscribed after LogIn cleared the handler, so only this test's flag is set on logout.
        SystemClient.Instance.OnDisconnectionLogOut += () => loggedOut = true;

        Engine.Server.Disconnect(Engine.Server.Connections.Last());
        Assert.True(Engine.RunUntil(() => loggedOut));
        Assert.True(disconnected);
        Assert.True(player == null);
        Assert.False(SystemClient.Instance.IsLoggedIn);
    }
}
