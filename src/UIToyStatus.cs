/*
 * Each frame, maps the assigned CharacterOverview's ownership state to a colour for the background
 * circle and a highlight flag. Nothing is updated until SetCharacterOverview supplies an overview.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIToyStatus : MonoBehaviour
{
    public Graphic m_backgroundcircle;
    public GameObject m_Highlight;
    CharacterOverview m_CharacterOverview;

    public void Update()
    {
        if (m_CharacterOverview != null)
        {
            bool bHighlighted = false;
            Color BackColor = Color.grey;

            // Green means claimed by self and present, and red means claimed by self but not
            // present. Yellow means claimed by another, or unclaimed, which also lights the
            // highlight. Digital and any other state give grey with no highlight.
            switch (m_CharacterOverview.OwnershipState)
            {
            case CharacterOverview.CharacterOwnershipState.ClaimedBySelfPresent:
                BackColor = Color.green;
                break;
            case CharacterOverview.CharacterOwnershipState.ClaimedByOther:
                BackColor = Color.yellow;
                break;
            case CharacterOverview.CharacterOwnershipState.Unclaimed:
                bHighlighted = true;
                BackColor = Color.yellow;
                break;
            case CharacterOverview.CharacterOwnershipState.Digital:
                BackColor = Color.grey; 
                break;
            case CharacterOverview.CharacterOwnershipState.ClaimedBySelfNotPresent:
                BackColor = Color.red;
                break;

            default:
                break;
            }

            this.SetLinkColour(BackColor);
            this.ShowHighlight(bHighlighted);
        }



    }


    public void SetCharacterOverview(CharacterOverview charoverview)
    {
        m_CharacterOverview = charoverview;
    }

    public void ShowHighlight(bool bShow)
    {
        UIHelpers.ShowGameObject(m_Highlight,bShow);
    }
    
    public void SetLinkColour(Color col)
    {
        m_backgroundcircle.color = col;
    }


}
