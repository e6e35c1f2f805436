using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Game text specialisation.
/// </summary>
public class UIGameText : Text
{
    /// <summary>
    /// Set in TextDatabase and used to assign text automatically.
    /// </summary>
    [Text]
    public int m_TextID;

    protected override void Awake()
    {
        base.Awake();

        // Runs in Awake so the text is set before the first layout and draw.
        SetText();
    }

    public void SetText()
    {
        // If a text ID is set, apply it!
        if (m_TextID != 0)
        {
            text = GameCoreClient.TextDatabase.Text(m_TextID);
        }
    }
}
