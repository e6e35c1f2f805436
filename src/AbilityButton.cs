/*
 * Drives one HUD ability button from the player's combat state. Awake caches components, and
 * OnHUDAbilityChanged binds an AbilityHandler when its index matches m_Index, loading the icon and
 * showing or hiding the button. Every frame, Update polls the ability's availability to set
 * clickability and the unavailable overlay. It then feeds the cast-time fill and recomputes the
 * cooldown value that the next frame's fill uses. Hiding is deferred: SetRenderState(false) only
 * queues it, and Update switches the renderers off once the pressed animation has been entered and
 * left. OnTargetModeChanged, OnAbilityQueued and OnElementChanged react to events by toggling the
 * Waiting animator flag and the element highlight.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class AbilityButton : MonoBehaviour 
{
	public enum ButtonType
	{
		LeftSpecial,
		RightSpecial,
		ComboAndManualAttack,
		Ability
	};

	// Inspector variables
	public int					m_Index = 0;			// The index of this ability in the AbilityHandler.
	public UISplineSprite		m_RadialOverlay;
	public UISplineSprite		m_FloodfillOverlay;
	public ButtonType			m_ButtonType;
	public UISplineSprite		m_ImageAbility;
	public GameObject			m_AbilityBlocker;
	public Animator				m_PressedAnimator;
	public Image				m_ElementHighlight;
	public UISplineSprite		m_ElementHighlightAnim;
	public UISplineSprite 		m_ElementArcBG;
	public UISplineSprite 		m_ElementArcFG;
	public UISplineSprite 		m_ElementArcContact;
	// Private variables
	protected Animator				m_Animator;
	protected Image					m_Image;
	protected float					m_CurrentCoolDown;
	protected Button				m_Button;
	protected MaskableGraphic[]		m_Renderers;
	protected AbilityHandler		m_AbilityHandler;
	protected Image					m_AbilityUnavailableFrame;
	protected UISplineSprite		m_AbilityUnavailableIcon;
    /// <summary>
    /// Set by SetRenderState(false). Update hides the renderers only while this is set, and
    /// DisableRender or SetRenderState(true) clears it.
    /// </summary>
    protected bool                  m_QueueDisableRender;
	protected bool					m_HasPlayedPressedAnim;	// This is to avoid ability buttons dissapering when pressed, but are in reality still on cooldown.
	/// <summary>
	/// Hash of the pressed animator state name, set in Awake and compared each frame with the
	/// current layer 0 state of m_PressedAnimator.
	/// </summary>
	protected int					m_PressedHash = 0;
    
    protected virtual bool IsAvailable() 
    {
        return true;
    }

	protected virtual void Awake()
	{
		m_Animator		= GetComponent<Animator>();
		m_Renderers		= GetComponentsInChildren<MaskableGraphic>();
		m_Button		= GetComponent<Button>();
		// GetComponentInParent checks this GameObject before its parents, so m_Image can be this
		// button's own Image.
		m_Image 		= GetComponentInParent<Image>();
		
		if(m_AbilityBlocker != null)
		{
			// Both lookups take the first match under the blocker; SetUnavailableState toggles
			// them and SetCurrentCooldown reads the frame's enabled state.
			m_AbilityUnavailableFrame = m_AbilityBlocker.GetComponentInChildren<Image>();
			m_AbilityUnavailableIcon = m_AbilityBlocker.GetComponentInChildren<UISplineSprite>();
		}

		m_PressedHash = Animator.StringToHash("Ability Button Pressed");
	}

	protected virtual void Start() 
	{
	}

	/// <summary>
	/// Only Ability-type buttons bound to the ability with the given m_ID react. Off or Complete
	/// clears the Waiting flag, Initiated sets it, and any other state leaves it unchanged.
	/// </summary>
	public void OnTargetModeChanged(Ability _Ability, ControllableCharacterBase.TargetModeState State) 
	{
		if(m_ButtonType != ButtonType.Ability)
		{
			return;
		}
		if(m_AbilityHandler == null)
		{
			return;
		}

		int id = m_AbilityHandler.m_Ability.m_ID;
		if(_Ability.m_ID != id)
		{
			return;
		}

		switch (State) {
		case ControllableCharacterBase.TargetModeState.Off:
		case ControllableCharacterBase.TargetModeState.Complete:
            SetWaitingState(false);
			break;
		case ControllableCharacterBase.TargetModeState.Initiated:
			SetWaitingState(true);
			break;
		};
	}
	
	/// <summary>
	/// Among the running timers, picks the one with the longest Duration and stores its
	/// ElapsedTime(true) for SetCastTimeFillAmount. The value is zero when no timer runs or while
	/// the unavailable frame is showing.
	/// </summary>
	protected void SetCurrentCooldown(PlayerBase Player) 
	{
		if (m_AbilityUnavailableFrame != null && m_AbilityUnavailableFrame.enabled)
		{
			m_CurrentCoolDown = 0.0f;
			return;
		}

		Timer GlobalRecastDelayTimer = Player.CombatHandler().GlobalRecastDelayTimer();
		Timer AbilityCooldownTimer = m_AbilityHandler.CooldownTimer();
		Timer ActiveRecastDelayTimer = Player.CombatHandler().ActiveRecastDelay();
		
		Timer timerToUpdateWith = null;
		// Starts below any duration, so the first running timer checked always wins its
		// comparison.
		float longestDuration = -1.0f;
		
		if (ActiveRecastDelayTimer != null && ActiveRecastDelayTimer.IsRunning())
		{
			timerToUpdateWith = ActiveRecastDelayTimer;
			longestDuration = ActiveRecastDelayTimer.Duration();
		}
		
		if (GlobalRecastDelayTimer.IsRunning() && GlobalRecastDelayTimer.Duration() > longestDuration)
		{
			timerToUpdateWith = GlobalRecastDelayTimer;
			longestDuration = GlobalRecastDelayTimer.Duration();
		}
		
		// Comparisons are strict, so on equal durations the earlier timer is kept. For example,
		// with the active recast at 1.0 and both the global and ability timers at 1.5, the global
		// recast timer is used.
		if (AbilityCooldownTimer.IsRunning() && AbilityCooldownTimer.Duration() > longestDuration)
		{
			timerToUpdateWith = AbilityCooldownTimer;
		}
		
		if (timerToUpdateWith != null)
		{
			 m_CurrentCoolDown = timerToUpdateWith.ElapsedTime(true);
		}
		else
		{
			m_CurrentCoolDown = 0.0f;
		}
	}

	public virtual void Update()
	{
        // Critical Failure.
        if (GameCoreClient.PlayerStateClient == null)
        {
            return;
        }

        PlayerBase Player = PlayerBase.Player;
        
		// @critical: THIS SHOULD NOT HAPPEN.
		if( Player == null )
        {
            return;
        }

		// Non-combo buttons track the pressed animation. The flag is set on the first frame the
		// animator is in the pressed state, and once the animator has left that state a queued
		// hide is carried out.
		if(m_ButtonType != ButtonType.ComboAndManualAttack)
		{
			bool ShouldDisableRender = false;
			AnimatorStateInfo stateInfo = m_PressedAnimator.GetCurrentAnimatorStateInfo(0);
			if(!m_HasPlayedPressedAnim)
			{
				if( stateInfo.shortNameHash == m_PressedHash )
				{
					m_HasPlayedPressedAnim = true;
				}
			}
			else if(stateInfo.shortNameHash != m_PressedHash)
			{
				ShouldDisableRender = true;
			}

			if(m_QueueDisableRender && ShouldDisableRender)
			{
				DisableRender();
			}
		}

		// The ability button is not valid for this ability - we'll not be updating...
        if( m_AbilityHandler == null )
		{
            // Without a bound handler the button stays unclickable, and no overlay, fill or
            // cooldown update happens.
            m_Button.interactable = false;
			return;
		}

		bool IsClickable = true;
		var Status = Player.CombatHandler().IsAbilityAvailable(m_AbilityHandler, true, false, false, true); 
        // Only AbilityStatus.Available makes the button clickable; the same status selects the
        // unavailable icon.
        IsClickable = Status == AbilityStatus.Available;
        SetUnavailableState(Status);
        
        // Update the clickable state.
        if (m_Button.interactable != IsClickable)
        {
            m_Button.interactable = IsClickable;
        }
        
        // The fill uses m_CurrentCoolDown from the previous frame, because SetCurrentCooldown runs
        // after it.
        SetCastTimeFillAmount( m_AbilityHandler.RemainingCastTime() );

		SetCurrentCooldown (Player);
	}
    
    /// <summary>
    /// Shows the unavailable frame with the icon the AbilityManager maps to this status. It hides
    /// both when there is no icon or the subclass reports not available. Combo buttons are skipped.
    /// </summary>
    private void SetUnavailableState( AbilityStatus Status )
    {
		if(m_ButtonType == ButtonType.ComboAndManualAttack)
		{
			return;
		}

        Sprite AbilityUnavailableIcon = GameCoreClient.AbilityManager.GetAbilityUnavailableIcon( Status );

		if( AbilityUnavailableIcon == null || IsAvailable() == false )
        {
            m_AbilityUnavailableFrame.enabled        = false;
            m_AbilityUnavailableIcon.disableRender   = true;
        }
        else
        {
            m_AbilityUnavailableFrame.enabled          = true;
            m_AbilityUnavailableIcon.disableRender     = false;
            m_AbilityUnavailableIcon.sprite            = AbilityUnavailableIcon;
        }
    }
    
	public void SetWaitingState ( bool bSelected ) {
		if(m_Animator != null) {
		    m_Animator.SetBool("Waiting", bSelected);
		}
	}

	/// <summary>
	/// A positive val is cast progress, shown on the floodfill overlay after clamping to 0..1, so
	/// 1.4 becomes 1. Zero or less means not casting: the radial overlay then shows the cooldown
	/// value while it is below 1, and both overlays hide otherwise.
	/// </summary>
	public void SetCastTimeFillAmount( float val )
	{
		if(m_RadialOverlay != null) 
		{
           if( val <= 0.0f )
			{

				if ( m_CurrentCoolDown < 1.0f )
				{
					RefillBar(m_CurrentCoolDown);
					m_RadialOverlay.disableRender = false;
					m_FloodfillOverlay.disableRender = true;
				}
				else
				{
					m_RadialOverlay.disableRender = true;
					m_FloodfillOverlay.disableRender = true;
				}

               return;
			}

			// Clamp to 1.0f
			val = Mathf.Clamp( val, 0.0f, 1.0f );

			// Change the radial ability casting overlay.
           	m_FloodfillOverlay.fillAmount = val;
		   	m_FloodfillOverlay.disableRender = false;
		   	m_RadialOverlay.disableRender = true;
		}
	}

	private void RefillBar(float Value) {
		m_RadialOverlay.fillAmount = Value;
	}

    /// <summary>
    /// Showing takes effect immediately. Hiding only makes the button unclickable and queues the
    /// renderer shutdown for Update. ForceOff marks the pressed animation as already played, so the
    /// hide happens as soon as the animator is outside the pressed state.
    /// </summary>
    protected virtual void SetRenderState( bool State, bool ForceOff = false )
	{
		if(!State)
		{
            m_Button.interactable = false;
			m_QueueDisableRender = true;
			if(ForceOff)
			{
				m_HasPlayedPressedAnim = true;
			}
		}
		else
		{
			foreach(var comp in m_Renderers)
			{
				comp.enabled = State;
			}

			m_Button.interactable = true;
            m_QueueDisableRender = false;
		} 
	}

	protected void DisableRender()
	{
		foreach(var comp in m_Renderers)
		{
			comp.enabled = false;
		}	

		// Clearing both flags returns the pressed-animation tracking to its initial state for the
		// next show and hide.
		m_QueueDisableRender = false;
		m_HasPlayedPressedAnim = false;
	}

	/// <summary>
	/// Uses the player's handler at m_Index, not the bound m_AbilityHandler. LeftSpecial buttons
	/// always use a manual attack; other buttons do so when IsWielding returns 0 for the ability's
	/// required item type. Usage is reported before the ability is used.
	/// </summary>
	public virtual void OnAbilityClicked( )
	{
		if( PlayerBase.Player && !PlayerBase.Player.IsDead() )
		{
			var AbilityHandler			= PlayerBase.Player.CombatHandler().UsedAbilityHandler( m_Index );

			// Check if our ability handlers reference Ability is of the wrong item type. Wrong type of ability will be casted as manual attack
			bool isManualAttack = m_ButtonType == ButtonType.LeftSpecial;
			if(!isManualAttack)
			{
				isManualAttack	= GameCoreClient.PlayerInventoryClient.IsWielding(AbilityHandler.m_Ability.m_RequiredItemType) == 0;
			}

			GameCoreClient.PlayerStateClient.BIAbilityUsage(AbilityHandler.m_Ability.m_ID);
			PlayerBase.Player.CombatHandler().UseAbility(m_Index, isManualAttack);	
			// Requires the pressed animation to be observed again before a queued hide can run.
			m_HasPlayedPressedAnim = false;		
		}
	}

	/// <summary>
	/// Notification when this ability in the Gui has changed.
	/// </summary>
	/// <param name="_AbilityHandler">New ability handler.</param>
	public virtual void OnHUDAbilityChanged(int Index, AbilityHandler _AbilityHandler)
	{
		// Handlers for other slots are ignored.
		if( m_Index != Index )
		{
			return;
		}

		// With no ability, Ability-type buttons enable m_Image, and every non-combo button is
		// hidden with ForceOff.
		if( _AbilityHandler == null || _AbilityHandler.m_Ability == null )
		{
            if(m_ButtonType == ButtonType.Ability)
            {
                m_Image.enabled = true;
            }

			if(m_ButtonType != ButtonType.ComboAndManualAttack)
			{
				SetRenderState( false, true );
			}
		}
		else
		{
			// Setup spriteanimator
			Sprite sprite		= GameCoreClient.GameAssetDatabase.Load<Sprite>(_AbilityHandler.m_Ability.m_HudIcon);
			m_RadialOverlay.sprite = sprite;
			m_FloodfillOverlay.sprite = sprite;
			m_ImageAbility.sprite = sprite;

			// Update display
			m_Image.enabled	= false;

			SetRenderState( true );
		}
		
		// Assigned in both branches, so a null handler unbinds the button and Update then keeps it
		// unclickable.
		m_AbilityHandler	= _AbilityHandler;
	}

    public void OnAbilityQueued(AbilityHandler _AbilityHandler, bool State)
    {
		// Only the bound handler's queue events toggle the Waiting animator flag.
		if( m_AbilityHandler == null || m_AbilityHandler != _AbilityHandler )
        {
			return;
		}

		SetWaitingState(State);
    }

    /// <summary>
    /// Returns false for Element.None and for abilities with no combo multiplier. In a cross-order
    /// combo the argument is an order and is compared with the order of the ability's element;
    /// otherwise it is compared with the element directly. A bound handler is required.
    /// </summary>
    protected bool DoesElementMatchCurrentElement( int _ElementOrOrder, bool IsCrossOrderCombo ) 
    {
        if( _ElementOrOrder == (int)Element.None )
        {
            return false;
        }

        var Ability		= m_AbilityHandler.m_Ability;
          
      
        // Check that the ability always uses our element type, we dont have to compare element type if the ability is element neutral.
        if( Ability.NoComboMultiplier() )
        {
            return false;
        }


        bool match = false;
        if (IsCrossOrderCombo)
        {
            match = (int)CombatData.GetOrderFromElement(Ability.m_Element) == _ElementOrOrder;
        }
        else
        {
            match = (int)Ability.m_Element == _ElementOrOrder;
        }

        return match;
    }

    protected bool IsCurrentComboCrossOrder()
    {
        bool Cross = false;
        if (PlayerBase.Player != null)
        {
            Cross = PlayerBase.Player.PlayerCombatHandler().IsCurrentComboCrossOrder();
        }

        return Cross;
    }

    /// <summary>
    /// Highlights the button in the order colour when the incoming element or order matches this
    /// ability and the player is in combat, and hides the highlight otherwise. The element arcs are
    /// only touched on Ability-type buttons.
    /// </summary>
    public virtual void OnElementChanged(int _ElementOrOrder)
	{ 
        if(m_AbilityHandler == null || m_AbilityHandler.m_Ability == null || PlayerBase.Player == null)
        {
            return;
        }

        bool Cross = IsCurrentComboCrossOrder();
        if (!DoesElementMatchCurrentElement(_ElementOrOrder, Cross) || PlayerBase.Player.CombatHandler().IsInCombat() == false)
        {
            m_ElementHighlight.enabled = false;
            m_ElementHighlightAnim.disableRender = true;

            if(m_ButtonType == ButtonType.Ability)
            {
                m_ElementArcBG.disableRender = true;
                m_ElementArcFG.disableRender = true;
                m_ElementArcContact.disableRender = true;
            }
        }
        else
        {
		    // The colour table is indexed by order, so a plain element is first converted to its
		    // order, while in a cross-order combo the argument already is one.
		    Order elementOrOrder = (Order)((Cross)? _ElementOrOrder : (int)CombatData.GetOrderFromElement((Element)_ElementOrOrder));
			m_ElementHighlight.color = CombatData.m_OrderColours[(int)elementOrOrder];
		    m_ElementHighlight.enabled = true;
			m_ElementHighlightAnim.color = CombatData.m_OrderColours[(int)elementOrOrder];
		    m_ElementHighlightAnim.disableRender = false;

            if(m_ButtonType == ButtonType.Ability)
            {
				m_ElementArcBG.color = CombatData.m_OrderColours[(int)elementOrOrder];
				m_ElementArcBG.disableRender = false;
				m_ElementArcFG.disableRender = false;
				m_ElementArcContact.color = CombatData.m_OrderColours[(int)elementOrOrder];
                m_ElementArcContact.disableRender = false;
            }
        }
	}
};
