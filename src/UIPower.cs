using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Ability menu that assigns player abilities to control-bar slots. Either side can be picked
/// first; the second pick on the other side commits the change.
/// </summary>
public class UIPower : MonoBehaviour
{
    public GameObject m_abilityprefab;                                       //The prefab used for individual ability entries
    public GameObject m_contentroot1;                                        //Root transform node to parent the entries to
    public ToggleGroup m_togglegroup;                                        //A group to ensure a single toggle is selected in the ability menu
    public ToggleGroup m_togglegrouphud;                                     //A group to ensure a single toggle is selected in the control-bar
    public UIAbility[] m_HUDAbilities;                                       //Control-bar entries
    UIAbilityEntry[] m_abilityobjects;                                       //Ability menu entries
    Toggle[] m_hudtoggles;                                                   //Toggles for the control-bar entries
    Toggle[] m_abilitytoggles;                                               //Toggels for the ability entries
    public UIWeaponAbilityEntry[] m_WeaponAbilities;                         //Menu entries for the dual weapon abilities
    public GameObject m_WeaponUpSellText;
    /// <summary>
    /// -1 means no selection. onToggle and onHUDToggle read both fields to decide whether a pick
    /// completes an assignment.
    /// </summary>
    int m_selectedhudability = -1;                                           //Currently selected control-bar entry (same entry can also be selected by left and right clicking the UI icon)
    int m_selectedability = -1;                                              //Currently selected ability
    public void OnEnable()
    {                                                 //Subscribe to event packets for reconfiguring the UI
        // The listener is added before the entries exist. Unity does not invoke it synchronously
        // here, so CreateAbilityPrefabs still runs before any callback.
        GameEventManager.OnHUDAbilityChanged.AddListener(OnHUDAbilityChanged);
        m_selectedability = -1;                                               //Reset selection on enable
        m_selectedhudability = -1;
        CreateAbilityPrefabs();                                              //Create the ability UI entries if they have not been created
        ShowWeaponAbilities();                                               //Update the Left/Right Weapon abilities entries
        // Needs m_abilitytoggles, which CreateAbilityPrefabs only fills when a player exists. With
        // no player and no earlier build, there are no menu toggles to clear.
        ClearSelectedAbility();                                              //Clear the selected ability to the default state
    }
    public void OnDisable()
    {
        GameEventManager.OnHUDAbilityChanged.RemoveListener(OnHUDAbilityChanged);    //Remove event packet subscriptions when disabling
    }
    public void ClearSelectedAbility()
    {
        for (int i = 0; m_abilitytoggles != null && i < m_abilitytoggles.Length; i++)
        {                           //Iterate all menu entries and switch them off
            m_abilitytoggles[i].isOn = false;
        }
        m_togglegroup.SetAllTogglesOff();
    }
    /// <summary>
    /// Menu toggles and entries share indices because both arrays are filled in the same loop.
    /// </summary>
    public UIAbilityEntry GetAbility(Toggle tog)
    {
        if (m_abilitytoggles != null && tog != null)
        {
            for (int i = 0; i < m_abilitytoggles.Length; i++)
            {
                if (m_abilitytoggles[i] == tog)
                {
                    return m_abilityobjects[i];
                }
            }
        }
        return null;
    }
    /// <summary>
    /// Returns -1 for null or for an entry not created by this menu.
    /// </summary>
    public int GetAbilityIndex(UIAbilityEntry ability)
    {
        int found = -1;
        if (ability != null)
        {
            for (int i = 0; i < m_abilityobjects.Length; i++)
            {
                if (m_abilityobjects[i] == ability)
                {
                    found = i;
                    break;
                }
            }
        }
        return found;
    }
    /// <summary>
    /// This only submits the change to the player state. The UI refreshes later, when the
    /// OnHUDAbilityChanged event arrives.
    /// </summary>
    void SetHudAbility(int hudabilityindex, int abiltyindex)
    {
        PlayerBase.Player.GetPlayerState().SetHudAbility(hudabilityindex, abiltyindex);                  //Submit a Player State change
    }
    void OnHUDAbilityChanged(int Index, AbilityHandler _AbilityHandler)
    {                            //Hook for update entries to reflect change
        // Every slot is refreshed, not just the changed Index, so the weapon entries and all slots
        // stay consistent.
        for (int i = 0; i < m_HUDAbilities.Length; i++)
        {
            m_HUDAbilities[i].SetupAbility();                                       //Update ability entry
        }
        ShowWeaponAbilities();                                                      //Update weapon entries if changed
    }
    public void ClearSelectionsAndHighlights()
    {                                        //Reset selection / show highlights to neutral state
        ShowHUDAbilityHighlights(false);
        m_selectedhudability = -1;
        m_selectedability = -1;
        m_togglegroup.SetAllTogglesOff();
        m_togglegrouphud.SetAllTogglesOff();
    }
    public void onToggle(bool bToggle)
    {                                       //Ability menu toggle callback
        if (bToggle)
        {                                                                      //Newly selected
            // Uses the group's active toggle rather than the sender, because this callback
            // receives only a bool.
            Toggle activetoggle = m_togglegroup.ActiveToggles().FirstOrDefault();           //Find the selected ability
            UIAbilityEntry ability = GetAbility(activetoggle);
            if (ability != null)
            {
                m_selectedability = GetAbilityIndex(ability);
                // The slot was picked first, so picking an ability now completes the pair. Both
                // selections and highlights are reset afterwards.
                if (m_selectedhudability != -1)
                {                                        //We already previously selected a control-bar entry, so execute a HUD change
                    Debug.Log(m_selectedhudability.ToString() + " / " + m_selectedability);
                    SetHudAbility(m_selectedhudability, m_selectedability);
                    ClearSelectionsAndHighlights();
                }
                else
                {
                    ShowHUDAbilityHighlights(true);                                     //No control-bar entry previously selected, so highlight them so user sees they can exec
                }
            }
        }
        else
        {
            // Switching one toggle on in a group switches the previous one off, so this branch
            // also runs while moving the selection.
            m_selectedability = -1;                                                     //Clear the selected ability
            ShowHUDAbilityHighlights(false);                                            //Remove control-bar highlights
        }
    }
    /// <summary>
    /// HUD toggles and m_HUDAbilities share indices; see CreateAbilityPrefabs.
    /// </summary>
    public UIAbility GetHudAbility(Toggle tog)
    {
        if (m_hudtoggles != null && tog != null)
        {
            for (int i = 0; i < m_hudtoggles.Length; i++)
            {
                if (m_hudtoggles[i] == tog)
                {
                    return m_HUDAbilities[i];
                }
            }
        }
        return null;
    }
    public int GetHudAbilityIndex(UIAbility ability)
    {
        int found = -1;
        if (ability != null)
        {
            for (int i = 0; i < m_HUDAbilities.Length; i++)
            {
                if (m_HUDAbilities[i] == ability)
                {
                    found = i;
                    break;
                }
            }
        }
        return found;
    }
    public void ShowHUDAbilityHighlights(bool bShow)
    {
        for (int i = 0; i < m_HUDAbilities.Length; i++)
        {
            m_HUDAbilities[i].ShowHighlight(bShow);
        }
    }
    public void onHUDToggle(bool bToggle)
    {                                    //Control-bar ONLY toggle callback
        if (bToggle)
        {                                                                  //Get the toggle active in the group
            Toggle activetoggle = m_togglegrouphud.ActiveToggles().FirstOrDefault();
            UIAbility ability = GetHudAbility(activetoggle);
            if (ability != null)
            {
                // The ability was picked first, so choosing a slot commits immediately.
                if (m_selectedability != -1)
                {                                    //An ability has been selected, so we can exec the change
                    m_selectedhudability = GetHudAbilityIndex(ability);
                    SetHudAbility(m_selectedhudability, m_selectedability);
                    ClearSelectionsAndHighlights();
                }
                else
                {
                    ability.ShowHighlight(true);                                    //Show highlights so user knows to select an ability
                    m_selectedhudability = GetHudAbilityIndex(ability);             //Store the current selection for onToggle to detect
                }
            }
        }
        else if (m_selectedhudability != -1)
        {                                                              //Untoggling the control-bar icon so clear selection and remove highlights
            m_selectedhudability = -1;
            ShowHUDAbilityHighlights(false);
        }
    }
    public void CreateAbilityPrefabs()
    {                                              //Creates the ability UI entries for the scroll rect based on assigned player abilities
        // Entries are built once per component. Later enables only re-check locked talent
        // abilities, so abilities added to the config afterwards never get entries.
        if (m_abilityobjects != null)
        {                                                                       //If we have already constructed the entries, just iterate and hide locked talent abilities
            for (int i = 0; i < m_abilityobjects.Length; i++)
            {
                m_abilityobjects[i].HideIfLockedTalentAbility();
            }
        }
        else
        {
            PlayerBase player = PlayerBase.Player;
            if (player != null)
            {
                int count = player.m_CharacterConfig.abilities.Length;                      //Construct the ability entries and store them, we'll reference these instances when changing the control-bar and such
                m_abilityobjects = new UIAbilityEntry[count];
                m_abilitytoggles = new Toggle[count];
                // Entry i is set up with ability index i, which is the index later passed to
                // SetHudAbility.
                for (int i = 0; i < count; i++)
                {
                    GameObject newAbilityObject = GameObject.Instantiate(m_abilityprefab) as GameObject;
                    newAbilityObject.SetActive(true);
                    UIAbilityEntry uientry = newAbilityObject.GetComponent<UIAbilityEntry>();
                    uientry.SetupAbility(i);
                    uientry.SetToggleGroup(m_togglegroup);
                    m_abilitytoggles[i] = uientry.GetToggle();
                    m_abilitytoggles[i].onValueChanged.AddListener(this.onToggle);
                    // Local transform values are reset after parenting, so the layout group
                    // positions the entries at unit scale.
                    newAbilityObject.transform.SetParent(m_contentroot1.transform);
                    newAbilityObject.transform.localScale = Vector3.one;
                    newAbilityObject.transform.localPosition = Vector3.zero;
                    newAbilityObject.transform.localRotation = Quaternion.identity;
                    m_abilityobjects[i] = uientry;
                }
                //Now cache the control bar toggles
                m_hudtoggles = new Toggle[m_HUDAbilities.Length];
                // HUD listeners are registered here once, together with the menu entries, so they
                // are never added twice.
                for (int i = 0; i < m_HUDAbilities.Length; i++)
                {
                    m_hudtoggles[i] = m_HUDAbilities[i].m_Toggle;
                    m_HUDAbilities[i].m_Toggle.onValueChanged.AddListener(this.onHUDToggle);
                }
            }
        }
    }
    public void ShowWeaponAbilities()
    {                                          //Populates the weapon ability entries; this shows left and right dual-wield weps
        Ability abilityL = null;
        Ability abilityR = null;
        bool showupsell = true;
        // Both PlayerBase.Player and the combat handler are null-checked.
        PlayerCombatHandler p = PlayerBase.Player != null ? PlayerBase.Player.PlayerCombatHandler() : null;
        if (p != null)
        {
            abilityL = p.GetWeaponSpecialAbility(AbilityButton.ButtonType.LeftSpecial);
            abilityR = p.GetWeaponSpecialAbility(AbilityButton.ButtonType.RightSpecial);
        }
        // The upsell text appears only when neither hand has a special ability.
        if (abilityL != null || abilityR != null)
            showupsell = false;

        // Slot 0 is the left hand and slot 1 the right; m_WeaponAbilities must hold at least two
        // entries.
        m_WeaponAbilities[0].PopulateWeaponAbility(abilityL);                      //Update left weapon ability entry
        m_WeaponAbilities[1].PopulateWeaponAbility(abilityR);                      //Update right weapon ability entry
        UIHelpers.ShowGameObject(m_WeaponUpSellText, showupsell);                                                          //If both are null, show the 'no weapon special text
    }
}
