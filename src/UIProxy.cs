using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Central UI hub. It swaps the HUD, main menu, map and crafting roots, and fans combat events out
/// to the HUD buttons.
/// </summary>
public class UIProxy : MonoBehaviour
{
    static UIProxy m_Instance = null;
    public GameObject m_VirtualJoystickRoot; //Root of the virtual joystick
    public GameObject m_HUDRoot;             //Manages global enabling/disabling of the HUD
    public GameObject m_MainMenuRoot;        //Enables/disables the main menu, external scripts can simply change MainMenu.SetActive or call ShowMainMenu in UIProxy; this does some maintenance related state switching
    public GameObject m_MainMenuCanvas;
    public GameObject m_CraftingMenuRoot;    //Enables/disables the crafting menu, external scripts can simply change MainMenu.SetActive or call ShowCraftingMenu in UIProxy; this does some maintenance related state switching
    public GameObject m_GameHudRoot;

    public AbilityButton[] m_AbilityButtons;            //The ability buttons of the HUD that display cool down, instability, etc
    public WeaponSpecialButton[] m_WeaponSpecialButtons; //The weapon special buttons of the HUD that display cool down, instability, etc
    public ComboButton[] m_ComboButtons;                 //The combo buttons of the HUD show the current level of a combo
    public Toggle[] m_MainMenuTabs;                     //Main menus tabs at the bottom of the main menu m_MainMenuRoot that can be enabled/disabled as the user progresses and/or required
    public Button m_MapButton;                          //The map button
    public GameObject m_MapRoot;                          //Map root
    public UIAreaText m_AreaText;                       //Area text component that shows zone text when a user changes to a new zone

    public UISettings m_Settings;                   //UISettings to manage the settings menu as this is having the authority of setting the stuff
    public UIQuestJournalRoot m_QuestJournalRoot;   //For simulating a quest journal click for the feedback tab

