/*
 * Runs the account-linking dialog: the static entry points instantiate the canvas prefab under
 * FRONTEND_Root, find this component on it, and step it through a chain of screens. Each screen
 * reuses the same widgets: a Show...Layout method fills in texts, registers button callbacks
 * through SetAction, and then SetLayout picks which widgets and which button group are visible.
 * OnClick runs one registered callback and clears them all, so every screen must register its own
 * callbacks again. The full path is server login (with retries), a choice of old or new device,
 * then either requesting a timed claim code or entering, consuming and confirming one. Closing
 * logs out of the server and destroys the canvas.
 */
using Framework;
using System;
using UnityEngine;
using UnityEngine.UI;

public class AccountLinkingUI : MonoBehaviour
{
	/// <summary>
	/// Each member is turned into a text key by GetText as "AccountLinkingUIText.&lt;member&gt;",
	/// so renaming a member changes which localised string is looked up.
	/// </summary>
	public enum AccountLinkingUIText
	{
		Title_LinkAccount,
		Title_Failed,
		Title_PleaseWait,
		Title_EnterCodeOnOtherDevice,
		Title_EnterCodeFromOtherDevice,
		Title_AlreadyLoggedIn,
		Title_RestartTheGame,

		Prompt_OldOrNew,
		Prompt_AnotherIosDevice,
		Prompt_AnotherGooglePlayDevice,
		Prompt_AreYouSure,

		Button_OldDevice,
		Button_NewDevice,
		Button_LinkToGooglePlay,
		Button_LinkToGameCenter,

		Info_MakeSureSignedIntoGameCenter_This,
		Info_MakeSureSignedIntoGameCenter_Other,
		Info_MakeSureSignedIntoGooglePlay_This,
		Info_MakeSureSignedIntoGooglePlay_Other,
		Info_AlreadyLoggedInToGameCenter,
		Info_AlreadyLoggedInToGooglePlay,
		Info_LogInToGameCenter,
		Info_WhenYouNextLogInGooglePlay,

		Error_Generic,
		Error_CodeExpired,
		Error_ServiceUnavailable,
		Error_RequestTimedOut,
		Error_CodeNotValid,
		Error_CodeNotFoundOrExpired,
		Error_CannotLinkToSameAccount
	}
    [Expose("AccountLinking")]
	public static void ShowAccountLinkingUI()
	{
        // Instantiate runs at once, so FindObjectOfType can find the component on the canvas that
        // OpenUI has just created.
        OpenUI();
        var accountLinkingUI = GameObject.FindObjectOfType<AccountLinkingUI>();
        // The first attempt passes AuthConflictResolution.NONE; later attempts use whatever the
        // user picks in the failure dialog.
        accountLinkingUI.LoginToServer(accountLinkingUI.ShowAccountLinkingUIInner, AuthConflictResolution.NONE);
    }

    [Expose("AccountLinking")]
    public static void ShowLoginToThirdPartyUI()
    {
        OpenUI();
        var accountLinkingUI = GameObject.FindObjectOfType<AccountLinkingUI>();
        accountLinkingUI.ShowLoginToThirdPartyUIInner();
    }

    private static void OpenUI()
    {
        // SetParent with worldPositionStays false keeps the prefab's local layout under the UI
        // root instead of its world position.
        var accountLinkingCanvas = (GameObject)Instantiate(Resources.Load("AccountLinkingCanvas"));
        var canvasRoot = GameObject.Find("FRONTEND_Root");
        accountLinkingCanvas.transform.SetParent(canvasRoot.transform, false);
        accountLinkingCanvas.SetActive(true);
    }

