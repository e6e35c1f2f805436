/*
 * A quest offer dialog reached through a static entry point. ShowQuestDialog stores the caller's
 * delegate, fills in the title, the token-replaced description, the summary and the 3D character,
 * shows the canvas and pauses the game. The accept and decline handlers unpause the game and
 * report the choice to that delegate. The instance registers itself in Start and clears itself in
 * OnDestroy, so a call made before Start only logs an error.
 */
using UnityEngine;
using UnityEngine.UI;

public delegate void QuestDialogDelegate(bool bAccept);

public class UIQuestDialog : MonoBehaviour {

    public GameObject m_DialogCanvas;
    public Text m_QuestTitleText;
    public Text m_QuestDescriptionText;
    public Text m_QuestSummaryText;
    public UI3DCharacter m_3dCharacter;

    /// <summary>
    /// Replaced on every ShowQuestDialog, so only the latest caller hears the answer.
    /// </summary>
    QuestDialogDelegate listener;

    // Use this for initialization
    void Start () 
    {	
        m_Dialog = this;
    }

    private static UIQuestDialog m_Dialog = null;

    private void OnDestroy()
    {
        m_Dialog = null;
    }

    public void _Show(bool bFlag)
    {
        UIHelpers.ShowGameObject(m_DialogCanvas, bFlag);
    }

    public void SetText(int CharacterID, string texttitle, string textdescription, string textsummary)
    {
        m_3dCharacter.CharacterDatabaseID = CharacterID;
        m_QuestTitleText.text = texttitle;
        m_QuestDescriptionText.text = UITextHelpers.ReplaceQuestTokens(textdescription);
        m_QuestSummaryText.text = textsummary;
    }




    public static void ShowQuestDialog(int m_questID, int CharacterID, string texttitle, string textdescription, string textsummary, QuestDialogDelegate listener)
    {
        if (m_Dialog != null)
        {
            m_Dialog.listener = listener;
            m_Dialog.SetText(CharacterID, texttitle, textdescription, textsummary);
            m_Dialog._Show(true);

            GameCoreClient.PauseGame(true);
        }
        else
        {
            Debug.LogError("DialogBox not found...");
        }
    }

    public void AcceptQuest()
    {
        // Accepting notifies the listener before unpausing, while declining unpauses first.
        listener(true);
        GameCoreClient.PauseGame(false);
    }

    public void DontAcceptQuest()
    {
        GameCoreClient.PauseGame(false);
        listener(false);
    }
}
