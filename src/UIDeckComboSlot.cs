/*
 * Shows the HUD icon for a combo in a toggleable deck slot. SetCombo looks up the combo and then
 * its ability, loads the ability's icon sprite, and hides the icon if either lookup fails.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDeckComboSlot : MonoBehaviour 
{
    public Toggle m_Toggle;
    public UISplineSprite m_Icon;

    public Toggle GetToggle()
    {
        return m_Toggle;
    }

    public void SetCombo(int ComboID)
    {
        bool disable = true;

        Combo combo = GameCore.ComboDatabase.Combo(ComboID);
        if (combo != null)
        {
            Ability ability = GameCoreClient.AbilityManager.GetAbility(combo.m_AbilityID);
            if (ability != null)
            {
                m_Icon.sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(ability.m_HudIcon);
                disable = false;
            }
        }

        m_Icon.disableRender = disable;
    }
}
