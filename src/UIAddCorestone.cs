/*
 * Runs a dialog for picking a corestone from the player's bag and passes the chosen bag index to a
 * callback the caller supplies. ShowCorestoneDialog works through the single instance stored in
 * Start. It shows one toggle entry for each bag slot that holds a stone of the requested type,
 * then selects the first visible entry. Each toggle change maps the active toggle back to its bag
 * index and refreshes the stat view. The add button or a double-click passes that index on and
 * hides the dialog, and any inventory change for the player closes it. The static counters add up
 * corestones in the bag, in armour slots and on pets.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

public class UIAddCorestone : MonoBehaviour
{
    public GameObject m_AddCorestoneDialog;

    public Button m_AddCorestonebutton;

    public ToggleGroup m_togglegroup;
    public GameObject m_corestoneContentRoot;
    public GameObject m_corestoneItemPrefab;
    /// <summary>
    /// ShowCorestoneDialog sets this on every show, replacing any earlier callback; it receives the
    /// selected bag index.
    /// </summary>
    public event Action<int> m_EquipCoreStoneCallback;
    /// <summary>
    /// Entry i is created for bag slot i, so an entry's array index is also its bag index.
    /// </summary>
    GameObject[] m_corestoneItems;

    public UIStatView m_statview;

    /// <summary>
    /// Bag index of the selected entry; -1 while nothing is selected.
    /// </summary>
    private int m_selectedcorestoneindex = -1;

    void Start()
    {
        // The static instance is set only here, so ShowCorestoneDialog logs an error until this
        // component has started.
        m_Dialog = this;
        CreateCorestoneObjects();
    }

    public void OnEnable()
    {
        GameEventManager.OnInventoryChanged.AddListener( OnInventoryChanged);
    }

    public void OnDisable()
    {
        GameEventManager.OnInventoryChanged.RemoveListener( OnInventoryChanged);
    }

    public void OnInventoryChanged( CharacterBase _CharacterBase)
    {
        // Only the local player's changes count; closing the dialog keeps it from showing entries
        // or a selection from before the bag changed.
        if( PlayerBase.Player == _CharacterBase)
        {
            _Show(false);
        }
    }

    public void _Show(bool bShow)
    {
        UIHelpers.ShowGameObject(m_AddCorestoneDialog, bShow);
    }

    public void OnClickAddCoreStone()
    {
        m_EquipCoreStoneCallback(m_selectedcorestoneindex);
        _Show(false);
    }
    
    private void EnableCorestones(CorestoneItem.CorestoneType stonetype)
    {
        // Visibility is recomputed for every entry: an entry shows only if its bag slot holds a
        // corestone of the requested type, so other stone types and non-corestone items stay
        // hidden.
        for (int i = 0; i < m_corestoneItems.Length; ++i)
        {
            bool bActive = false;
            InventoryItem item = PlayerBase.Player.GetInventoryItem(InventorySlot.Bag, i);
            if (item.IsEmpty == false && item.Item(GameCoreClient.UserInventoryClient).IsCorestone () )
            {
                CorestoneItem corestone = item.Item(GameCoreClient.UserInventoryClient) as CorestoneItem;
                if (corestone != null && corestone.m_CorestoneType == stonetype)
                {
					bActive = true;
                }
            }

            UIHelpers.ShowGameObject(m_corestoneItems[i], bActive);


        }
    }

    private void SelectFirstCorestone()
    {

        // The index is cleared before a toggle is turned on; setting isOn below fires onToggle,
        // which writes the index again and fills the stat view.
        m_selectedcorestoneindex = -1;
        m_togglegroup.SetAllTogglesOff();
        for (int i = 0; i < m_corestoneItems.Length; ++i)
        {
            // Relies on EnableCorestones having set visibility first; the first visible entry in
            // bag order wins, and with none visible the add button is disabled and the index stays
            // -1.
            if (m_corestoneItems[i].activeSelf)
            {
                Toggle currentselection = m_corestoneItems[i].GetComponent<Toggle>();
                currentselection.isOn = true;
                m_togglegroup.NotifyToggleOn(currentselection);

                m_AddCorestonebutton.interactable = true;
                return;
            }
        }
        m_AddCorestonebutton.interactable = false;
    }

    public static int CountCorestones( CorestoneItem.CorestoneType stonetype )
    {
        int total = 0;
        // Scans bag slots 0 to 59, the same count of entries CreateCorestoneObjects builds.
        for (int i = 0; i < 60; ++i)
        { 
            InventoryItem item = PlayerBase.Player.GetInventoryItem(InventorySlot.Bag, i);
            if (item.IsEmpty == false && item.Item(GameCoreClient.UserInventoryClient).IsCorestone () )
            {
                CorestoneItem corestone = item.Item(GameCoreClient.UserInventoryClient) as CorestoneItem;
                if ( corestone != null && corestone.m_CorestoneType == stonetype )
				{
					++total;
				}
            }
        }
        return total;
    }

    public static int CountTotalCorestones()
    {
        int total = UIAddCorestone.CountCorestones(CorestoneItem.CorestoneType.BattleStone);
        total += UIAddCorestone.CountCorestones(CorestoneItem.CorestoneType.SpiritStone);
        total += UIAddCorestone.CountCorestones(CorestoneItem.CorestoneType.WarStone);

        // Bag stones are counted per type, so only the three listed types add to the bag part;
        // stones already socketed in armour and on pets are added on top.
        total += UIAddCorestone.CountCorestonesInArmourSlots();
        total += UIAddCorestone.CountPetCorestones();
        return total;
    }
    public static int CountPetCorestones()
    {
        int total = 0;
        PlayerBase player = PlayerBase.Player;
        UserProfileClient profile = player.GetUserProfile();
        SyncPetProfileArray petprofiles = profile.PetProfiles();
        for (int i = 0; i < petprofiles.Count; ++i)
        {
            // Each pet profile is read as having two corestone slots, and a nonzero id counts as
            // filled; for example, two pets holding {5,0} and {3,8} give 3.
            for (int t = 0; t < 2; ++t)
            {
                if (petprofiles[i].m_Corestones[t] != 0)
                {
                    ++total;
                }
            }
        }
        return total;
    }

    public static int CountCorestonesInArmourSlots()
    {
        int total = 0;
        // Checks index 0 of each equipment slot in _slots and counts the item when its equipped
        // corestone id is nonzero; empty slots are skipped.
        for (int i = 0; i < _slots.Length; ++i)
        {
            InventoryItem item = PlayerBase.Player.GetInventoryItem(_slots[i], 0);
            if (item.IsEmpty == false && item.m_EquippedCorestoneID != 0)
            {
                ++total;
            }
        }

        return total;
    }

    private void CreateCorestoneObjects()
    {
        int maxcorestones = 60;
        m_corestoneItems = new GameObject[maxcorestones];
        for (int i = 0; i < maxcorestones; ++i)
        {
            GameObject newslot = (GameObject)GameObject.Instantiate(m_corestoneItemPrefab);
            newslot.transform.SetParent(m_corestoneContentRoot.transform);
            newslot.transform.localScale = Vector3.one;
            newslot.name = "CorestoneItem" + i;
            UIAddCorestoneItem slotobj = newslot.GetComponent<UIAddCorestoneItem>();
            // The entry shows bag slot i; it stays inactive until EnableCorestones shows it.
            slotobj.m_SlotIndex = i;

            Toggle toggle = newslot.GetComponent<Toggle>();
            toggle.onValueChanged.AddListener(onToggle);
            // Sharing the group means that turning one entry on turns the others off.
            toggle.group = m_togglegroup;

            newslot.SetActive(false);

            // A double-click confirms the current selection in the same way as the add button.
            UIHelpers.AddDoubleClickComponent(newslot, DoubleClickCallback);

            m_corestoneItems[i] = newslot;

        }
    }

    void DoubleClickCallback(GameObject obj)
    {
        OnClickAddCoreStone();
    }

    public void onToggle(bool bToggle)
    {
        // Turn-off events are ignored; the group's first active toggle is matched against the
        // entries by GameObject to recover its bag index.
        if (bToggle)
        {
            IEnumerable<Toggle> activetoggles= m_togglegroup.ActiveToggles();

            Toggle activetoggle = activetoggles.FirstOrDefault();
            if( activetoggle != null)
            {
                for(int i=0;i<m_corestoneItems.Length; ++i)
                {
                    if( activetoggle.gameObject == m_corestoneItems[i])
                    {
                        m_selectedcorestoneindex = i;
                        PopulateCoreStoneStats();
                        break;
                    }
                }
            }
        }
	}

    public void PopulateCoreStoneStats()
    {
        // Nothing is shown when the slot at the stored index is empty or holds something other
        // than a corestone.
        InventoryItem item = PlayerBase.Player.GetInventoryItem(InventorySlot.Bag, m_selectedcorestoneindex);
        if (item.IsEmpty == false && item.Item(GameCoreClient.UserInventoryClient).IsCorestone())
        {
            CorestoneItem corestone = item.Item(GameCoreClient.UserInventoryClient) as CorestoneItem;
            if (corestone != null)
            {
                m_statview.ShowCorestoneStats(corestone.id);
            }
        }
    }
    
    static UIAddCorestone m_Dialog = null;

    public static void ShowCorestoneDialog(CorestoneItem.CorestoneType stonetype, Action<int> EquipCoreStoneCallback)
    {
        if (m_Dialog != null)
        {

            // With no matching stone this only logs a message; the dialog still opens, with every
            // entry hidden and the add button disabled.
            if (CountCorestones(stonetype) == 0)
            {
                Debug.Log("Show an info dialog instead? (no corestones available)" );
            }
            
            // Visibility has to be set before the selection pass, which reads activeSelf to find
            // the first matching entry.
            m_Dialog.m_EquipCoreStoneCallback = EquipCoreStoneCallback;
            m_Dialog.EnableCorestones(stonetype);
            m_Dialog._Show(true);
            m_Dialog.SelectFirstCorestone();
        }
        else
        {
            Debug.LogError("DialogBox not found...");
        }
    }

    /// <summary>
    /// Equipment slots scanned by CountCorestonesInArmourSlots, each at index 0.
    /// </summary>
    private static InventorySlot[] _slots = new InventorySlot[] { InventorySlot.Head, InventorySlot.Chest, InventorySlot.Legs, InventorySlot.LeftHand, InventorySlot.RightHand };

}
