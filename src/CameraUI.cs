/*
 * Runs the card-scanning camera screen as a state machine held in uiFlow. It takes callbacks from
 * the FusionTagClient (category data loaded, frame analysed, category and card matches), logs the
 * player in when needed, and sends a QueryTag RPC for a matched card. The reply becomes a prompt
 * with one action button. Pressing the button either sends a ProcessTag RPC (claim, scan or
 * activate) or opens the tribute card interface, whose close and contribute handlers lead back
 * here. Most handlers act only when uiFlow is in the state they expect, and they share the last
 * matched tag and category and the last queried result. Prepare must run first, because it sets
 * the client that resetToDefault and the button handlers use.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Framework;
using Newtonsoft.Json;
using System;

public class CameraUI: MonoBehaviour {
    /// <summary>
    /// Used only to log errors, for unexpected server result codes and for card definitions that
    /// are not found.
    /// </summary>
    private static readonly Logger logger = Logging.GetLogger(typeof(CameraUI));

    /// <summary>
    /// The one current screen state. Callbacks compare against it to decide whether to act, and
    /// delayed callbacks check CLOSING or VIDEO_ON. Until Prepare runs, it holds the enum default,
    /// LOADING_CATEGORIES.
    /// </summary>
    private enum UIFlow {
        LOADING_CATEGORIES,
        TRAINING_MATCHER,
        VIDEO_ON,
        AWAIT_LOGIN_BUTTON,
        AWAIT_SERVER_LOGIN,
        AWAIT_SERVER_QUERY,
        AWAIT_CLAIM_BUTTON,
        AWAIT_SCAN_BUTTON,
        AWAIT_CONTRIBUTE_BUTTON,
        AWAIT_SERVER_CLAIM_OR_SCAN_OR_ACTIVATE,
        AWAIT_TRYAGAIN_BUTTON,
        AWAIT_ACTIVATE_BUTTON,
        AWAIT_TRIBUTE_STATUS_BUTTON,
        AWAIT_TRIBUTE_INTERFACE_CLOSE,
        AWAIT_CLAIMANIM_FINISH,
        NO_CAMERA,
        CLOSING,
    }

    /// <summary>
    /// Dialog for the scan and contribution views, filled by showTributeCardInterface, which passes
    /// this component as its first argument.
    /// </summary>
    public TributeUI tributeCardInterface;

    /// <summary>
    /// Currency ID matched against each inventory currency's m_ID in showTributeCardInterface, to
    /// find how much the player holds when the contribution view opens.
    /// </summary>
    [Item]
    public int TributeCardScoreCurrency;

    /// <summary>
    /// Written by showMessage and blanked by Update once expireMessage has passed.
    /// </summary>
    public Text messageText;
    public Text messageSubtext;
    public GameObject loadingSpinner;

    /// <summary>
    /// Info panel filled by showCardInfo. Its Animator's ShowTab bool is flipped by OnInfoCardTab.
    /// </summary>
    public GameObject cardInfoSlidein;
    public GameObject cardNameBanner;
    /// <summary>
    /// Its Claimed bool is set to true when a ProcessTag reply reports CLAIMED.
    /// </summary>
    public Animator cardNameAreaAnimator;
    public UIGameText cardInfoCardName;
    public UIGameText cardInfoText;
    public UIGameText cardInfoCooldownStatus;
    public UIGameText cardInfoCooldownTime;

    /// <summary>
    /// A single shared button whose label is rewritten for each prompt. OnActionButtonInner decides
    /// what a press does from uiFlow, not from the label.
    /// </summary>
    public GameObject actionButton;

    /// <summary>
    /// Played at the start of every OnActionButtonInner call, even when the current state has no
    /// action and the call returns false.
    /// </summary>
    [SFX]
    public int actionButtonSfx;

    public GameObject switchCameraButton;

    private UIFlow uiFlow;
    private FusionTagClient client;
    /// <summary>
    /// Both values are sent as arguments with every QueryTag and ProcessTag RPC. The category is
    /// recorded only while uiFlow is VIDEO_ON.
    /// </summary>
    private string lastMatchedCategory;
    private ulong lastMatchedTag;
    /// <summary>
    /// Server result kept for reopening the tribute interface later. It is set on successful
    /// queries and on replies that lead to the view-status button.
    /// </summary>
    private FusionTagProcessResult lastQueriedTag;
    /// <summary>
    /// Realtime seconds when the offline prompt was last shown. It starts at 0 and throttles that
    /// prompt to once every 10 seconds.
    /// </summary>
    private float connectPromptShowTime;
    /// <summary>
    /// loginPromptShown stops a second automatic login from being requested. loginIfPossible tells
    /// Update to start a login. A cancelled login failure dialog clears both.
    /// </summary>
    private bool loginPromptShown;
    private bool loginIfPossible;
    /// <summary>
    /// Unix time in ms after which Update blanks the message texts. long.MaxValue means the message
    /// never expires.
    /// </summary>
    private long expireMessage = long.MaxValue;

    /// <summary>
    /// Verdict returned by handleServerFailure. Each RPC reply handler branches on it before
    /// looking at success codes.
    /// </summary>
    private enum FailureAction {
        SUCCESS, // Action was successful
        RESTART_VIDEO, // Show an error message and restart video once it has shown
        SHOW_TRY_AGAIN, // Show an error message and a try again button
        SHOW_TRY_AGAIN_AND_INFO, // Show an error message and show card information, as well as a try again button
        SHOW_TRIBUTE_INFO, // Show an error message and show the tribute card interfaces
    }

    /// <summary>
    /// True for the states where a query or process result is on screen waiting for a press.
    /// OnCategoryMatch uses this to drop that result when the camera sees a different category.
    /// </summary>
    private bool isAwaitButtonState(UIFlow flow) {
        return
            flow == UIFlow.AWAIT_CLAIM_BUTTON ||
            flow == UIFlow.AWAIT_SCAN_BUTTON ||
            flow == UIFlow.AWAIT_CONTRIBUTE_BUTTON ||
            flow == UIFlow.AWAIT_TRYAGAIN_BUTTON ||
            flow == UIFlow.AWAIT_ACTIVATE_BUTTON ||
            flow == UIFlow.AWAIT_TRIBUTE_STATUS_BUTTON;
    }

    /// <summary>
    /// Starts a login through SystemClient. Success returns to VIDEO_ON. Failure shows the login
    /// failure dialog: retry calls this method again, and cancel resets the screen. During a retry
    /// uiFlow stays AWAIT_SERVER_LOGIN, so Update does not start a second login alongside it.
    /// </summary>
    void LoginToServer() {
        showMessage(GameCoreClient.TextDatabase.Text("FusionTagClient.Message.LoggingInToLightseekers"));
        loadingSpinner.SetActive(true);
        MonoSingleton<SystemClient>.Instance.TryLogin(AuthConflictResolution.NONE, result => {
            // Stop if this component was destroyed.
            if(this == null) {
                return;
            }

            // Unity's overloaded == reports a destroyed component as null, which is what the
            // existing null checks in these callbacks rely on.
            if(result != LoginResultCode.SUCCEEDED) {
                MonoSingleton<SystemClient>.Instance.ShowLoginFailureDialog(result, (bool wantsRetry, AuthConflictResolution userAuthConflictResolutionChoice) => {
                    // Stop if this component was destroyed.
                    if(this == null) {
                        return;
                    }

                    if(wantsRetry) {
                        LoginToServer();
                    } else {
                        // Clearing loginIfPossible keeps Update from starting another login on the
                        // next frame. Clearing loginPromptShown lets a later card match ask for
                        // login again.
                        resetToDefault();
                        loginIfPossible = false;
                        loginPromptShown = false;
                    }
                });
            } else {
                showMessage(GameCoreClient.TextDatabase.Text("FusionTagClient.Message.ShowCardToCamera"));
                loadingSpinner.SetActive(false);
                // The card that caused the login is not queried here. The next OnCardMatch in
                // VIDEO_ON, now logged in, goes to handleCardMatch.
                uiFlow = UIFlow.VIDEO_ON;
            }
        });
    }

    void Update() {
        // Starts at most one login. The AWAIT_SERVER_LOGIN check and IsLoggingIn stop a new
        // attempt each frame while one is still running.
        if(loginIfPossible
            && uiFlow != UIFlow.AWAIT_SERVER_LOGIN
            && !MonoSingleton<SystemClient>.Instance.IsLoggedIn
            && !MonoSingleton<SystemClient>.Instance.IsLoggingIn) {

            uiFlow = UIFlow.AWAIT_SERVER_LOGIN;
            LoginToServer();
        }

        // expireMessage is not reset here, so the texts are blanked every frame until the next
        // showMessage call. A call with duration 0 sets it back to long.MaxValue.
        if(DateTimeExt.UnixTimeMS() > expireMessage) {
            messageText.text = string.Empty;
            messageSubtext.text = string.Empty;
        }
    }

    /// <summary>
    /// Stores the client and shows the loading state with the spinner and with the card panels and
    /// button hidden. Without a camera it goes straight to NO_CAMERA, which later loading callbacks
    /// respect.
    /// </summary>
    public void Prepare(FusionTagClient client, bool cameraAvailable) {
        this.client = client;

        showMessage(GameCoreClient.TextDatabase.Text("FusionTagClient.Message.LoadingCards"));
        loadingSpinner.SetActive(true);
        actionButton.SetActive(false);
        cardInfoSlidein.SetActive(false);
        cardNameBanner.SetActive(false);

        if (cameraAvailable) {
            uiFlow = UIFlow.LOADING_CATEGORIES;
        } else {
            showNoCameraError();
        }
    }

    /// <summary>
    /// Moves to TRAINING_MATCHER, unless the no-camera error is showing, in which case the error
    /// message stays on screen.
    /// </summary>
    public void OnCategoryDataLoaded() {
        if(uiFlow != UIFlow.NO_CAMERA) {
            showMessage(GameCoreClient.TextDatabase.Text("FusionTagClient.Message.PreparingMatcher"), string.Empty);
            uiFlow = UIFlow.TRAINING_MATCHER;
        }
    }

    /// <summary>
    /// The first analysed frame after training ends the loading phase: resetToDefault hides the
    /// spinner and moves to VIDEO_ON. Later frames change nothing.
    /// </summary>
    public void OnFrameAnalysed(uint matchedPointsRough, uint matchedPointsFine) {
        if(uiFlow == UIFlow.TRAINING_MATCHER) {
            resetToDefault();
        }
    }

    /// <summary>
    /// Example: a claim prompt is showing for category A. A match for B resets to live video, while
    /// a repeated match for A changes nothing. Outside VIDEO_ON the category is not recorded.
    /// </summary>
    public void OnCategoryMatch(string categoryName) {
        if(lastMatchedCategory != categoryName && isAwaitButtonState(uiFlow)) {
            resetToDefault();
            return;
        }

        if(uiFlow != UIFlow.VIDEO_ON) {
            return;
        }


        // The RPCs send whatever category was last recorded here, together with the tag from
        // OnCardMatch.
        lastMatchedCategory = categoryName;
    }

    /// <summary>
    /// Acts only in VIDEO_ON, so matches are ignored while a prompt, a login or a server request is
    /// pending.
    /// </summary>
    public void OnCardMatch(ulong tag) {
        if(uiFlow != UIFlow.VIDEO_ON) {
            return;
        }

        lastMatchedTag = tag;

        // When offline, the prompt shows at most once per 10 real seconds. Example: shown at t=3,
        // it can show again only after t=13. The message lasts 5000 ms, and AWAIT_LOGIN_BUTTON
        // blocks further matches until the dialog's OK sets VIDEO_ON again.
        if(Application.internetReachability == NetworkReachability.NotReachable) {
            if(connectPromptShowTime + 10f < Time.realtimeSinceStartup) {
                showMessage(GameCoreClient.TextDatabase.Text("FusionTagClient.Message.PleaseLoginToScanCards"), string.Empty, 5 * 1000);
                connectPromptShowTime = Time.realtimeSinceStartup;
                uiFlow = UIFlow.AWAIT_LOGIN_BUTTON;

                UIPopupDialog.ShowDialog(GameCoreClient.TextDatabase.Text("FusionTagClient.Message.NotConnected"), GameCoreClient.TextDatabase.Text("FusionTagClient.Message.PleaseConnectToInternet"), UIPopupDialog.DialogMode.Ok, response => {
                    uiFlow = UIFlow.VIDEO_ON;
                });
            }

            return;
        }

        // If logged in, the tag is queried. If a login is in progress, the match is ignored.
        // Otherwise, on the first such match, Update is asked to log in on its next frame. Update
        // then switches AWAIT_LOGIN_BUTTON to AWAIT_SERVER_LOGIN.
        if(MonoSingleton<SystemClient>.Instance.IsLoggedIn) {
            handleCardMatch();
        } else if(MonoSingleton<SystemClient>.Instance.IsLoggingIn) {
        } else if(!loginPromptShown) {
            loginPromptShown = true;
            uiFlow = UIFlow.AWAIT_LOGIN_BUTTON;
            loginIfPossible = true;
        }
    }

    /// <summary>
    /// The 5-second message shows only while scanning live and only when hosted in game.
    /// </summary>
    public void OnCardChecksumFailed() {
        if(uiFlow == UIFlow.VIDEO_ON && FusionTagClientIntegration.CurrentHost == FusionTagClientIntegration.FusionTagClientIntegrationHost.INGAME) {
            showMessage(GameCoreClient.TextDatabase.Text("FusionTagClient.Message.CouldntIdentifyCard"), string.Empty, 5 * 1000);
        }
    }

    /// <summary>
    /// CLOSING is what the delayed callbacks check (delayedHandleCardMatch and the DelayReal
    /// conditions), so nothing resumes after the screen is closed.
    /// </summary>
    public void OnCloseButton() {
        uiFlow = UIFlow.CLOSING;
        loginIfPossible = false;
        FusionTagClientIntegration.UnloadIntegration();
    }

    /// <summary>
    /// The bool result is dropped, and the press never asks for claim-and-activate.
    /// </summary>
    public void OnActionButton() {
        OnActionButtonInner(false);
    }

    public void OnInfoCardTab() {
        Animator tabAnimator = cardInfoSlidein.GetComponent<Animator>();
        tabAnimator.SetBool("ShowTab", !tabAnimator.GetBool("ShowTab"));
    }

    /// <summary>
    /// Returns true when the current state had an action for the press. isClaimAndActivate is
    /// passed on as the last ProcessTag argument.
    /// </summary>
    public bool OnActionButtonInner(bool isClaimAndActivate) {
        GameCoreClient.AudioManager.PlaySFX2D(actionButtonSfx);

        if(uiFlow == UIFlow.AWAIT_CLAIM_BUTTON || uiFlow == UIFlow.AWAIT_SCAN_BUTTON || uiFlow == UIFlow.AWAIT_ACTIVATE_BUTTON) {
            if (uiFlow == UIFlow.AWAIT_CLAIM_BUTTON)
            {
                showMessage(GameCoreClient.TextDatabase.Text("FusionTagClient.Message.ClaimingCard"));
            }
            else if (uiFlow == UIFlow.AWAIT_SCAN_BUTTON)
            {
                showMessage(GameCoreClient.TextDatabase.Text("FusionTagClient.Message.ScanningCard"));
            }
            else if (uiFlow == UIFlow.AWAIT_ACTIVATE_BUTTON)
            {
                showMessage(GameCoreClient.TextDatabase.Text("FusionTagClient.Message.ActivatingCard"));
            }
            // Switching state before the RPC makes another press return false until the reply
            // arrives. The video stays paused until resetToDefault unpauses it.
            uiFlow = UIFlow.AWAIT_SERVER_CLAIM_OR_SCAN_OR_ACTIVATE;
            client.pauseVideo();
            cardInfoSlidein.SetActive(false);
            actionButton.SetActive(false);
            // The contribution amount is 0 here. Non-zero amounts are sent only from
            // onTributeCardContribute.
            NetworkClient.ActiveClient.PlayerNetworkEntity.NetworkRPCWithReply<FusionTagProcessResult>("ProcessTag", lastMatchedTag, lastMatchedCategory, 0L, isClaimAndActivate).HandleReply(processResult => {
                // handleServerFailure has already shown any error message. It returns SUCCESS for
                // every code it does not treat as a failure, and those codes are handled by the
                // result-code branches further down.
                var front = handleServerFailure(processResult);
                if(front == FailureAction.SHOW_TRY_AGAIN || front == FailureAction.SHOW_TRY_AGAIN_AND_INFO) {
                    if(front == FailureAction.SHOW_TRY_AGAIN_AND_INFO) {
                        showCardInfo(processResult);
                    }
                    actionButton.SetActive(true);
                    UIGameText actionButtonText = actionButton.transform.GetComponentInChildren<UIGameText>();
                    actionButtonText.text = GameCoreClient.TextDatabase.Text("FusionTagClient.ActionButton.TryAgain");
                    uiFlow = UIFlow.AWAIT_TRYAGAIN_BUTTON;
                } else if(front == FailureAction.SHOW_TRIBUTE_INFO) {
                    lastQueriedTag = processResult;
                    actionButton.SetActive(true);
                    UIGameText actionButtonText = actionButton.transform.GetComponentInChildren<UIGameText>();
                    actionButtonText.text = GameCoreClient.TextDatabase.Text("FusionTagClient.ActionButton.ViewStatus");
                    uiFlow = UIFlow.AWAIT_TRIBUTE_STATUS_BUTTON;
                } else if(front == FailureAction.RESTART_VIDEO) {
                    // Waits 5 real seconds so the error can be read, then resetToDefault. The
                    // check passed with it is true once the screen is closing or already back on
                    // video.
                    MonoSingleton<Async>.Instance.DelayReal(5f, resetToDefault, () => uiFlow == UIFlow.CLOSING || uiFlow == UIFlow.VIDEO_ON);
                } else if (processResult.resultCode == FusionTagProcessResult.ResultCode.CLAIMED) {
                    cardNameAreaAnimator.SetBool("Claimed", true);
                    if(processResult.scannable) {
                        showTributeCardInterface(processResult, false);
                        uiFlow = UIFlow.AWAIT_TRIBUTE_INTERFACE_CLOSE;
                    } else {
                        CardDefinition cardDef = GameCore.CardDatabase.CardDefinitionFromExternalID(processResult.externalId);
                        if (cardDef != null) {
                            uiFlow = UIFlow.AWAIT_CLAIMANIM_FINISH;
                            
                            MonoSingleton<Async>.Instance.DelayReal(2f, delayedHandleCardMatch);
                        } else {
                            logger.LogError("No game card data found for tag externalId: " + processResult.externalId);
                            resetToDefault();
                        }
                    }
                } else if (processResult.resultCode == FusionTagProcessResult.ResultCode.ACTIVATED) {
                    CardDefinition cardDef = GameCore.CardDatabase.CardDefinitionFromExternalID(processResult.externalId);
                    if (cardDef != null) {
                        OnCloseButton();
                    } else {
                        logger.LogError("No game card data found for tag externalId: " + processResult.externalId);
                        resetToDefault();
                    }
                } else if (processResult.resultCode == FusionTagProcessResult.ResultCode.SCANNED) {
                    showTributeCardInterface(processResult, false);
                    uiFlow = UIFlow.AWAIT_TRIBUTE_INTERFACE_CLOSE;
                } else {
                    logger.LogError("processTag RPC returned unexpected FusionTagProcessResult value: " + processResult.resultCode);
                    resetToDefault();
                }
            });

            return true;
        } else if(uiFlow == UIFlow.AWAIT_CONTRIBUTE_BUTTON) {
            client.pauseVideo();
            // lastQueriedTag holds the result of the most recent successful query. It is also set
            // whenever a result leads to the view-status button.
            showTributeCardInterface(lastQueriedTag, true);
            uiFlow = UIFlow.AWAIT_TRIBUTE_INTERFACE_CLOSE;
            return true;
        } else if(uiFlow == UIFlow.AWAIT_TRIBUTE_STATUS_BUTTON) {
            client.pauseVideo();
            showTributeCardInterface(lastQueriedTag, false);
            uiFlow = UIFlow.AWAIT_TRIBUTE_INTERFACE_CLOSE;
            return true;
        } else if(uiFlow == UIFlow.AWAIT_TRYAGAIN_BUTTON) {
            resetToDefault();
            return true;
        } else {
            return false;
        }
    }

    /// <summary>
    /// If the switch fails, the screen moves to the no-camera error.
    /// </summary>
    public void OnSwitchCameraButton() {
        if(!client.switchCamera()) {
            showNoCameraError();
        }
    }

    public void onTributeCardClose() {
        resetToDefault();
    }

    /// <summary>
    /// An amount of 0 acts as cancel and returns to live video without sending an RPC. Otherwise
    /// the amount is sent in a ProcessTag call with the claim-and-activate flag false.
    /// </summary>
    public void onTributeCardContribute(long contributionAmount) {
        if(contributionAmount == 0) {
            resetToDefault();
            return;
        }
        NetworkClient.ActiveClient.PlayerNetworkEntity.NetworkRPCWithReply<FusionTagProcessResult>("ProcessTag", lastMatchedTag, lastMatchedCategory, contributionAmount, false).HandleReply(processResult => {
            var failureAction = handleServerFailure(processResult);
            if(failureAction == FailureAction.SHOW_TRY_AGAIN) {
                actionButton.SetActive(true);
                UIGameText actionButtonText = actionButton.transform.GetComponentInChildren<UIGameText>();
                actionButtonText.text = GameCoreClient.TextDatabase.Text("FusionTagClient.ActionButton.TryAgain");
                uiFlow = UIFlow.AWAIT_TRYAGAIN_BUTTON;
                // Keep tribute card interface open.
            } else if(failureAction == FailureAction.SHOW_TRIBUTE_INFO) {
                lastQueriedTag = processResult;
                actionButton.SetActive(true);
                UIGameText actionButtonText = actionButton.transform.GetComponentInChildren<UIGameText>();
                actionButtonText.text = GameCoreClient.TextDatabase.Text("FusionTagClient.ActionButton.ViewStatus");
                uiFlow = UIFlow.AWAIT_TRIBUTE_STATUS_BUTTON;
            } else if(failureAction == FailureAction.RESTART_VIDEO) {
                MonoSingleton<Async>.Instance.DelayReal(5f, resetToDefault, () => uiFlow == UIFlow.CLOSING || uiFlow == UIFlow.VIDEO_ON);
            } else if(processResult.resultCode == FusionTagProcessResult.ResultCode.CONTRIBUTED) {
                // Example: with scoreAtCurrentMilestone 100, a new score of 120 opens the scan
                // view, while a score of 80 reopens the contribution view with updated progress.
                if (processResult.score >= processResult.scoreAtCurrentMilestone) {
                    showTributeCardInterface(processResult, false);
                }
                else {
                    showTributeCardInterface(processResult, true);
                }
                uiFlow = UIFlow.AWAIT_TRIBUTE_INTERFACE_CLOSE;
            } else {
                // uiFlow is left as it was before the reply.
                logger.LogError("processTag RPC returned unexpected FusionTagProcessResult value in onTributeCardContribute: " + processResult.resultCode);
            }
        });
    }

    /// <summary>
    /// Hides every panel, the button and the spinner. It does not touch the message texts or
    /// uiFlow.
    /// </summary>
    void hideSubinterfaces() {
        UIHelpers.ShowGameObject(tributeCardInterface.gameObject, false);
        cardInfoSlidein.SetActive(false);
        cardNameBanner.SetActive(false);
        actionButton.SetActive(false);
        loadingSpinner.SetActive(false);
    }

    /// <summary>
    /// Shared return path to live scanning: it hides everything, unpauses the video, shows the scan
    /// prompt and sets VIDEO_ON.
    /// </summary>
    void resetToDefault() {
        hideSubinterfaces();
        client.unpauseVideo();
        showMessage(GameCoreClient.TextDatabase.Text("FusionTagClient.Message.ShowCardToCamera"));
        uiFlow = UIFlow.VIDEO_ON;
    }

    /// <summary>
    /// displayDuration is in milliseconds. Example: 5 * 1000 at time T keeps the texts until
    /// T+5000, after which Update blanks them.
    /// </summary>
    void showMessage(string message, string subMessage = "", long displayDuration = 0) {
        messageText.text = message;
        messageSubtext.text = subMessage;
        if(displayDuration == 0) {
            expireMessage = long.MaxValue;
        } else {
            expireMessage = DateTimeExt.UnixTimeMS() + displayDuration;
        }
    }

    /// <summary>
    /// NO_CAMERA is not a state the frame or card-match handlers act on, so matching stays idle
    /// until the camera switch succeeds or the screen closes.
    /// </summary>
    void showNoCameraError() {
        hideSubinterfaces();
        string subMessageIos = GameCoreClient.TextDatabase.Text("FusionTagClient.Message.NoCameraAvailableAndroid");
        showMessage(GameCoreClient.TextDatabase.Text("FusionTagClient.Message.NoCameraAvailable"), subMessageIos);
        uiFlow = UIFlow.NO_CAMERA;
    }

    /// <summary>
    /// Fills the panel only when the card definition exists, has a non-zero reward, and that reward
    /// is found. Otherwise the panel is left as it is.
    /// </summary>
    void showCardInfo(FusionTagProcessResult processResult) {
        CardDefinition cardDef = GameCore.CardDatabase.CardDefinitionFromExternalID(processResult.externalId);
        if (cardDef != null && cardDef.reward != 0) {
            RewardDefinition rewardDef = GameCore.RewardsDatabase.Reward(cardDef.reward);
            if(rewardDef != null) {
                cardInfoSlidein.SetActive(true);
                cardInfoText.text = GameCoreClient.TextDatabase.Text(rewardDef.m_Description);
                // The int cast decides between Ready and on cooldown. A value of 3725 seconds
                // becomes a TimeSpan that prints as 01:02:05.
                if((int)processResult.cooldownRemainingSeconds == 0) {
                    cardInfoCooldownStatus.text = GameCoreClient.TextDatabase.Text("FusionTagClient.Cooldown.Ready");
                } else {
                    cardInfoCooldownStatus.text = GameCoreClient.TextDatabase.Text("FusionTagClient.Cooldown.CardOnCooldown");
                }
                TimeSpan timeSpan = new TimeSpan(0, 0, (int)processResult.cooldownRemainingSeconds);
                cardInfoCooldownTime.text = timeSpan.ToString();
                cardNameBanner.SetActive(true);
                cardInfoCardName.text = GameCoreClient.TextDatabase.Text(cardDef.frontFacingName);
            }
        }
    }

    /// <summary>
    /// Scan view example: milestones 10 and 20 with scanCount 14 give 6 remaining scans and a
    /// progress of 0.4. The division is a float division, so equal milestones give NaN or infinity
    /// rather than an exception.
    /// </summary>
    void showTributeCardInterface(FusionTagProcessResult processResult, bool showContribution) {
        if (!showContribution) {
            int remainingScans = processResult.scansAtNextMilestone - processResult.scanCount;
            float scanProgress = (float)(processResult.scanCount - processResult.scansAtCurrentMilestone) / (float)(processResult.scansAtNextMilestone - processResult.scansAtCurrentMilestone);
            tributeCardInterface.ShowDialogScan(this, processResult.ownerDisplayName, processResult.scanCount, processResult.perkType, processResult.perkPoints, processResult.totalPerkPoints, processResult.perkModifier, remainingScans, processResult.nextMilestonePerkPointsBonus, scanProgress);
        }
        else {
            // Contribution view example: previous milestone 100, current 200 and score 150 give
            // 50, 100 and a progress of 0.5. Quantity stays 0 if the player holds none of the
            // TributeCardScoreCurrency.
            long remainingPoints = processResult.score - processResult.scoreAtPreviousMilestone;
            long scoreToNextMilestone = processResult.scoreAtCurrentMilestone - processResult.scoreAtPreviousMilestone;
            float contributionProgress = (float)(processResult.score - processResult.scoreAtPreviousMilestone) / (float)(processResult.scoreAtCurrentMilestone - processResult.scoreAtPreviousMilestone);
            UserInventoryClient inventoryClient = NetworkClient.ActiveClient.PlayerNetworkEntity.GetComponent<UserInventoryClient>();
            int quantity = 0;
            foreach(SyncableCurrencyItem currency in inventoryClient.Currencies()) {
                if(currency.m_ID == TributeCardScoreCurrency) {
                    quantity = currency.m_Count;
                    break;
                }
            }
            tributeCardInterface.ShowDialogContribute(this, processResult.ownerDisplayName, processResult.scanCount, processResult.perkType, processResult.perkPoints, processResult.totalPerkPoints, processResult.perkModifier, remainingPoints, scoreToNextMilestone, contributionProgress, quantity);
        }
    }

    /// <summary>
    /// Checks result codes in order, shows a 5-second message for each failure, and maps it to the
    /// follow-up UI. Any other code, including success codes, returns SUCCESS.
    /// </summary>
    FailureAction handleServerFailure(FusionTagProcessResult processResult) {
        if(processResult.resultCode == FusionTagProcessResult.ResultCode.INTERNAL_ERROR) {
            this.showMessage(GameCoreClient.TextDatabase.Text("FusionTagClient.Message.InternalServerError"), string.Empty, 5 * 1000);
            return FailureAction.SHOW_TRY_AGAIN;
        }
        if(processResult.resultCode == FusionTagProcessResult.ResultCode.INVALID_DATA) {
            this.showMessage(GameCoreClient.TextDatabase.Text("FusionTagClient.Message.CardNotRecognised"), string.Empty, 5 * 1000);
            return FailureAction.RESTART_VIDEO;
        }
        if(processResult.resultCode == FusionTagProcessResult.ResultCode.TOO_MANY_ATTEMPTS) {
            this.showMessage(GameCoreClient.TextDatabase.Text("FusionTagClient.Message.TooManyAttempts"), string.Empty, 5 * 1000);
            return FailureAction.SHOW_TRY_AGAIN;
        }
        if(processResult.resultCode == FusionTagProcessResult.ResultCode.ALREADY_CLAIMED_BY_OTHER) {
            this.showMessage(GameCoreClient.TextDatabase.Text("FusionTagClient.Message.CardAlreadyClaimed"), string.Empty, 5 * 1000);
            return FailureAction.SHOW_TRY_AGAIN;
        }
        if(processResult.resultCode == FusionTagProcessResult.ResultCode.ALREADY_CLAIMED_BY_YOU) {
            this.showMessage(GameCoreClient.TextDatabase.Text("FusionTagClient.Message.CardAlreadyClaimedByYou"), string.Empty, 5 * 1000);
            return FailureAction.SHOW_TRY_AGAIN;
        }
        if(processResult.resultCode == FusionTagProcessResult.ResultCode.CLAIMED_BY_YOU) {
            this.showMessage(GameCoreClient.TextDatabase.Text("FusionTagClient.Message.ClaimedByYou"), string.Empty, 5 * 1000);
            return FailureAction.SHOW_TRIBUTE_INFO;
        }
        if(processResult.resultCode == FusionTagProcessResult.ResultCode.ALREADY_SCANNED) {
            this.showMessage(GameCoreClient.TextDatabase.Text("FusionTagClient.Message.AlreadyScanned"), string.Empty, 5 * 1000);
            return FailureAction.SHOW_TRIBUTE_INFO;
        }
        if(processResult.resultCode == FusionTagProcessResult.ResultCode.ACTIVATION_FAILED) {
            this.showMessage(GameCoreClient.TextDatabase.Text("FusionTagClient.Message.ActivationFailed"), string.Empty, 5 * 1000);
            return FailureAction.SHOW_TRY_AGAIN_AND_INFO;
        }
        // ACTIVATABLE is treated as a failure only when hosted in the frontend or when a cooldown
        // remains. Because the frontend test comes first, it gets its own message even during a
        // cooldown.
        if(processResult.resultCode == FusionTagProcessResult.ResultCode.ACTIVATABLE && FusionTagClientIntegration.CurrentHost == FusionTagClientIntegration.FusionTagClientIntegrationHost.FRONTEND) {
            this.showMessage(GameCoreClient.TextDatabase.Text("FusionTagClient.Message.PleaseEnterGameToActivateCards"), string.Empty, 5 * 1000);
            return FailureAction.SHOW_TRY_AGAIN_AND_INFO;
        }
        if(processResult.resultCode == FusionTagProcessResult.ResultCode.ACTIVATABLE && processResult.cooldownRemainingSeconds > 0) {
            this.showMessage(GameCoreClient.TextDatabase.Text("FusionTagClient.Message.ActivationFailed"), string.Empty, 5 * 1000);
            return FailureAction.SHOW_TRY_AGAIN_AND_INFO;
        }
        if(processResult.resultCode == FusionTagProcessResult.ResultCode.INSUFFICIENT_CURRENCY) {
            this.showMessage(GameCoreClient.TextDatabase.Text("FusionTagClient.Message.InsufficientCurrency"), string.Empty, 5 * 1000);
            return FailureAction.SHOW_TRY_AGAIN;
        }
        return FailureAction.SUCCESS;
    }

    /// <summary>
    /// Runs 2 s after a claim. It skips the re-query if the screen was closed in the meantime.
    /// </summary>
    void delayedHandleCardMatch() {
        if(uiFlow != UIFlow.CLOSING) {
            handleCardMatch();
        }
    }

    /// <summary>
    /// Sends QueryTag for the last matched tag and category and turns the reply into a prompt.
    /// Success results are stored in lastQueriedTag so that the contribute and view-status presses
    /// can open the tribute interface.
    /// </summary>
    void handleCardMatch() {
        showMessage(GameCoreClient.TextDatabase.Text("FusionTagClient.Message.ValidationInProgress"));
        // Leaving VIDEO_ON makes OnCardMatch ignore further matches while the query is pending.
        uiFlow = UIFlow.AWAIT_SERVER_QUERY;
        NetworkClient.ActiveClient.PlayerNetworkEntity.NetworkRPCWithReply<FusionTagProcessResult>("QueryTag", lastMatchedTag, lastMatchedCategory).HandleReply(processResult => {
            var front = handleServerFailure(processResult);
            if(front == FailureAction.SHOW_TRY_AGAIN || front == FailureAction.SHOW_TRY_AGAIN_AND_INFO) {
                if(front == FailureAction.SHOW_TRY_AGAIN_AND_INFO) {
                    showCardInfo(processResult);
                }
                actionButton.SetActive(true);
                UIGameText actionButtonText = actionButton.transform.GetComponentInChildren<UIGameText>();
                actionButtonText.text = GameCoreClient.TextDatabase.Text("FusionTagClient.ActionButton.TryAgain");
                uiFlow = UIFlow.AWAIT_TRYAGAIN_BUTTON;
            } else if(front == FailureAction.SHOW_TRIBUTE_INFO) {
                lastQueriedTag = processResult;
                actionButton.SetActive(true);
                UIGameText actionButtonText = actionButton.transform.GetComponentInChildren<UIGameText>();
                actionButtonText.text = GameCoreClient.TextDatabase.Text("FusionTagClient.ActionButton.ViewStatus");
                uiFlow = UIFlow.AWAIT_TRIBUTE_STATUS_BUTTON;
            } else if(front == FailureAction.RESTART_VIDEO) {
                MonoSingleton<Async>.Instance.DelayReal(5f, resetToDefault, () => uiFlow == UIFlow.CLOSING || uiFlow == UIFlow.VIDEO_ON);
            } else {
                lastQueriedTag = processResult;
                // Cards that are not scannable get the reward and cooldown panel next to the
                // prompt.
                if(!processResult.scannable) {
                    showCardInfo(processResult);
                }
                // Each success code sets its message, the button label and the matching await
                // state, which OnActionButtonInner then dispatches on.
                if(processResult.resultCode == FusionTagProcessResult.ResultCode.CLAIMABLE) {
                    showMessage(GameCoreClient.TextDatabase.Text("FusionTagClient.Message.CardIsClaimable"));
                    actionButton.SetActive(true);
                    UIGameText actionButtonText = actionButton.transform.GetComponentInChildren<UIGameText>();
                    actionButtonText.text = GameCoreClient.TextDatabase.Text("FusionTagClient.ActionButton.ClaimCard");
                    uiFlow = UIFlow.AWAIT_CLAIM_BUTTON;
                } else if(processResult.resultCode == FusionTagProcessResult.ResultCode.SCANNABLE) {
                    showMessage(GameCoreClient.TextDatabase.Text("FusionTagClient.Message.CardIsScannable"));
                    actionButton.SetActive(true);
                    UIGameText actionButtonText = actionButton.transform.GetComponentInChildren<UIGameText>();
                    actionButtonText.text = GameCoreClient.TextDatabase.Text("FusionTagClient.ActionButton.ScanCard");
                    uiFlow = UIFlow.AWAIT_SCAN_BUTTON;
                } else if(processResult.resultCode == FusionTagProcessResult.ResultCode.CONTRIBUTABLE) {
                    showMessage(GameCoreClient.TextDatabase.Text("FusionTagClient.Message.CardIsOpenForContributions"));
                    actionButton.SetActive(true);
                    UIGameText actionButtonText = actionButton.transform.GetComponentInChildren<UIGameText>();
                    actionButtonText.text = GameCoreClient.TextDatabase.Text("FusionTagClient.ActionButton.ContributeToCard");
                    uiFlow = UIFlow.AWAIT_CONTRIBUTE_BUTTON;
                } else if(processResult.resultCode == FusionTagProcessResult.ResultCode.ACTIVATABLE) {
                    showMessage(GameCoreClient.TextDatabase.Text("FusionTagClient.Message.CardIsActivatable"));
                    actionButton.SetActive(true);
                    UIGameText actionButtonText = actionButton.transform.GetComponentInChildren<UIGameText>();
                    actionButtonText.text = GameCoreClient.TextDatabase.Text("FusionTagClient.ActionButton.ActivateCard");
                    uiFlow = UIFlow.AWAIT_ACTIVATE_BUTTON;
                } else {
                    logger.LogError("QueryTag RPC returned unexpected FusionTagProcessResult value: " + processResult.resultCode);
                }

            }
        });
    }
}
