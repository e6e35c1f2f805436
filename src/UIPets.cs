/*
 * Drives the pet screen: it builds one toggle entry per pet profile of the local player, and when
 * an entry is switched on it fills the detail panel with that pet's 3D model, level, XP fill,
 * element, computed stats, abilities and corestone slots. The selected entry index and the
 * selected corestone toggle index are the shared state that ShowPetInfo, the button helpers and
 * the add, remove and summon actions read, so those actions expect a pet to be selected. Callbacks
 * registered in OnEnable for active-pet, pet-profile and inventory changes re-run the refresh path
 * and are removed in OnDisable. Equipping goes through a dialog whose callback uses the pet ID
 * stored in a static field by the Add methods.
 */
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using System;

public class UIPets : MonoBehaviour 
{
    /// <summary>
    /// Template instantiated once per pet profile; each instance needs a UIPetEntry component,
    /// which CreatePetPrefabs reads with GetComponent.
    /// </summary>
    public GameObject m_petentryprefab;
    public GameObject m_contentroot1;
    public ToggleGroup m_togglegroup;
    public UI3DCharacter m_petcharacter;
    public Text m_numpetstext;
    public GameObject m_overlaycanvas;
    public Text m_petnametext;
    public Text m_petleveltext;
    public Image m_petelementicon;
    public UISplineSprite m_petxpsprite;
    public Button m_summonbutton;
    public Button m_unsummonbutton;
    /// <summary>
    /// Indexed by the integer value of CorestoneItem.CorestoneType in ShowAddLightstoneButton; a
    /// type whose value is not below the array length gets no buttons updated.
    /// </summary>
    public CorestoneButton[] m_corestonebuttons;
    public ToggleGroup m_corestonetogglegroup;
    /// <summary>
    /// Position in this array is the value held in m_selectedcorestoneindex; ShouldShowRemoveButton
    /// reads 0 as battle stone, 1 as spirit stone and 2 as war stone.
    /// </summary>
    public Toggle[] m_corestonetoggles;
    public Text m_healthtext;
    public UIPetAbility[] m_petabilities;
    /// <summary>
    /// Slot 0 shows the battle stone, slot 1 the spirit stone and slot 2 the war stone, so
    /// ShowPetInfo needs at least three entries here.
    /// </summary>
    public UIPetCorestone[] m_petcorestones;
    public UIStatView m_statview;

    /// <summary>
    /// Parallel arrays: m_pettoggles[i] is the toggle of m_petobjects[i]; both are built together
    /// and set to null together.
    /// </summary>
    private UIPetEntry[] m_petobjects;
    private Toggle[] m_pettoggles;
    /// <summary>
    /// Index into m_petobjects, or -1 when nothing is selected; ShowPetInfo returns early on -1,
    /// while the button helpers and the add and remove methods index with it directly.
    /// </summary>
    private int m_selectedpet = -1;
    private int m_selectedcorestoneindex = -1;
    /// <summary>
    /// Character ID of the summoned pet, compared with the selected pet's character ID to choose
    /// between the summon and dismiss buttons.
    /// </summary>
    private int m_CurrentActivePetID;


    // Use this for initialization
    public void OnEnable()
    {
        // Reset here as well because CreatePetPrefabs clears the selection only when it rebuilds
        // the entries.
        m_selectedpet = -1;
        InitCoreStoneToggles();
        CreatePetPrefabs();
        // Read directly once so the buttons match the current state before any change callback
        // arrives.
        m_CurrentActivePetID = (int)PlayerBase.Player.GetPlayerState().m_CurrentActivePetID;
        OnCurrentActivePetIDModified(m_CurrentActivePetID);
        GameCoreClient.PlayerStateClient.AddCurrentActivePetIDModifiedCallback(OnCurrentActivePetIDModified);
        GameCoreClient.UserProfile.AddPetProfilesModifiedCallback(OnPetProfilesModifiedCallback);
        GameEventManager.OnInventoryChanged.AddListener(OnInventoryChanged);
    }

