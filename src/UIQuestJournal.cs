/*
 * Drives the quest journal list and its detail pane. On enable it wipes and refills the epic and
 * normal quest buttons from QuestManagerClient and re-attaches onToggle to every button toggle. It
 * then turns on the toggle of the pinned quest, or of the first listed quest, so onToggle calls
 * PopulateQuest to fill in the name, summary, owner character, stages and rewards.
 * m_SelectedQuestID tracks the quest on show, with -1 meaning none, and SetActiveQuest pins it. A
 * quest id of 0 marks an empty button or stage slot throughout.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class UIQuestJournal : MonoBehaviour 
{
	public UIQuestJournalButton[] m_EpicQuestButtons;
	public UIQuestJournalButton[] m_NormalQuestButtons;

	public ToggleGroup			m_togglegroup;

	public GameObject[] 		m_overviewroots;
	public Text					m_QuestNameText;
	public Text					m_TextOverviewText;
	public UI3DCharacter		m_character;
	public UIQuestJournalStage[] m_stages;
	public UIScrollViewResetYPos m_OverviewScrollView;

	public Text 				m_RewardsXPText;
	public Text					m_RewardsGoldText;
	public Text					m_RewardsZoneCurrencyText;

	public Toggle 				m_AchievementsButton;

	public GameObject[] 		m_AvailableQuestRoots;

	/// <summary>
	/// Id of the quest shown in the detail pane, or -1 when nothing is selected; onToggle compares
	/// against it so that picking the same quest again does not repopulate the pane.
	/// </summary>
	int m_SelectedQuestID = -1;

	public void OnDisable()
	{
		// Dropping the listeners here pairs with SetupToggles in OnEnable, so each enable leaves
		// exactly one onToggle listener on each toggle.
		ClearToggles ();
	}

	public void OnEnable()
	{
        bool interactable = false;

        m_AchievementsButton.interactable = interactable;

		UIHelpers.ShowObjects (m_overviewroots, 0);
		QuestManagerClient qmc = QuestManagerClient.Instance;
		m_togglegroup.SetAllTogglesOff ();
		// Reset before any toggle turns on, so the first selection below always differs from it
		// and reaches PopulateQuest.
		m_SelectedQuestID = -1;
		SetupToggles ();

		// A pinned id of 0 counts as no pin, and the loops below then take the first epic quest,
		// or the first normal quest if there are no epic ones. For example, pinned 0, epic [7, 9]
		// and normal [3] gives 7.
		int selectedquestid = qmc.PinnedQuest;

        int[] epicquestids = QuestManagerClient.Instance.GetQuests(QuestFlag.Epic);
        int[] normalquestids = QuestManagerClient.Instance.GetQuests(QuestFlag.None);

		int numquests = 0;

		// Setting every slot to id 0 first hides buttons left over from a longer earlier list.
		ClearAllButtons ();

		if( epicquestids != null && epicquestids.Length > 0 )
		{
			for( int i=0 ; i < epicquestids.Length ; i++ )
			{
				if(selectedquestid == 0 && i == 0)
				{
					selectedquestid = epicquestids [i];
				}

				// Quests beyond the available buttons are still counted but get no button, so they
				// cannot be selected here.
				if( i < m_EpicQuestButtons.Length )
				{
					m_EpicQuestButtons [i].SetQuestButton (epicquestids [i]);
				}

				numquests++;
			}
		}

		if( normalquestids != null && normalquestids.Length > 0 )
		{
			for( int i=0 ; i < normalquestids.Length ; i++ )
			{
				if(selectedquestid == 0 && i == 0)
				{
					selectedquestid = normalquestids [i];
				}

				if( i < m_NormalQuestButtons.Length )
				{
					m_NormalQuestButtons [i].SetQuestButton (normalquestids [i]);
				}

				numquests++;
			}
		}

		if( numquests == 0 || selectedquestid == 0 )
		{
			Debug.LogError ("Error: NO QUESTS TO DISPLAY - see SamP or SamQ");
            UIHelpers.ShowObjects(m_AvailableQuestRoots, 2);
		}
		else
		{
            UIHelpers.ShowObjects(m_AvailableQuestRoots, 1);
			// Turning a toggle on fires onToggle, and that is what fills the detail pane.
			SetSelectQuest (selectedquestid, epicquestids, normalquestids);
		}

	}

	/// <summary>
	/// Finds the button holding the given id, searching the epic list first, and switches its
	/// toggle on. If the id has no button, for instance a pinned quest past the button count, no
	/// toggle changes.
	/// </summary>
	public void SetSelectQuest(int selectedquestid, int[] epicquestids, int[] normalquestids)
	{
        if (selectedquestid != 0)
		{
			if( epicquestids != null && epicquestids.Length > 0 )
			{
				for( int i=0 ; i < epicquestids.Length ; i++ )
				{
					if( epicquestids[i] == selectedquestid && i < m_EpicQuestButtons.Length )
					{
						m_EpicQuestButtons [i].GetToggle ().isOn = true;
						return;
					}
				}
			}

			if( normalquestids != null && normalquestids.Length > 0 )
			{
				for( int i=0 ; i < normalquestids.Length ; i++ )
				{
					if( normalquestids[i] == selectedquestid && i < m_NormalQuestButtons.Length )
					{
						m_NormalQuestButtons [i].GetToggle ().isOn = true;
						return;
					}
				}
			}
		}
	}

	public void ClearAllButtons()
	{
		for( int i=0 ; i < m_EpicQuestButtons.Length ; i++ )
		{
            m_EpicQuestButtons[i].SetQuestButton(0);
		}

		for( int i=0 ; i < m_NormalQuestButtons.Length ; i++ )
		{
            m_NormalQuestButtons[i].SetQuestButton(0);
		}
	}

	/// <summary>
	/// Clears first, so calling this twice never leaves two onToggle listeners on one toggle.
	/// </summary>
	public void SetupToggles()
	{
		ClearToggles ();

		for(int i = 0; i < m_EpicQuestButtons.Length; i++)
		{
			Toggle toggle = m_EpicQuestButtons [i].GetToggle ();
			toggle.onValueChanged.AddListener(onToggle);
		}

		for(int i = 0; i < m_NormalQuestButtons.Length; i++)
		{
			Toggle toggle = m_NormalQuestButtons [i].GetToggle ();
			toggle.onValueChanged.AddListener(onToggle);
		}
	}

	public void ClearToggles()
	{
		for(int i = 0; i < m_EpicQuestButtons.Length; i++)
		{
			Toggle toggle = m_EpicQuestButtons [i].GetToggle ();
			// RemoveAllListeners removes only listeners added from code, such as onToggle;
			// listeners set in the Inspector stay.
			toggle.onValueChanged.RemoveAllListeners ();
		}

		for(int i = 0; i < m_NormalQuestButtons.Length; i++)
		{
			Toggle toggle = m_NormalQuestButtons [i].GetToggle ();
			toggle.onValueChanged.RemoveAllListeners ();
		}
	}

	/// <summary>
	/// Also called with false when a toggle switches off, and only the on case is handled. The
	/// callback does not say which toggle fired, so the group's active toggle is used and matched
	/// against the epic buttons, then the normal ones.
	/// </summary>
	public void onToggle(bool bToggle)
	{
		if( bToggle )
		{
			Toggle toggle = m_togglegroup.ActiveToggles ().FirstOrDefault ();
			if (toggle != null)
			{
				for( int i=0 ; i < m_EpicQuestButtons.Length ; i++ )
				{
					if (m_EpicQuestButtons [i].GetToggle () == toggle)
					{
						if (m_SelectedQuestID != m_EpicQuestButtons [i].GetQuestID ()) 
						{
							m_SelectedQuestID = m_EpicQuestButtons [i].GetQuestID ();
							PopulateQuest (m_SelectedQuestID);
						}
						return;
					}
				}

				for( int i=0 ; i < m_NormalQuestButtons.Length ; i++ )
				{
					if (m_NormalQuestButtons [i].GetToggle () == toggle)
					{
						if (m_SelectedQuestID != m_NormalQuestButtons [i].GetQuestID ()) 
						{
							m_SelectedQuestID = m_NormalQuestButtons [i].GetQuestID ();
							PopulateQuest (m_SelectedQuestID);
						}
						return;
					}
				}
			}
		}
	}

	/// <summary>
	/// Fills every detail field from QuestManagerClient for one quest id and scrolls the overview
	/// back to y 0.
	/// </summary>
	public void PopulateQuest(int questID)
	{
		QuestManagerClient qmc = QuestManagerClient.Instance;

        //Remove this to make the overview always appear
        UIHelpers.ShowObjects(m_overviewroots, -1);

		m_QuestNameText.text = qmc.Name (questID);
		m_TextOverviewText.text = qmc.SummaryText (questID);

		// Owner is cast to int to become the 3D character's database id, and Refresh then redraws
		// the model.
		m_character.CharacterDatabaseID = (int)qmc.Owner (questID);

        m_character.Refresh();

		// Clearing first hides stage slots left from a quest with more stages; stages beyond
		// m_stages.Length are not shown.
		ClearQuestStages ();
		QuestStageInfo[] stageinfo = qmc.StageInfo (questID);
        if (stageinfo != null && stageinfo.Length > 0)
		{
			for (int i=0 ; i < stageinfo.Length ; i++)
			{
				if (i < m_stages.Length) {
					m_stages [i].SetQuestStage (questID, stageinfo [i].name, stageinfo [i].complete);
				}
			}
		}

		QuestRewardsInfo rewardsinfo = qmc.RewardsInfo (questID);
		m_RewardsXPText.text = rewardsinfo.xp.ToString ();
		m_RewardsGoldText.text = rewardsinfo.gold.ToString ();
		m_RewardsZoneCurrencyText.text = rewardsinfo.currency.ToString ();

        m_OverviewScrollView.ResetYPos();
    }

	public void ClearQuestStages()
	{
		for (int i = 0; i < m_stages.Length; i++) 
		{
			m_stages [i].SetQuestStage (0, string.Empty, false);
		}
	}






    /// <summary>
    /// Pins the selected quest and redraws every button so that only the new pin shows its marker;
    /// does nothing while no quest is selected.
    /// </summary>
    public void SetActiveQuest()
	{
		if (m_SelectedQuestID != -1)
		{
			QuestManagerClient qmc = QuestManagerClient.Instance;
			qmc.PinQuest (m_SelectedQuestID);
			RefreshPinnedQuest();
		}
	}

	/// <summary>
	/// Feeding each button its own id back through SetQuestButton re-reads the pinned quest for the
	/// marker. It also switches each toggle off, which onToggle ignores, so m_SelectedQuestID and
	/// the detail pane stay as they are.
	/// </summary>
	public void RefreshPinnedQuest()
	{
		for (int i = 0; i < m_EpicQuestButtons.Length; i++) 
		{
			m_EpicQuestButtons [i].SetQuestButton (m_EpicQuestButtons [i].GetQuestID());
		}

		for (int i = 0; i < m_NormalQuestButtons.Length; i++) 
		{
			m_NormalQuestButtons [i].SetQuestButton (m_NormalQuestButtons [i].GetQuestID());
		}
	}

	public void DiscardQuest()
	{
		if (m_SelectedQuestID != -1)
		{
		}
	}
}
