using System;
using UnityEngine.UI;
using UnityEngine;

public class UIGameLog : MonoBehaviour
{
    private static UIGameLog m_Dialog = null;
    public Text[] m_TextLines;

    /// <summary>
    /// Fade-in length in seconds from when AddText resets the timer.
    /// </summary>
    public float m_AlphaInTime = 0.1f;                          // Time taken to alpha in - old text items will not disappear until this is complete
    public float m_AlphaOutTime = 0.1f;                         // Time taken to alpha out - begins this many seconds before "m_VisibleTime" expires
    public float m_VisibleTime = 1.0f;                          // Time taken until item begins to disappear
    private int m_CurrentLine = 0;                              // Used to track which item will be affected by "AddText"
    private float[] m_TextTimers;                               // Array of timers for each item
    private int m_NumLines;                                     // Keep track of how many items we have - used in the Update function

    private static Color col1 = new Color(1.0f, 1.0f, 1.0f, 1.0f);  // White
    private static Color col2 = new Color(1.0f, 1.0f, 0.25f, 1.0f); // Yellow


    void Start()
    {
        m_Dialog = this;
        m_CurrentLine = 0;
        // The number of lines is fixed here; the log reuses these Text objects in a ring.
        m_NumLines = m_TextLines.Length;
        m_TextTimers = new float[ m_NumLines ];

        for (int i = 0; i < m_NumLines; ++i)
        {
            UIHelpers.ShowGameObject( m_TextLines[i].gameObject, false);
            m_TextTimers[i] = 0;
        }
    }

    void OnDestroy()
    {
        m_Dialog = null;
    }

    void Update()
    {
        if (GameCoreClient.IsGamePaused())
        {
            return; // No update when game is paused
        }

        // AddText moves each new line to the last sibling, so child 0 is the oldest visible line.
        GameObject FirstItem = transform.GetChild(0).gameObject;    // The first item is always the oldest, so the first to disappear
        float DeltaTime = Time.deltaTime;                           // If the timers are not progressing, we can't see any changes

        for (int i = 0; i < m_NumLines; i++)
        {
            if (m_TextLines[i].enabled)
            {
                float t = m_TextTimers[i];                          // Time elapsed

                // Make sure the first item is disappearing quickly as new items are being added
                if (m_TextLines[i].gameObject == FirstItem)
                    if (t < m_VisibleTime - m_AlphaOutTime)
                        t = m_VisibleTime - m_AlphaOutTime;

                // First half of timer (when item is visible) adjust alpha according to age
                if (t < m_VisibleTime)
                {
                    float Alpha = 1;

                    // Example with defaults: t=0.05 gives alpha 0.5 during fade-in; t=0.95 gives
                    // alpha 0.5 during fade-out.
                    if (t < m_AlphaInTime)
                        Alpha = UIHelpers.Remap(t, 0, m_AlphaInTime, 0, 1);
                    else if (t >= m_VisibleTime - m_AlphaOutTime)
                        Alpha = UIHelpers.Remap(t, m_VisibleTime- m_AlphaOutTime, m_VisibleTime, 1, 0);
                

                    Color col = m_TextLines[i].color;           // Get the current colour of the text
                    col.a = Alpha;                              // Adjust the alpha channel (0 at full age, 1 at new)
                    m_TextLines[i].color = col;                 // Apply the modified colour to the text

                    // The timer only advances while the line is visible, so a hidden line keeps a
                    // time of at least m_VisibleTime.
                    t += DeltaTime;      // Update timer for end of line check
                    m_TextTimers[i] = t;                        // Store in the timer array
                }
                else
                {
                    // If the timer has exceeded the visible time, turn off the game object
                    UIHelpers.ShowGameObject(m_TextLines[i].gameObject, false);
                }
            }
        }
    }

    bool IsTextInList(string s)
    {
        // Is the text already existing
        for (int i = 0; i < m_NumLines; ++i)
        {
            // Only lines still within their visible time count, so an expired line with the same
            // text doesn't block a new one.
            if (m_TextTimers[i] < m_VisibleTime)
                if (m_TextLines[i].text.Equals(s, StringComparison.Ordinal))
                    return true;
        }

        return false;
    }

    public void AddText(string s, Color col )
    {
        // Wipe anything that's already in this line
        m_TextLines[m_Dialog.m_CurrentLine].color = col;
        m_TextLines[m_CurrentLine].text = s;
        m_TextTimers[m_CurrentLine] = 0;

        // Make sure the confirmation line is the topmost line
        UIHelpers.ShowGameObject(m_TextLines[m_CurrentLine].gameObject, true);
        // The newest line goes to the end of the hierarchy, so the oldest rises to child 0.
        m_TextLines[m_CurrentLine].transform.SetAsLastSibling();

        // Move to the next line
        m_CurrentLine++;
        // Wraps round, so once all lines are used the oldest slot is overwritten.
        if (m_CurrentLine >= m_NumLines)
        {
            m_CurrentLine = 0;
        }

    }


    public static void AddMessage( string text, bool CheckForDuplicate = false )
    {
        // Messages sent before Start or after destroy are dropped without error.
        if( m_Dialog != null )
        {
            // If we're checking for duplicates and the text already exists, stop
            if( CheckForDuplicate == true )
                if ( m_Dialog.IsTextInList(text) == true)
                    return;

            m_Dialog.AddText(text, col1 );
        }
    }

    public static void AddDebugMessage( string text )
    {
        if( m_Dialog != null )
        {
            m_Dialog.AddText(text, col2 );
        }
    }
}