    public void OnDisable()
    {
        // Entries are destroyed on every disable, so the next OnEnable finds m_petobjects null and
        // rebuilds them.
        DestroyPetPrefabs();
        UIHelpers.ShowGameObject(m_overlaycanvas, false);
        UIHelpers.ShowGameObject(m_petcharacter.gameObject, false);

        if (GameCoreClient.PlayerStateClient != null)
        {
            GameCoreClient.PlayerStateClient.RemoveCurrentActivePetIDModifiedCallback(OnCurrentActivePetIDModified);
        }

        if (GameCoreClient.UserProfile != null)
        {
            GameCoreClient.UserProfile.RemovePetProfilesModifiedCallback(OnPetProfilesModifiedCallback);
        }
        GameEventManager.OnInventoryChanged.RemoveListener(OnInventoryChanged);
    }

    public void OnInventoryChanged(CharacterBase _CharacterBase)
    {
        // Only the local player's inventory matters, since the equipped corestones and the enable
        // state of the add and swap buttons come from it.
        if (PlayerBase.Player == _CharacterBase)
        {
            ShowPetInfo();
        }
    }

    private void OnCurrentActivePetIDModified(int CurrentActivePetID)
    {
        m_CurrentActivePetID = CurrentActivePetID;
        // Only the buttons depend on the active pet, so the detail panel is not redrawn.
        RefreshButtons();
    }

    // Core Stone Toggles
    void InitCoreStoneToggles()
    {
        m_selectedcorestoneindex = -1;
        m_corestonetogglegroup.SetAllTogglesOff();
        for (int i = 0; i < m_corestonetoggles.Length; ++i)
        {
            // Clearing first keeps repeated OnEnable calls from stacking duplicate
            // onTogglecorestone handlers.
            m_corestonetoggles[i].onValueChanged.RemoveAllListeners();
            m_corestonetoggles[i].onValueChanged.AddListener(onTogglecorestone);
            // If a toggle was on, this fires onTogglecorestone(false), whose ShowPetInfo call
            // returns at once because m_selectedpet was just set to -1.
            m_corestonetoggles[i].isOn = false;
        }
    }

    /// <summary>
    /// Unlike InitCoreStoneToggles it leaves the listeners attached, so each toggle switched off
    /// here goes through onTogglecorestone(false) and redraws the pet info.
    /// </summary>
    void ClearCoreStoneToggles()
    {
        m_corestonetogglegroup.SetAllTogglesOff();
        for (int i = 0; i < m_corestonetoggles.Length; ++i)
        {
            m_corestonetoggles[i].isOn = false;
        }
        m_selectedcorestoneindex = -1;
    }


    public void onTogglecorestone(bool bToggle)
    {
        if (bToggle)
        {
            // Find Active Toggle
            var tog = m_corestonetogglegroup.ActiveToggles().FirstOrDefault();
            // The group's active toggle is mapped back to its array position; the result is -1
            // when the group reports no toggle or one not in the array.
            m_selectedcorestoneindex = GetCorestoneToggleIndex(tog);
            Debug.Log("SelectedCorestoneIndex: " + m_selectedcorestoneindex);
        }
        else
        {
            m_selectedcorestoneindex = -1;
        }
        // Redrawn in both branches because the remove, swap or add choice depends on the selected
        // corestone index.
        ShowPetInfo();
    }

    public int GetCorestoneToggleIndex( Toggle tog )
    {
        for (int i = 0; i < m_corestonetoggles.Length; ++i)
        {
            if (m_corestonetoggles[i] == tog) return i;
        }
        return -1;
    }

    // Update Summon/Dismiss Button
    public void RefreshButtons()
    {
        // Exactly one of the two buttons is shown and enabled: with no pet selected, or with the
        // selected pet already summoned, the dismiss button shows.
        bool canSummon = CanSummonCurrentlySelectedPet();

        UIHelpers.EnableButton(m_summonbutton, canSummon);
        UIHelpers.ShowGameObject(m_summonbutton.gameObject, canSummon);

        UIHelpers.EnableButton(m_unsummonbutton, !canSummon);
        UIHelpers.ShowGameObject(m_unsummonbutton.gameObject, !canSummon);
    }

    // Core Functions
    public bool CanSummonCurrentlySelectedPet()
    {
        // Example: active pet ID 12 and selected character ID 12 gives false, as that pet is
        // already out; selected character ID 7 gives true.
        bool canSummon = false;
        if (m_selectedpet != -1)
        {
            SyncablePetProfile petProfile = m_petobjects[m_selectedpet].GetPetProfile();
            int characterID = petProfile.m_CharacterID;
            if (m_CurrentActivePetID != characterID)
            {
                canSummon = true;
            }
        }
        return canSummon;
    }

