/*
 * Opens and closes the bug report window through the static ShowReporter property. Setting it to
 * true instantiates the canvas under _HUD_Root; setting it to false finds the open window and
 * closes it. SubmitReport sends the typed text, closes the window and shows a thank-you message.
 */
using Framework;
using UnityEngine;
using UnityEngine.UI;

public class BugReportingClient : MonoBehaviour
{
	private static bool showReportInferface = false;
	
	public InputField ReportInput;

	[Expose("BugReporting")]
	public static bool ShowReporter
	{
		get
		{
            return showReportInferface;
		}

		set
		{
			showReportInferface = value;

			if (showReportInferface)
			{
				var bugReportCanvas = (GameObject)Instantiate(Resources.Load("BugReportCanvas"));
				var canvasRoot = GameObject.Find("_HUD_Root");
                bugReportCanvas.transform.SetParent(canvasRoot.transform, false);
                bugReportCanvas.SetActive(true);
			}
			else
			{
				var bugReportCanvas = FindObjectOfType<BugReportingClient>();
				if (bugReportCanvas != null)
				{
					bugReportCanvas.CloseWindow();
				}
			}
		}
	}

	public void CloseWindow()
	{
		gameObject.SetActive(false);
		Destroy(gameObject);
		// The flag is reset here so that the getter also reads false when the window is closed by
		// its own buttons.
		showReportInferface = false;
	}

	public void SubmitReport()
	{
		MonoSingleton<BugReporter>.Instance.SendBugReport(ReportInput.text, string.Empty, 0);
		CloseWindow();
        UIFlourishPopup.ShowQuestCompleteFlourish("Thank you for your report!");
    }
}
