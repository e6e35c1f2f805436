/*
 * Displays one ability slot of a talent tree. It shows the ability's icon, greyed out with a lock
 * image while the player hasn't unlocked it, and the point value from the player's ability list
 * entry. An ability ID with no matching ability hides the slot.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITalentAbility : MonoBehaviour
{
    public UISplineSprite m_Icon;
    public Image m_LockImage;
    public Text m_PointsText;
    public Toggle m_Toggle;
    /// <summary>
    /// UITalents uses this as the anchor where it places the ability unlock effect.
    /// </summary>
    public RectTransform m_UnlockVFXPosition;

    public Toggle GetToggle()
    {
        return m_Toggle;
    }

    public void PopulateAbility(int abilityID)
    {
        Ability ability = GameCoreClient.AbilityManager.GetAbility(abilityID);

        if (ability != null)
        {
            AbilityListEntry playerabilityentry = PlayerBase.Player.PlayerConfig().GetAbilityListEntry(abilityID);

            bool b = !PlayerBase.Player.GetPlayerState().IsAbilityUnLocked(abilityID);

            UIHelpers.SetUIElementBlackAndWhite(m_Icon, b);
            UIHelpers.ShowGameObject(m_LockImage.gameObject, b);

            m_Icon.sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(ability.m_HudIcon);
            // Shows the entry's lock value; UITalents plays this ability's unlock effect when the
            // tree's spent points reach exactly that value.
            m_PointsText.text = playerabilityentry.m_LockValue.ToString();

            UIHelpers.ShowGameObject(this.gameObject, true);
        }
        else
        {
            UIHelpers.ShowGameObject(this.gameObject, false);
        }
    }
}
