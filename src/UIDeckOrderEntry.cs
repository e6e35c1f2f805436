/*
 * Shows one order toggle's collection progress as owned/total text and a bar fill between 0 and 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDeckOrderEntry : MonoBehaviour
{
    public UISplineSprite m_XPBar;
    public Toggle m_Toggle;
    public Text m_StatsText;

    public void SetStats( int ownedcards, int maxcards )
    {
        // Stays 0 when either count is zero, which also avoids dividing by zero; 3 owned of 12
        // gives 0.25.
        float bar = 0;
        if ( ownedcards != 0 && maxcards != 0 )
        {
            bar = Mathf.Clamp01((float)ownedcards / (float)maxcards);
        }

        m_StatsText.text = ownedcards.ToString() + "/" + maxcards.ToString();
        m_XPBar.windowX = bar;
    }

    public Toggle GetToggle()
    {
        return m_Toggle;
    }
}
