/*
 * An ability button for a weapon special that counts as available only once fully charged.
 * OnHUDAbilityChanged binds the ability and its icon. OnWeaponSpecialHUDUpdated moves the button
 * between charged, used and reset states. OnAbilityUsed broadcasts a used update when its own
 * handler fires. OnElementChanged shows a highlight in the order's colour only while the special
 * is charged, the player is in combat and the element matches. The latest combo element is kept so
 * the highlight can be reapplied when charging completes.
 */
using UnityEngine;

public class WeaponSpecialButton : AbilityButton
{
    /// <summary>
    /// Becomes true only on ActivateButton, and is cleared by Start, AbilityUsed and Reset.
    /// </summary>
    bool m_IsFullyCharged;
    int m_CurrentComboElement;

    protected override void Start()
    {
        base.Start();

        SetRenderState(false, true);

        m_IsFullyCharged = false;
    }

    protected override bool IsAvailable()
    {
        return m_IsFullyCharged;
    }

    public override void OnHUDAbilityChanged(int Index, AbilityHandler _AbilityHandler)
    {
        // Ignores changes meant for other slots. The handler is stored even when it is null.
        if (m_Index != Index)
            return;

        if (_AbilityHandler == null || _AbilityHandler.m_Ability == null)
        {
            // With no ability bound, the placeholder image is shown only for Ability-type buttons.
            if (m_ButtonType == ButtonType.Ability)
                m_Image.enabled = true;        

            SetRenderState(false, true);
        }
        else
        {
            Sprite AbilityIcon = GameCoreClient.GameAssetDatabase.Load<Sprite>(_AbilityHandler.m_Ability.m_HudIcon);

            // The same icon goes to all three overlays, and the placeholder image is hidden.
            m_RadialOverlay.sprite = AbilityIcon;
            m_FloodfillOverlay.sprite = AbilityIcon;
            m_ImageAbility.sprite = AbilityIcon;            

            m_Image.enabled = false;

            SetRenderState(false, true);
        }        

        m_AbilityHandler = _AbilityHandler;
    }

    public void OnWeaponSpecialHUDUpdated(AbilityButton.ButtonType _ButtonType, WeaponSpecial.UpdateType UpdateType, float Amount, int Value)
    {
        if (m_ButtonType != _ButtonType)
            return;

        switch (UpdateType)
        {
            case WeaponSpecial.UpdateType.ActivateButton:
                // The ready sound plays only on the change from uncharged to charged, so repeated
                // activations do not replay it.
                if(!m_IsFullyCharged)
                    GameCoreClient.AudioManager.PlaySFX2D("Weapon Ability Ready");

                SetRenderState(true, false);
                m_IsFullyCharged = true;

                // NOTE: OnHUDElementChanged is only broadcast when the UI is rendered, so when the Special becomes available
                // we ned to do an extra check for the element change or else the element is not set until that changes. This
                // check needs to go after the inital SetRenderState to avoid the Reset issue. If our element is changed when
                // m_IsFullyCharged == false, the element will be changed when we SetRenderState(false, true), which includes
                // a Reset.
                OnElementChanged(m_CurrentComboElement);

                break;

            case WeaponSpecial.UpdateType.AbilityUsed:
                m_IsFullyCharged = false;

                SetRenderState(false, false);

                break;

            case WeaponSpecial.UpdateType.Reset:
                m_IsFullyCharged = false;

                SetRenderState(false, true);

                break;
        }
    }

    public void OnAbilityUsed(AbilityHandler _AbilityHandler, ControllableCharacterBase Character)
    {
        // Ability-type buttons ignore this. Only the button whose stored handler fired broadcasts
        // the update, tagged with its own button type.
        if (m_ButtonType == AbilityButton.ButtonType.Ability)
            return;

        if (m_AbilityHandler == null || m_AbilityHandler != _AbilityHandler)
            return;

        GameEventManager.OnWeaponSpecialUpdated.Invoke(m_ButtonType, WeaponSpecial.UpdateType.AbilityUsed, 0.0f, 0);
    }

    public override void OnElementChanged(int _ElementOrOrder)
    {
        if (m_AbilityHandler == null || m_AbilityHandler.m_Ability == null)
            return;

        // Stored before the checks below, so ActivateButton can reapply it later even if the
        // highlight is hidden now.
        m_CurrentComboElement = _ElementOrOrder;

        bool bCrossOrder = IsCurrentComboCrossOrder();

        // Reads the player's combat state directly, so a player object must exist here.
        if (!DoesElementMatchCurrentElement(_ElementOrOrder, bCrossOrder) || !PlayerBase.Player.CombatHandler().IsInCombat())
        {
            m_ElementHighlight.enabled = false;
            m_ElementHighlightAnim.disableRender = true;
        }
        else if (m_IsFullyCharged)
        {
            // For a cross-order combo the value is already an Order; otherwise it is an Element
            // mapped to its Order. The colour is looked up by that order's integer value.
            Order eOrder = (Order)(bCrossOrder ? _ElementOrOrder : (int)CombatData.GetOrderFromElement((Element)_ElementOrOrder));

            m_ElementHighlight.color = CombatData.m_OrderColours[(int)eOrder];
            m_ElementHighlight.enabled = true;

            m_ElementHighlightAnim.color = CombatData.m_OrderColours[(int)eOrder];
            m_ElementHighlightAnim.disableRender = false;
        }
        else
        {
            m_ElementHighlight.enabled = false;
            m_ElementHighlightAnim.disableRender = true;
        }
    }
}
