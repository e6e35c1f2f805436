/*
 * Drives the talent screen. Three element toggles pick one of three talent trees, a grid of six
 * rows by two columns of UITalentItem slots shows that tree's entries from the player's talent
 * array, and a row of UITalentAbility slots shows the abilities the tree unlocks. Selecting a
 * talent or an ability fills the matching description panel, and the plus button is enabled when a
 * point can be spent. Enabling the screen resets the element toggles, which selects the primary
 * tree through onToggleElement, and subscribes to talent changes. Each change checks for newly
 * reached unlock totals, plays the unlock effects and refreshes the grid, description and unspent
 * points.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class UITalents : MonoBehaviour
{
    public ToggleGroup m_ElementToggleGroup;
    public Toggle[] m_ElementToggles;
    public Image[] m_ElementImages;
    public ToggleGroup m_TalentToggleGroup;
    public UITalentItem[] m_Talents;
    public GameObject m_HelpPanel;
    public GameObject m_DescriptionPanel;
    public GameObject m_DescriptionAbilityPanel;
    public GameObject m_AssignPointsPanel;
    public GameObject m_LockedHelpPanel;
    public Text m_LockedText;
    public UITalentAbility[] m_Abilities;
    public Text m_TalentNameText;
    public Text m_TalentDescriptionText;
    public UISplineSprite m_TalentDescriptionIcon;
    public Text m_TalentPointsText;
    public Text m_UnspentPointsText;
    public Button m_PlusButton;
    public UISplineSprite m_AbiltyDescriptionIcon;
    public Text m_AbilityNameText;
    public Text m_AbilityCooldownText;
    public Text m_AbilityDescriptionText;
    public Text m_AbilityLockedText;
    public UIFXSprite   m_AbilityUnlockVFX;
    public UIFXSprite   m_TalentUnlockVFX1;
    public UIFXSprite   m_TalentUnlockVFX2;
    public GameObject[] m_TalentAbilityJoinVFX;

    /// <summary>
    /// The tree shown now; it is None until an element toggle selects one, and the grid and ability
    /// lookups need it set to a real tree.
    /// </summary>
    TreeIndex m_TreeIndex = TreeIndex.None;
    /// <summary>
    /// At most one of these two is not -1: the talent index is an entry in the player's talent
    /// array, and the ability index is a slot position in m_Abilities.
    /// </summary>
    int m_SelectedTalentIndex = -1;
    int m_SelectedAbilityIndex = -1;

    /// <summary>
    /// Ability IDs for each tree, built once by InitAbilities and padded with zeros to at least
    /// five entries.
    /// </summary>
    int[] m_PrimaryAbilties;
    int[] m_SecondaryAbilties1;
    int[] m_SecondaryAbilties2;
    /// <summary>
    /// The values are positions. They index the pairs in treeindexes, match the order of
    /// m_ElementToggles and m_ElementImages, and are passed to the player state as the tree number.
    /// </summary>
    public enum TreeIndex
    {
        SecondaryTalents1,
        PrimaryTalents,
        SecondaryTalents2,

        None,
    }

    /// <summary>
    /// Pairs of (first talent array entry, entry count) for each TreeIndex: SecondaryTalents1 uses
    /// entries 0-7, PrimaryTalents uses 8-19 and SecondaryTalents2 uses 20-27. None has no pair.
    /// </summary>
    static int[] treeindexes = {0,8,8,12,20,8};
    /// <summary>
    /// The tree point totals at which CheckUnlocks plays the row unlock effect, one total for each
    /// row after the tree's first filled row.
    /// </summary>
    static int[] tierunlockvalues = {5,10,15,20,25}; //! this should match the schema in the comment section of the server side talent schema
	
    /// <summary>
    /// The points spent in the current tree when last cached; CheckUnlocks plays effects only when
    /// the live total rises above this value.
    /// </summary>
    int m_cachedtiertotal = 0;

    public void OnEnable()
    {
        // The effects are hidden on enable so none are left showing from an earlier visit.
        UIHelpers.ShowGameObject(m_AbilityUnlockVFX.gameObject, false);
        UIHelpers.ShowGameObject(m_TalentUnlockVFX1.gameObject, false);
        UIHelpers.ShowGameObject(m_TalentUnlockVFX2.gameObject, false);

        // This must run before the subscription, because it selects the primary tree, which also
        // builds the grid.
        SetupElements();
        PopulateUnspentPoints();

        GameCoreClient.PlayerStateClient.AddTalentsModifiedCallback(OnTalentsModifiedCallback);
    }

    public void OnDisable()
    {
        if (GameCoreClient.PlayerStateClient != null)
        {
            GameCoreClient.PlayerStateClient.RemoveTalentsModifiedCallback(OnTalentsModifiedCallback);
        }
    }

	public void OnTalentsModifiedCallback()
	{
		/*! required here to magically fix a bug that looks like a constraint issue. Player sends talent box and this creates another talent box for them when its happening magically in the background.
		 */
		if( PlayerBase.Player.GetPlayerState().GetTotalTalentPointsSpent() == 0 )
		{
			Debug.Log("ResetTalentTrees has been called... Robin, Fire your ValidateAbilities() here!");
			CacheTreePoints();
		}
		
		// This runs before the grid refresh, and it updates the cache itself once it has fired any
		// effects.
		CheckUnlocks();
		PopulateTalents();
		PopulateDescriptionPanel();
		PopulateUnspentPoints();
	}

    private void PopulateTalents()
    {
        PopulateAbilities();

        // Example: PrimaryTalents (1) reads treeindexes[2] and [3], so it starts at entry 8 with
        // 12 entries; SecondaryTalents1 (0) starts at entry 0 with 8 entries.
        int index = treeindexes[((int)m_TreeIndex * 2)];
        int totalentries = treeindexes[((int)m_TreeIndex * 2)+1];

        int maxtier = 6;

        // Trees fill the rows from the bottom: a 12-entry tree leaves 0 empty rows and an 8-entry
        // tree leaves 2. The slots in those empty rows get ID -1 and are hidden.
        int emptyrows = maxtier - (totalentries/2);

        SyncTalentArray talentarray = PlayerBase.Player.GetPlayerState().Talents();

        for(int j=0; j<emptyrows; ++j)
        {
            for (int i = 0; i < 2; i++)
            {
                // m_Talents is laid out row by row with two slots per row, so it needs at least 12
                // slots.
                m_Talents[(j*2) + i].PopulateTalent(-1, j, 0, -1, true); 
            }
        }

        for(int j=emptyrows; j<maxtier; ++j)
        {            
            for (int i = 0; i < 2; i++)
            {
                int talentID = talentarray[index].m_TalentID;
                int tier = talentarray[index].m_Tier;
                int pointsspent = talentarray[index].m_PointsSpent;
                bool isLocked = talentarray[index].m_Locked;

                // index advances through the tree's entries in order, so row 2 of a secondary tree
                // starts with that tree's first entry.
                m_Talents[(j * 2) + i].PopulateTalent(talentID, tier, pointsspent, index, isLocked);

                index++; //no check here as assertions for availability if defects!
            }
        }
    }

    public void InitTalentToggles()
    {
        for (int i = 0; i < m_Talents.Length; i++)
        {
            // Listeners are removed first so that resetting the toggles below does not fire
            // onToggleTalent.
            m_Talents[i].GetToggle().onValueChanged.RemoveAllListeners();
        }

        m_TalentToggleGroup.SetAllTogglesOff();

        for (int i = 0; i < m_Talents.Length; i++)
        {
            // isOn is cleared before the listener is added, so no selection callback fires here.
            m_Talents[i].GetToggle().isOn = false;
            m_Talents[i].GetToggle().onValueChanged.AddListener(onToggleTalent);            
        }

        // This clears any shown description, and the indexes are reset afterwards, so nothing
        // stays selected when the tree changes.
        ShowHelpPanel(true);
        m_SelectedTalentIndex = -1;     
        m_SelectedAbilityIndex = -1;
    }

    public void onToggleTalent(bool bToggle)
    {
        if (bToggle)
        {
            // Only the switch to on is handled. The group reports the newly active toggle, which
            // is matched by GameObject to a talent slot.
            Toggle toggle = m_TalentToggleGroup.ActiveToggles().FirstOrDefault();

            if (toggle != null)
            {
                for (int i = 0; i < m_Talents.Length; i++)
                {
                    if (toggle.gameObject == m_Talents[i].gameObject)
                    {
                        // Stores the talent array entry that the slot holds, not the slot number.
                        m_SelectedTalentIndex = m_Talents[i].GetTalentIndex();
                        m_SelectedAbilityIndex = -1;
                        ShowHelpPanel(false);
                    }
                }               
            }
        }
    }

    public void InitAbilities()
    {
        // Each list is built on first use and kept; nothing in this class clears them afterwards.
        if (m_SecondaryAbilties1 == null)
        {
            m_SecondaryAbilties1 = GetAbilities(AbilityListEntry.LockType.SecondaryTalent1);
        }

        if (m_PrimaryAbilties == null)
        {
            m_PrimaryAbilties = GetAbilities(AbilityListEntry.LockType.PrimaryTalent);
        }

        if (m_SecondaryAbilties2 == null)
        {
            m_SecondaryAbilties2 = GetAbilities(AbilityListEntry.LockType.SecondaryTalent2);
        }
    }

    public int[] GetAbilities(AbilityListEntry.LockType locktype)
    {
        System.Collections.Generic.List<int> abilitieslist = new System.Collections.Generic.List<int>();

        PlayerBase player = PlayerBase.Player;
                
        int abilitycount = player.m_CharacterConfig.abilities.Length;
        int count = 0;
                
        for (int i = 0; i < abilitycount; i++)
        {            
            // The config's order is kept, so ability slot i gets the i-th ability of that lock
            // type.
            if (player.m_CharacterConfig.abilities[i].m_LockType == locktype)
            {
                int abilityID = player.m_CharacterConfig.abilities[i].m_AbilityID;
                abilitieslist.Add(abilityID);

                count++;
            }
        }

        // Pads the list to five entries with ID 0; a lock type with more than five abilities
        // returns all of them without padding.
        for (int i = count; i < 5; i++)
        {
            abilitieslist.Add(0);
        }        

        return abilitieslist.ToArray();
    }

    public int[] GetTreeAbilities()
    {
        if(m_TreeIndex == TreeIndex.PrimaryTalents)//it cant get here initially!
        {
            return m_PrimaryAbilties;
        }
        else if (m_TreeIndex == TreeIndex.SecondaryTalents1)
        {          
            return m_SecondaryAbilties1;
        }
        else if (m_TreeIndex == TreeIndex.SecondaryTalents2)
        {
            return m_SecondaryAbilties2;
        }
        return null;
    }

    public void PopulateAbilities()
    {
        InitAbilities();

        int[] abilitiesList = GetTreeAbilities();

        // Bit i is set when ability slot i is unlocked. Example: slots 0 and 2 unlocked give 0b101
        // = 5, and shifting right drops slot 0's bit, so 2 is passed to the join effects.
        int mask = 0;
        for (int i = 0; i < m_Abilities.Length; i++ )
        {
            // abilitiesList needs at least as many entries as m_Abilities; the zero padding covers
            // up to five slots.
            m_Abilities[i].PopulateAbility(abilitiesList[i]);
            if (PlayerBase.Player.GetPlayerState().IsAbilityUnLocked(abilitiesList[i]))
            {
                mask |= 1 << i;
            }
        }

        UIHelpers.ShowObjects(m_TalentAbilityJoinVFX, mask >> 1);

        for(int i=0; i<m_Abilities.Length; ++i)
        {
            // This uses the same remove, reset and re-add order as InitTalentToggles, so clearing
            // isOn does not select an ability.
            m_Abilities[i].GetToggle().onValueChanged.RemoveAllListeners();
        }

        for( int i=0; i<m_Abilities.Length; i++ )
        {
            m_Abilities[i].GetToggle().isOn = false;
            m_Abilities[i].GetToggle().onValueChanged.AddListener(onToggleAbility);
        }
    }

    public void onToggleAbility(bool bToggle)
    {
        if (bToggle)
        {
            // The lookup uses the talent toggle group, so an ability is recognised only when its
            // toggle belongs to that group. In that case, selecting one kind of item deselects the
            // other.
            Toggle toggle = m_TalentToggleGroup.ActiveToggles().FirstOrDefault();

            if (toggle != null)
            {
                for (int i = 0; i < m_Abilities.Length; i++)
                {
                    if (toggle.gameObject == m_Abilities[i].gameObject)
                    {
                        Debug.Log("Clicked Abilty: " + i);

                        m_SelectedTalentIndex = -1;
                        // This slot position is mapped to an ability ID through GetTreeAbilities
                        // when the panel is filled.
                        m_SelectedAbilityIndex = i;
                        ShowHelpPanel(false);
                    }
                }
            }
        }
    }

    public void PopulateDescriptionPanel()
    {
        PlayerBase player = PlayerBase.Player;
        PlayerConfig config = player.PlayerConfig();
        PlayerStateClient playerState = player.GetPlayerState();

        // NOTE: Abilities are mutually exclusive to talents!
        if (m_SelectedAbilityIndex != -1)
        {
            UIHelpers.ShowGameObject(m_DescriptionPanel, false);
            UIHelpers.ShowGameObject(m_DescriptionAbilityPanel, true);

            int[] abilitiesList = GetTreeAbilities();

            int abilityID = abilitiesList[m_SelectedAbilityIndex];

            Ability ability = GameCoreClient.AbilityManager.GetAbility(abilityID);

            if (ability != null)
            {
                m_AbiltyDescriptionIcon.sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(ability.m_HudIcon);
                // A zero text ID falls back to the ability's internal name.
                if (ability.m_PlayerFacingName != 0)
                {
                    m_AbilityNameText.text = GameCoreClient.TextDatabase.Text(ability.m_PlayerFacingName);
                }
                else
                {
                    m_AbilityNameText.text = ability.m_Name;
                }
                m_AbilityCooldownText.text = ability.m_CoolDown.ToString();
                m_AbilityDescriptionText.text = ability.m_Description;

                UIHelpers.ShowGameObject(m_AbilityLockedText.gameObject, !playerState.IsAbilityUnLocked(abilityID));
            }
        }

        // The button is off by default and only the talent branch below can enable it, so an
        // ability selection, or no selection, leaves it off.
        m_PlusButton.interactable = false;

        if (m_SelectedTalentIndex != -1)
        {
            UIHelpers.ShowGameObject(m_DescriptionPanel, true);
            UIHelpers.ShowGameObject(m_DescriptionAbilityPanel, false);

            int pointsleft = playerState.GetUnspentTalentPoints();            
            int totalPointsAvailable = 0;
            int tierpointsrequired = 5;

            // A tier 5 talent takes a single point; every other tier takes five.
            if(playerState.Talents()[m_SelectedTalentIndex].m_Tier == 5)
            {
                tierpointsrequired = 1;
            }

            bool isLocked = playerState.Talents()[m_SelectedTalentIndex].m_Locked;
            int talentID = playerState.Talents()[m_SelectedTalentIndex].m_TalentID;
            int pointsspent = playerState.Talents()[m_SelectedTalentIndex].m_PointsSpent;

            totalPointsAvailable = pointsspent; 

            // Talents come in pairs that share a row: an even entry's partner is the next entry,
            // and an odd entry's partner is the previous one. Example: entry 9 is paired with
            // entry 8.
            if((m_SelectedTalentIndex & 1)==0) //even
            {
                totalPointsAvailable += playerState.Talents()[m_SelectedTalentIndex+1].m_PointsSpent;
            }
            else // odd
            {
                totalPointsAvailable += playerState.Talents()[m_SelectedTalentIndex-1].m_PointsSpent;
            }

            var talent = GameCoreClient.TalentDatabase.GetTalent(talentID);
			
			m_TalentNameText.text = GameCoreClient.TextDatabase.Text(talent.m_PlayerFacingName);
            m_TalentDescriptionText.text = GameCoreClient.TextDatabase.Text(talent.m_Description);
            m_TalentDescriptionIcon.sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(talent.m_HudIcon);
            
            m_TalentPointsText.text = string.Format("{0}/{1}", pointsspent, tierpointsrequired);

            // The button is enabled when this talent still has room and points are unspent. It is
            // also enabled when the pair together holds exactly the tier requirement and this
            // talent is below it. Example: requirement 5, this talent 2, partner 3 and no unspent
            // points give a pair total of 5, so the button is enabled.
            bool b = false;
			
            if (pointsspent < tierpointsrequired && pointsleft > 0)
            {
                b = true;
            }

            if (totalPointsAvailable == tierpointsrequired && pointsspent < tierpointsrequired)
            {
                b = true;
            }

            m_PlusButton.interactable = b;

            if (!isLocked)
            {
                UIHelpers.ShowGameObject(m_AssignPointsPanel, true);
                UIHelpers.ShowGameObject(m_LockedHelpPanel, false);
            }
            else
            {
                UIHelpers.ShowGameObject(m_AssignPointsPanel, false);
                UIHelpers.ShowGameObject(m_LockedHelpPanel, true);

                int tier = playerState.Talents()[m_SelectedTalentIndex].m_Tier;
                int treeIndex = playerState.Talents()[m_SelectedTalentIndex].m_TalentTreeIndex;

                //! Determine if primary or secondary branch is trying to be unlocked.
                if (treeIndex != (int)UITalents.TreeIndex.PrimaryTalents && tier == (int)TalentDatabase.BranchTiers.BranchTier3)
                {
                    Element element = config.m_PrimaryTalents.m_Element;

                    m_LockedText.text = string.Format("You must have spent at least 10 points in the {0} branch to unlock this talent", UITextHelpers.GetElementString(element));
                }
                else //! Primary talent tree is trying to be unlocked.
                {
                    m_LockedText.text = "This talent hasn’t been unlocked yet.";
                }
            }
            
        }
    }

    public void PopulateUnspentPoints()
    {
        int n = PlayerBase.Player.GetPlayerState().GetUnspentTalentPoints();
        m_UnspentPointsText.text = n.ToString();
    }

    public void ShowHelpPanel(bool bShow)
    {
        UIHelpers.ShowGameObject(m_HelpPanel, bShow);

        if (!bShow)
        {
            // Hiding the help panel shows the description for the current selection.
            PopulateDescriptionPanel();
        }
        else
        {
            UIHelpers.ShowGameObject(m_DescriptionPanel, false);
            UIHelpers.ShowGameObject(m_DescriptionAbilityPanel, false);
        }
    }

    public void RefundTalents()
    {
        PlayerBase.Player.GetPlayerState().RefundTalents();
    }

    public void BuyTalent()
    {
        // Sends the selected talent array entry, which is -1 when nothing or an ability is
        // selected.
        PlayerBase.Player.GetPlayerState().BuyTalent(m_SelectedTalentIndex, SpendCallback);
    }

    /// <summary>
    /// Nothing is done with the result; screen refreshes come from OnTalentsModifiedCallback.
    /// </summary>
    public void SpendCallback(bool bOk)
    {

    }

    public void SetupElements()
    {
        PlayerBase player = PlayerBase.Player;
        PlayerConfig config = player.PlayerConfig();
 
        for (int i = 0; i < m_ElementToggles.Length; i++)
        {
            m_ElementToggles[i].onValueChanged.RemoveAllListeners();
        }

        // Setting None first makes the change check in onToggleElement pass, so turning on toggle
        // 1 below always rebuilds the primary tree.
        m_TreeIndex = TreeIndex.None;
        m_ElementToggleGroup.SetAllTogglesOff();

        for(int i=0; i<m_ElementToggles.Length; i++)
        {
            // Without a linked figure only the two secondary toggles are disabled; toggle 1 keeps
            // its current interactable state.
            if (!PlayerBase.Player.GetCharacterClient().IsFigureLinked)
            {
                if (i == 0 || i == 2)
                {
                    // Player has no figure, so make all secondary talent trees inactivate.
                    m_ElementToggles[i].interactable = false;
                } 
            }
            else
            {
                m_ElementToggles[i].interactable = true;
            }

            m_ElementToggles[i].isOn = false;
            m_ElementToggles[i].onValueChanged.AddListener(onToggleElement);
        }

        // This fires onToggleElement, which sets the tree to PrimaryTalents and fills the grid.
        m_ElementToggles[1].isOn = true;

        // The image order matches TreeIndex: secondary 1, primary, secondary 2.
        m_ElementImages[0].sprite = UIHelpers.GetElementIcon(config.m_SecondaryTalents1.m_Element);
        m_ElementImages[1].sprite = UIHelpers.GetElementIcon(config.m_PrimaryTalents.m_Element);
        m_ElementImages[2].sprite = UIHelpers.GetElementIcon(config.m_SecondaryTalents2.m_Element);
       
        InitTalentToggles();
    }

    public void onToggleElement(bool bToggle)
    {
        if (bToggle)
        {
            Toggle toggle = m_ElementToggleGroup.ActiveToggles().FirstOrDefault();

            if (toggle != null)
            {
                for (int i = 0; i < m_ElementToggles.Length; i++)
                {
                    if (toggle == m_ElementToggles[i])
                    {
                        // Selecting the current tree again does nothing, so the current selection
                        // is kept.
                        if( (int)m_TreeIndex != i )
                        {
                            SetTreeIndex(i);
                            InitTalentToggles();
                            PopulateTalents();
                        }
                    }
                }
            }
        }
    }

    public void SetTreeIndex(int index)
    {
        m_TreeIndex = (TreeIndex)index;
        // Caching here means switching trees never plays unlock effects for points spent earlier.
        CacheTreePoints();
    }
	
	public void CacheTreePoints()
	{
		m_cachedtiertotal = PlayerBase.Player.GetPlayerState().GetTalentTreePointsSpent((int)m_TreeIndex);
	}

    public void CheckUnlocks()
    {
        int newPoints = PlayerBase.Player.GetPlayerState().GetTalentTreePointsSpent((int)m_TreeIndex);
        
        // Effects can fire only when the total has risen since the cache, so a refund or an
        // unchanged total plays nothing.
        if( newPoints > m_cachedtiertotal )
        {
            int[] abilitiesList = GetTreeAbilities();

            for(int i=0; i < abilitiesList.Length; ++i)
            {
                AbilityListEntry abilityentry = PlayerBase.Player.PlayerConfig().GetAbilityListEntry(abilitiesList[i]);

                if(abilityentry != null)
                {
                    // An exact match means this purchase reached the ability's lock value. The
                    // single shared effect moves to that slot, so if several abilities match, only
                    // the last one shows it.
                    if (newPoints == abilityentry.m_LockValue)
                    {
                        m_AbilityUnlockVFX.AttachPos = m_Abilities[i].m_UnlockVFXPosition;
                        UIHelpers.ShowGameObject(m_AbilityUnlockVFX.gameObject, true);
                    }
                }
            }

            int totalentries = treeindexes[((int)m_TreeIndex * 2) + 1];

            int maxtier = 6;
            // Example: the primary tree has no empty rows, so 5 points unlock row 1 and 25 points
            // unlock row 5. A secondary tree has two empty rows, so 5, 10 and 15 unlock rows 3 to
            // 5; 20 would be row 6 and fails the bound.
            int emptyrows = maxtier - (totalentries / 2);
            for(int i=0; i< tierunlockvalues.Length; ++i)
            {
                if(newPoints == tierunlockvalues[i] && emptyrows + 1 + i < maxtier)
                {
                    TriggerTierUnlockVFX(emptyrows+1+i);//+1 so we skip the primary talent unlock which we handle elsewhere.
                }
            }

            // The cache is refreshed only after a rise, so the next purchase is compared with this
            // total.
            CacheTreePoints();
        }
    }

    public void TriggerTierUnlockVFX(int tier)
    {
        // Each row holds two slots, so row r starts at slot r * 2; row 3 uses slots 6 and 7.
        int index = tier << 1;
        m_TalentUnlockVFX1.AttachPos = m_Talents[index].m_UnlockVFXPosition;
        m_TalentUnlockVFX2.AttachPos = m_Talents[index + 1].m_UnlockVFXPosition;
        UIHelpers.ShowGameObject(m_TalentUnlockVFX1.gameObject, true);
        UIHelpers.ShowGameObject(m_TalentUnlockVFX2.gameObject, true);
    }
}
