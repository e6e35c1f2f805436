/*
 * Manages the quest log's slide buttons. On enable the slide-out button is shown and the slide-in
 * button hidden, and DisableQuestLogMenu closes the log canvas and shows the slide-out button
 * again, but only when both of those references are set.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIQuestLogMenu : MonoBehaviour
{
	public GameObject m_QuestLogCanvas;
	public GameObject m_QuestLogSlideOutButton;
	public Button m_QuestLogSlideInButton;

	private void OnEnable()
	{
		m_QuestLogSlideOutButton.SetActive (true);
		m_QuestLogSlideInButton.gameObject.SetActive (false);
	}

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	public void DisableQuestLogMenu()
	{
		if (m_QuestLogCanvas != null && m_QuestLogSlideOutButton != null) {
			m_QuestLogCanvas.SetActive(false);
			m_QuestLogSlideOutButton.SetActive (true);
		}
	}
}
