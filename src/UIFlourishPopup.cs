/*
 * Shows celebration popups for level-ups and quest completions one at a time. Static helpers build
 * a _flourishinfo and pass it to the single instance recorded in Start; ShowFlourish displays it,
 * or appends it to a list while another popup is on screen. _ShowNextFlourish, reached through the
 * static ShowNextFlourish, clears the busy flag and shows the oldest queued entry, or hides the
 * root canvas when the list is empty. Each display fills the text fields, activates one canvas and
 * plays a sound.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UIFlourishPopup : MonoBehaviour
{
	public enum FlourishType
	{
		Levelup,
		QuestComplete,
		WeaponLevel,
		PetLevel,
		GatheringLevel,
	}

	[System.Serializable]
	public class _flourishinfo
	{
		public int level;
		public string questcompletetext;
        public FlourishType mode;
        /// <summary>
        /// Meaning depends on mode: an item ID for WeaponLevel, a character ID for PetLevel, and an
        /// Order value for GatheringLevel.
        /// </summary>
        public int m_ID;
	}

	public Text m_levelnum;
	public Text m_leveltxt;
	public Text m_questcompletetxt;

	public GameObject m_rootcanvas;
	public GameObject[] m_canvases;

	/// <summary>
	/// Set by Start, so it stays null until the popup's Start has run and the static helpers only
	/// log an error before then.
	/// </summary>
	static UIFlourishPopup m_Dialog = null;

	/// <summary>
	/// True from the moment a popup is shown until _ShowNextFlourish runs; while true, new requests
	/// are queued instead of shown.
	/// </summary>
	private bool m_Busy;

	/// <summary>
	/// Used first-in first-out: appended at the end, taken from index 0.
	/// </summary>
	List<_flourishinfo> m_infostack = new List<_flourishinfo> ();

	// Use this for initialization
	void Start()
	{
		m_Dialog = this;
		m_Busy = false;
	}

	public void _ShowNextFlourish()
	{
		// Cleared before calling ShowFlourish so the queued entry is displayed rather than queued
		// again.
		m_Busy = false;

        if (m_infostack.Count > 0)
        {
            ShowFlourish(m_infostack[0]);
            // Removed after the call; since busy was just cleared, ShowFlourish cannot re-add it,
            // so it is shown once.
            m_infostack.RemoveAt(0);
        }
        else
        {
            UIHelpers.ShowGameObject(m_rootcanvas, false);
        }
    }

	public void ShowFlourish(_flourishinfo info)
	{
		if (m_Busy)
		{
			m_infostack.Add(info);
			return;

		}

		m_Busy = true;

		// The canvas index is the enum position (Levelup 0, QuestComplete 1); the three other
		// level-up kinds set it back to 0 and reuse the level-up canvas.
		int index = (int) info.mode;

		if (info.mode == FlourishType.Levelup)
		{
			m_levelnum.text = info.level.ToString();
            m_leveltxt.text = "LEVEL UP!!!";
		}
		else if (info.mode == FlourishType.QuestComplete)
		{
			m_questcompletetxt.text = info.questcompletetext;
        }
        else if (info.mode == FlourishType.WeaponLevel)
        {
            m_levelnum.text = info.level.ToString();
            Item _Weapon = GameCore.ItemDatabase.GetItem(info.m_ID);
            // An unknown item ID falls back to a generic title instead of a named one.
            if (_Weapon == null)
            {
                m_leveltxt.text = "ITEM LEVEL UP!";
            }
            else
            {
                string _ItemName = GameCoreClient.TextDatabase.Text(_Weapon.playerFacingName);
                m_leveltxt.text = _ItemName.ToUpper() + " LEVEL UP!";
            }
            index = 0;
        }
        else if (info.mode == FlourishType.PetLevel)
        {
            m_levelnum.text = info.level.ToString();
            CharacterConfig _Pet = GameCore.CharacterDatabase.GetCharacter(info.m_ID);

            if (_Pet == null)
            {
                m_leveltxt.text = "PET LEVEL UP!";
            }
            else
            {
                string _PetName = GameCoreClient.TextDatabase.Text(_Pet.playerFacingName);
                m_leveltxt.text = _PetName.ToUpper() + " LEVEL UP!";
            }

            index = 0;
        }
        else if (info.mode == FlourishType.GatheringLevel)
        {
            m_levelnum.text = info.level.ToString();
            // The ID is cast back to Order to look up the gathering skill's text entry.
            int _SkillTextID = GameCore.SpawnPointDatabase.m_GlobalAssets.GetGatheringSkillTextID((Order)info.m_ID);
            string _GatheringSkillName = GameCoreClient.TextDatabase.Text(_SkillTextID);
            m_leveltxt.text = _GatheringSkillName.ToUpper() + " LEVEL UP!";

            index = 0;
        }

        UIHelpers.ShowGameObject(m_rootcanvas, true);
		// Exactly the canvas at index is activated and all others hidden, e.g. a quest completion
		// shows canvases[1] only.
		for (int i = 0; i < m_canvases.Length; i++)
		{
			UIHelpers.ShowGameObject(m_canvases[i], (i == index));
		}

		GameCoreClient.AudioManager.PlaySFX2D("Flourish");
	}

    static public void ShowItemLevelUpFlourish(int ItemID, int level)
    {
        if (m_Dialog != null)
        {
            _flourishinfo info = new _flourishinfo();
            info.mode = FlourishType.WeaponLevel;
            info.level = level;
            info.m_ID = ItemID;
            m_Dialog.ShowFlourish(info);
        }
        else
        {
            Debug.LogError("DialogBox not found...");
        }
    }

    static public void ShowPetLevelUpFlourish(int CharacterID, int level)
    {
        if (m_Dialog != null)
        {
            _flourishinfo info = new _flourishinfo();
            info.mode = FlourishType.PetLevel;
            info.level = level;
            info.m_ID = CharacterID;
            m_Dialog.ShowFlourish(info);
        }
        else
        {
            Debug.LogError("DialogBox not found...");
        }
    }

    static public void ShowGatheringLevelUpFlourish(int Order, int level)
    {
        if (m_Dialog != null)
        {
            _flourishinfo info = new _flourishinfo();
            info.mode = FlourishType.GatheringLevel;
            info.level = level;
            info.m_ID = Order;
            m_Dialog.ShowFlourish(info);
        }
        else
        {
            Debug.LogError("DialogBox not found...");
        }
    }
    static public void ShowLevelupFlourish(int level)
	{
		if (m_Dialog != null)
		{
			_flourishinfo info = new _flourishinfo();
			info.mode = FlourishType.Levelup;
			info.level = level;
            // Level-up popups do not use the quest text, so it is emptied.
            info.questcompletetext = string.Empty;
			m_Dialog.ShowFlourish(info);
		} else {
			Debug.LogError ("DialogBox not found...");
		}
	}

	static public void ShowQuestCompleteFlourish(string text)
	{
		if (m_Dialog != null)
		{
			_flourishinfo info = new _flourishinfo();
			info.mode = FlourishType.QuestComplete;
			info.level = 0;
			info.questcompletetext = text;
			m_Dialog.ShowFlourish(info);
		}
        else
        {
			Debug.LogError ("DialogBox not found...");
		}
	}

	/// <summary>
	/// Does nothing when no instance has started.
	/// </summary>
	static public void ShowNextFlourish()
	{
		if (m_Dialog != null)
		{
			m_Dialog._ShowNextFlourish ();
		}
	}
}
