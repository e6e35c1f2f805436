/*
 * Keeps the title screen's link-to-toy button enabled state in line with
 * IsTitlescreenLinkToFigureButtonEnabled, applied on enable and every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIFrontendMainMenu : MonoBehaviour
{
    public Button m_LinkToToyButton;

    public void OnEnable()
    {
        SetLinkToToyButtonState();
    }

    public void Update()
    {
        SetLinkToToyButtonState();
    }

    void SetLinkToToyButtonState()
    {
        bool enableButton = IsTitlescreenLinkToFigureButtonEnabled();
        UIHelpers.EnableButton(m_LinkToToyButton, enableButton);
    }

    /// <summary>
    /// Always returns true, so the button is always enabled.
    /// </summary>
    public bool IsTitlescreenLinkToFigureButtonEnabled()
    {
        //Return true, if you want to enable link to toy option
        return true;
    }
}
