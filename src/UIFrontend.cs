/*
 * Drives the title screen. On enable it clears pending tutorials, switches to title music, starts
 * networking, frees unused assets and picks a platform-specific root. Button handlers switch
 * dialogs, play sounds, or fade to black before loading another front-end scene. Login runs as a
 * coroutine: it waits for the login callback; on failure it shows a dialog that can retry through
 * the same entry point with the user's auth-conflict choice; on success it waits for the player's
 * network entity and its character list, then hands the list to the stored post-login action once.
 */
using UnityEngine;
using System.Collections;

public class UIFrontend : MonoBehaviour
{
    public GameObject m_LogoDialog;
    public GameObject m_LoginDialog;
    public GameObject m_ConnectingSpinner;
    public GameObject m_PressStartText;
    public GameObject m_LinkFigureRoot;
    public GameObject m_MinigameRoot;
    
    public GameObject[] m_SpecRoots;
    public GameObject[] m_ExitObjectsToDisable;
    public GameObject[] m_ExitObjectsToEnable;

    /// <summary>
    /// True while a login failure dialog is open; both login entry points return early during that
    /// time.
    /// </summary>
    private bool errorVisible = false;
    /// <summary>
    /// Set by the public entry points and run once after a successful login with the fetched
    /// character list.
    /// </summary>
    private System.Action<CharacterListClient> postLoginAction;
    
    /// <summary>
    /// Carries the choice from the failure dialog into the next login attempt; reset to NONE after
    /// each attempt.
    /// </summary>
    private AuthConflictResolution authConflictResolution;

    protected void OnEnable()
    {
        UITutorialController.ClearPendingTutorials();
        GameCoreClient.AudioManager.StopAllAudio();
        GameCoreClient.AudioManager.PlayMusic("Title Music");
        Framework.NetworkBootstrap.BootstrapNetwork();

        // Unloading unused assets before the forced collection lets the collector reclaim what the
        // unloaded assets held.
        Resources.UnloadUnusedAssets();
        System.GC.Collect();

        MonoSingleton<AppsFlyerIntegration>.EnsureInstantiated();

        // Index passed to UIHelpers.ShowObjects for the spec roots: 1 on Android, 2 on any other
        // platform.
        int index = 2;
        if (Application.platform == RuntimePlatform.Android)
        {
            index = 1;
        }
        UIHelpers.ShowObjects(m_SpecRoots, index);

    }

    void OnDisable()
    {
        // Prevents a login that completes after this component is disabled from running a stale
        // action.
        this.postLoginAction = null;
    }

    public void ShowLogin()
    {
        UIHelpers.ShowGameObject(m_LogoDialog, false);
        UIHelpers.ShowGameObject(m_LoginDialog, true);
        UIHelpers.ShowGameObject(m_PressStartText, true);
    }

    public void SelectCharacters()
    {
        UIHelpers.PlayUIAudio_Tap();
        UIHelpers.ShowGameObject(m_LoginDialog, true);
        this.TryLogin(
            (CharacterListClient characterList) =>
            {
                UICharacterSelect.ShowCharacterDialog(characterList.CreateCharacter, characterList.SelectCharacter, characterList);
            });
    }

    public void LinkFigure()
    {
        this.TryLogin(
            (CharacterListClient characterList) =>
            {
                // Hides the spinner that TryLogin showed, now that the character list has arrived.
                UIHelpers.ShowGameObject(m_ConnectingSpinner, false);
                UIFrontendLinkFigure.ShowLinkFigureDialog(m_LinkFigureRoot, characterList);
            });
    }

    void TryLogin(System.Action<CharacterListClient> _postLoginAction)
    {
        // Stored before starting so the coroutine finds it on success; a later call replaces an
        // earlier action still pending.
        postLoginAction = _postLoginAction;
        this.TryLogin();
    }

    void TryLogin()
    {
        if (errorVisible)
        {
            return;
        }

        UIHelpers.ShowGameObject(m_PressStartText, false);
        UIHelpers.ShowGameObject(m_ConnectingSpinner, true);
        // The retry delegate is this method itself, so a retry chosen in the failure dialog
        // follows the same path and keeps the stored post-login action.
        StartCoroutine(LoginAndWaitForCharacterList(false, () => this.TryLogin()));
    }

    void TryOrphanUser()
    {
        if (errorVisible)
        {
            return;
        }

        UIHelpers.ShowGameObject(m_PressStartText, false);
        UIHelpers.ShowGameObject(m_ConnectingSpinner, true);
        // Same flow as TryLogin but passes orphanUserOnly as true and retries through this method.
        StartCoroutine(LoginAndWaitForCharacterList(true, () => this.TryOrphanUser()));
    }