    public void OnPetProfilesModifiedCallback()
    {
        Debug.Log("OnPetProfilesModifiedCallback()");
        // CreatePetPrefabs rebuilds only when the pet count changed; ShowPetInfo then redraws the
        // current selection from the latest profile data.
        CreatePetPrefabs();
        ShowPetInfo();
    }

    public void onToggle(bool bToggle)
    {
        if (bToggle)
        {
            // Find Active Toggle
            Toggle tog = m_togglegroup.ActiveToggles().FirstOrDefault();
            UIPetEntry pet = GetPet(tog);
            if (pet != null)
            {
                m_selectedpet = GetPetIndex(pet);
                // A newly selected pet starts with no corestone toggle on.
                ClearCoreStoneToggles();
                ShowPetInfo();
            }
        }
        else
        {
            // Only the index is reset; the panel keeps showing the last pet's details.
            m_selectedpet = -1;        
        }
    }

    public void ShowPetInfo()
    {
        if (m_selectedpet == -1) return;

        SyncablePetProfile petProfile = m_petobjects[m_selectedpet].GetPetProfile();
        int characterID = petProfile.m_CharacterID;
        NPCConfig npc = GameCore.CharacterDatabase.GetNPC(characterID);

        m_petcharacter.CharacterDatabaseID = characterID;
        m_petcharacter.Refresh();

        UIHelpers.ShowGameObject(m_petcharacter.gameObject, true);

        m_petxpsprite.fillAmount = petProfile.GetNormalisedXP();
        m_petleveltext.text = petProfile.m_Level.ToString();
        m_petnametext.text = GameCoreClient.TextDatabase.Text(npc.playerFacingName);
        m_petelementicon.sprite = UIHelpers.GetElementIcon(npc.baseElement);

        // Both values are out parameters filled by CalculatePetStats, and petStats is the array
        // returned by NPCManager, written in place before being displayed.
        float maxhealth = 0;
        int numabilitypoints = 0;
        StatsArray petStats = GameCoreClient.NPCManager.PetStatsArray();
        // Warstone-tagged pets are computed as StandardWarstone and every other pet as
        // StandardSpiritAndBattleStone; the same tag test picks the corestone layout below.
        if( (npc.m_PetTags & CharacterTags.Pet_Warstone) != 0)
        {
            PetStatsComponent.CalculatePetStats(CharacterBase.PetType.StandardWarstone, petProfile, PlayerBase.Player, false, petStats, ref numabilitypoints, ref maxhealth);
        }
        else
        {
            PetStatsComponent.CalculatePetStats(CharacterBase.PetType.StandardSpiritAndBattleStone, petProfile, PlayerBase.Player, false, petStats, ref numabilitypoints, ref maxhealth);
        }
        ShowPetStats(maxhealth, petStats);

        // loop through abilities
        int numabilites = m_petabilities.Length;
        AbilityListEntry[] abilities = petProfile.GetAbilities();

        // Loops over the UI slots rather than the pet's abilities: slots past the ability count
        // get null and abilities past the slot count are not shown. Example: 4 slots and 2
        // abilities fill slots 0 and 1 and pass null to slots 2 and 3.
        for (int i = 0; i < numabilites; ++i)
        {
            Ability ability = null;
            if( abilities != null && i < abilities.Length)
            {
                ability = GameCoreClient.AbilityManager.GetAbility(abilities[i].m_AbilityID);
            }
            m_petabilities[i].PopulateAbility(ability);
        }

        // Show Corestones
        if ((npc.m_PetTags & CharacterTags.Pet_Warstone) != 0)
        {
            m_petcorestones[0].Show(false);
            m_petcorestones[1].Show(false);
            m_petcorestones[2].Show(true);
            m_petcorestones[2].PopulateCorestone(GetCorestoneItem(petProfile, CorestoneItem.CorestoneType.WarStone));

            ShowAddLightstoneButton(CorestoneItem.CorestoneType.WarStone, true);
            ShowAddLightstoneButton(CorestoneItem.CorestoneType.BattleStone, false);
            ShowAddLightstoneButton(CorestoneItem.CorestoneType.SpiritStone, false);
        }
        else
        {
            m_petcorestones[0].Show(true);
            m_petcorestones[1].Show(true);
            m_petcorestones[2].Show(false);
            m_petcorestones[0].PopulateCorestone(GetCorestoneItem(petProfile, CorestoneItem.CorestoneType.BattleStone));
            m_petcorestones[1].PopulateCorestone(GetCorestoneItem(petProfile, CorestoneItem.CorestoneType.SpiritStone));

            ShowAddLightstoneButton(CorestoneItem.CorestoneType.WarStone, false);
            ShowAddLightstoneButton(CorestoneItem.CorestoneType.BattleStone, true);
            ShowAddLightstoneButton(CorestoneItem.CorestoneType.SpiritStone, true);
        }

        // Run after the panel is filled so summon and dismiss follow the newly selected pet.
        RefreshButtons();
        UIHelpers.ShowGameObject(m_overlaycanvas, true);
    }
    
