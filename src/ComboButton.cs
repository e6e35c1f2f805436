/*
 * Drives a HUD button that makes a manual attack until a weapon combo is active and fully charged,
 * and then casts the combo ability through the base button. OnWeaponSpecialHUDUpdated moves the
 * button between states: Reset and Refresh switch between manual and combo display, SetCharge
 * fills the power bar, and ActivateButton marks it charged. m_IsActive and m_IsFullyCharged, set
 * by those events, decide what a click does and whether Update checks ability availability.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class ComboButton : AbilityButton
{
    public Image m_ElementIcon;
    public UISplineSprite m_PowerBar;
    public UIGameText m_ComboMultiplier;

    private bool m_IsActive;
    private bool m_IsFullyCharged;

    private Sprite m_ManualAttackSprite;
    private Sprite m_AbilitySprite;

    private System.Text.StringBuilder m_StringBuilder = new System.Text.StringBuilder();

    protected override void Awake()
    {
        base.Awake();

        // The sprite the button starts with is kept as the manual attack icon; base.Awake runs
        // before this read.
        m_ManualAttackSprite = m_ImageAbility.sprite;
    }

    protected override void SetRenderState(bool State, bool ForceOff = false)
    {
        if (!State)
        {
            // The current ability sprite is saved before the swap so the on branch can put it
            // back.
            m_AbilitySprite = m_ImageAbility.sprite;

            m_ImageAbility.sprite = m_ManualAttackSprite;
            m_RadialOverlay.sprite = m_ManualAttackSprite;
            m_FloodfillOverlay.sprite = m_ManualAttackSprite;

            m_ElementIcon.enabled = false;

            // Broadcasts 0, the same value ActivateButton sends when it hides the element callout.
            GameEventManager.OnAbilityButtonElementHighlighted.Invoke(0);
        }
        else
        {
            // The element callout only shows while the combo is still charging.
            m_ElementIcon.enabled = !m_IsFullyCharged;

            m_ImageAbility.sprite = m_AbilitySprite;
            m_RadialOverlay.sprite = m_AbilitySprite;
            m_FloodfillOverlay.sprite = m_AbilitySprite;
        }

        m_PowerBar.enabled = State;
        m_ComboMultiplier.enabled = State;

        m_IsActive = State;
    }

    public override void Update()
    {
        PlayerBase Player = PlayerBase.Player;
        if (Player == null)
            return;

        bool Interactable = true;
        // A stun always disables the button; otherwise it stays interactable in manual mode, and
        // only an active, charged combo is checked for ability availability.
        if (Player.GetStatsComponent().IsStunned())
        {
            Interactable = false;
        }
        else if (m_IsActive && m_IsFullyCharged && m_AbilityHandler != null && m_AbilityHandler.m_Ability != null)
        {
            AbilityStatus Status = Player.CombatHandler().IsAbilityAvailable(m_AbilityHandler, true, false, false, true);

            Interactable = Status == AbilityStatus.Available;

            SetCastTimeFillAmount( m_AbilityHandler.RemainingCastTime());
            SetCurrentCooldown(Player);
        }

        if (m_Button.interactable != Interactable)
            m_Button.interactable = Interactable;
    }

    private void SetMultiplier(int Value)
    {
        m_StringBuilder.Length = 0;
        // Values below 2 hide the text, while 3 shows as x3; the StringBuilder is cleared and
        // reused on each call.
        if (Value < 2)
        {
            m_ComboMultiplier.enabled = false;
        }
        else
        {
            m_StringBuilder.Append('x');
            m_StringBuilder.Append(Value.ToString());

            m_ComboMultiplier.text = m_StringBuilder.ToString();
            m_ComboMultiplier.enabled = true;
        }
    }

    public override void OnAbilityClicked()
    {
        if (PlayerBase.Player != null && !PlayerBase.Player.IsDead())
        {
            // A click while the button is not both active and charged becomes a manual attack; a
            // dead player gets neither action.
            if (!m_IsActive || !m_IsFullyCharged)
            {
                PlayerBase.Player.PerformManualAttack();
            }
            else
            {
                base.OnAbilityClicked();
            }
        }
    }

    public override void OnHUDAbilityChanged(int Index, AbilityHandler _AbilityHandler)
    {
        // Events for other button indices are ignored.
        if (m_Index != Index)
            return;

        if (_AbilityHandler != null && _AbilityHandler.m_Ability != null)
        {
            // A new ability switches the button to combo display with its HUD icon; the handler is
            // stored even when it is null.
            Sprite NewSprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(_AbilityHandler.m_Ability.m_HudIcon);
            m_RadialOverlay.sprite = NewSprite;
            m_FloodfillOverlay.sprite = NewSprite;
            m_AbilitySprite = NewSprite;

            m_Image.enabled = false;

            SetRenderState(true, false);
        }

        m_AbilityHandler = _AbilityHandler;
    }

    public void OnWeaponSpecialHUDUpdated(ButtonType _ButtonType, WeaponSpecial.UpdateType UpdateType, float Amount, int Value)
    {
        if (_ButtonType != ButtonType.ComboAndManualAttack)
            return;

        switch (UpdateType)
        {
            case WeaponSpecial.UpdateType.Reset:
            case WeaponSpecial.UpdateType.Refresh:
                {
                    // Value is a combo id; when there is no combo, the button returns to manual
                    // attack mode.
                    Combo CurrentCombo = GameCore.ComboDatabase.Combo(Value);
                    if (CurrentCombo == null)
                    {
                        SetRenderState(false);
                    }
                    else
                    {
                        SetRenderState(true);

                        m_PowerBar.windowX              = 0;
                        // The bar is emptied for the new combo, and a multiplier of 1 hides the
                        // multiplier text.
                        SetMultiplier(1);
                    }

                    // Reset and Refresh both drop the charged state, so clicks fall back to manual
                    // attack until ActivateButton arrives.
                    m_IsFullyCharged = false;
                }
                break;
            case WeaponSpecial.UpdateType.SetCharge:
                {
                    // Charge updates are dropped while the button is in manual mode.
                    if (m_IsActive)
                        m_PowerBar.windowX = Amount;
                }
                break;
            case WeaponSpecial.UpdateType.ElementChanged:
                {
                    // swap the element callout based on correct skill order
                    if ( PlayerBase.Player != null)
                    { 
                        // Value is read as an Order when the combo is in cross order, and as an
                        // Element otherwise.
                        bool correctSkillOrder = PlayerBase.Player.PlayerCombatHandler().IsCurrentComboCrossOrder();

                        if (correctSkillOrder )
                            m_ElementIcon.sprite = UIHelpers.GetPlainOrderIcon((Order)Value);
                        else
                            m_ElementIcon.sprite = UIHelpers.GetElementIcon((Element)Value);

                        // The icon only shows while the button is in combo mode.
                        m_ElementIcon.enabled = m_IsActive;

                        GameEventManager.OnAbilityButtonElementHighlighted.Invoke(Value);
                    }

                }
                break;
            case WeaponSpecial.UpdateType.MultiplierChanged:
                {
                    SetMultiplier(Value);
                }
                break;
            case WeaponSpecial.UpdateType.ActivateButton:
                {
                    // play 'meter is full' sfx when charging up to full power
                    if (m_IsFullyCharged == false && Value != 0)
                    {
                        GameCoreClient.AudioManager.PlaySFX2D("Combo Ready");
                    }
                    
                    m_IsFullyCharged = true;
                    m_ElementIcon.enabled = false;

                    GameEventManager.OnAbilityButtonElementHighlighted.Invoke(0);
                }
                break;
        }
    }

    public void OnAbilityUsed(AbilityHandler _AbilityHandler, ControllableCharacterBase Character)
    {
        if (m_ButtonType == ButtonType.Ability)
            return;

        // Only the handler this button holds re-broadcasts AbilityUsed, and buttons of type
        // Ability never do.
        if (m_AbilityHandler == null || m_AbilityHandler != _AbilityHandler)
            return;

        GameEventManager.OnWeaponSpecialUpdated.Invoke(m_ButtonType, WeaponSpecial.UpdateType.AbilityUsed, 0, 0);
    }
}