    public static void OnClientDisconnected()
    {                       //Hook this to clear the UI on client disconnect
        if (m_Instance != null)
        {
            m_Instance._HideMainMenuNoFade();
        }
    }
    public static void DebugEnableVirtualJoystick(bool bFlag)
    {   //Public static delegation interface to manage virtual joystick behaviour
        if (m_Instance != null)
        {
            UIHelpers.ShowGameObject(m_Instance.m_VirtualJoystickRoot, bFlag);
        }
    }
    void Awake()
    {
        // The static instance is set in Awake, so the static helpers work before Start. Settings
        // are initialised here once per instance.
        m_Instance = this;
        m_Settings._Init();
    }
    void OnEnable()
    {
        if (InputHub.IsJoystickEnabled)
        {
            DebugEnableVirtualJoystick(true);
        }
        // The map button stays disabled with no player state, a map ID of -1, no definition, or a
        // miniMap of 0.
        bool enableMapButton = false;                                                         //Analyze the mapID for the player character and determine if a mini map either exists or not and show map button appropriately
        if (GameCoreClient.PlayerStateClient != null)
        {
            int mapId = GameCoreClient.PlayerStateClient.CurrentMapID;
            if (mapId != -1)
            {
                MapDefinition mapDef = GameCore.MapDatabase.GetMapDefinition(mapId);
                if (mapDef != null && mapDef.miniMap != 0)
                {
                    enableMapButton = true;
                }
            }
        }
        m_MapButton.interactable = enableMapButton;
        // Each AddListener here is matched by a RemoveListener in OnDisable. Keep both lists in
        // step to avoid duplicate or stale handlers.
        GameEventManager.OnTargetModeChanged.AddListener(OnTargetModeChanged);
        GameEventManager.OnAbilityQueued.AddListener(OnAbilityQueued);
        GameEventManager.OnHUDAbilityChanged.AddListener(OnHUDAbilityChanged);
        GameEventManager.OnAbilityButtonElementHighlighted.AddListener(OnElementChanged);
        GameEventManager.OnWeaponSpecialHUDUpdated.AddListener(OnWeaponSpecialHUDUpdated);
        GameEventManager.OnAbilityUsed.AddListener(OnAbilityUsed);
        GameEventManager.OnJetpackStateChanged.AddListener(OnJetpackStateChanged);
    }
    void OnDisable()
    {
        GameEventManager.OnTargetModeChanged.RemoveListener(OnTargetModeChanged);
        GameEventManager.OnAbilityQueued.RemoveListener(OnAbilityQueued);
        GameEventManager.OnHUDAbilityChanged.RemoveListener(OnHUDAbilityChanged);
        GameEventManager.OnAbilityButtonElementHighlighted.RemoveListener(OnElementChanged);
        GameEventManager.OnWeaponSpecialHUDUpdated.RemoveListener(OnWeaponSpecialHUDUpdated);
        GameEventManager.OnAbilityUsed.RemoveListener(OnAbilityUsed);
        GameEventManager.OnJetpackStateChanged.RemoveListener(OnJetpackStateChanged);
    }
    void OnJetpackStateChanged(bool State)
    {
        for (int i = 0; i < m_AbilityButtons.Length; i++)
        {                            //Toggle and update as appropriate the ability buttons
            // The parent is hidden so each button's frame and background disappear along with it
            // while the jetpack is active.
            m_AbilityButtons[i].transform.parent.gameObject.SetActive(!State);                            //We have a translation and background and we want to hide these here as well
            if (!State)
            {
                // This refreshes immediately on re-show so the buttons do not show stale cooldown
                // state for a frame.
                m_AbilityButtons[i].Update();
            }
        }
        for (int i = 0; i < m_WeaponSpecialButtons.Length; i++)
        {                 //Toggle and update as appropriate the weapon special buttons
            m_WeaponSpecialButtons[i].transform.parent.gameObject.SetActive(!State);                            //We have a translation and background and we want to hide these here as well
            if (!State)
            {
                m_WeaponSpecialButtons[i].Update();
            }
        }
        for (int i = 0; i < m_ComboButtons.Length; i++)
        {                        //Toggle combo meters as appropriate
            m_ComboButtons[i].transform.parent.gameObject.SetActive(!State);                            //We have a translation and background and we want to hide these here as well
            if (!State)
            {
                m_ComboButtons[i].Update();
            }
        }
    }
    void OnTargetModeChanged(Ability _Ability, ControllableCharacterBase.TargetModeState State)
    {//Hook for propagating the OnTargetModeChanged event from EventManager to relevent sub-UI buttons
        for (int i = 0; i < m_AbilityButtons.Length; i++)
        {
            m_AbilityButtons[i].OnTargetModeChanged(_Ability, State);
        }
        for (int i = 0; i < m_WeaponSpecialButtons.Length; i++)
        {
            m_WeaponSpecialButtons[i].OnTargetModeChanged(_Ability, State);
        }
        for (int i = 0; i < m_ComboButtons.Length; i++)
        {
            m_ComboButtons[i].OnTargetModeChanged(_Ability, State);
        }
    }
    void OnAbilityQueued(AbilityHandler _AbilityHandler, bool State)
    {  //Hook for propagating the OnAbilityQueued event from EventManager to relevent sub-UI buttons
        for (int i = 0; i < m_AbilityButtons.Length; i++)
        {
            m_AbilityButtons[i].OnAbilityQueued(_AbilityHandler, State);
        }
        for (int i = 0; i < m_WeaponSpecialButtons.Length; i++)
        {
            m_WeaponSpecialButtons[i].OnAbilityQueued(_AbilityHandler, State);
        }
        for (int i = 0; i < m_ComboButtons.Length; i++)
        {
            m_ComboButtons[i].OnAbilityQueued(_AbilityHandler, State);
        }
    }
    void OnHUDAbilityChanged(int Index, AbilityHandler _AbilityHandler)
    { //Hook for propagating the OnHUDAbilityChanged event from EventManager to relevent sub-UI buttons
        for (int i = 0; i < m_AbilityButtons.Length; i++)
        {
            m_AbilityButtons[i].OnHUDAbilityChanged(Index, _AbilityHandler);
        }
        for (int i = 0; i < m_WeaponSpecialButtons.Length; i++)
        {
            m_WeaponSpecialButtons[i].OnHUDAbilityChanged(Index, _AbilityHandler);
        }
        for (int i = 0; i < m_ComboButtons.Length; i++)
        {
            m_ComboButtons[i].OnHUDAbilityChanged(Index, _AbilityHandler);
        }
    }
    /// <summary>
    /// Combo buttons are not notified of element changes, unlike the other relays.
    /// </summary>
    void OnElementChanged(int _ElementOrOrder)
    {         //Hook for propagating the OnElementChanged event from EventManager to relevent sub-UI buttons
        for (int i = 0; i < m_AbilityButtons.Length; i++)
        {
            m_AbilityButtons[i].OnElementChanged(_ElementOrOrder);
        }
        for (int i = 0; i < m_WeaponSpecialButtons.Length; i++)
        {
            m_WeaponSpecialButtons[i].OnElementChanged(_ElementOrOrder);
        }
    }
    void OnWeaponSpecialHUDUpdated(AbilityButton.ButtonType _ButtonType, WeaponSpecial.UpdateType UpdateType, float Amount, int Value)
    { //Hook for propagating the OnWeaponSpecialHUDUpdated event from EventManager to relevent sub-UI buttons
        for (int i = 0; i < m_WeaponSpecialButtons.Length; i++)
        {
            m_WeaponSpecialButtons[i].OnWeaponSpecialHUDUpdated(_ButtonType, UpdateType, Amount, Value);
        }
        for (int i = 0; i < m_ComboButtons.Length; i++)
        {
            m_ComboButtons[i].OnWeaponSpecialHUDUpdated(_ButtonType, UpdateType, Amount, Value);
        }
    }
    void OnAbilityUsed(AbilityHandler _AbilityHandler, ControllableCharacterBase Character)
    { //Hook for multi-part animating refresh of the WeaponSpecialButton
        // The event also fires for other characters, so only the local player's abilities drive
        // these buttons.
        if (Character.IsPlayer())
        {                                                                       //We filter based on this, so remote players don't update our local UI if instanced!
            for (int i = 0; i < m_WeaponSpecialButtons.Length; i++)
            {
                m_WeaponSpecialButtons[i].OnAbilityUsed(_AbilityHandler, Character);
            }
            for (int i = 0; i < m_ComboButtons.Length; i++)
            {
                m_ComboButtons[i].OnAbilityUsed(_AbilityHandler, Character);
            }
        }
    }
    public void ShowCraftingMenu(bool bShow)
    {
        // Hiding is always allowed, even with no player, so the menu can be closed after the
        // player is gone.
        if (bShow && PlayerBase.Player == null)
        {
            return;
        }
        UIHelpers.ShowGameObject(m_CraftingMenuRoot, bShow);
        UIHelpers.ShowGameObject(m_GameHudRoot, !bShow);
        GameCoreClient.PauseGame(bShow);
    }
    public void ShowMapMenu(bool bShow)
    {
        if (bShow && PlayerBase.Player == null)
        {
            return;
        }
        // Opening is refused in combat; closing is never blocked.
        if (bShow && PlayerBase.Player.CombatHandler().IsInCombat())
        {
            UIGameLog.AddMessage("You can't do that while in combat!", true);
            return;
        }
        if (bShow)
        {
            // The visibility swap happens in the fade-complete callback, so the change is hidden
            // behind black.
            UIFader.FadeToBlack(UIFader.FadeType.Misc1, _ShowMapMenu);
        }
        else
        {
            UIFader.FadeToBlack(UIFader.FadeType.Misc1, _HideMapMenu);
        }
    }
    void _ShowMapMenu()
    {
        _PostFadeMapMenu(true);
    }
    void _HideMapMenu()
    {
        _PostFadeMapMenu(false);
    }
    /// <summary>
    /// The map is shown inside the main menu root, so the HUD is hidden and the game paused while
    /// it is open.
    /// </summary>
    void _PostFadeMapMenu(bool bShow)
    {
        UIHelpers.ShowGameObject(m_MainMenuRoot, bShow);
        UIHelpers.ShowGameObject(m_MapRoot, bShow);
        UIHelpers.ShowGameObject(m_GameHudRoot, !bShow);
        GameCoreClient.PauseGame(bShow);
        if (bShow)
        {
            UIFader.FadeFromBlack(UIFader.FadeType.Misc1);

        }
        else
        {
            UIFader.FadeFromBlack(UIFader.FadeType.Misc1);

        }
    }
    public void ShowMenuMenuHelp(bool bShow)
    {
        if (bShow)
        {
            int selected = -1;
            // The last tab that is on wins. With none on, the help is hidden instead.
            for (int i = 0; i < m_MainMenuTabs.Length; i++)
            {
                if (m_MainMenuTabs[i].isOn)
                {
                    selected = i;
                }
            }
            if (selected != -1)
            {
                UITutorialController.ShowMenuTutorial(selected);
            }
            else
            {
                bShow = false;
            }
        }
        if (!bShow)
        {
            UITutorialController.HideMenuTutorial();
        }
    }
    public void ShowMainMenu(bool bShow)
    {
        if (bShow && PlayerBase.Player == null)
        {
            return;
        }
        if (bShow && PlayerBase.Player.CombatHandler().IsInCombat())
        {
            UIGameLog.AddMessage("You can't do that while in combat!", true);
            return;
        }
        if (bShow)
        {
            // Bags are packed before the fade starts, so the menu opens on the packed inventory.
            GameCoreClient.UserInventoryClient.PackBags();
            UIFader.FadeToBlack(UIFader.FadeType.Wibble, _ShowMainMenu);
        }
        else
        {
            UIFader.FadeToBlack(UIFader.FadeType.Wibble, _HideMainMenu);
        }
    }
    void _ShowMainMenu()
    {
        _PostFadeMainMenu(true);
    }
    void _HideMainMenu()
    {
        _PostFadeMainMenu(false);
    }
    void _PostFadeMainMenu(bool bShow)
    {           //Called once the screen has faded to black; switches the menu state and fades back in
        // Menu help is closed before the menu hides; tab availability is recomputed before it
        // shows.
        if (!bShow)
        {
            ShowMenuMenuHelp(false);
        }
        if (bShow)
        {
            UpdateMainMenuTabs();
        }
        UIHelpers.ShowGameObject(m_MainMenuRoot, bShow);
        UIHelpers.ShowGameObject(m_MainMenuCanvas, bShow);
        UIHelpers.ShowGameObject(m_GameHudRoot, !bShow);
        GameCoreClient.PauseGame(bShow);
        // Unused asset unloading and the forced GC run while the screen is black, hiding any
        // hitch.
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
        if (bShow)
        {
            UIFader.FadeFromBlack(UIFader.FadeType.Wibble);

        }
        else
        {
            UIFader.FadeFromBlack(UIFader.FadeType.Wibble);

        }
    }
    /// <summary>
    /// Same switch as _PostFadeMainMenu but immediate, with no unload or GC. It is used where a
    /// fade cannot be awaited, such as on disconnect.
    /// </summary>
    public void _ShowMainMenuNoFade()
    {
        bool bShow = true;
        UpdateMainMenuTabs();
        UIHelpers.ShowGameObject(m_MainMenuRoot, bShow);
        UIHelpers.ShowGameObject(m_MainMenuCanvas, bShow);
        UIHelpers.ShowGameObject(m_GameHudRoot, !bShow);
        GameCoreClient.PauseGame(bShow);
    }
    public void _HideMainMenuNoFade()
    {
        bool bShow = false;
        ShowMenuMenuHelp(false);
        UIHelpers.ShowGameObject(m_MainMenuRoot, bShow);
        UIHelpers.ShowGameObject(m_MainMenuCanvas, bShow);
        UIHelpers.ShowGameObject(m_GameHudRoot, !bShow);
        GameCoreClient.PauseGame(bShow);
    }
    /// <summary>
    /// The game camera object is disabled while fusion cam is shown.
    /// </summary>
    public void ShowFusionCam(bool bShow)
    {
        UIHelpers.ShowGameObject(m_GameHudRoot, !bShow);
        GameCoreClient.PauseGame(bShow);
        UIHelpers.ShowGameObject(GameCoreClient.GameCamera.gameObject, !bShow);
    }
    /// <summary>
    /// Tab indices are fixed: 2 talents, 3 corestones, 4 feedback, 5 pets. They must match the
    /// m_MainMenuTabs order. This assumes a player exists.
    /// </summary>
    public void UpdateMainMenuTabs()
    {
        // Corestone tab
        m_MainMenuTabs[3].interactable = UIAddCorestone.CountTotalCorestones() > 0;
        // Pet tab
        PlayerBase player = PlayerBase.Player;
        UserProfileClient UPClient = player.GetUserProfile();
        var pets = UPClient.PetProfiles();
        m_MainMenuTabs[5].interactable = pets.Count > 0;
        // Talents tab have at least 10 levels
        m_MainMenuTabs[2].interactable = player.GetPlayerState().PlayerLevel >= 10;
    }
    public void NavigateToDeckScreen()
    {
        m_QuestJournalRoot.SimualteTabClick(2);                                                                             //Goto 'help' room
        // A synthetic pointer click is sent so the toggle runs its normal click handling, instead
        // of isOn being set directly.
        ExecuteEvents.Execute<IPointerClickHandler>(m_MainMenuTabs[4].gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);        //Switch over to feedback tab toggle
    }
    public void CycleTarget()
    {
        if (GameCoreClient.CombatManager != null)
        {
            GameCoreClient.CombatManager.QueueCycleTarget();
        }
    }
    public void CycleItems()
    {
    }
    public void ToggleJetPack()
    {
        if (PlayerBase.Player != null)
        {//Propagate toggle via PlayerControl
            PlayerBase.Player.gameObject.GetComponent<PlayerControl>().ToggleJetPack();
        }
    }
    public static void EnableHUD(bool bFlag)
    {
        if (m_Instance != null)
        {
            UIHelpers.ShowGameObject(m_Instance.m_HUDRoot, bFlag);
        }
    }
    /// <summary>
    /// The static wrappers silently do nothing until an instance has run Awake.
    /// </summary>
    public static void _ShowMapMenu(bool bShow)
    {
        if (m_Instance != null)
        {
            m_Instance.ShowMapMenu(bShow);
        }
    }
    public static void _ShowMainMenu(bool bShow)
    {
        if (m_Instance != null)
        {
            m_Instance.ShowMainMenu(bShow);
        }
    }
    public static void HideMainMenuNoFade()
    {
        if (m_Instance != null)
        {
            m_Instance._HideMainMenuNoFade();
        }
    }
    public static void _ShowFusionCam(bool bShow)
    {
        if (m_Instance != null)
        {
            m_Instance.ShowFusionCam(bShow);
        }
    }
    public static void _UpdateMainMenuTabs()
    {
        if (m_Instance != null)
        {
            m_Instance.UpdateMainMenuTabs();
        }
    }
    public static void _ShowCraftingMenu(bool bShow)
    {
        if (m_Instance != null)
        {
            m_Instance.ShowCraftingMenu(bShow);
        }
    }
    public static void _ShowAreaText(string name)
    {
        if (m_Instance != null)
        {
            m_Instance.ShowAreaText(name);
        }
    }
    public void ShowAreaText(string name)
    {
        m_AreaText.SetZoneAreaText(name);
    }
}
