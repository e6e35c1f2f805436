/*
 * Runs the in-game side bar. Its button handlers confirm quitting to title through a No/Yes popup,
 * open the AR integration, and refuse character switching with an error popup. The Animator on the
 * same object drives the slide animation. StoreCurrentState records whether that Animator is in
 * the "Slide Out" state, so OnEnable can jump straight to "End State" when the bar is enabled
 * again.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISideBarMenu : MonoBehaviour
{
    public Button m_TogglePlayerButton;
    public GameObject m_SideBarCanvas;
    /// <summary>
    /// True when StoreCurrentState last saw the "Slide Out" state; OnEnable reads it to restore the
    /// slid-out pose.
    /// </summary>
    bool m_CurrentState;
    Animator m_Animator;

    void OnEnable()
    {
        // The Animator is fetched on every enable, and StoreCurrentState relies on this having run
        // first.
        m_Animator = gameObject.GetComponent<Animator>();

        if (m_CurrentState)
        {
            m_Animator.Play("End State");
        }
    }

    public void LoadMainMenu()
    {
        GameCoreClient.AudioManager.StopAllAudio();
        GameCoreClient.QuitToTitle();
    }

    public void ExitToTitleCallback(UIPopupDialog.DialogResponse response)
    {
        // Only an explicit Yes quits; any other response leaves the game running.
        if (response == UIPopupDialog.DialogResponse.Yes)
        {
            LoadMainMenu();
        }
    }

    public void ExitToTitle()
    {
        string title = GameCoreClient.TextDatabase.Text("PopupTitleWarning");
        string text = GameCoreClient.TextDatabase.Text("QuitGameWarning");

        UIPopupDialog.ShowDialog(title, text, UIPopupDialog.DialogMode.NoYes, ExitToTitleCallback);
    }

    public void LoadAR()
    {
        FusionTagClientIntegration.LoadIntegration(FusionTagClientIntegration.FusionTagClientIntegrationHost.INGAME);
    }

    public bool isCharacterSwitchAvailable()
    {
        return false;
    }

    public void SwitchCharacter()
    {
        // Availability is fixed to false, so every call shows the error popup and returns.
        if (!isCharacterSwitchAvailable())
        {
            UIPopupDialog.ShowDialog(
                       "Error!",
                       "Character switch not available",
                       UIPopupDialog.DialogMode.Ok,
                       null
            );

            return;
        }
    }


	/// <summary>
	/// The weapon getters return fixed values: level 1, XP 0 and XP to next level 0.
	/// </summary>
	int GetWeaponLevel()
	{
		return(1);
	}
	
	int GetWeaponXP()
	{
		return(0);
	}
	
	int GetWeaponXPToNextLevel()
	{
		return(0);
	}


    public void DisableSideBarMenu()
    {
        if (m_SideBarCanvas != null)
        {
            m_SideBarCanvas.SetActive(false);
        }
    }

    public void StoreCurrentState()
    {
        // Only animator layer 0 is checked, and any state other than "Slide Out" stores false.
        if (m_Animator.GetCurrentAnimatorStateInfo(0).IsName("Slide Out"))
        {
            m_CurrentState = true;
        }
        else
        {
            m_CurrentState = false;
        }
    }
}
