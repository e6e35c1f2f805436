/*
 * Runs a front-end screen with two modes: picking an existing character to play, and choosing a
 * race to create a new one. Start registers the component as a static instance and builds pools of
 * slot objects. ShowCharacterDialog then wires in the caller's callbacks, subscribes SetCharacters
 * to character-list updates and pushes the current list. SetCharacters fills the slots and opens
 * the select screen, or the create screen when the list is empty. Toggle callbacks from two toggle
 * groups store the chosen slot index and refresh the preview and panels, which the play, create,
 * link and rename actions later read.
 */
using Framework;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UICharacterSelect : MonoBehaviour
{
    /// <summary>
    /// Records which screen was initialised last; OnRenameClicked and DoRename branch on it, and
    /// InitSelectCharacterScreen uses it to tell a first entry from a return to the select screen.
    /// </summary>
    public enum MenuState
    {
        None,
        CharacterSelect,
        CharacterCreate
    }

    /// <summary>
    /// Sizes the character slot pool; SetCharacters clamps its loop to this, so list entries past
    /// the sixteenth get no slot.
    /// </summary>
    private const int MaxCharacters = 16;

    /// <summary>
    /// Sizes the race slot pool; only the first m_AvailableCharacters.Length slots are activated,
    /// and array entries past the sixteenth get no slot.
    /// </summary>
    private const int MaxRaces = 16;

    // we need to know the available characters so that we can create toggles for them before asking the server
    [Character]
    public int[] m_AvailableCharacters;
    public GameObject m_DialogCanvas;
    public GameObject m_ButtonRow1;
    public GameObject m_ButtonRow2;
    public GameObject m_contentroot1;
    public ToggleGroup m_togglegroup1;
    public GameObject m_characterprefab1;
    public GameObject m_contentroot2;
    public ToggleGroup m_togglegroup2;
    public GameObject m_characterprefab2;
    public GameObject m_CharacterSelectionRoot;
    public GameObject m_AvailableCharactersRoot;
    public GameObject m_CharacterInfoRoot;
    public GameObject m_CharacterInfoPanel3; // Desc / Flavor
    public UI3DCharacter m_RaceSelect3DCharacter;
    public Text m_RaceSelectCharacterName;
    public GameObject m_CharacterImageRoot;
    public UI3DCharacter m_3DCharacter;
    public Image m_FactionIcon;
    public Text m_LevelText;
    public Text m_CharacterNameText;
    public Text m_Panel1RaceText;
    public ScrollRect m_Panel1DescScrollRect;
    public RectTransform m_Panel1DescScrollContent;
    public Text m_Panel1ElementDescriptionText;
    public Image m_Panel1OrderIcon;
    public GameObject m_FullScreenSpinner;
    public UIFrontendLinkFigure m_LinkFigureDialog;
    public Button m_NewCharacterButton;
    public GameObject m_ClaimToyRoot;
    public Button m_ClaimToyButton;
    public GameObject m_LinkToToyRoot;
    public Button m_LinkToToyButton;
    public GameObject m_FigureBonusRoot;
    public Text m_FigureBonusText;
    public Button m_CreateCharacterButton;
    public Button m_LinkCharacterButton;
    public Button m_BackButton;
    public Button m_BackButton2;
    public Button m_PlayButton;
    public GameObject m_RenameDialog;
    public InputField m_RenameDialogText;
    /// <summary>
    /// -1 means no race chosen. InitCreateCharacterScreen resets it, and onToggle2 sets it to the
    /// index of the active race toggle. The create and link buttons index m_raceslots with it, and
    /// they are enabled only in onToggle2 after a race is picked.
    /// </summary>
    private int m_selectedrace = -1;
    private MenuState m_MenuState = MenuState.None;
    /// <summary>
    /// Set by ShowCharacterDialog and cleared in OnDisable right after SetCharacters is
    /// unsubscribed from it.
    /// </summary>
    private CharacterListClient m_characterList;
    /// <summary>
    /// Copy of the last list given to SetCharacters; entry i is shown in m_characterslots[i].
    /// </summary>
    private List<CharacterOverview> m_currentcharacters;
    private UICharacterSlot[] m_characterslots;
    private UICharacterSlot[] m_raceslots;
    /// <summary>
    /// Index shared by m_currentcharacters and m_characterslots, so it must stay within both.
    /// </summary>
    private int m_selectedcharacter;

    public GameObject m_CreateCharacterUpsellRoot;

    /// <summary>
    /// Set true around assignments to a toggle's isOn made by code, so that onToggle, which runs
    /// during the assignment, plays no tap sound for a change the user did not make.
    /// </summary>
    private bool m_NoToggleAudio;

    /// <summary>
    /// ShowCharacterDialog assigns both events with '=', so each call replaces the previous handler
    /// rather than adding one.
    /// </summary>
    public event System.Action<CharacterOverview, System.Action<CharacterSelectionReplyCode, CharacterClient>> OnPlayClicked;
    public event AsyncAction<int, string, CharacterActionReplyCode> OnCreateCharacterClicked;

    /// <summary>
    /// Registers this component as the static instance that ShowCharacterDialog needs, then builds
    /// the slot pools once. Before Start runs, ShowCharacterDialog finds no instance and returns
    /// null.
    /// </summary>
    void Start()
    {
        m_selectedcharacter = 0;
        m_Dialog = this;

        CreateCharactersPool();
    }

    /// <summary>
    /// Unsubscribes so a hidden dialog stops reacting to list updates; the next ShowCharacterDialog
    /// call subscribes again.
    /// </summary>
    void OnDisable()
    {
        if(m_characterList!= null)
        {
            m_characterList.OnCharacterListUpdated -= SetCharacters;
            m_characterList = null;
        }
    }

    /// <summary>
    /// Clears the static reference so ShowCharacterDialog logs an error instead of using a
    /// destroyed component.
    /// </summary>
    void OnDestroy()
    {
        m_Dialog = null;
    }

    /// <summary>
    /// Switches to select mode: it shows the character list and preview, resets the buttons to
    /// their select-mode defaults, and turns on the toggle of m_selectedcharacter. That toggle's
    /// onToggle call then refreshes the preview, the panels and the extra options.
    /// </summary>
    public void InitSelectCharacterScreen()
    {
        ShowCharacterSelection(false);

        ShowAvailableCharacters(true);

        // deselect all characters
        m_togglegroup1.SetAllTogglesOff();

        // On a first entry the list scrolls to normalizedPosition (1,1). When the screen was
        // already in select mode, the scroll view is deactivated and reactivated, then set to
        // (0,0).
        if (m_MenuState != MenuState.CharacterSelect)
        {
            // Assumes the ScrollRect sits two levels above the content root; if it does not, the
            // scroll reset is skipped.
            var scrollrect = m_contentroot1.transform.parent.parent.GetComponent<ScrollRect>();
            if (scrollrect != null)
            {
                scrollrect.normalizedPosition = Vector2.one;
            }
        }
        else
        {
            // Cycling the active state runs OnDisable and OnEnable on the scroll view and its
            // children before the position is set.
            m_contentroot1.transform.parent.parent.gameObject.SetActive(false);
            m_contentroot1.transform.parent.parent.gameObject.SetActive(true);

            var scrollrect = m_contentroot1.transform.parent.parent.GetComponent<ScrollRect>();
            if (scrollrect != null)
            {
                scrollrect.normalizedPosition = Vector2.zero;
            }
        }

        UIHelpers.ShowGameObject(m_ButtonRow1, true);
        UIHelpers.ShowGameObject(m_ButtonRow2, false);
        UIHelpers.EnableButton(m_NewCharacterButton, true);
        UIHelpers.EnableButton(m_ClaimToyButton, false);
        UIHelpers.EnableButton(m_LinkToToyButton, false);
        UIHelpers.EnableButton(m_CreateCharacterButton, false);
        UIHelpers.EnableButton(m_LinkCharacterButton, false);
        UIHelpers.ShowGameObject(m_BackButton.gameObject, false);
        UIHelpers.ShowGameObject(m_BackButton2.gameObject, false);

        // Play starts disabled and is re-enabled below only when at least one character exists.
        UIHelpers.EnableButton(m_PlayButton, false);

        if (m_currentcharacters == null || m_currentcharacters.Count == 0)
        {
            UIHelpers.ShowGameObject(m_3DCharacter.gameObject, false);
            UIHelpers.EnableButton(m_PlayButton, false);
        }
        else
        {
            UIHelpers.ShowGameObject(m_3DCharacter.gameObject, true);
            m_NoToggleAudio = true;
            // The toggle group was cleared just above, so this assignment is a real change and
            // calls onToggle at once; m_NoToggleAudio keeps that call silent.
            m_characterslots[m_selectedcharacter].m_ToggleObject.isOn = true;
            m_NoToggleAudio = false;

            UIHelpers.EnableButton(m_PlayButton, true);
        }

        m_MenuState = MenuState.CharacterSelect;
    }

    /// <summary>
    /// Switches to create mode: it clears the race selection, hides the character list, and shows
    /// the race picker with create and link disabled until a race is chosen.
    /// </summary>
    public void InitCreateCharacterScreen()
    {
        {
            m_selectedrace = -1;

            // If the race group or its content root is unassigned, the method returns here, and
            // neither the screen nor m_MenuState changes.
            if (m_togglegroup2 == null || m_contentroot2 == null)
            {
                return;
            }
            m_togglegroup2.SetAllTogglesOff();

            var scrollrect = m_contentroot2.transform.parent.parent.GetComponent<ScrollRect>();
            if (scrollrect != null)
            {
                scrollrect.normalizedPosition = Vector2.one;
            }
        }

        ShowAvailableCharacters(false);

        ShowCharacterSelection(true);

        // Decides which back button appears: m_BackButton when characters exist to return to,
        // m_BackButton2 when there are none.
        bool bHasCharacters = true;
        if (m_currentcharacters == null || m_currentcharacters.Count == 0)
        {
            bHasCharacters = false;
        }

        UIHelpers.ShowGameObject(m_ButtonRow1, false);
        UIHelpers.ShowGameObject(m_ButtonRow2, true);
        UIHelpers.EnableButton(m_NewCharacterButton, false);
        UIHelpers.EnableButton(m_ClaimToyButton, false);
        UIHelpers.EnableButton(m_LinkToToyButton, false);
        // Create and link stay off here; onToggle2 enables them only for a race that
        // UIHelpers.IsRacePlayable accepts.
        UIHelpers.EnableButton(m_CreateCharacterButton, false);
        UIHelpers.EnableButton(m_LinkCharacterButton, false);
        UIHelpers.ShowGameObject(m_BackButton.gameObject, bHasCharacters);
        UIHelpers.ShowGameObject(m_BackButton2.gameObject, !bHasCharacters);
        UIHelpers.EnableButton(m_PlayButton, false);

        // HACK
        // Due to a bug in Unity's button animator, if a button has been disabled before,
        // it's not possible to pressed and highlight it. Thus for I have to reenable it.
        for (int i = 0; i < m_raceslots.Length; ++i)
        {
            // Only race slots made non-interactable in CreateCharactersPool, the locked races, get
            // the animation fix.
            if (!m_raceslots[i].m_ToggleObject.interactable)
            {
                UIHelpers.FixDisabledButtonAnimationGlitch(m_raceslots[i].gameObject);
            }
        }

        m_MenuState = MenuState.CharacterCreate;
    }

    public void _Show(bool bFlag)
    {
        UIHelpers.ShowGameObject(m_DialogCanvas, bFlag);
    }

    /// <summary>
    /// Shows the spinner and locks Play, then hands the selected overview to OnPlayClicked; the
    /// reply lambda decides what happens next. On success, the spinner stays up and Play stays
    /// locked. On failure, a popup appears and both are restored.
    /// </summary>
    public void PlayClicked()
    {
        UIHelpers.PlayUIAudio_Tap();

        ShowFullScreenSpinner(true);
        m_PlayButton.interactable = false;

        OnPlayClicked(m_currentcharacters[m_selectedcharacter], (CharacterSelectionReplyCode characterSelectionReplyCode, CharacterClient characterClient) =>
        {
            if (characterSelectionReplyCode == CharacterSelectionReplyCode.Succeeded)
            {
                // Plays the full-screen intro movie only when the returned client reports a
                // selectCount of exactly 1.
                if (characterClient.selectCount == 1)
                {
                    Handheld.PlayFullScreenMovie(
                        "https://media.example/movies/LiveIntro_Compressed.mp4",
                        Color.black, FullScreenMovieControlMode.CancelOnInput
                        );
                }
            }
            else
            {
                string title = GameCoreClient.TextDatabase.Text("CharacterSelect.ErrorTitle");
                string dismiss = GameCoreClient.TextDatabase.Text("CharacterSelect.Dismiss");
                // For failure codes other than the two handled below, error stays null when the
                // popup opens.
                string error = null;
                if (characterSelectionReplyCode == CharacterSelectionReplyCode.FailedUnclaimedFigure)
                {
                    // The localized format string receives the selected character's base name as
                    // its first argument.
                    error = string.Format(
                            GameCoreClient.TextDatabase.Text("CharacterSelect.ErrorUnclaimed"),
                            m_currentcharacters[m_selectedcharacter].characterName.BaseName
                            );
                }
                else if (characterSelectionReplyCode == CharacterSelectionReplyCode.FailedProfile)
                {
                    error = GameCoreClient.TextDatabase.Text("CharacterSelect.ErrorProfile");
                }

                UIPopupDialog.ShowDialogOneButton(title, error, dismiss, (UIPopupDialog.DialogResponse response) => { });
                m_PlayButton.interactable = true;
                ShowFullScreenSpinner(false);
            }
        });
    }

    public void OrphanCharacterClicked()
    {
        // Uses the static instance's list to orphan the currently selected character.
        m_Dialog.m_characterList.OrphanCharacter(m_currentcharacters[m_selectedcharacter], (OrphanCharacterReplyCode orphanCharacterReplyCode) =>
        {
            if (orphanCharacterReplyCode != OrphanCharacterReplyCode.Succeeded)
            {
                // failed reset
            }
        });
    }

    public void NewCharacterClicked()
    {
        UIHelpers.PlayUIAudio_Tap();
        // Opens the create screen from select mode.
        InitCreateCharacterScreen();
    }

    /// <summary>
    /// After a successful create, moves the selection to the most recently selected character the
    /// client owns. The current selection is the starting baseline even if the client does not own
    /// it. Example: selection 0 with lastSelectTime 5 and owned slot 2 with 9 gives 2, so the
    /// toggles reset and slot 2's toggle is turned on silently.
    /// </summary>
    private void ForceSelectLastOwnedCharacter()
    {
        int charListCount = Mathf.Clamp(m_currentcharacters.Count, 0, MaxCharacters);

        int newestPlayedCharacter = Mathf.Clamp(m_selectedcharacter, 0, charListCount);
        for (int i = 0; i < charListCount; ++i)
        {
            if (i != newestPlayedCharacter
                && m_currentcharacters[i].isClientOwner && m_currentcharacters[i].lastSelectTime > m_currentcharacters[newestPlayedCharacter].lastSelectTime)
            {
                newestPlayedCharacter = i;
            }
        }

        if(newestPlayedCharacter != m_selectedcharacter)
        {
            m_selectedcharacter = newestPlayedCharacter;

            // Clearing the group first makes the isOn assignment a change, so onToggle runs and
            // updates the panels.
            m_togglegroup1.SetAllTogglesOff();
            m_NoToggleAudio = true;
            m_characterslots[m_selectedcharacter].m_ToggleObject.isOn = true;
            m_NoToggleAudio = false;
        }
    }

    /// <summary>
    /// Configures the shared link dialog to create a character from a figure. It passes the picked
    /// race's database ID and no existing character, so it needs a race already picked in
    /// onToggle2.
    /// </summary>
    public void LinkCharacterClicked()
    {
        m_LinkFigureDialog.m_othermode = UIFrontendLinkFigure.OtherMode.CreateCharacterLink;
        m_LinkFigureDialog.m_selectedcharacter = null;
        m_LinkFigureDialog.m_selectedCharacterType = m_raceslots[m_selectedrace].m_Character.CharacterDatabaseID;
        m_LinkFigureDialog.m_characterList = this.m_characterList;
        UIHelpers.ShowGameObject(m_LinkFigureDialog.gameObject, true);
    }

    /// <summary>
    /// Sends the picked race's database ID and the text in the name field to
    /// OnCreateCharacterClicked. When the reply arrives, it either reports the failure or selects
    /// the newest owned character.
    /// </summary>
    public void CreateCharacterClicked()
    {
        UIHelpers.PlayUIAudio_Tap();

        // capture the selected character for the lambda, which might be called much later
        int selectedCharacter = m_selectedrace;

        OnCreateCharacterClicked(
            m_raceslots[selectedCharacter].m_Character.CharacterDatabaseID, 
            m_RaceSelectCharacterName.text,
            (CharacterActionReplyCode replyCode) =>
            {
                if (replyCode != CharacterActionReplyCode.Succeeded)
                {
                    UIHelpers.PlayUIAudio_Fail();

                    var title = GameCoreClient.TextDatabase.Text("CharacterCreate.CreateErrorTitle");
                    var dismiss = GameCoreClient.TextDatabase.Text("CharacterCreate.Dismiss");
                    // The error text key is built from the reply code's name; a code named X looks
                    // up "CharacterCreate.X".
                    var error = GameCoreClient.TextDatabase.Text("CharacterCreate." + replyCode.ToString());

                    UIPopupDialog.ShowDialogOneButton(title, error, dismiss, (UIPopupDialog.DialogResponse response) => { });
                }
                else
                {
                    // Relies on m_currentcharacters already holding the new character, which
                    // arrives through SetCharacters.
                    ForceSelectLastOwnedCharacter();
                }
            }
        );
    }

    /// <summary>
    /// Clears the race toggles before going back, so a race is not shown as chosen the next time
    /// the create screen opens.
    /// </summary>
    public void BackClicked()
    {
        UIHelpers.PlayUIAudio_Fail();

        m_togglegroup2.SetAllTogglesOff();
        InitSelectCharacterScreen();
    }

    /// <summary>
    /// Handler for list updates, and also called directly by ShowCharacterDialog. It copies the
    /// list, fills or hides each slot, picks the character to display, and finally opens the select
    /// screen. An empty list opens the create screen with the upsell instead.
    /// </summary>
    public void SetCharacters(IEnumerable<CharacterOverview> characters)
    {
        // ToList makes a new list, so later changes to the source sequence do not reach the slots.
        m_currentcharacters = characters.ToList();
        if (m_currentcharacters == null ||
            m_currentcharacters.Count == 0)
        {
            InitCreateCharacterScreen();
            UIHelpers.ShowGameObject(m_CreateCharacterUpsellRoot, true);
            return;
        }
        UIHelpers.ShowGameObject(m_CreateCharacterUpsellRoot, false);

        int charListCount = Mathf.Clamp(m_currentcharacters.Count, 0, MaxCharacters);

        // Keeps an index from an earlier, longer list inside the new one; index 5 with three
        // characters becomes 2.
        m_selectedcharacter = Mathf.Clamp(m_selectedcharacter, 0, m_currentcharacters.Count - 1);

        for (var i = 0; i < charListCount; i++)
        {
            var CharacterName = m_currentcharacters[i].characterName.BaseName;
            string Level = string.Format("Level: {0}", m_currentcharacters[i].level.ToString());

            m_characterslots[i].UpdateCharacterSlot(CharacterName, Level, m_currentcharacters[i].characterDatabaseID, m_currentcharacters[i]);
            UIHelpers.ShowGameObject(m_characterslots[i].gameObject, true);
            
            // set the character being displayed so that we always have a character displayed as long as they have another character available
            if (i != m_selectedcharacter
                && m_currentcharacters[i].isClientOwner && m_currentcharacters[i].lastSelectTime > m_currentcharacters[m_selectedcharacter].lastSelectTime)
            {
                // This is a running maximum: each owned character selected more recently than the
                // current pick replaces it. With times 3, 7 (owned) and 9 (owned) and a start at
                // 0, the pick moves to 1 and then to 2.
                m_selectedcharacter = i;
            }
        }

        // disable remaining UI slots, for now
        for (int i = charListCount; i < MaxCharacters; ++i)
        {
            // Slots beyond the list are hidden and their overview cleared, so a shorter list
            // leaves no stale entries.
            UIHelpers.ShowGameObject(m_characterslots[i].gameObject, false);
            m_characterslots[i].ClearCharacterOverview();
        }

        // Shows the select screen, which turns on the toggle of the index chosen above.
        InitSelectCharacterScreen();
    }

    /// <summary>
    /// Builds both slot pools once. Character slots start inactive until SetCharacters fills them.
    /// Race slots are filled right away from m_AvailableCharacters, and each is made interactable
    /// only if its race is unlocked.
    /// </summary>
    private void CreateCharactersPool()
    {
        m_characterslots = new UICharacterSlot[MaxCharacters];
        for (int i = 0; i < MaxCharacters; ++i)
        {
            GameObject obj = Object.Instantiate(m_characterprefab1);
            obj.SetActive(false);   // we disable it, so that we don't get any weird client-specific behaviors (ScrollRect also turns on performance hit)
            UICharacterSlot slot = obj.GetComponent<UICharacterSlot>();
            // SetParent keeps world position by default, so scale, position and rotation are reset
            // afterwards to place the slot correctly in its parent's layout.
            obj.transform.SetParent(m_contentroot1.transform);
            obj.transform.localScale = Vector3.one;
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;
            obj.name = "Character" + i;
            Toggle t = slot.m_ToggleObject;
            // Every character toggle shares onToggle, which finds the active slot by scanning the
            // group rather than by which toggle fired.
            t.onValueChanged.AddListener(onToggle);
            t.group = this.m_togglegroup1;

            if (slot.m_Character != null)
            {
                slot.m_Character.m_anim = UI3DCharacter.ForceAnim.Idle;
            }

            m_characterslots[i] = slot;
        }

        // The race pool is built only when all three race references are assigned; otherwise
        // m_raceslots stays null.
        if (m_contentroot2 != null && m_characterprefab2 != null && m_togglegroup2 != null)
        {
            m_raceslots = new UICharacterSlot[MaxRaces];
            for (int i = 0; i < MaxRaces; ++i)
            {
                GameObject obj = Object.Instantiate(m_characterprefab2);

                UICharacterSlot slot = obj.GetComponent<UICharacterSlot>();
                obj.transform.SetParent(m_contentroot2.transform);
                obj.transform.localScale = Vector3.one;
                obj.transform.localPosition = Vector3.zero;
                obj.transform.localRotation = Quaternion.identity;
                obj.name = "Race" + i;
                
                Toggle t = slot.m_ToggleObject;
                t.onValueChanged.AddListener(onToggle2);
                t.group = this.m_togglegroup2;

                // Slot i shows the race of m_AvailableCharacters[i]; the remaining slots stay
                // inactive.
                if (i < m_AvailableCharacters.Length)
                {
                    CharacterRace race = UIHelpers.GetCharacterRace(m_AvailableCharacters[i]);
                    slot.m_NameText.text = UITextHelpers.GetRaceString(race);
                    if (slot.m_Character != null)
                    {
                        slot.m_Character.CharacterDatabaseID = m_AvailableCharacters[i];
                        slot.m_Character.m_anim = UI3DCharacter.ForceAnim.Idle;

                        // Locked races remain visible but cannot be toggled;
                        // InitCreateCharacterScreen later applies the animation fix to these
                        // slots.
                        t.interactable = UIHelpers.IsRaceUnLocked(race);
                    }
                    obj.SetActive(true);
                }
                else
                {
                    obj.SetActive(false);   // we disable it, so that we don't get any weird client-specific behaviors (ScrollRect also turns on performance hit)
                }
                m_raceslots[i] = slot;
            }
        }
    }

    /// <summary>
    /// Runs on every race toggle change but acts only when a toggle turns on. It finds the index of
    /// the group's active toggle and refreshes the screen only if that index differs from the
    /// previous one, so reselecting the same race does nothing.
    /// </summary>
    public void onToggle2(bool bToggle)
    {
        int oldRace = m_selectedrace;

        if (bToggle)
        {
            // find the toggle thats active - its possible that the previously clicked one was miscommitted. this seems to
            // solve the issue
            Toggle activeToggle = m_togglegroup2.ActiveToggles().FirstOrDefault();
            if (activeToggle != null)
            {
                for (int i = 0; i < m_raceslots.Length; ++i)
                {
                    if (activeToggle.gameObject == m_raceslots[i].gameObject)
                    {
                        m_selectedrace = i;
                    }
                }
            }

            if (oldRace != m_selectedrace)
            {
                UIHelpers.PlayUIAudio_Tap();

                int characterType = m_raceslots[m_selectedrace].m_Character.CharacterDatabaseID;
                CharacterRace selectedRace = UIHelpers.GetCharacterRace(characterType);
                // Playability is a separate check from the unlock test in CreateCharactersPool: an
                // unlocked race may still leave create and link disabled.
                bool isInteractable = UIHelpers.IsRacePlayable(selectedRace);

                if (m_CreateCharacterButton.interactable != isInteractable)
                {
                    m_CreateCharacterButton.interactable = isInteractable;
                }

                if (m_LinkCharacterButton.interactable != isInteractable)
                {
                    m_LinkCharacterButton.interactable = isInteractable;
                }

                PopulatePanel1Text(m_raceslots[m_selectedrace].m_Character.CharacterDatabaseID);
                UIHelpers.ShowGameObject(m_CharacterInfoRoot, true);
                UIHelpers.ShowGameObject(m_CharacterInfoPanel3, true);
                // Fills the name field with the race's default name; DoRename may replace it, and
                // CreateCharacterClicked sends whatever text the field holds.
                m_RaceSelectCharacterName.text = UITextHelpers.GetCharacterPlayerFacingName(m_raceslots[m_selectedrace].m_Character.CharacterDatabaseID);
                m_RaceSelect3DCharacter.CharacterDatabaseID = m_raceslots[m_selectedrace].m_Character.CharacterDatabaseID;
                m_RaceSelect3DCharacter.Refresh();
            }
        }
    }

    /// <summary>
    /// Runs on every character toggle change but acts only when a toggle turns on. It sets
    /// m_selectedcharacter from the active slot, enables Play, and refreshes the preview, the name,
    /// level and panel text, and the extra options.
    /// </summary>
    public void onToggle(bool bToggle)
    {
        if (bToggle)
        {
            // find the toggle thats active - its possible that the previously clicked one was miscommitted. this seems to
            // solve the issue
            Toggle activeToggle = m_togglegroup1.ActiveToggles().FirstOrDefault();
            if (activeToggle != null)
            {
                for (int i = 0; i < m_characterslots.Length; ++i)
                {
                    if (activeToggle.gameObject == m_characterslots[i].gameObject)
                    {
                        m_selectedcharacter = i;
                    }
                }
            }

            // if we have characters, and we're proceeding to desc screen, ensure play button is available
            if (m_PlayButton.interactable == false)
            {
                m_PlayButton.interactable = true;
            }

            bool bValidCharacter = m_characterslots[m_selectedcharacter].m_Character != null;
            if (bValidCharacter)
            {
                // The preview is reloaded, and the tap plays, only when the database ID changes.
                // Moving between two characters of the same type keeps the preview and makes no
                // sound.
                if (m_3DCharacter != null && m_3DCharacter.CharacterDatabaseID != m_characterslots[m_selectedcharacter].m_Character.CharacterDatabaseID)
                {
                    m_3DCharacter.CharacterDatabaseID = m_characterslots[m_selectedcharacter].m_Character.CharacterDatabaseID;
                    m_3DCharacter.Refresh();
                    if (m_NoToggleAudio == false)
                    {
                        UIHelpers.PlayUIAudio_Tap();
                    }
                }
            }

            PopulatePanel1Text(m_characterslots[m_selectedcharacter].m_Character.CharacterDatabaseID);
            // Name, level and faction are shown only for a slot with a character component while
            // the list is non-empty.
            if (bValidCharacter && !m_currentcharacters.IsNullOrEmpty())
            {
                if (m_FactionIcon != null)
                {
                    Element characterElement = UIHelpers.GetCharacterElement(m_characterslots[m_selectedcharacter].m_Character.CharacterDatabaseID);
                    m_FactionIcon.sprite = UIHelpers.GetElementIcon(characterElement);
                }
                if (m_CharacterNameText != null)
                {
                    m_CharacterNameText.text = m_currentcharacters[m_selectedcharacter].characterName.BaseName;
                }
                if (m_LevelText != null)
                {
                    m_LevelText.text = "Level " + m_currentcharacters[m_selectedcharacter].level.ToString();
                }

                PopulatePanel2Text(m_currentcharacters[m_selectedcharacter].characterDatabaseID, m_currentcharacters[m_selectedcharacter].characterName.BaseName);
            }

            // All extra-option roots are hidden first, then the one that fits the character's
            // ownership state is shown.
            SetupExtraOptionsPanel(false);
            if (bValidCharacter)
            {
                SetupExtraOptionsPanel(bValidCharacter);
            }
        }
    }

    /// <summary>
    /// Shows at most one extra option for the selected character, based on its ownership state. A
    /// character claimed by this player shows its figure bonus if it has a bonus stat. An unclaimed
    /// character or one claimed by someone else offers the claim button. A digital character offers
    /// the link button. Called with false, it hides all three roots.
    /// </summary>
    private void SetupExtraOptionsPanel(bool bValidCharacter)
    {
        if (!bValidCharacter || m_currentcharacters.IsNullOrEmpty())
        {
            UIHelpers.ShowGameObject(m_FigureBonusRoot, false);
            UIHelpers.ShowGameObject(m_ClaimToyRoot, false);
            UIHelpers.ShowGameObject(m_LinkToToyRoot, false);
            return;
        }

        CharacterOverview.CharacterOwnershipState ownershipState = m_currentcharacters[m_selectedcharacter].OwnershipState;
        if (ownershipState == CharacterOverview.CharacterOwnershipState.ClaimedBySelfNotPresent 
            || ownershipState == CharacterOverview.CharacterOwnershipState.ClaimedBySelfPresent)
        {
            StatsComponent.Stat bonusStat = m_currentcharacters[m_selectedcharacter].figureBonusStat.m_Stat;
            if (bonusStat != StatsComponent.Stat.None)
            {
                float bonusValue = m_currentcharacters[m_selectedcharacter].figureBonusStat.m_Value;
                StatUIDetails statUIDetails = GameCoreClient.UIDatabase.StatUIDetails(bonusStat, 0);
                string statName = StatUIDetailsExt.GetStatName(statUIDetails, bonusStat, 0);

                // Joins the stat name and the bonus with no spaces; a stat named "Power" with
                // value 5 shows "Power+5".
                m_FigureBonusText.text = statName + "+" + bonusValue.ToString();
                UIHelpers.ShowGameObject(m_FigureBonusRoot, true);
            }
        }
        else if (ownershipState == CharacterOverview.CharacterOwnershipState.Unclaimed 
            || ownershipState == CharacterOverview.CharacterOwnershipState.ClaimedByOther)
        {
            UIHelpers.ShowGameObject(m_ClaimToyRoot, true);
            UIHelpers.EnableButton(m_ClaimToyButton, true);
        }
        else if (ownershipState == CharacterOverview.CharacterOwnershipState.Digital)
        {
            UIHelpers.ShowGameObject(m_LinkToToyRoot, true);
            UIHelpers.EnableButton(m_LinkToToyButton, true);
        }
    }

    /// <summary>
    /// Opens the shared link dialog in link mode for the selected existing character; no race type
    /// is passed.
    /// </summary>
    public void ShowLinkFigureDialogLink()
    {
        m_LinkFigureDialog.m_othermode = UIFrontendLinkFigure.OtherMode.CharacterSelectLinkFigure;
        m_LinkFigureDialog.m_selectedcharacter = m_currentcharacters[m_selectedcharacter];
        m_LinkFigureDialog.m_selectedCharacterType = null;
        m_LinkFigureDialog.m_characterList = this.m_characterList;
        UIHelpers.ShowGameObject(m_LinkFigureDialog.gameObject, true);
    }

    /// <summary>
    /// Same setup as the link case, but in claim mode.
    /// </summary>
    public void ShowLinkFigureDialogClaim()
    {
        m_LinkFigureDialog.m_othermode = UIFrontendLinkFigure.OtherMode.CharacterSelectClaimFigure;
        m_LinkFigureDialog.m_selectedcharacter = m_currentcharacters[m_selectedcharacter];
        m_LinkFigureDialog.m_selectedCharacterType = null;
        m_LinkFigureDialog.m_characterList = this.m_characterList;
        UIHelpers.ShowGameObject(m_LinkFigureDialog.gameObject, true);
    }

    void ShowCharacterSelection(bool bFlag)
    {
        UIHelpers.ShowGameObject(m_CharacterSelectionRoot, bFlag);
    }

    /// <summary>
    /// Shows or hides the list, the preview image and the info panel together. On show, the
    /// description panel is hidden until a race toggle in onToggle2 turns it back on.
    /// </summary>
    public void ShowAvailableCharacters(bool bFlag)
    {
        UIHelpers.ShowGameObject(m_AvailableCharactersRoot, bFlag);
        UIHelpers.ShowGameObject(m_CharacterImageRoot, bFlag);
        UIHelpers.ShowGameObject(m_CharacterInfoRoot, bFlag);
        if (bFlag)
        {
            // disabling the flavor text below leaves the flavor text on by default, so this workaround
            // is necessary to make sure we don't show the raw descriptions dialog before the user has
            // a chance to click on one, this works well because this function will be called when we
            // switch menu to menu
            UIHelpers.ShowGameObject(m_CharacterInfoPanel3, false); // hide Desc / Flavor
        }
    }


    #region Panel Info 1

    /// <summary>
    /// Derives order, element and race from the database ID and writes the race name, element
    /// description and order icon. It also resets the description scroll, so each new selection
    /// starts from the same position.
    /// </summary>
    public void PopulatePanel1Text(int CharacterDatabaseID)
    {
        Order characterOrder = UIHelpers.GetCharacterOrder(CharacterDatabaseID);
        Element characterElement = UIHelpers.GetCharacterElement(CharacterDatabaseID);
        CharacterRace characterRace = UIHelpers.GetCharacterRace(CharacterDatabaseID);

        m_Panel1RaceText.text = UITextHelpers.GetRaceString(characterRace);
        m_Panel1ElementDescriptionText.text = UITextHelpers.GetElementDescriptionString(characterElement);
        // Moving the content back to y 0 and zeroing velocity stops any leftover scrolling from
        // the previous description.
        m_Panel1DescScrollContent.localPosition = new Vector2(m_Panel1DescScrollContent.localPosition.x, 0);
        m_Panel1DescScrollRect.velocity = Vector2.zero;

        //Icons
        m_Panel1OrderIcon.sprite = UIHelpers.GetPlainOrderIcon(characterOrder);
    }

    #endregion

    #region Panel Info 2

    public void PopulatePanel2Text(int CharacterDatabaseID, string name)
    {
    }

    #endregion

    /// <summary>
    /// Fills the rename field from the mode: the selected character's name in select mode, the
    /// pending name in create mode. In the None state the field keeps its last text. Input is
    /// capped at 16 characters.
    /// </summary>
    public void OnRenameClicked()
    {
        if (m_MenuState == MenuState.CharacterSelect)
        {
            m_RenameDialogText.text = m_currentcharacters[m_selectedcharacter].characterName.BaseName;
        }
        else if (m_MenuState == MenuState.CharacterCreate)
        {
            m_RenameDialogText.text = m_RaceSelectCharacterName.text;
        }

        m_RenameDialogText.characterLimit = 16; 
        UIHelpers.ShowGameObject(m_RenameDialog, true);
        UIHelpers.PlayUIAudio_Tap();
    }

    public void RenameCancel()
    {
        UIHelpers.PlayUIAudio_Fail();
        UIHelpers.ShowGameObject(m_RenameDialog, false);
    }

    /// <summary>
    /// In select mode, it sends a rename request only when the new name differs ignoring case, so
    /// "bob" to "Bob" sends nothing. In create mode, it only changes the local name field and
    /// ignores empty input. The dialog closes in both cases, and a server result comes back through
    /// RenameCallback.
    /// </summary>
    public void DoRename()
    {
        UIHelpers.PlayUIAudio_Tap();

        string newName = m_RenameDialogText.text;

        if (m_MenuState == MenuState.CharacterSelect)
        {
            var oldName = m_currentcharacters[m_selectedcharacter].characterName.BaseName;
            if (string.Compare(newName, oldName, System.StringComparison.OrdinalIgnoreCase) != 0)
            {
                m_characterList.SetCharacterName(m_currentcharacters[m_selectedcharacter], newName, RenameCallback);
            }
        }
        else if (m_MenuState == MenuState.CharacterCreate)
        {
            if (!newName.IsNullOrEmpty())
            {
                m_RaceSelectCharacterName.text = newName;
            }
        }

        UIHelpers.ShowGameObject(m_RenameDialog, false);
    }

    /// <summary>
    /// Builds the failure message key the same way as character creation: "CharacterCreate." plus
    /// the reply code's name.
    /// </summary>
    public void RenameCallback(CharacterActionReplyCode characterRenameReplyCode)
    {
        if (characterRenameReplyCode != CharacterActionReplyCode.Succeeded)
        {
            var title = GameCoreClient.TextDatabase.Text("CharacterCreate.RenameErrorTitle");
            var dismiss = GameCoreClient.TextDatabase.Text("CharacterCreate.Dismiss");
            var error = GameCoreClient.TextDatabase.Text("CharacterCreate." + characterRenameReplyCode.ToString());

            UIPopupDialog.ShowDialogOneButton(title, error, dismiss, (UIPopupDialog.DialogResponse response) => { });
        }
    }
    public void ShowFullScreenSpinner(bool bShow)
    {
        UIHelpers.ShowGameObject(m_FullScreenSpinner, bShow);
    }
    /// <summary>
    /// Static entry point. It hides any object named "LoginDialog", then configures the instance
    /// registered in Start: it stores the list, subscribes SetCharacters to its updates, installs
    /// both callbacks, fills the slots from the current list at once and shows the canvas. The
    /// subscription is removed only in OnDisable.
    /// </summary>
    public static UICharacterSelect ShowCharacterDialog(
        AsyncAction<int, string, CharacterActionReplyCode> CreateCharacterAction,
        System.Action<CharacterOverview, System.Action<CharacterSelectionReplyCode, CharacterClient>> PlayAction,
        CharacterListClient characterList)
    {
        // disable the login dialog
        var LoginDialog = GameObject.Find("LoginDialog");
        if (LoginDialog != null)
        {
            UIHelpers.ShowGameObject(LoginDialog, false);
        }

        if (m_Dialog != null)
        {
            m_Dialog.m_characterList = characterList;
            m_Dialog.m_characterList.OnCharacterListUpdated += m_Dialog.SetCharacters;
            m_Dialog.OnCreateCharacterClicked = CreateCharacterAction;
            m_Dialog.OnPlayClicked = PlayAction;
            m_Dialog.SetCharacters(characterList.AllCharacters);

            m_Dialog._Show(true);
            return m_Dialog;
        }

        Debug.LogError("CharacterSelectDialog not found...");
        return null;
    }
    /// <summary>
    /// The single active instance, set in Start and cleared in OnDestroy; every static access in
    /// this class goes through it.
    /// </summary>
    static UICharacterSelect m_Dialog = null;
}
