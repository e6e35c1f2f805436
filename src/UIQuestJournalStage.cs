/*
 * One row of a quest's stage list: an id of 0 hides the row, otherwise it shows the text and
 * either the tick, when the stage is complete, or the empty box.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIQuestJournalStage : MonoBehaviour
{
	public GameObject m_Box;
	public GameObject m_Tick;
	public Text m_QuestText;

	public void SetQuestStage(int questID, string text, bool complete)
	{
		if (questID == 0) 
		{
			UIHelpers.ShowGameObject (gameObject, false);
			return;
		}

		UIHelpers.ShowGameObject (gameObject, true);

		m_QuestText.text = text;

		UIHelpers.ShowGameObject (m_Tick, complete);
		UIHelpers.ShowGameObject (m_Box, !complete);
	}

}
