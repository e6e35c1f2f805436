/*
 * Drives a minigame picker: each UIMinigameEntry supplies a toggle, and onToggle is wired to all
 * of them while the panel is enabled and unwired when it is disabled. Picking a toggle records its
 * index in m_selectedMinigame, enables the play button and shows that entry's description.
 * LoadMiniGame then fades out and loads the chosen map. The upsell message appears on the first
 * enable only.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UIFrontendMinigames : MonoBehaviour
{
	public UIMinigameEntry[] m_Minigames;
	public ToggleGroup m_togglegroup;
	public Button m_PlayButton;
	public Text m_descriptionText;
	
	[Text]
	public int m_helptextID;

	public GameObject m_UpsellMessage;

	private int m_selectedMinigame = -1;
	/// <summary>
	/// Static, so the upsell shows once per run across all instances, not once per panel.
	/// </summary>
	private static bool bShownUpSellMessage = false;



	public void OnEnable()
	{
		m_descriptionText.text = GameCoreClient.TextDatabase.Text(m_helptextID);
		m_togglegroup.SetAllTogglesOff();
		m_selectedMinigame = -1;
		m_PlayButton.interactable = false;
		SetupToggles();

		if (bShownUpSellMessage == false)
		{
			bShownUpSellMessage = true;
			UIHelpers.ShowGameObject(m_UpsellMessage, true);
		}
	}

	public void OnDisable()
	{
		ClearToggles();
	}

	public void LoadMiniGame()
	{
		// -1, set on every enable, means nothing is chosen yet, so nothing loads.
		if (m_selectedMinigame >= 0)
		{
			UIHelpers.PlayUIAudio_Tap();
			UIFader.FadeToBlack(UIFader.FadeType.Misc1, _LoadMiniGame);
		}
	}

	private void _LoadMiniGame()
	{
		GameCoreClient.LoadMinigame(m_Minigames[m_selectedMinigame].m_MinigameMap);
	}
	
	public void SetupToggles()
	{
		ClearToggles();

		for (int iter = 0; iter < m_Minigames.Length; ++iter )
		{

			Toggle toggle = m_Minigames[iter].GetToggle();
			toggle.onValueChanged.AddListener(onToggle);
		}
	}

	public void ClearToggles()
	{
		for (int iter = 0; iter < m_Minigames.Length; ++iter)
		{

			Toggle toggle =  m_Minigames[iter].GetToggle();
			// Switching the toggle off fires onToggle with false, which it ignores; listeners are
			// removed afterwards.
			toggle.isOn = false;
			toggle.onValueChanged.RemoveAllListeners();
		}
	}
	
	public void onToggle(bool bToggle)
	{
		if (bToggle == true)
		{
			Toggle activeToggle = m_togglegroup.ActiveToggles().FirstOrDefault();

			int iterStart = 0;

			if (activeToggle != null)
			{
				for (int toggleIter = iterStart; toggleIter < m_Minigames.Length; toggleIter++)
				{
					if(m_Minigames[toggleIter].GetToggle() == activeToggle )
					{
						// The tap only plays when the choice changes, so firing again for the same
						// toggle stays silent.
						if (m_selectedMinigame != toggleIter)
						{
							UIHelpers.PlayUIAudio_Tap();
						}

						m_PlayButton.interactable = true;
						m_selectedMinigame = toggleIter;
						m_descriptionText.text = GameCoreClient.TextDatabase.Text(m_Minigames[toggleIter].m_MinigameDesciption);
						return;
					}
				}
			}
		}
	}
}
