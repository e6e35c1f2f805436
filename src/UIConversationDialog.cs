/*
 * Shows a conversation popup through a single scene instance that registers itself in a static
 * field on Start. Two static entry points use that instance to show either a line of dialogue with
 * a dismiss button or a list of reply options, each beside a 3D portrait of the speaker. Showing
 * hides the HUD, stores the caller's callback and pauses the game. A click plays a tap sound,
 * hides the dialog, unpauses, re-enables the HUD and only then invokes the stored callback. Calls
 * made before Start or after the instance is destroyed log an error and show nothing.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;



public class UIConversationDialog : MonoBehaviour
{
	/// <summary>
	/// Set in Start and cleared in OnDestroy; if several instances exist, the last one to start is
	/// used.
	/// </summary>
	private static UIConversationDialog m_Dialog = null;

	
	public GameObject m_DialogCanvas;
	public GameObject m_TextContentRoot;
	public Text       m_ConversationText;
	public Text       m_CharacterNameText;

	public GameObject m_OptionsContentRoot;
	public GameObject[] m_OptionObjects;
	
	public UI3DCharacter m_CharacterLeft;
	public UI3DCharacter m_CharacterRight;

	public Button m_DismissButton;

	/// <summary>
	/// Parallel to m_OptionObjects: entry i is the UIGameText found under option object i,
	/// searching inactive children too.
	/// </summary>
	private UIGameText[] m_OptionsText;

	//----------------------------------------------------------
	public event Action<int> OptionClickedCallback;
	public event Action ConversationDismissedClickedCallback;

	//----------------------------------------------------------
	void Start()
    {
		m_Dialog = this;

		int numOptions = m_OptionObjects.Length;
		m_OptionsText = new UIGameText[numOptions];
	
		for (int i = 0; i < numOptions; i++) 
		{
			m_OptionsText[i] = m_OptionObjects[i].GetComponentInChildren<UIGameText>(true);
			Button button = m_OptionObjects[i].GetComponent<Button>();
			// Copying i into a per-iteration local gives each listener its own index; capturing
			// the loop variable directly would make every button report the final value of i.
			int index = i;
			button.onClick.AddListener(() => OnOptionClicked(index));
		}			

		m_DismissButton.onClick.AddListener( () => OnConversationDismissedClicked());
	}

	//----------------------------------------------------------
	public void ExitDialog()
	{
		_Show(false, false, false);
		GameCoreClient.PauseGame(false);
		UIProxy.EnableHUD(true);
	}

	//----------------------------------------------------------
	public void OnOptionClicked(int index)
	{
		UIHelpers.PlayUIAudio_Tap();
		ExitDialog();

		// ExitDialog has already run, so a handler that opens another dialog leaves that new
		// dialog visible.
		OptionClickedCallback(index);
	}

	//----------------------------------------------------------
	public void OnConversationDismissedClicked()
	{
		UIHelpers.PlayUIAudio_Tap();
		ExitDialog();
		
		ConversationDismissedClickedCallback();
	}
	
	//----------------------------------------------------------
	private void OnDestroy()
	{
		m_Dialog = null;
	}

	//----------------------------------------------------------
	private void SetupConversationText(string conversationText)
	{
		m_ConversationText.text = UITextHelpers.ReplaceQuestTokens(conversationText);
	}
	
	//----------------------------------------------------------
	private void SetupOptions(List<string> options)
	{
		// default everything to hidden
		for(int i = 0; i < m_OptionObjects.Length; i ++)
		{
            UIHelpers.ShowGameObject (m_OptionObjects [i], false);
		}

		// now show the appropriate ones
		int numOptions = options.Count;
		// Extra options beyond the pool are dropped. For example, 5 options with 4 option objects
		// shows the first 4, and an empty list leaves every option hidden.
		numOptions = Mathf.Clamp(numOptions, 0, m_OptionObjects.Length);
		for (int i = 0; i < numOptions; i++) 
		{
			m_OptionsText[i].text = UITextHelpers.ReplaceQuestTokens(options[i]);
            UIHelpers.ShowGameObject (m_OptionObjects [i], true);
		}			
	}

	//----------------------------------------------------------
	private void Setup3dCharacter(int characterID, bool bIsPlayerTalking)
	{
		// The player is shown on the left with the player character's base name; any other speaker
		// is shown on the right with the name text looked up from the character database. If
		// either lookup returns null, the name text keeps its previous value.
		if (bIsPlayerTalking)
		{
			m_CharacterLeft.CharacterDatabaseID = characterID;
            UIHelpers.ShowGameObject (m_CharacterRight.gameObject, false);
            UIHelpers.ShowGameObject (m_CharacterLeft.gameObject, true);
			CharacterClient playerCharClient = PlayerBase.Player.GetCharacterClient();
			if(playerCharClient != null)
			{
				m_CharacterNameText.text = playerCharClient.BaseCharacterName;
			}
		}
		else
		{
			m_CharacterRight.CharacterDatabaseID = characterID;
            UIHelpers.ShowGameObject (m_CharacterLeft.gameObject, false);
            UIHelpers.ShowGameObject (m_CharacterRight.gameObject, true);
			CharacterConfig characterConfig = GameCore.CharacterDatabase.GetCharacter(characterID);
			if(characterConfig != null)
			{
				m_CharacterNameText.text = GameCoreClient.TextDatabase.Text(characterConfig.playerFacingName);
			}
		}
	}

	//----------------------------------------------------------
	private void _Show(bool bShowDialog, bool bShowConversation, bool bShowOptions)
	{
		// When showing, the canvas is switched off here and back on at the end, so it goes through
		// an off/on toggle on every show even if it is already visible.
		if(bShowDialog)
			UIHelpers.ShowGameObject(m_DialogCanvas, false);

		UIHelpers.ShowGameObject(m_TextContentRoot, bShowConversation);
		UIHelpers.ShowGameObject(m_OptionsContentRoot, bShowOptions);

		UIHelpers.ShowGameObject(m_DialogCanvas, bShowDialog);
	}

	//----------------------------------------------------------
	public static void ShowConversationDialog(int characterID, 
			                                           bool bIsPlayerTalking, 
			                                           string conversationText, 
			                                           System.Action ConversationDismissedAction)
	{
		if(m_Dialog != null)
		{
			// Disable HUD elements of the UI that would obscure this
			UIProxy.EnableHUD(false);

			// Plain assignment replaces any earlier handlers. Clearing the other mode's callback
			// stops a handler stored by an earlier options dialog from firing in this one.
			m_Dialog.OptionClickedCallback = null;
			m_Dialog.ConversationDismissedClickedCallback = ConversationDismissedAction;
			
			m_Dialog.Setup3dCharacter(characterID, bIsPlayerTalking);
			m_Dialog.SetupConversationText(conversationText);
			m_Dialog._Show(true, true, false);

			// Paired with the PauseGame(false) call in ExitDialog, which runs on either kind of
			// click.
			GameCoreClient.PauseGame(true);
		}							    
		else
		{
			Debug.LogError("ConversationDialog not found...");
		}
	}

	//----------------------------------------------------------
	public static void ShowConversationDialogOptions(int characterID, bool bIsPlayerTalking, List<string> options, System.Action<int> OptionSelectedAction)
	{
		if(m_Dialog != null)
		{
			// Disable HUD elements of the UI that would obscure this
			UIProxy.EnableHUD(false);

			m_Dialog.ConversationDismissedClickedCallback = null;
			m_Dialog.OptionClickedCallback = OptionSelectedAction;

			m_Dialog.Setup3dCharacter(characterID, bIsPlayerTalking);

			m_Dialog.SetupOptions(options);
			m_Dialog._Show(true, false, true);

			GameCoreClient.PauseGame(true);
		}							    
		else
		{
			Debug.LogError("ConversationDialog not found...");
		}
	}
}