    IEnumerator LoginAndWaitForCharacterList(bool orphanUserOnly, System.Action retryLogin)
    {
        // Locals captured by the callback; the loop below polls them once per frame until the
        // callback has fired.
        bool loginDone = false;
        LoginResultCode loginResult = LoginResultCode.FAILED_UNKNOWN_ERROR;
        MonoSingleton<SystemClient>.Instance.TryLogin(
            this.authConflictResolution,
            orphanUserOnly,
            delegate(LoginResultCode _loginResult)
            {
                loginDone = true;
                loginResult = _loginResult;
            });

        while (!loginDone)
        {
            yield return null;
        }

        // The conflict choice applies to a single attempt, so it is cleared whether this one
        // succeeded or not.
        this.authConflictResolution = AuthConflictResolution.NONE;

        if (loginResult != LoginResultCode.SUCCEEDED)
        {
            // Blocks further login attempts until the dialog callback clears it.
            this.errorVisible = true;

            UIHelpers.ShowGameObject(m_LogoDialog, false);
            UIHelpers.ShowGameObject(m_LoginDialog, true);
            UIHelpers.ShowGameObject(m_PressStartText, false);
            UIHelpers.ShowGameObject(m_ConnectingSpinner, false);

            MonoSingleton<SystemClient>.Instance.ShowLoginFailureDialog(
                loginResult,
                (bool wantsLoginRetry, AuthConflictResolution userAuthConflictResolutionChoice) =>
                {
                    this.errorVisible = false;

                    // Stored so the retry, if chosen, passes it on to SystemClient.TryLogin.
                    this.authConflictResolution = userAuthConflictResolutionChoice;

                    if (wantsLoginRetry)
                    {
                        retryLogin();
                    }
                    else
                    {
                        this.ShowLogin();
                    }
                }
            );
            yield break;
        }
        else
        {
            // Unpauses the game and installs the handler that runs on disconnection: in the editor
            // it waits a delay of 10 through DelayReal before quitting to title and showing the
            // logout dialog, elsewhere it does both at once.
            GameCoreClient.PauseGame(false);
            MonoSingleton<SystemClient>.Instance.OnDisconnectionLogOut = () =>
            {
                //First, check if you're the editor.
                //If you are, wait a bit before booting you to the title.
                //Otherwise, do it immediately.
                if (Application.isEditor)
                {
                    MonoSingleton<Framework.Async>.Instance.DelayReal(10, () =>
                    {
                        GameCoreClient.QuitToTitle();
                        MonoSingleton<SystemClient>.Instance.ShowDisconnectionLogoutDialog();
                    }, null);
                }
                else
                {
                    GameCoreClient.QuitToTitle();
                    MonoSingleton<SystemClient>.Instance.ShowDisconnectionLogoutDialog();
                }
            };

            // The player entity may arrive some frames after login succeeds, so this waits for it
            // before reading its character list.
            while (Framework.NetworkClient.ActiveClient.PlayerNetworkEntity == null)
            {
                yield return null;
            }

            var characterList = Framework.NetworkClient.ActiveClient.PlayerNetworkEntity.GetComponent<CharacterListClient>();

            characterList.GetCharacters();
            
            bool gotCharacters = false;
            System.Action < System.Collections.Generic.IEnumerable < CharacterOverview >> onCharacterListUpdated =
                (System.Collections.Generic.IEnumerable<CharacterOverview> characters) =>
                {
                    gotCharacters = true;
                };

            // Any character list update counts as the answer; the handler is removed afterwards so
            // later updates do not touch this finished coroutine's flag.
            characterList.OnCharacterListUpdated += onCharacterListUpdated;
            while (!gotCharacters)
            {
                yield return null;
            }
            characterList.OnCharacterListUpdated -= onCharacterListUpdated;

            if (this.postLoginAction != null)
            {
                this.postLoginAction(characterList);
                // Cleared after running so each stored action is used by only one successful
                // login.
                this.postLoginAction = null;
            }
        }
    }

    public void ShowMiniGames()
    {
        UIHelpers.PlayUIAudio_Tap();
        UIHelpers.ShowGameObject(m_LogoDialog, false);
        UIHelpers.ShowGameObject(m_LoginDialog, false);
        UIHelpers.ShowGameObject(m_MinigameRoot, true);
    }

    public void PlayTapSound()
    {
        UIHelpers.PlayUIAudio_Tap();
    }

    public void PlayBackSound()
    {
        UIHelpers.PlayUIAudio_Fail();
    }

    public void ShowCamera()
    {
        UIHelpers.PlayUIAudio_Tap();
        // The scene or integration is loaded from the fade's completion callback, after the screen
        // is black.
        UIFader.FadeToBlack(UIFader.FadeType.LeftRight, this._ShowCamera);
    }

    private void _ShowCamera()
    {
        FusionTagClientIntegration.LoadIntegration(FusionTagClientIntegration.FusionTagClientIntegrationHost.FRONTEND);
    }

    public void BackToTitle()
    {
        UIHelpers.ShowGameObject(m_LogoDialog, false);
        UIHelpers.ShowGameObject(m_LoginDialog, true);
        UIHelpers.ShowGameObject(m_MinigameRoot, false);
    }

    public void ExitOnlineToTitle()
    {
        MonoSingleton<SystemClient>.Instance.Logout();
        // Indices 0 and -1 are handed to UIHelpers.ShowObjects for the objects to disable and
        // enable on leaving.
        UIHelpers.ShowObjects(m_ExitObjectsToDisable, 0);
        UIHelpers.ShowObjects(m_ExitObjectsToEnable, -1);
    }

    public void LoadDeckScene()
    {
        UIHelpers.PlayUIAudio_Tap();
        UIFader.FadeToBlack(UIFader.FadeType.LeftRight, this._LoadDeck);
    }

    private void _LoadDeck()
    {
        GameCoreClient.LoadFrontEnd("Standalone_DeckScreen");
    }

    public void LoadDailyRewardsScene()
    {
        UIHelpers.PlayUIAudio_Tap();
        UIFader.FadeToBlack(UIFader.FadeType.LeftRight, this._LoadRewards);
    }

    private void _LoadRewards()
    {
        GameCoreClient.LoadFrontEnd("ChestRewards");
    }


}
