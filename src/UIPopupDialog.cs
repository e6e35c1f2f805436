/*
 * Shows a single shared popup with a heading, body text and a button set picked by DialogMode,
 * then passes the clicked button's DialogResponse to a caller-supplied callback. The instance
 * registers itself in a static field on Start, and the static Show methods act only through that
 * field, logging an error when it is empty. Each Show call sets the texts, shows one button
 * object, stores the callback, then shows the canvas and optionally the background. A button's
 * OnClick hides the canvas and runs the stored callback once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIPopupDialog : MonoBehaviour {
	public enum DialogMode {
		Ok=0,
		CancelOk,
		NoYes,
		None,
		Custom1,
		Custom2
	}
	public enum DialogResponse {
		Ok,
		Cancel,
		No,
		Yes,
		Custom1,
		Custom2
	}
    public GameObject m_DialogCanvas;
    public Text m_HeadingText;
    public Text m_DialogText;
    public GameObject[] m_buttons;
    public GameObject m_background;
    public Text[] m_ButtonText;
    /// <summary>
    /// Set in Start and cleared in OnDestroy, so Show calls made before Start or after destruction
    /// log an error and show nothing.
    /// </summary>
    static UIPopupDialog m_Dialog = null;
    /// <summary>
    /// Holds only the latest handler: every Show call overwrites it, so the handler of a dialog
    /// that is still open is dropped without ever being called.
    /// </summary>
    event Action<DialogResponse> OptionSelectedCallback;
    void Start()
    {
        m_Dialog = this;
        OptionSelectedCallback = null;
    }
    void OnDestroy()
    {
        m_Dialog = null;
    }
    public void _ShowBackground(bool bShow) {
        UIHelpers.ShowGameObject(m_background, bShow);
        // The canvas image's raycast target follows the background, so with no background that
        // image takes no pointer raycasts.
        m_DialogCanvas.GetComponent<UIEmptyImage>().raycastTarget = bShow;
    }
    public void _SetButtonText(int buttonindex, string text)
    {
        m_ButtonText[buttonindex].text = text;
    }
    public void OnClick(int val) {
        // The button's int is cast in enum order, for example 3 gives Yes, so each button's
        // OnClick value must match DialogResponse.
        DialogResponse s = (DialogResponse)val;
        Action<DialogResponse> callback = OptionSelectedCallback;
        // The callback is cleared before it runs, so each Show call delivers at most one response.
        OptionSelectedCallback = null;
        // The dialog is hidden before the callback runs, so a callback that opens another dialog
        // leaves that new dialog visible.
        _Show(false);
        if (callback != null) 
        {
            callback(s);
        }
    }
    public void _SetDialogText(string heading,string text,DialogMode mode) {
        if (m_HeadingText != null)
        {
            m_HeadingText.text = heading;
        }
        if (m_DialogText != null) {
            m_DialogText.text = text;
        }
        // The shown button is the one whose index equals the mode's value, for example NoYes (2)
        // shows only m_buttons[2]; all other buttons are hidden.
        for (int i = 0; i < m_buttons.Length; i++) {
            UIHelpers.ShowGameObject(m_buttons[i], i == (int)mode);
        }
    }
    public void _Show(bool bFlag) {
        UIHelpers.ShowGameObject(m_DialogCanvas, bFlag);
    }
    public static void ShowDialogOneButton(string heading, string text,string buttontext1,Action<DialogResponse> OptionSelectedAction)
    {
        if (m_Dialog != null)
        {
            // Custom1 has value 4, so only m_buttons[4] is shown, and its label is written to
            // m_ButtonText[0].
            m_Dialog._SetDialogText(heading, text, DialogMode.Custom1);
            m_Dialog._SetButtonText(0, buttontext1);
            m_Dialog.OptionSelectedCallback = OptionSelectedAction;
            m_Dialog._Show(true);
             m_Dialog._ShowBackground(true);
        }
        else
        {
            Debug.LogError("DialogBox not found...");
        }
    }
    public static void ShowDialogTwoButton(string heading, string text, string buttontext1,string buttontext2, Action<DialogResponse> OptionSelectedAction)
    {
        if (m_Dialog != null)
        {
            m_Dialog._SetDialogText(heading, text, DialogMode.Custom2);
            // Custom2 has value 5, so only m_buttons[5] is shown; its two labels go to
            // m_ButtonText entries 1 and 2.
            m_Dialog._SetButtonText(1, buttontext1);
            m_Dialog._SetButtonText(2, buttontext2);
            m_Dialog.OptionSelectedCallback = OptionSelectedAction;
            m_Dialog._Show(true);
            m_Dialog._ShowBackground(true);
        }
        else
        {
            Debug.LogError("DialogBox not found...");
        }
    }
    public static void ShowDialog(string heading, string text,DialogMode mode, Action<DialogResponse> OptionSelectedAction = null)
    {
        if (m_Dialog != null)
        {
            m_Dialog._SetDialogText(heading, text, mode);
            // The callback may be null here; OnClick then only hides the dialog.
            m_Dialog.OptionSelectedCallback = OptionSelectedAction;
            m_Dialog._Show(true);
            m_Dialog._ShowBackground(true);
        }
        else
        {
            Debug.LogError("DialogBox not found...");
        }
    }
    public static void ShowDialogNoBackground(string heading, string text, DialogMode mode, Action<DialogResponse> OptionSelectedAction)
    {
        if (m_Dialog != null)
        {
            m_Dialog._SetDialogText(heading, text, mode);
            m_Dialog.OptionSelectedCallback = OptionSelectedAction;
            m_Dialog._Show(true);
            // Unlike ShowDialog, the background stays hidden and the canvas raycast target is
            // switched off.
            m_Dialog._ShowBackground(false);
        }
        else
        {
            Debug.LogError("DialogBox not found...");
        }
    }
}