    /// <summary>
    /// For one corestone type it shows at most one of remove, swap or add: remove when a stone is
    /// equipped and that type's corestone toggle is on, swap when equipped but not toggled, add
    /// when the slot is empty; all three are hidden when bShow is false.
    /// </summary>
    private void ShowAddLightstoneButton(CorestoneItem.CorestoneType corestonetype, bool bShow)
    {
        int index = (int)corestonetype;
        if (index < m_corestonebuttons.Length)
        {
            // Show remove if Item
            bool bShowRemoveButton = false;
            bool bShowSwapButton  = false;
            bool bShowAddButton = false;

            if (bShow)
            {
                bShowRemoveButton = ShouldShowRemoveButton(corestonetype);
                if( !bShowRemoveButton )
                {
                    bShowSwapButton = ShouldShowSwapButton(corestonetype);
                    bShowAddButton = !bShowSwapButton;
                }
            }

            UIHelpers.ShowGameObject(m_corestonebuttons[index].m_RemoveCorestoneButton.gameObject, bShowRemoveButton);
            UIHelpers.ShowGameObject(m_corestonebuttons[index].m_SwapCorestoneButton.gameObject, bShowSwapButton);
            UIHelpers.ShowGameObject(m_corestonebuttons[index].m_AddCorestoneButton.gameObject, bShowAddButton);

            // Swap and add are enabled only if the player owns at least one stone of this type;
            // the remove button is never disabled here.
            if (bShow && !bShowRemoveButton)
            {
                int count = UIAddCorestone.CountCorestones(corestonetype);
                bool enableadd = (count != 0);

                if (bShowSwapButton)
                {
                    UIHelpers.EnableButton(m_corestonebuttons[index].m_SwapCorestoneButton, enableadd);
                }
                if (bShowAddButton)
                {
                    UIHelpers.EnableButton(m_corestonebuttons[index].m_AddCorestoneButton, enableadd);
                }
            }
        }
    }

    /// <summary>
    /// True whenever a stone of the type is equipped; ShowAddLightstoneButton asks only after
    /// ShouldShowRemoveButton returned false.
    /// </summary>
    public bool ShouldShowSwapButton( CorestoneItem.CorestoneType corestonetype )
    {
        SyncablePetProfile petProfile = m_petobjects[m_selectedpet].GetPetProfile();
        CorestoneItem stone = GetCorestoneItem(petProfile, corestonetype);
        if (stone != null)
        {
            return true;
        }
        return false;
    }

