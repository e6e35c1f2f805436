/*
 * Runs the dialog that claims a physical figure for a character and reports progress. Enabling
 * resets the mode to Init; the next Update moves it to Linking, which shows the linking objects
 * and starts a claim request. Every later frame either switches to LinkComplete once the request
 * reports completion, or shows the status text for the request's current stage, opening a
 * two-button choice when the request waits for the user. Back and advance hide the dialog and,
 * when the login dialog is active, return to title or go on to character selection.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIFrontendLinkFigure : MonoBehaviour
{
    public enum Mode
    {
        Init,
        Linking,
        LinkComplete,
    }

    public enum OtherMode
    {
        None,
        TitlepageLinkFigure,
        CharacterSelectLinkFigure,
        CharacterSelectClaimFigure,
        CreateCharacterLink,
    }
    public GameObject m_BackButton;
    public GameObject m_AdvanceButton;
    public UIFrontend m_UIFrontend;
    public GameObject m_LoginDialog;
    /// <summary>
    /// Set by ShowLinkFigureDialog; not read elsewhere in this class.
    /// </summary>
    public OtherMode m_othermode = OtherMode.TitlepageLinkFigure;
    /// <summary>
    /// Chooses the claim kind in StartLink: null claims any figure, a digital-only character links
    /// the figure to it, otherwise that character's figure is claimed.
    /// </summary>
    public CharacterOverview m_selectedcharacter;
    public CharacterListClient m_characterList;
    /// <summary>
    /// Passed to ClaimFigure when no character is selected; null from the title page.
    /// </summary>
    public int? m_selectedCharacterType = null;

    /// <summary>
    /// Created in StartLink when Linking begins and polled every frame by Update.
    /// </summary>
    private CharacterListClient.ClaimRequest claimRequest;

    private Mode m_mode = Mode.Init;

    public GameObject[] m_linkingobjects;
    public GameObject[] m_linkedobjects;
    public Text m_stattext;
    public Text m_statustext;
    public GameObject m_StatusSpinner;

    /// <summary>
    /// Keeps the two-button choice from opening again on each frame while it is on screen.
    /// </summary>
    private bool linkConfirmDialogOpen = false;

    public void OnEnable()
    {
        SetMode(Mode.Init);
    }

    public void ShowStatusSpinner(bool bShow)
    {
        UIHelpers.ShowGameObject(m_StatusSpinner, bShow);
    }

    public void ShowStatusText(string text)
    {
        UIHelpers.ShowGameObject(this.m_statustext.gameObject, true);
        this.m_statustext.text = text;
    }

    public void HideStatusText()
    {
        UIHelpers.ShowGameObject(this.m_statustext.gameObject, false);
    }

    void Update()
    {
        // Done in Update rather than OnEnable so that fields set right after the dialog is
        // activated, as ShowLinkFigureDialog does, are in place before StartLink reads them.
        if (m_mode == Mode.Init)
        {
            SetMode(Mode.Linking);
        }

        // SetMode ignores repeated requests for the current mode, so calling it every frame after
        // completion updates the UI only once.
        if (IsLinkComplete())
        {
            SetMode(Mode.LinkComplete);
        }
        else
        {
            switch (claimRequest.CurrentClaimStage)
            {
                case CharacterListClient.ClaimRequest.ClaimStage.FindingFigure:
                    {
                        ShowStatusText(GameCoreClient.TextDatabase.Text("CharacterSelect.Scanning"));
                        break;
                    }
                case CharacterListClient.ClaimRequest.ClaimStage.Connecting:
                    {
                        ShowStatusText(string.Format(GameCoreClient.TextDatabase.Text("CharacterSelect.Connecting"), claimRequest.characterToClaim.characterName.BaseName));
                        break;
                    }
                case CharacterListClient.ClaimRequest.ClaimStage.ObtainingClaimCode:
                    {
                        // Two prompts for the same stage depending on whether the request reports
                        // the figure's button as already pressed.
                        if (claimRequest.buttonPressed)
                        {
                            ShowStatusText(string.Format(GameCoreClient.TextDatabase.Text("CharacterSelect.KeepPressingButton"), claimRequest.characterToClaim.characterName.BaseName));
                        }
                        else
                        {
                            ShowStatusText(string.Format(GameCoreClient.TextDatabase.Text("CharacterSelect.PressButton"), claimRequest.characterToClaim.characterName.BaseName));
                        }
                        break;
                    }
                case CharacterListClient.ClaimRequest.ClaimStage.WaitingForUserInput:
                    {
                        // Opens only when no dialog is already up and no decision has been
                        // recorded, so it appears once per wait.
                        if (!linkConfirmDialogOpen && !claimRequest.userInputDecision.HasValue)
                        {
                            linkConfirmDialogOpen = true;

                            // The race name of the figure's character is used lowercase in every
                            // line of the choice dialog.
                            string raceString = UITextHelpers.GetRaceString(GameCore.CharacterDatabase.GetCharacter(claimRequest.characterToClaim.characterDatabaseID).race).ToLower();

                            UIPopupDialog.ShowDialogTwoButton(
                                string.Format(GameCoreClient.TextDatabase.Text("CharacterSelect.ExistingRace"), raceString),
                                string.Format(GameCoreClient.TextDatabase.Text("CharacterSelect.OptionToLink"),
                                  claimRequest.digitalCharacterToLinkTo.characterName.BaseName,
                                  raceString),
                                string.Format(GameCoreClient.TextDatabase.Text("CharacterSelect.LinkToExisting"),
                                  claimRequest.digitalCharacterToLinkTo.characterName.BaseName),
                                 string.Format(GameCoreClient.TextDatabase.Text("CharacterSelect.CreateNew"), raceString),
                                (UIPopupDialog.DialogResponse response) =>
                                {
                                    linkConfirmDialogOpen = false;
                                    // Custom1 links to the existing digital profile; any other
                                    // response, including a close, creates a new profile.
                                    if (response == UIPopupDialog.DialogResponse.Custom1)
                                    {
                                        claimRequest.userInputDecision = CharacterListClient.ClaimRequest.ClaimRequestLinkDecision.LinkToExistingProfile;
                                    }
                                    else
                                    {
                                        claimRequest.userInputDecision = CharacterListClient.ClaimRequest.ClaimRequestLinkDecision.CreateNewProfile;
                                    }
                                }
                            );
                        }
                        break;
                    }
                case CharacterListClient.ClaimRequest.ClaimStage.ValidatingClaimCode:
                    {
                        ShowStatusText(string.Format(GameCoreClient.TextDatabase.Text("CharacterSelect.Verifying"), claimRequest.characterToClaim.characterName.BaseName));
                        break;
                    }
            }
        }
    }

    public void SetMode(Mode mode)
    {
        // The guard makes entering the same mode again a no-op, which Update relies on for
        // LinkComplete.
        if (m_mode != mode)
        {
            m_mode = mode;
            if (m_mode == Mode.Linking)
            {
                UIHelpers.ShowGameObject(m_BackButton, true);
                UIHelpers.ShowGameObject(m_AdvanceButton, false);
                // The linking and linked object sets are passed -1 and 0 here, and the reverse on
                // completion.
                UIHelpers.ShowObjects(m_linkingobjects, -1);
                UIHelpers.ShowObjects(m_linkedobjects, 0);

                // Reset so a fresh link attempt can open the choice dialog again.
                linkConfirmDialogOpen = false;

                ShowStatusSpinner(true);
                StartLink();
            }
            else if (m_mode == Mode.LinkComplete)
            {
                // Reads the claimed character's bonus stat, so it runs only once the request is
                // complete.
                SetFigureStatString();
                ShowStatusSpinner(false);
                ShowStatusText(string.Format(GameCoreClient.TextDatabase.Text("CharacterSelect.Claimed"), claimRequest.characterToClaim.characterName.BaseName));

                UIHelpers.ShowGameObject(m_BackButton, false);
                UIHelpers.ShowGameObject(m_AdvanceButton, true);
                UIHelpers.ShowObjects(m_linkingobjects, 0);
                UIHelpers.ShowObjects(m_linkedobjects, -1);
            }
        }
    }

    public void OnBackClicked()
    {
        UIHelpers.ShowGameObject(this.gameObject, false);

        // Cancels a claim still in progress; nothing to cancel if linking never started.
        if (claimRequest != null)
        {
            claimRequest.Cancel();
        }

        // From the title page the user is taken back offline through ExitOnlineToTitle.
        if (m_LoginDialog.activeInHierarchy)
        {
            m_UIFrontend.ExitOnlineToTitle();
        }
    }
    public void OnAdvanceClicked()
    {
        UIHelpers.ShowGameObject(this.gameObject, false);

        // Goes on to character selection, which logs in again and shows the character dialog.
        if (m_LoginDialog.activeInHierarchy)
        {
            m_UIFrontend.SelectCharacters();
        }

    }

    public void SetFigureStatString()
    {
        StatsComponent.Stat _Stat = StatsComponent.Stat.None;
        int _StatValue = 0;

        // Without a stat text field nothing is looked up or written.
        if (m_stattext != null)
        {
            GetFigureStat(out _Stat, out _StatValue);

            StatUIDetails _StatUIDetail = GameCoreClient.UIDatabase.StatUIDetails(_Stat, 0);

            string _StatName_TextName = StatUIDetailsExt.GetStatName(_StatUIDetail, _Stat, 0);
            // Shows the stat name followed by a plus sign and the bonus, e.g. a bonus of 5 appears
            // as the name then +5; the value was cast to int in GetFigureStat.
            m_stattext.text = _StatName_TextName + "+" + _StatValue.ToString();
        }
    }

    void StartLink()
    {
        
        if (m_selectedcharacter == null)
        {
            claimRequest = m_characterList.ClaimFigure(this.m_selectedCharacterType);
        }
        else if (m_selectedcharacter.IsDigitalOnly)
        {
            claimRequest = m_characterList.ClaimFigureAndLinkToDigitalCharacter(m_selectedcharacter);
        }
        else
        {
            claimRequest = m_characterList.ClaimFigure(m_selectedcharacter);
        }
    }

    bool IsLinkComplete()
    {
        // False until StartLink has created a request.
        return claimRequest != null && claimRequest.IsComplete;
    }

    void GetFigureStat(out StatsComponent.Stat _Stat, out int _StatValue)
    {
        _Stat = claimRequest.characterToClaim.figureBonusStat.m_Stat;
        _StatValue = (int)claimRequest.characterToClaim.figureBonusStat.m_Value;
    }

    static public UIFrontendLinkFigure ShowLinkFigureDialog(GameObject linkFigureDialog, CharacterListClient characterList)
    {
        // Activating first triggers OnEnable and the reset to Init; the fields set next are read
        // by StartLink on the following Update.
        UIHelpers.ShowGameObject(linkFigureDialog, true);
        var linkFigure = linkFigureDialog.GetComponent<UIFrontendLinkFigure>();
        linkFigure.m_othermode = OtherMode.TitlepageLinkFigure;
        linkFigure.m_selectedcharacter = null;
        linkFigure.m_selectedCharacterType = null; 
        linkFigure.m_characterList = characterList;
        return linkFigure;
    }

}