    /// <summary>
    /// Shows the spinner, then tries the login. On success it installs a disconnection handler and
    /// calls onLoggedIn. On failure the failure dialog either calls this method again with the
    /// user's chosen conflict resolution, with no limit on retries, or closes the dialog.
    /// </summary>
    private void LoginToServer(Action onLoggedIn, AuthConflictResolution authConflictResolution)
	{
		ShowSpinnerLayout();

        SystemClient.Instance.TryLogin(authConflictResolution, (LoginResultCode loginResult) =>
        {
            if (loginResult == LoginResultCode.SUCCEEDED)
            {
                // This is an assignment, so any earlier disconnection handler is replaced for as
                // long as this dialog is logged in.
                SystemClient.Instance.OnDisconnectionLogOut = () =>
                {
                    CloseAccountLinkingUI();
                    SystemClient.Instance.ShowDisconnectionLogoutDialog();
                };
                onLoggedIn();
                return;
            }
            SystemClient.Instance.ShowLoginFailureDialog(loginResult, (bool wantsLoginRetry, AuthConflictResolution userAuthConflictResolutionChoice) =>
            {
                if (wantsLoginRetry)
                {
                    LoginToServer(onLoggedIn, userAuthConflictResolutionChoice);
                }
                else
                {
                    CloseAccountLinkingUI();
                }
            });
        });
	}

	/// <summary>
	/// Logging out here means the session opened by LoginToServer ends with the dialog. The object
	/// is hidden first because Destroy only takes effect at the end of the frame.
	/// </summary>
	private void CloseAccountLinkingUI()
	{
        if (SystemClient.Instance.IsLoggedIn)
        {
            SystemClient.Instance.Logout();
        }

        gameObject.SetActive(false);
        Destroy(gameObject);
	}

    /// <summary>
    /// This path never logs in to the server. If Google Play sign-in already succeeded it only
    /// reports that; otherwise it requests a new link attempt and tells the user it will happen at
    /// their next sign-in.
    /// </summary>
    private void ShowLoginToThirdPartyUIInner()
    {
        if (GooglePlay.Instance.GetSignInStatus() == GooglePlay.GooglePlaySignInStatus.SUCCEEDED)
        {
            ShowOkLayout(GetText(AccountLinkingUIText.Title_AlreadyLoggedIn), GetText(AccountLinkingUIText.Info_AlreadyLoggedInToGooglePlay), CloseAccountLinkingUI);
            return;
        }
        SystemClient.ReattemptLinkToThirdParty();
        ShowOkLayout(GetText(AccountLinkingUIText.Title_LinkAccount), GetText(AccountLinkingUIText.Info_WhenYouNextLogInGooglePlay), CloseAccountLinkingUI);
    }

    /// <summary>
    /// In both branches the same Google Play question follows. "No" continues to the code flow
    /// (create a code on the old device, enter a code on the new one), and "Yes" shows a sign-in
    /// hint and then closes.
    /// </summary>
    private void ShowAccountLinkingUIInner()
    {
        string linkAccountTitle = GetText(AccountLinkingUIText.Title_LinkAccount);
        
        ShowCustomTwoButtonLayout(linkAccountTitle,
                                  GetText(AccountLinkingUIText.Prompt_OldOrNew),
                                  GetText(AccountLinkingUIText.Button_OldDevice),
                                  GetText(AccountLinkingUIText.Button_NewDevice),
                                  () => // Old device
                                  {
                                      ShowNoYesLayout(linkAccountTitle,
                                                      GetText(AccountLinkingUIText.Prompt_AnotherGooglePlayDevice),
                                                      ShowCreateAccountLinkingCode, // No action
                                                      () => // Yes action
                                                      {
                                                          ShowOkLayout(linkAccountTitle, GetText(AccountLinkingUIText.Info_MakeSureSignedIntoGooglePlay_This), CloseAccountLinkingUI);
                                                      });
                                  },
                                  () =>  // New device
                                  {
                                      ShowNoYesLayout(linkAccountTitle,
                                                      GetText(AccountLinkingUIText.Prompt_AnotherGooglePlayDevice),
                                                      ShowConsumeAccountLinkingCode, // No action
                                                      () => // Yes action
                                                      {
                                                          ShowOkLayout(linkAccountTitle, GetText(AccountLinkingUIText.Info_MakeSureSignedIntoGooglePlay_Other), CloseAccountLinkingUI);
                                                      });
                                  });
    }

