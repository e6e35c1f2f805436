/*
 * A reward choice dialog with a fixed pool of 16 reward entries, built once in Start.
 * ShowQuestRewardDialog stores the caller's delegate, sets the token-replaced text and the
 * character, shows the canvas with OK disabled, fills the pool through SetRewards and pauses the
 * game. Turning a reward toggle on records its slot index and enables OK, and AcceptReward passes
 * that index to the delegate and unpauses. All entry toggles share one ToggleGroup.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;


public class UIQuestRewards : MonoBehaviour 
{
	/// <summary>
	/// Pool size; rewards past this count are not shown.
	/// </summary>
	private const int MaxRewards = 16;

	/// <summary>
	/// Set in Start and cleared in OnDestroy; until Start runs, ShowQuestRewardDialog only logs an
	/// error.
	/// </summary>
	static 		UIQuestRewards m_Dialog = null;
	public 	GameObject m_DialogCanvas;

	public 	GameObject 		m_contentroot;
	public 	GameObject 		m_rewardprefab;
	public 	ToggleGroup 	m_togglegroup;
	public  Button          m_OKButton;
	public	Text			m_rewardText;
	public 	UI3DCharacter	m_3dCharacter;

	GameObject[] 		m_rewardsObjects;
	Text[]				m_rewardNames;
	Text[]				m_rewardDescriptions;
	UISplineSprite[] 	m_rewardIcons;
	UISplineSprite[] 	m_rewardBackgroundIcons;

	RewardDialogDelegate m_listener;
	/// <summary>
	/// Slot index of the chosen reward, -1 before any choice; it is not reset between showings.
	/// </summary>
	int m_selectedreward = -1;

	// Use this for initialization
	void Start () 
	{	
		m_Dialog = this;

		CreateRewardsPool ();
	}
	
	void OnDestroy()
	{
		m_Dialog = null;
	}

    void OnEnable()
    {
    }

	public void _Show(bool bFlag)
	{
		UIHelpers.ShowGameObject(m_DialogCanvas, bFlag );
        // OK stays disabled until onToggle sees a reward turned on.
        m_OKButton.interactable = false;
	}

	public void AcceptReward()
	{
        m_OKButton.interactable = false;
		if( m_listener != null )
		{
			m_listener(m_selectedreward);
		}

		GameCoreClient.PauseGame(false);
	}

	public void SetRewards(List<int> rewards)
	{
		m_togglegroup.SetAllTogglesOff();

		// For example, 20 rewards fill all 16 slots and the last 4 are dropped, while an empty
		// list hides every slot.
		int rewardcount = Mathf.Clamp (rewards.Count, 0, MaxRewards );
		for( int i = 0 ; i < rewardcount ; i++ )
		{
			UIHelpers.ShowGameObject(m_rewardsObjects[i], true );

			Item item = GameCoreClient.UserInventoryClient.GetItem(rewards[i]);
			if( item != null )
			{
				m_rewardNames[i].text = GameCoreClient.TextDatabase.Text(item.playerFacingName);
				m_rewardDescriptions[i].text = UITextHelpers.GetItemDescription(item);

				Sprite iconsprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(item.icon);
				if( iconsprite != null )
				{
					m_rewardIcons[i].sprite = iconsprite;
				}

				Sprite bgsprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(item.iconBackground);
				if( bgsprite != null )
				{
					m_rewardBackgroundIcons[i].sprite = bgsprite;
				}
			}
			else
			{
				// An id with no inventory item shows only that id as its name; the description and
				// icons keep whatever the slot held before.
				m_rewardNames[i].text = "ITEM:"+rewards[i];
			}
		}

		for( int i = rewardcount ; i < MaxRewards ; i++ )
		{
			UIHelpers.ShowGameObject(m_rewardsObjects[i], false );
		}

		// A single reward is chosen automatically, which also enables OK through onToggle.
		if( rewardcount == 1 )
		{
			GameObject rewardsobj = m_rewardsObjects[0];
			Toggle rewardToggle = rewardsobj.GetComponent<Toggle>();
			m_togglegroup.NotifyToggleOn(rewardToggle);
			rewardToggle.isOn = true;
		}
	}

	private void CreateRewardsPool()
	{
		m_rewardsObjects = new GameObject[MaxRewards];
		m_rewardNames = new Text[MaxRewards];
		m_rewardDescriptions = new Text[MaxRewards];
		m_rewardIcons = new UISplineSprite[MaxRewards];
		m_rewardBackgroundIcons = new UISplineSprite[MaxRewards];

		for( int i = 0 ; i < MaxRewards ; i++ )
		{
			// Each pooled entry starts hidden, joins the group and gets onToggle. The prefab needs
			// children named Text Title, Text Description, Image Ability and Image Ability BG.
			GameObject reward = (GameObject)Instantiate(m_rewardprefab);
			reward.transform.SetParent (m_contentroot.transform);
			reward.transform.localScale = Vector3.one;
			reward.name = "Reward" + i;


			Text rewardTitle = GameObjectExt.FindChildGameObjectByName(reward, "Text Title", true).GetComponent<Text>();
			Text rewardDescription = GameObjectExt.FindChildGameObjectByName(reward, "Text Description", true).GetComponent<Text>();
			UISplineSprite sprite = GameObjectExt.FindChildGameObjectByName(reward, "Image Ability", true).GetComponent<UISplineSprite>();
			UISplineSprite spritebg = GameObjectExt.FindChildGameObjectByName(reward, "Image Ability BG", true).GetComponent<UISplineSprite>();

			Toggle toggle = reward.GetComponent<Toggle>();
			toggle.onValueChanged.AddListener (onToggle);
			toggle.group = m_togglegroup;

			rewardTitle.text = "ITEM NAME GOES HERE";
			rewardDescription.text = "ITEM DESCRIPTION GOES HERE";

			reward.SetActive(false);
			m_rewardsObjects[i] = reward;
			m_rewardNames[i] = rewardTitle;
			m_rewardDescriptions[i] = rewardDescription;
			m_rewardIcons[i] = sprite;
			m_rewardBackgroundIcons[i] = spritebg;
		}

	}

	public void onToggle(bool bToggle)
	{
		if (bToggle)
		{
			Toggle toggle = m_togglegroup.ActiveToggles().FirstOrDefault();
			if (toggle != null)
			{
				// Matches the group's active toggle against the pooled objects to find the slot
				// index.
				for(int i = 0; i < m_rewardsObjects.Length; i++)
				{
					if (toggle.gameObject == m_rewardsObjects[i])
						m_selectedreward = (int)i;
				}
			}

			if (!m_OKButton.interactable)
				m_OKButton.interactable = true;
		}
	}

	public static void ShowQuestRewardDialog(int CharacterID, string rewardText, List<int> rewards, RewardDialogDelegate listener )
	{
		if( m_Dialog != null )
		{
			m_Dialog.m_listener = listener;

			m_Dialog.m_rewardText.text = UITextHelpers.ReplaceQuestTokens(rewardText);
			m_Dialog.m_3dCharacter.CharacterDatabaseID = CharacterID;           
			
			// _Show runs before SetRewards so OK is disabled first; a single reward then enables
			// it again.
			m_Dialog._Show(true);
			m_Dialog.SetRewards(rewards);
            GameCoreClient.PauseGame(true);
		}
		else
		{
			Debug.LogError("DialogBox not found...");
		}
	}
}
