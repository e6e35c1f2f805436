/*
 * Shows one ability button's HUD icon, taken from the player's combat handler slot at
 * m_abilitybuttonindex. The icon and frame appear only when the slot has an ability and that
 * ability is unlocked; the highlight starts off on every setup.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIAbility : MonoBehaviour
{
    public UISplineSprite m_Image;
    public Image m_Frame;
    public UISplineSprite m_Rays;

    public Image m_Highlight;
    public Toggle m_Toggle;
    public int m_abilitybuttonindex = -1;

    public void OnEnable()
    {
        SetupAbility();
    }

    public void SetupAbility()
    {
        ShowHighlight(false);
        // An index of -1, the default, is passed on unchanged; a null result hides the button.
        AbilityHandler ability = PlayerBase.Player.PlayerCombatHandler().UsedAbilityHandler(m_abilitybuttonindex);
        if (ability != null)
        {
            bool unlocked = PlayerBase.Player.GetPlayerState().IsAbilityUnLocked(ability.m_Ability.m_ID);

            if (!unlocked)
            {
                ShowAbility(false);
            }
            else
            {
                Sprite asset = GameCoreClient.GameAssetDatabase.Load<Sprite>(ability.m_Ability.m_HudIcon);
                m_Image.sprite = asset;
                ShowAbility(true);
            }
        }
        else
        {
            ShowAbility(false);
        }

    }
   public void ShowAbility(bool bShow)
   {
       // The icon is hidden with disableRender and the frame by deactivating its object, so the
       // component itself keeps running.
       m_Image.disableRender = !bShow;
       UIHelpers.ShowGameObject(m_Frame.gameObject, bShow);
   }

   public void ShowHighlight(bool bShow)
   {
       m_Highlight.enabled = bShow;
       m_Rays.disableRender = !bShow;
   }
}