    /// <summary>
    /// Requests a claim code from the AccountLinkingClient on the user client and shows the spinner
    /// while it waits. On success the code is shown in large text with a countdown of
    /// reply.TtlSeconds. When the countdown runs out, the error's OK button calls this method again
    /// to request a fresh code. Any other result is a fatal error that closes the dialog.
    /// </summary>
    private void ShowCreateAccountLinkingCode()
    {
        string genericErrorMessage = GetText(AccountLinkingUIText.Error_Generic);
        var acc = GameCoreClient.UserClient.GetComponent<AccountLinkingClient>();
        if (acc != null)
        {
            ShowSpinnerLayout();
            acc.CreateAccountLinkingCode((CreateAccountLinkingCodeReply reply) =>
            {
                switch (reply.Result)
                {
                    case CreateAccountLinkingCodeReplyCode.Success:
                        // OK here closes the dialog straight away; the code is only needed until
                        // the other device has entered it.
                        ShowOkLayoutWithLargePromptAndTimer(GetText(AccountLinkingUIText.Title_EnterCodeOnOtherDevice),
                                                            reply.ClaimCode,
                                                            reply.TtlSeconds,
                                                            CloseAccountLinkingUI, // onOk
                                                            () => // onTimerExpired
                                                            {
                                                                ShowErrorMessage(GetText(AccountLinkingUIText.Error_CodeExpired), ShowCreateAccountLinkingCode); // onOk
                                                            });
                        break;
                    case CreateAccountLinkingCodeReplyCode.FailedNotConnectedToBackend:
                        ShowFatalErrorMessage(GetText(AccountLinkingUIText.Error_ServiceUnavailable));
                        break;
                    case CreateAccountLinkingCodeReplyCode.TimedOut:
                        ShowFatalErrorMessage(GetText(AccountLinkingUIText.Error_RequestTimedOut));
                        break;
                    default:
                        ShowFatalErrorMessage(genericErrorMessage);
                        break;
                }
            });
        }
        else
        {
            // A missing AccountLinkingClient shows the generic error and logs it; no request is
            // made.
            ShowFatalErrorMessage(genericErrorMessage);
            Debug.LogError("Failed to find AccountLinkingClient");
        }
    }