    public bool ShouldShowRemoveButton(CorestoneItem.CorestoneType corestonetype)
    {
        SyncablePetProfile petProfile = m_petobjects[m_selectedpet].GetPetProfile();
        CorestoneItem stone = GetCorestoneItem(petProfile, corestonetype);
        if (stone != null)
        {
            // Each type must match its toggle position: battle 0, spirit 1, war 2.
            if( corestonetype == CorestoneItem.CorestoneType.BattleStone && m_selectedcorestoneindex == 0)
            {
                return true;
            }else if( corestonetype == CorestoneItem.CorestoneType.SpiritStone && m_selectedcorestoneindex == 1)
            {
                return true;
            }
            else if (corestonetype == CorestoneItem.CorestoneType.WarStone && m_selectedcorestoneindex == 2)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Battle and war stones both read entry 0 of m_Corestones and spirit stones entry 1; a stored
    /// 0 means empty and gives null, and the "as" cast also gives null for an item that is not a
    /// CorestoneItem.
    /// </summary>
    public CorestoneItem GetCorestoneItem(SyncablePetProfile petprofile, CorestoneItem.CorestoneType type )
    {
        int index = 0;
        CorestoneItem corestone = null;
        if( type == CorestoneItem.CorestoneType.SpiritStone)
        {
            index = 1;
        }
        if (petprofile.m_Corestones[index] != 0)
        {
            corestone = GameCoreClient.UserInventoryClient.GetItem(petprofile.m_Corestones[index]) as CorestoneItem;
        }
        return corestone;
    }

    /// <summary>
    /// Linear search of the parallel toggle array; null when entries are not built, tog is null or
    /// tog belongs to no entry.
    /// </summary>
    public UIPetEntry GetPet(Toggle tog)
    {
        if (m_pettoggles != null && tog != null)
        {
            for (int i = 0; i < m_pettoggles.Length; ++i)
            {
                if (m_pettoggles[i] == tog)
                {
                    return m_petobjects[i];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returns -1 for null or for an entry not in the current array.
    /// </summary>
    public int GetPetIndex(UIPetEntry petentry)
    {
        int index = -1;
        if (petentry != null)
        {
            for (int i = 0; i < m_petobjects.Length; ++i)
            {
                if (m_petobjects[i] == petentry)
                {
                    index = i;
                    break;
                }
            }
        }
        return index;
    }

    public void DestroyPetPrefabs()
    {
        if (m_petobjects != null)
        {
            for (var i = 0; i < m_petobjects.Length; ++i)
            {
                Destroy(m_petobjects[i].gameObject);
            }
            // Nulling both arrays makes the count check in CreatePetPrefabs rebuild next time.
            m_petobjects = null;
            m_pettoggles = null;
        }
    }

    public void CreatePetPrefabs() 
    {
        PlayerBase localplayer = PlayerBase.Player;
        UserProfileClient userprofile = localplayer.GetUserProfile();
        SyncPetProfileArray petprofiles = userprofile.PetProfiles();

        // Entries are kept when the count matches, so a profile change that keeps the count
        // updates the panel through ShowPetInfo but not the entry widgets.
        if (m_petobjects != null && m_petobjects.Length == petprofiles.Count)
        {
            return;
        }

        DestroyPetPrefabs();
        // Old indices no longer refer to the new entries, so the selection and panel are cleared.
        m_selectedpet = -1;
        UIHelpers.ShowGameObject(m_overlaycanvas, false);
        UIHelpers.ShowGameObject(m_petcharacter.gameObject, false);

        if (localplayer != null)
        {
            int numpets = petprofiles.Count;
            m_petobjects = new UIPetEntry[numpets];
            m_pettoggles = new Toggle[numpets];
            for( int i = 0; i < numpets; ++i )
            {
                GameObject go = Instantiate(m_petentryprefab);
                go.SetActive(true);

                UIPetEntry petentry = go.GetComponent<UIPetEntry>();
                petentry.SetPetInfo(petprofiles[i]);
                petentry.SetToggleGroup(m_togglegroup);

                m_pettoggles[i] = petentry.GetToggle();
                // Set off before the listener is attached, so this assignment cannot reach
                // onToggle.
                m_pettoggles[i].isOn = false;                
                m_pettoggles[i].onValueChanged.AddListener(onToggle);

                // Local transform is reset after reparenting so the instance sits at unit scale
                // and zero offset under the content root.
                go.transform.SetParent(m_contentroot1.transform);
                go.transform.localScale = Vector3.one;
                go.transform.localPosition = Vector3.zero;
                go.transform.localRotation = Quaternion.identity;

                m_petobjects[i] = petentry;
            }

            // Switching a toggle on here fires onToggle, which sets m_selectedpet and fills the
            // detail panel.
            AutoSelectActivePet();

            if (numpets == 0)
            {
                m_numpetstext.text = "None";
            }
            else
            {
                m_numpetstext.text = numpets.ToString();
            }
        }
    }

    /// <summary>
    /// Selects the entry holding the active pet's profile; if the player has no profile for that
    /// ID, the first entry is selected instead.
    /// </summary>
    void AutoSelectActivePet()
    {
        if (m_petobjects != null && m_petobjects.Length > 0)
        {
            // Select Current Active Pet
            int currentselectedpetid = (int)PlayerBase.Player.GetPlayerState().m_CurrentActivePetID;
            SyncablePetProfile currentpetprofile = PlayerBase.Player.GetUserProfile().GetPetProfile(currentselectedpetid);
            if (currentpetprofile != null)
            {
                // Loop through to find associated pet Index
                for (int i = 0; i < m_petobjects.Length; ++i)
                {
                    // Compared by reference against the profile object returned by the user
                    // profile.
                    if (m_petobjects[i].GetPetProfile() == currentpetprofile)
                    {
                        m_pettoggles[i].isOn = true;
                    }
                }
            }
            else
            {
                m_pettoggles[0].isOn = true;
            }
        }

    }

    //  CoreStones
    public void AddBattleStone()
    {
        // _petid is static, so the pet targeted by the open dialog is shared by every UIPets
        // instance and overwritten by each Add call.
        SyncablePetProfile petProfile = m_petobjects[m_selectedpet].GetPetProfile();
        _petid = petProfile.m_CharacterID;

        int count = UIAddCorestone.CountCorestones(CorestoneItem.CorestoneType.BattleStone);
        // With no stone of this type owned, no dialog opens.
        if (count > 0)
        {
            UIAddCorestone.ShowCorestoneDialog(CorestoneItem.CorestoneType.BattleStone, EquipBattleStoneCallback);
        }
    }

    public void AddSpiritStone()
    {
        SyncablePetProfile petProfile = m_petobjects[m_selectedpet].GetPetProfile();
        _petid = petProfile.m_CharacterID;

        int count = UIAddCorestone.CountCorestones(CorestoneItem.CorestoneType.SpiritStone);
        if (count > 0)
        {
            // All three Add methods hand the chosen bag index to EquipBattleStoneCallback, which
            // equips it on _petid.
            UIAddCorestone.ShowCorestoneDialog(CorestoneItem.CorestoneType.SpiritStone, EquipBattleStoneCallback);
        }
    }

    public void AddWarStone()
    {
        SyncablePetProfile petProfile = m_petobjects[m_selectedpet].GetPetProfile();
        _petid = petProfile.m_CharacterID;

        int count = UIAddCorestone.CountCorestones(CorestoneItem.CorestoneType.WarStone);
        if (count > 0)
        {
            UIAddCorestone.ShowCorestoneDialog(CorestoneItem.CorestoneType.WarStone, EquipBattleStoneCallback);
        }
    }

    public void RemoveBattleStone()
    {
        RemoveCoreStone(CorestoneItem.CorestoneType.BattleStone);
    }

    public void RemoveSpiritStone()
    {
        RemoveCoreStone(CorestoneItem.CorestoneType.SpiritStone);
    }
    public void RemoveWarStone()
    {
        RemoveCoreStone(CorestoneItem.CorestoneType.WarStone);
    }

    private void RemoveCoreStone(CorestoneItem.CorestoneType corestonetype)
    {
        SyncablePetProfile petProfile = m_petobjects[m_selectedpet].GetPetProfile();
        CorestoneItem stone = GetCorestoneItem(petProfile, corestonetype);
        if (stone != null)
        {
            PlayerBase.Player.RemovePetCorestone(stone.id, petProfile.m_CharacterID);
            // If a corestone toggle was on, clearing it redraws the panel through
            // onTogglecorestone.
            ClearCoreStoneToggles();
        }
    }

    static int _petid;
    public void EquipBattleStoneCallback(int bagindex)
    {
        // -1 from the dialog means no stone was chosen.
        if (bagindex != -1)
        {
            PlayerBase.Player.EquipPetCorestone(bagindex, _petid);
            ClearCoreStoneToggles();
        }
    }

    public void SummonPet()
    {
        if (CanSummonCurrentlySelectedPet() && m_selectedpet != -1)
        {
            SyncablePetProfile petProfile = m_petobjects[m_selectedpet].GetPetProfile();
            GameCoreClient.PlayerStateClient.ActivatePet(petProfile.m_CharacterID);
            // A successful summon closes the main menu.
            UIProxy._ShowMainMenu(false);
        }
    }

    public void DismissPet()
    {
        // Needs no selection; it acts on whatever pet is out.
        GameCoreClient.PlayerStateClient.DismissPet();
    }

    private void ShowPetStats(float maxhealth, StatsArray statArray)
    {
        // The cast truncates: a max health of 99.9 shows as 99.
        m_healthtext.text = ( (int)maxhealth).ToString();
        m_statview.PopulateStats(statArray);
    }

    /// <summary>
    /// Add, swap and remove buttons for one corestone type, serialized so they can be assigned in
    /// the inspector.
    /// </summary>
    [Serializable]
    public class CorestoneButton
    {
        public Button m_AddCorestoneButton;
        public Button m_SwapCorestoneButton;
        public Button m_RemoveCorestoneButton;
    }
}
