/*
 * Switches the journal between its Quests, Achievements and Deck tabs. Listeners go onto the three
 * tab toggles on enable and come off on disable, and each enable clicks the last chosen tab again
 * so its content shows. Each Show handler acts only when its toggle turns on. It passes a fixed
 * value to UIHelpers.ShowObjects to choose which tab roots are visible, then remembers the tab.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIQuestJournalRoot : MonoBehaviour 
{
    public Toggle[] m_TabToggles;
    public GameObject[] m_TabRoots;

	/// <summary>
	/// Index into m_TabToggles of the last tab shown. It starts at 0 and survives disable, so
	/// enabling again returns to that tab.
	/// </summary>
	int m_selectedtab;

    public void Start()
    {
    }

	public void OnEnable()
	{
		m_TabToggles [(int)UIQuestJournalTabRootIndex.Quests].onValueChanged.AddListener (ShowQuests);
        m_TabToggles[(int)UIQuestJournalTabRootIndex.Achievements].onValueChanged.AddListener(ShowAchievements);
        m_TabToggles[(int)UIQuestJournalTabRootIndex.Deck].onValueChanged.AddListener(ShowDeck);
        // Runs after the listeners are attached, so the click reaches the matching Show handler.
        SimualteTabClick (m_selectedtab);
	}

	public void OnDisable()
	{
        m_TabToggles[(int)UIQuestJournalTabRootIndex.Quests].onValueChanged.RemoveListener (ShowQuests);
        m_TabToggles[(int)UIQuestJournalTabRootIndex.Achievements].onValueChanged.RemoveListener(ShowAchievements);
        m_TabToggles[(int)UIQuestJournalTabRootIndex.Deck].onValueChanged.RemoveListener(ShowDeck);
    }

    public void ShowQuests(bool bToggle)
    {
        if (bToggle)
        {
			Debug.Log ("ShowQuests");
            UIHelpers.ShowObjects(m_TabRoots, 1);
            m_selectedtab = (int)UIQuestJournalTabRootIndex.Quests;
        }
    }

    public void ShowAchievements(bool bToggle)
    {
        if (bToggle)
        {
            Debug.Log("ShowAchievements");
            UIHelpers.ShowObjects(m_TabRoots, 2);
            m_selectedtab = (int)UIQuestJournalTabRootIndex.Achievements;
        }
    }

    public void ShowDeck(bool bToggle)
    {
        if (bToggle)
        {
            Debug.Log("ShowDeck");
            UIHelpers.ShowObjects(m_TabRoots, 4);
            m_selectedtab = (int)UIQuestJournalTabRootIndex.Deck;
        }
    }

	/// <summary>
	/// Sends a pointer-click event through the EventSystem to the tab's toggle, so the toggle's own
	/// click handling runs, and its onValueChanged listener fires if the toggle changes to on.
	/// m_selectedtab is also set directly.
	/// </summary>
	public void SimualteTabClick (int index)
	{
		ExecuteEvents.Execute<IPointerClickHandler>(m_TabToggles [index].gameObject,  new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
		m_selectedtab = index;
	}
}