    /// <summary>
    /// Used both as the input field's character limit and as the exact length a code must have; the
    /// "XXXXXXXX" placeholder has the same 8 characters.
    /// </summary>
    private const int ClaimCodeLength = 8;
	/// <summary>
	/// Lets the user type a code from the other device and sends it for validation. If it is valid,
	/// the user confirms, and LinkAccount runs. A successful link returns to the title screen
	/// instead of closing the dialog.
	/// </summary>
	private void ShowConsumeAccountLinkingCode()
    {
        string genericErrorMessage = GetText(AccountLinkingUIText.Error_Generic);
        string linkAccountTitle = GetText(AccountLinkingUIText.Title_LinkAccount);
        var acc = GameCoreClient.UserClient.GetComponent<AccountLinkingClient>();
        if (acc != null)
        {
            ShowCancelOkWithInputLayout(GetText(AccountLinkingUIText.Title_EnterCodeFromOtherDevice),
                                        "XXXXXXXX",
                                        ClaimCodeLength,
                                        CloseAccountLinkingUI, // onCancelPressed
                                        (string claimCode) => // onOkPressed
                                        {
                                            // The character limit already prevents longer input,
                                            // so this catches short input: 7 characters show
                                            // Error_CodeNotValid, and OK reopens an empty input
                                            // screen.
                                            if (claimCode.Length != ClaimCodeLength)
                                            {
                                                ShowErrorMessage(GetText(AccountLinkingUIText.Error_CodeNotValid), ShowConsumeAccountLinkingCode); // onOkPressed
                                                return;
                                            }

                                            ShowSpinnerLayout();

                                            // The code is upper-cased before it is sent, so
                                            // "ab12cd34" is sent as "AB12CD34" and users can type
                                            // in either case.
                                            claimCode = claimCode.ToUpper();
                                            acc.ConsumeAccountLinkingCode(claimCode, (ConsumeAccountLinkingCodeReply consumeReply) =>
                                            {
                                                switch (consumeReply.Result)
                                                {
                                                    case ConsumeAccountLinkingCodeReplyCode.FailedCannotLinkToSameAccount:
                                                        ShowFatalErrorMessage(GetText(AccountLinkingUIText.Error_CannotLinkToSameAccount));
                                                        break;
                                                    // Only a code that is not found leads back to the
                                                    // input screen for another try; every other failure
                                                    // closes the dialog.
                                                    case ConsumeAccountLinkingCodeReplyCode.FailedNotFound:
                                                        ShowErrorMessage(GetText(AccountLinkingUIText.Error_CodeNotFoundOrExpired), ShowConsumeAccountLinkingCode); // onOkPressed
                                                        break;
                                                    case ConsumeAccountLinkingCodeReplyCode.FailedNotConnectedToBackend:
                                                        ShowFatalErrorMessage(GetText(AccountLinkingUIText.Error_ServiceUnavailable));
                                                        break;
                                                    case ConsumeAccountLinkingCodeReplyCode.TimedOut:
                                                        ShowFatalErrorMessage(GetText(AccountLinkingUIText.Error_RequestTimedOut));
                                                        break;
                                                    // A successful consume only leads to the "are you
                                                    // sure" prompt; the link itself is made by
                                                    // LinkAccount after OK, and Cancel closes the dialog
                                                    // without linking.
                                                    case ConsumeAccountLinkingCodeReplyCode.Success:
                                                        ShowCancelOkLayout(linkAccountTitle,
                                                                           GetText(AccountLinkingUIText.Prompt_AreYouSure),
                                                                           CloseAccountLinkingUI, // onCancelPressed
                                                                           () => // onOkPressed
                                                                           {
                                                                               ShowSpinnerLayout();
                                                                               acc.LinkAccount((LinkAccountReply linkReply) =>
                                                                               {
                                                                                   switch (linkReply.Result)
                                                                                   {
                                                                                       case LinkAccountReplyCode.Success:
                                                                                           // QuitToTitle is the only exit here;
                                                                                           // CloseAccountLinkingUI is not called on success.
                                                                                           GameCoreClient.QuitToTitle();
                                                                                           break;
                                                                                       case LinkAccountReplyCode.FailedNotConnectedToBackend:
                                                                                           ShowFatalErrorMessage(GetText(AccountLinkingUIText.Error_ServiceUnavailable));
                                                                                           break;
                                                                                       case LinkAccountReplyCode.TimedOut:
                                                                                           ShowFatalErrorMessage(GetText(AccountLinkingUIText.Error_RequestTimedOut));
                                                                                           break;
                                                                                       default:
                                                                                           ShowFatalErrorMessage(genericErrorMessage);
                                                                                           break;
                                                                                   }
                                                                               });
                                                                           });
                                                        break;
                                                    default:
                                                        ShowFatalErrorMessage(genericErrorMessage);
                                                        break;
                                                }
                                            });
                                        });
        }
        else
        {
            ShowFatalErrorMessage(genericErrorMessage);
            Debug.LogError("Failed to find AccountLinkingClient");
        }
    }

    /// <summary>
    /// Its OK button closes the whole dialog, which also logs out.
    /// </summary>
    private void ShowFatalErrorMessage(string message)
    {
        ShowErrorMessage(message, CloseAccountLinkingUI);
	}

	private void ShowErrorMessage(string message, Action onOk)
	{
		string failedTitleText = GetText(AccountLinkingUIText.Title_Failed);
        ShowOkLayout(failedTitleText, message, onOk);
	}

	private void ShowNoYesLayout(string titleText, string promptText, Action onNo, Action onYes)
	{
		TitleText.text = titleText;
		PromptText.text = promptText;

		SetAction(ButtonType.No, onNo);
		SetAction(ButtonType.Yes, onYes);
		
		// Text set on widgets that SetLayout hides stays in place but is not visible.
		SetLayout(NonButtonComponentType.TitleText | NonButtonComponentType.PromptText, ButtonGroup.NoYes);
	}

    private void ShowCustomTwoButtonLayout(string titleText, string promptText, string leftButtonText, string rightButtonText, Action onLeftButton, Action onRightButton)
    {
        TitleText.text = titleText;
        PromptText.text = promptText;

        // Only this layout sets the custom button labels; Custom1 is the left button and Custom2
        // the right.
        LeftButtonText.text = leftButtonText;
        RightButtonText.text = rightButtonText;

        SetAction(ButtonType.Custom1, onLeftButton);
        SetAction(ButtonType.Custom2, onRightButton);

        SetLayout(NonButtonComponentType.TitleText | NonButtonComponentType.PromptText, ButtonGroup.Custom2);
    }

