/*
 * Fills one log row: the type icon, a two-line preview, an optional repeat count and the listener
 * that runs when the row is toggled.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class LogRow : MonoBehaviour
{
    public Image logImage;
    public Text logTextPanel;
    public RectTransform collapseCountPanel;

    public void SetRowContent(Sprite logTexture, string message,string stacktrace,int? collapseCount,UnityAction<bool> onToggle)
    {
        logImage.sprite = logTexture;

        string[] logMess = message.Split('\n');

        // Shows the first line of the message plus either its second line or, for a single-line
        // message, the first line of the stack trace.
        logTextPanel.text = logMess[0]+'\n'+( (logMess.Length > 1) ? logMess[1]: stacktrace.Split('\n')[0]);

        if (collapseCount.HasValue)
        {
            collapseCountPanel.gameObject.SetActive(true);
            collapseCountPanel.GetComponentInChildren<Text>().text = collapseCount.ToString();
        }
        else
        {
            collapseCountPanel.gameObject.SetActive(false);
        }

        var toggle = GetComponent<ToggleButton>();
        // LogOverlay reuses rows, so the old listener is removed first; otherwise toggling would
        // also fire callbacks for logs shown earlier.
        toggle.onValueChanged.RemoveAllListeners();
        toggle.onValueChanged.AddListener(onToggle);
    }
}
