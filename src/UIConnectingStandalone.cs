using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Framework;

/// <summary>
/// Standalone start-up screen: boots the network, signs in, then swaps the spinner for the
/// post-connect objects once the local player exists.
/// </summary>
public class UIConnectingStandalone : MonoBehaviour
{
	public GameObject SpinnerRoot;
	public GameObject[] PostConnectObjects;
	
	public void OnEnable()
	{
		GameCoreClient.InputHub.GetTouch();

		NetworkBootstrap.BootstrapNetwork("NetworkBootstrap", false);

		// The handler is added on every enable and removed again on disable.
		NetworkBootstrap.Instance.OnClientEnabled += HandleClientEnabled;
	}

	public void OnDisable()
	{
		NetworkBootstrap.Instance.OnClientEnabled -= HandleClientEnabled;
	}

	//----------------------------------------------------------
	private void HandleClientEnabled(bool autoLoginClient)
	{
		// standalone: let's try logging in to the system client immediately
		LoginToGame(AuthConflictResolution.NONE);
	}

	//----------------------------------------------------------
	private void LoginToGame(AuthConflictResolution authConflictResolution)
	{
		StartCoroutine(LoginToGameCoroutine(authConflictResolution));
	}

	//----------------------------------------------------------
	IEnumerator LoginToGameCoroutine(AuthConflictResolution authConflictResolution)
	{
		// The login callback may arrive on a later frame, so the coroutine polls this flag instead
		// of reading the result at once.
		bool loginDone = false;
		LoginResultCode loginResult = LoginResultCode.FAILED_UNKNOWN_ERROR;

		MonoSingleton<SystemClient>.Instance.TryLogin(authConflictResolution, delegate(LoginResultCode _loginResult)
		{
			loginDone = true;
			loginResult = _loginResult;
		});

		while(!loginDone)
		{
			yield return null;
		}


		if (loginResult != LoginResultCode.SUCCEEDED)
		{
			// show a login failure dialog, and retry if needed
			MonoSingleton<SystemClient>.Instance.ShowLoginFailureDialog(loginResult, delegate(bool wantsLoginRetry, AuthConflictResolution userAuthConflictResolutionChoice)
			{
				// A retry starts a fresh coroutine with the user's conflict choice; this coroutine
				// ends at the yield break that follows.
				authConflictResolution = userAuthConflictResolutionChoice;
				if (wantsLoginRetry)
				{
					LoginToGame(userAuthConflictResolutionChoice);
				}
				else
				{
					// user hit exit, bounce back to the title page
					GameCoreClient.QuitToTitle();
				}
			});
			yield break;
		}
		
		// set our login disconnect action to exit back to the title page
		MonoSingleton<SystemClient>.Instance.OnDisconnectionLogOut = delegate { GameCoreClient.QuitToTitle(); MonoSingleton<SystemClient>.Instance.ShowDisconnectionLogoutDialog(); };

		// wait for the local player
		while (NetworkClient.ActiveClient.PlayerNetworkEntity == null)
		{
			yield return null;
		}

		// we can hide the spinner
		UIHelpers.ShowGameObject(SpinnerRoot, false);

		// and show the post-connection objects
		UIHelpers.ShowObjects(PostConnectObjects, -1);

		// and fade from black
		UIFader.FadeFromBlack (UIFader.FadeType.LeftRight);
	}
	
	//----------------------------------------------------------
	public void ExitToFrontend()
	{
		// fade to black
		UIFader.FadeToBlack (UIFader.FadeType.LeftRight, _Quit);
	}

	//----------------------------------------------------------
	private void _Quit()
	{
		// return to the frontend scene
		UIHelpers.QuitToFrontend();
	}
}
