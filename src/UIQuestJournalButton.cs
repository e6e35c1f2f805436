/*
 * One quest entry in the journal list. SetQuestButton stores a quest id, labels the button with
 * the quest's name, hides the whole button when the id is 0, and shows the pin marker only when
 * the id equals QuestManagerClient's pinned quest. It also switches the toggle off each time, so
 * the caller has to reapply the selection.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIQuestJournalButton : MonoBehaviour
{
    public Text m_buttontext;
    public GameObject m_ActiveQuestMarker;

    public Toggle m_toggle;

    int m_questID;

    public void SetQuestButton(int questID)
	{
		m_questID = questID;

		bool bInteracteable = false;

		if( m_questID != 0 )
		{
			bInteracteable = true;
		}

		m_toggle.isOn = false;

		m_buttontext.text = QuestManagerClient.Instance.Name(questID);

        QuestManagerClient qmc = QuestManagerClient.Instance;
        int selectedquestid = qmc.PinnedQuest;
		
		UIHelpers.ShowGameObject(gameObject, bInteracteable);
		UIHelpers.ShowGameObject (m_ActiveQuestMarker, selectedquestid == questID);
	}

	public Toggle GetToggle()
	{
		return m_toggle;
	}

	public int GetQuestID()
	{
		return m_questID;
	}
}