    // "Ok! Carry on."
    private void ShowOkLayout(string titleText, string promptText, Action onOkPressed)
	{
		TitleText.text = titleText;
		PromptText.text = promptText;

		SetAction(ButtonType.Ok, onOkPressed);

		SetLayout(NonButtonComponentType.TitleText | NonButtonComponentType.PromptText, ButtonGroup.Ok);
	}

	/// <summary>
	/// Sets the end time in Unix milliseconds and shows the starting time; Update then counts down
	/// and calls the stored expiry callback. For example, 300 seconds sets the end time 300000 ms
	/// ahead and first shows "05:00". Only the minutes and seconds of the TimeSpan are shown.
	/// </summary>
	private void ShowOkLayoutWithLargePromptAndTimer(string titleText, string promptText, int countdownSeconds, Action onOkPressed, Action _onTimerExpired)
	{
		TitleText.text = titleText;
		LargePromptText.text = promptText;
		
		timerEndTime = DateTimeExt.UnixTimeMS() + countdownSeconds * 1000;
		TimeSpan timerDuration = TimeSpan.FromSeconds(countdownSeconds);
		TimerText.text = string.Format("{0:00}:{1:00}", timerDuration.Minutes, timerDuration.Seconds);

		onTimerExpired = _onTimerExpired;

		SetAction(ButtonType.Ok, onOkPressed);

		SetLayout(NonButtonComponentType.TitleText | NonButtonComponentType.LargePromptText | NonButtonComponentType.TimerText, ButtonGroup.Ok);
	}

	// Code text input
	private void ShowCancelOkWithInputLayout(string titleText, string placeholderText, int characterLimit, Action onCancelPressed, Action<string> onOkPressed)
	{
		TitleText.text = titleText;

		PlaceholderText.text = placeholderText;
		// The field is cleared each time it is shown, so a retry after an invalid code starts
		// empty.
		InputField.text = string.Empty;
		InputField.characterLimit = characterLimit;

		SetAction(ButtonType.Cancel, onCancelPressed);
		// The wrapper reads InputField.text when OK is pressed, not when the layout is built.
		SetAction(ButtonType.Ok, () => { onOkPressed(InputField.text); });

		SetLayout(NonButtonComponentType.TitleText | NonButtonComponentType.InputField, ButtonGroup.CancelOk);
	}

	// "Are you sure"
	private void ShowCancelOkLayout(string titleText, string promptText, Action onCancelPressed, Action onOkPressed)
	{
		TitleText.text = titleText;
		PromptText.text = promptText;
		
		SetAction(ButtonType.Cancel, onCancelPressed);
		SetAction(ButtonType.Ok, onOkPressed);

		SetLayout(NonButtonComponentType.TitleText | NonButtonComponentType.PromptText,  ButtonGroup.CancelOk);
	}

	/// <summary>
	/// NumButtonGroups matches no ButtonGroup member, so while ButtonGroups has one entry per
	/// member, no buttons are shown during the wait.
	/// </summary>
	private void ShowSpinnerLayout()
	{
		TitleText.text = GetText(AccountLinkingUIText.Title_PleaseWait);

        SetLayout(NonButtonComponentType.TitleText | NonButtonComponentType.LoadingSpinner, ButtonGroup.NumButtonGroups);
	}

	/// <summary>
	/// Each widget is shown only if its flag is set. For example, TitleText | PromptText (1 | 2 =
	/// 3) shows the title and prompt and hides the large prompt, input, timer and spinner. Hiding
	/// TimerText also stops the countdown in Update.
	/// </summary>
	private void SetLayout(NonButtonComponentType types, ButtonGroup buttonGroup)
	{
		TitleText.gameObject.SetActive((types & NonButtonComponentType.TitleText) != 0);
		PromptText.gameObject.SetActive((types & NonButtonComponentType.PromptText) != 0);
		LargePromptText.gameObject.SetActive((types & NonButtonComponentType.LargePromptText) != 0);
		InputField.gameObject.SetActive((types & NonButtonComponentType.InputField) != 0);
		TimerText.gameObject.SetActive((types & NonButtonComponentType.TimerText) != 0);
		LoadingSpinner.gameObject.SetActive((types & NonButtonComponentType.LoadingSpinner) != 0);

		SetActiveButtonGroup(buttonGroup);
	}

