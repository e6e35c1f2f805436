/*
 * Shows the current quest in an animated on-screen tab, reached through static methods that
 * forward to the last instance to run Awake. SetQuest writes the texts, the pin and the tick state
 * at once, and starts the slide-in when the tab is off. SetQuestPending instead starts the
 * slide-off and stores the new values. On each Update, SlideInPending applies them once
 * UIQuestTabAnimation reports the tab fully off, so the tab slides back in with the new quest. The
 * auto-nav button calls one shared callback set by RegisterNavbuttonCallback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// With ExecuteInEditMode, Awake and Update also run in the editor, so the instance registers
/// itself and the pending checks happen outside play mode too.
/// </summary>
[ExecuteInEditMode]
public class UIQuestTab : MonoBehaviour
{
	public UIQuestTabAnimation 		m_animcontroller;

	int m_QuestID;
	string m_pendingtext	=	string.Empty;
	string m_pendingtitle	=	string.Empty;

	public GameObject	m_Tick;
	public GameObject	m_Box;
	public Text			m_QuestText;
	public GameObject	m_AutoNavRoot;
	public Button       m_AutoNavButton;
	public GameObject   m_PinRoot;
	public Text  		m_TitleText;

	int					m_pendingQuestID;
	bool 				m_pendingComplete;
	bool				m_pendingIsPinned;
	bool 				m_Pending;

	/// <summary>
	/// Shared instance for the static entry points. Each Awake overwrites it, and calls made while
	/// it is null do nothing.
	/// </summary>
	static UIQuestTab 	m_Dialog = null;
	/// <summary>
	/// Holds only one callback; registering another replaces it.
	/// </summary>
	static Action 		m_callback;

	void Awake()
	{
		m_Dialog = this;

		m_AutoNavButton.onClick.AddListener (AutoNavClicked);
	}

	public void AutoNavClicked()
	{
		if (m_callback != null)
		{
			m_callback ();
		}
	}

	public int GetQuestID()
	{
		return m_QuestID;
	}

	public void Update()
	{
		SlideInPending ();
	}

	public void _SetQuest(int questID, string title, bool isPinned, string text, bool complete)
	{
		// Slides in only from the fully off state; if the tab is on or still animating, the
		// content just changes in place.
		if (m_animcontroller.GetCurrentAnim () == UIQuestTabAnimation.AnimIndex.QuestOff) {
			m_animcontroller.PlayAnim ("QuestSlideIn");
		}

		m_QuestID = questID;

		m_QuestText.text = text;
		m_TitleText.text = title;
		UIHelpers.ShowGameObject (m_PinRoot, isPinned);

		UIHelpers.ShowGameObject(m_Tick, complete );
		UIHelpers.ShowGameObject(m_Box, !complete );
	}

	public void _SetQuestPending(int questID, string title, bool isPinned, string text, bool complete)
	{
		m_animcontroller.PlayAnim ("QuestSlideOff");

		//If not currently active we can force the animation so we don't have to wait a frame for it to update
		m_animcontroller.ForceSetAnim (UIQuestTabAnimation.AnimIndex.QuestSlideOff);

		m_pendingQuestID = questID;
		m_pendingtitle = title;
		m_pendingIsPinned = isPinned;
		m_pendingtext = text;
		m_pendingComplete = complete;
		// Set last; SlideInPending clears it before applying the values, so the stored values are
		// used only once.
		m_Pending = true;
	}

	public void SlideInPending()
	{
		// Pending values wait here, checked every frame, until the off clip has started.
		if (m_animcontroller.GetCurrentAnim() == UIQuestTabAnimation.AnimIndex.QuestOff)
		{
			if(m_Pending == true)
			{
				m_Pending = false;
				_SetQuest (m_pendingQuestID, m_pendingtitle, m_pendingIsPinned, m_pendingtext, m_pendingComplete);
			}
		}
	}

	public void _ShowAutoNavButton(bool bShow)
	{
		UIHelpers.ShowGameObject (m_AutoNavRoot, bShow);
	}

    //External Code
	public static void SetQuest(int questID, string title, bool isPinned, string text, bool complete)
	{
		if( m_Dialog != null )
		{
			m_Dialog._SetQuest(questID, title, isPinned, text, complete );
		}
	}

	public static void SetQuestPending(int questID, string title, bool isPinned, string text, bool complete)
	{
		if( m_Dialog != null )
		{
			m_Dialog._SetQuestPending(questID, title, isPinned,  text, complete );
		}
	}

	public static void ShowAutoNavButton(bool bShow)
	{
		if( m_Dialog != null )
		{
			m_Dialog._ShowAutoNavButton(bShow);
		}
	}

	public static void RegisterNavbuttonCallback(Action callback)
	{
		m_callback = callback;
	}

	/// <summary>
	/// True while new values are stored but not yet applied.
	/// </summary>
	public static bool HasPending
	{
		get{ return m_Dialog != null && m_Dialog.m_Pending == true;}
	}

	/// <summary>
	/// Compares against the quest id already applied, not a pending one.
	/// </summary>
	public static bool IsDisplaying(int questID)
	{
		if (m_Dialog != null)
		{
			return m_Dialog.GetQuestID () == questID;
		}

		return false;
	}

}
