/*
 * Fills one UI row with a weapon ability's icon, localized name and raw description, or hides the
 * whole row when given a null ability. The icon is loaded from the asset database by the ability's
 * HUD icon id, and the name is looked up through the text database.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIWeaponAbilityEntry : MonoBehaviour
{
    public GameObject m_RenderRoot;
    public UISplineSprite m_IconSprite;
    public Text m_AbilityName;
    public Text m_AbilityDescription;

    public void PopulateWeaponAbility(Ability ability)
    {
        if (ability == null)
        {
            UIHelpers.ShowGameObject(m_RenderRoot, false);
            return;
        }

        UIHelpers.ShowGameObject(m_RenderRoot, true);
        m_IconSprite.sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(ability.m_HudIcon);

        m_AbilityName.text = GameCoreClient.TextDatabase.Text(ability.m_PlayerFacingName);
        m_AbilityDescription.text = ability.m_Description;
    }
}