	private void SetAction(ButtonType buttonType, Action action)
	{
		// The value of buttonType is the index into onClick; it matches the integer the UI buttons
		// pass to OnClick.
		onClick[(int)buttonType] = action;
	}
	
	/// <summary>
	/// Expects ButtonGroups to be in the same order as the ButtonGroup enum; only the entry at the
	/// matching index is left active.
	/// </summary>
	private void SetActiveButtonGroup(ButtonGroup buttonGroup)
	{
		for (int i = 0; i < ButtonGroups.Length; ++i)
		{
			ButtonGroups[i].SetActive(i == (int)buttonGroup);
		}
	}

	// Buttons type int
	private enum ButtonType
	{
		Ok,
		Cancel,
		No,
		Yes,
		Custom1,
		Custom2,

		NumButtonTypes
	}

	// Button groups type index
	private enum ButtonGroup
	{
		Ok,
        CancelOk,
        NoYes,
        Custom1,
        Custom2,
		NumButtonGroups
	}

	/// <summary>
	/// Each member is a separate bit so that SetLayout can receive several at once.
	/// </summary>
	[Flags]
	private enum NonButtonComponentType
	{
		TitleText				= 1 << 0,
		PromptText				= 1 << 1,
		LargePromptText			= 1 << 2,
		InputField				= 1 << 3,
		TimerText				= 1 << 4,
		LoadingSpinner			= 1 << 5,
	}

	/// <summary>
	/// Unity serializes these public fields, so they are assigned on the canvas prefab; SetLayout
	/// touches every widget, so each must be set.
	/// </summary>
	public Text TitleText;
	public Text PromptText;
	public Text LargePromptText;
	public Text PlaceholderText;
	public InputField InputField;
    public Text LeftButtonText;
    public Text RightButtonText;
    public Text TimerText;
	
	public GameObject LoadingSpinner;
	public GameObject[] ButtonGroups;
	
	/// <summary>
	/// Holds one pending callback per ButtonType; OnClick empties all entries.
	/// </summary>
	private Action[] onClick = new Action[(int)ButtonType.NumButtonTypes];
    private Action onTimerExpired;
    /// <summary>
    /// Absolute Unix time in milliseconds, compared against DateTimeExt.UnixTimeMS() in Update.
    /// </summary>
    private long timerEndTime;

    // Called from button horizontal groups
    public void OnClick(int val)
	{ 
		if (onClick[val] != null)
		{
			Action action = onClick[val];

			// No more onClicks
			for (int i = 0; i < onClick.Length; ++i)
			{
				onClick[i] = null;
			}

            action();
		}
	}

	public static string GetText(AccountLinkingUIText text)
	{
		// For example, Title_Failed looks up the key "AccountLinkingUIText.Title_Failed".
		return GameCoreClient.TextDatabase.Text(typeof(AccountLinkingUIText).Name + "." + text.ToString());
	}

	/// <summary>
	/// The countdown runs only while the timer layout is visible. After the end time the label
	/// keeps its last value.
	/// </summary>
	public void Update()
	{
		if (TimerText.IsActive())
		{
			long timeLeft = timerEndTime - DateTimeExt.UnixTimeMS();
			if (timeLeft > 0)
			{
				TimeSpan timerDuration = TimeSpan.FromMilliseconds(timeLeft);
				TimerText.text = string.Format("{0:00}:{1:00}", timerDuration.Minutes, timerDuration.Seconds);
			}
			else if (this.onTimerExpired != null)
			{
                Action onTimerExpired = this.onTimerExpired;
                // The field is cleared first, so the callback fires at most once and any new
                // callback it sets is not erased.
                this.onTimerExpired = null; // Clear before calling to prevent some kind of re-entrance
                onTimerExpired();
            }
		}
	}
}
