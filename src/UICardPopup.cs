/*
 * Modal card popup reached through statics. Awake stores the latest instance in m_Dialog, and both
 * ShowCardPopup overloads forward to it, doing nothing if none has woken. Showing pauses the game
 * and Hide unpauses it.
 */
using UnityEngine;
using UnityEngine.UI;
using Framework;

public class UICardPopup : MonoBehaviour
{
    public GameObject m_root;
    public UI3DCard m_card;
    public Text m_unlocktext;

	static UICardPopup m_Dialog = null;

    void Awake()
    {
		m_Dialog = this;
    }

    public void Show()
    {
        UIHelpers.ShowGameObject(m_root, true);
        GameCoreClient.PauseGame(true);
    }

    public void Hide()
    {
        UIHelpers.ShowGameObject(m_root, false);
        GameCoreClient.PauseGame(false);
    }

    public void _ShowCardPopup(int cardID, string unlocktext)
    {
        bool exists = false;
        // Null or empty unlock text hides the label.
        if (unlocktext != null && unlocktext != string.Empty)
        {
            m_unlocktext.text = unlocktext;
            exists = true;
        }
        UIHelpers.ShowGameObject(m_unlocktext.gameObject, exists);

        m_card.m_CardID = cardID;

        // The ID must be set before Refresh so the card draws the new card.
        m_card.Refresh();

        Show();
    }

    static public void ShowCardPopup(int cardID, string unlocktext)
    {
        if (m_Dialog != null)
        {
            m_Dialog._ShowCardPopup(cardID, unlocktext);
        }
    }

    static public void ShowCardPopup(int cardID)
    {
        if (m_Dialog != null)
        {
            m_Dialog._ShowCardPopup(cardID, null);
        }
    }
}
