/*
 * Displays one talent slot in the tree grid and remembers which entry of the player's talent array
 * it shows, so UITalents can map a selected toggle back to that entry. PopulateTalent hides the
 * slot and stores -1 when the ID is not positive or no talent matches it. Otherwise it shows the
 * icon and the points spent, greyed out with a lock image when the talent is locked.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITalentItem : MonoBehaviour
{
	private int  m_TalentIndex = -1; //! cache index for ease just in case.
	
    public UISplineSprite m_Icon;
    public Text m_PointsText;
    public Toggle m_Toggle;
    public GameObject m_LockImage;
    public RectTransform m_UnlockVFXPosition;

    public Toggle GetToggle()
    {
        return m_Toggle;
    }
	
	public int GetTalentIndex() { return( m_TalentIndex ); }
	

    public void PopulateTalent(int talentID, int tier, int pointsspent, int talentIndex, bool isLocked)
    {
        Talent talent = null;

        // IDs of zero or below skip the lookup; UITalents passes -1 for the unused rows at the top
        // of the smaller trees.
        if (talentID > 0)
        {
            talent = GameCoreClient.TalentDatabase.GetTalent(talentID);
        }

        if (talent == null)
        {
			m_TalentIndex = -1; //! invalid
            UIHelpers.ShowGameObject(this.gameObject, false);
        }
        else
        {
			// This is an index into the player's talent array, not this slot's position: in the
			// primary tree, grid slot 0 holds entry 8.
			m_TalentIndex = talentIndex;
            UIHelpers.ShowGameObject(this.gameObject, true);

            m_Icon.sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(talent.m_HudIcon);
            m_PointsText.text = pointsspent.ToString();
            if (isLocked)
            {
                UIHelpers.SetUIElementBlackAndWhite(m_Icon, true);
                UIHelpers.ShowGameObject(m_LockImage, true);
            }
            else
            {
                UIHelpers.SetUIElementBlackAndWhite(m_Icon, false);
                UIHelpers.ShowGameObject(m_LockImage, false);
            }
        }      
    }
}
