/*
 * Shows a detail overlay for one selected card and lets the player manage the combo slot that
 * card's reward grants. SetSelectedCardID records the card, OnEnable resets state and builds the
 * card view, and ShowCard picks which buttons appear. From there the buttons move the overlay
 * between card details, slot picking and confirmation through SetOverlayMode. m_Combos is a local
 * copy of the player's assigned combos, rebuilt by RefreshCombos whenever the player state reports
 * a change. A slot change is written back to the player state only in ConfirmCombo or
 * UnequipCombo; EquipCombo only updates the overlay.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;

public class UIDeckOverlay : MonoBehaviour
{
	/// <summary>
	/// Screen states handled by SetOverlayMode; None is also used to force the next SetOverlayMode
	/// call to redraw.
	/// </summary>
	public enum OverlayMode
	{
		None,
		CardDetails,
		EquipCombo,
		ConfirmCombo,
	}

	/// <summary>
	/// Set only through SetSelectedCardID, which should run before the overlay is enabled, since
	/// OnEnable reads it straight away through ShowCard.
	/// </summary>
	private int m_CardID;
	public GameObject[] m_roots;
	public Text m_EffectName;
	public Text m_Description;
	public Text m_TimerText;
	public GameObject m_timerroot;
	public Button[] m_Buttons;
	public UI3DCard m_Card;
	/// <summary>
	/// Buttons on the combo screens; Start wires index 0 to details, 1 to equip, 2 to cancel and 3
	/// to confirm, so their order in the inspector matters.
	/// </summary>
	public Button[] m_Buttons2;
	public ToggleGroup m_togglegroup;
	public UIDeckComboSlot[] m_comboslots;
	public Text m_ComboName;
	public Text m_ComboDescription;
	public UISplineSprite m_ComboIcon;
	public GameObject m_ComboBlocker;
	/// <summary>
	/// When true, the combo buttons, toggles and player-state subscription are never set up, and
	/// ShowCard shows only the close button.
	/// </summary>
	public Boolean m_StandAloneMode = false;

	/// <summary>
	/// Combo IDs per slot, mirrored from the player state by RefreshCombos; 0 marks an empty slot.
	/// </summary>
	Int32[] m_Combos = new Int32[5];
	/// <summary>
	/// Index of the chosen slot toggle, or -1 when none is chosen; the equip button is enabled only
	/// while it is not -1.
	/// </summary>
	int m_comboslot = -1;
	/// <summary>
	/// Combo granted by the current card; ShowCard clears it to 0 and ShowComboButtons fills it
	/// from the card's reward.
	/// </summary>
	int m_ComboID;
	/// <summary>
	/// Seconds left on the reward cooldown, counted down in Update only after OnTimerRecieved has
	/// set TimerReady.
	/// </summary>
	private float cooldowntimer = 0;
	private Boolean TimerReady = false;
	OverlayMode m_overlaymode = OverlayMode.None;
	private bool cardowned = false;

	public void Start()
	{
		// m_Buttons is indexed by position: 0 closes, 1 unequips and 2 opens the equip screen.
		m_Buttons[0].onClick.AddListener( CloseMenu );
		m_Buttons[1].onClick.AddListener( UnequipCombo );
		m_Buttons[2].onClick.AddListener( ShowEquipComboScreen );
		
		if (!m_StandAloneMode)
		{
			m_Buttons2[0].onClick.AddListener( ShowCardDetailsScreen );
			m_Buttons2[1].onClick.AddListener( EquipCombo );
			m_Buttons2[2].onClick.AddListener( CancelCombo );
			m_Buttons2[3].onClick.AddListener( ConfirmCombo );
			
			ClearComboToggles();
			
			// Every slot toggle reports to onToggle, which reads the toggle group to learn which
			// slot is active.
			for( int i=0; i<m_comboslots.Length; i++ )
			{
				Toggle t = m_comboslots[i].GetToggle();
				t.onValueChanged.AddListener( onToggle );
			}
		}
	}

	/// <summary>
	/// Clears only the first slot holding this card's combo, by assigning combo 0 to it in the
	/// player state, then closes the overlay.
	/// </summary>
	public void UnequipCombo()
	{
		for( int i=0; i<m_Combos.Length; i++ )
		{
			if( m_Combos[i] == m_ComboID )
			{
				//unequip this combo
				PlayerBase.Player.GetPlayerState().AssignCombo( i, 0 );
				break;
			}
		}

		CloseMenu();
	}

    /// <summary>
    /// Previews the choice by writing it into the local copy and the slot visuals only; it reads
    /// m_comboslot as an index, so it relies on the equip button staying disabled while that is -1.
    /// </summary>
    public void EquipCombo()
    {
        m_Combos[m_comboslot] = m_ComboID;
        m_comboslots[m_comboslot].SetCombo(m_ComboID);

        SetOverlayMode(OverlayMode.ConfirmCombo);
    }

    /// <summary>
    /// Throws away a previewed equip: RefreshCombos reloads the slots from the player state,
    /// overwriting what EquipCombo wrote.
    /// </summary>
    public void CancelCombo()
    {
        ClearComboToggles();

        RefreshCombos();

        SetOverlayMode(OverlayMode.EquipCombo);
    }

    /// <summary>
    /// Commits the previewed slot to the player state; with no slot chosen (-1) it does nothing and
    /// the overlay stays open.
    /// </summary>
    public void ConfirmCombo()
    {
        if (m_comboslot >= 0)
        {
            PlayerBase.Player.GetPlayerState().AssignCombo(m_comboslot, m_ComboID);
            CloseMenu();
        }
    }

    public void CloseMenu()
    {
       
        SetOverlayMode(OverlayMode.None);
        UIHelpers.ShowGameObject(gameObject, false );

    }

    /// <summary>
    /// Runs for every toggle change, including toggles switching off, so only the true case is
    /// handled and the active toggle is read from the group.
    /// </summary>
    public void onToggle( Boolean bToggle )
    {
        if( bToggle == true )
        {
            // With the group's one active toggle, the loop matches it to its slot index; e.g. the
            // third slot's toggle sets m_comboslot to 2.
            Toggle activeToggle = m_togglegroup.ActiveToggles().FirstOrDefault();

            if( activeToggle != null )
            {
                for( int i=0; i<m_comboslots.Length; i++ )
                {
                    if( m_comboslots[i].GetToggle() == activeToggle )
                    {
                        m_comboslot = i;
                        UIHelpers.EnableButton(m_Buttons2[1], (m_comboslot != -1) );
                        break;
                    }
                }
            }   
        }
    }

    public void ShowCardDetailsScreen()
    {
        SetOverlayMode( OverlayMode.CardDetails );
    }

    /// <summary>
    /// Fills the combo panel through combo, then ability, then text; if either lookup fails the
    /// panel keeps its previous text and icon.
    /// </summary>
    public void ShowEquipComboScreen()
    {
        SetOverlayMode( OverlayMode.EquipCombo );

        Combo c = GameCore.ComboDatabase.Combo( m_ComboID );
        if( c != null )
        {
            Ability a = GameCoreClient.AbilityManager.GetAbility( c.m_AbilityID );
            if( a != null )
            {
                m_ComboName.text = GameCoreClient.TextDatabase.Text( a.m_PlayerFacingName );
                m_ComboDescription.text = a.m_Description;
                m_ComboIcon.sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(a.m_HudIcon);
            }
        }
    }

    public void ClearComboToggles()
    {
        // Clears the group first, then each toggle by hand, and finally resets m_comboslot so the
        // equip button is disabled.
        m_togglegroup.SetAllTogglesOff();

        for (int i = 0; i < m_comboslots.Length; i++)
        {
            Toggle t = m_comboslots[i].GetToggle();
            t.isOn = false;
        }

        m_comboslot = -1;
        UIHelpers.EnableButton(m_Buttons2[1], (m_comboslot != -1));
    }

	/// <summary>
	/// The timer root is shown only after a cooldown value has arrived; before that bShowTimer
	/// stays false.
	/// </summary>
	public void Update()
	{
		Boolean bShowTimer = false;
		Boolean bShowButton = false;
		Boolean bEnableButton = false;
		if( TimerReady == true )
		{
			// Counts down with frame time and stops at zero, so the display never shows a negative
			// time.
			cooldowntimer -= Time.deltaTime;
			if( cooldowntimer < 0 )
			{
				cooldowntimer = 0;
				bShowTimer = true;
			}
			else
			{
				bShowTimer = true;
			}

			if( m_ComboID != 0 && IsComboEquipped( m_ComboID ) )
			{
				bEnableButton = true;
			}

			// Splits seconds into h:m:s, e.g. 3725 gives 1 hour, 62 % 60 = 2 minutes and 5
			// seconds, shown as 01:02:05.
			int hours = Mathf.FloorToInt(cooldowntimer / 3600);
			int minutes = Mathf.FloorToInt(cooldowntimer / 60 % 60);
			int seconds = Mathf.FloorToInt(cooldowntimer % 60);
			
			m_TimerText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", hours, minutes, seconds);


		}
		UIHelpers.ShowGameObject( m_timerroot, bShowTimer );
		UIHelpers.ShowGameObject( m_Buttons[4].gameObject, bShowButton );
		UIHelpers.EnableButton( m_Buttons[4], bEnableButton );
	}

	/// <summary>
	/// Callback for RequestRewardCooldown; it may arrive after ShowCard returns, and from then on
	/// Update shows the countdown.
	/// </summary>
	public void OnTimerRecieved(float timer)
	{
		cooldowntimer = timer;
		TimerReady = true;
	}

	/// <summary>
	/// Builds the card name and description from card, then reward, then combo ability, keeping the
	/// default text when the card lookup fails; then it chooses the buttons.
	/// </summary>
	public void ShowCard()
	{
		// Cleared first so IsComboEquipped and Update do not treat a combo from the previous card
		// as this card's.
		m_ComboID = 0;

		string cardname = "NO DATA - DESIGN PLEASE FIX";
		string description = "NO DATA - DESIGN PLEASE FIX";
		RewardDefinition r = null;
		CardDefinition cd = GameCore.CardDatabase.CardDefinition( m_CardID );
		if( cd != null )
		{
			cardname = GameCoreClient.TextDatabase.Text(cd.frontFacingName);

			r = GameCore.RewardsDatabase.Reward(cd.reward);
			if (r != null)
			{
				description = GameCoreClient.TextDatabase.Text(r.m_Description);

				if (r.type == RewardDefinition.Type.Combo)
				{
					Combo c = GameCore.ComboDatabase.Combo(r.reward);
					if (c != null)
					{
						Ability a = GameCoreClient.AbilityManager.GetAbility(c.m_AbilityID);
						if (a != null)
						{
							// A combo reward adds the ability's description below the reward
							// description, after a blank line.
							description += "\n\n";
							description += a.m_Description;
						}
					}
				}		
			}
		}

		m_EffectName.text = cardname;
		m_Description.text = description;

		// Unowned cards, cards without a reward and standalone mode get only the close button, and
		// no cooldown is requested for them.
		if (cardowned == false || r == null || m_StandAloneMode == true)
		{
			UIHelpers.ShowButtons(m_Buttons, 1);
		}
		else
		{
			// Asks for the cooldown of this reward type; the reply comes through OnTimerRecieved.
			PlayerBase.Player.GetPlayerState().RequestRewardCooldown(r.type, new Action<float>(OnTimerRecieved));

			if (r.type == RewardDefinition.Type.Combo)
			{
				ShowComboButtons();
			}			
			else
			{
				UIHelpers.ShowButtons(m_Buttons, 1);
			}
		}
	}

	public void ShowComboButtons()
	{
		// Also requests the combo cooldown itself, since it can be called directly as well as from
		// ShowCard.
		PlayerBase.Player.GetPlayerState().RequestRewardCooldown(RewardDefinition.Type.Combo, new Action<float>(OnTimerRecieved));

        Boolean bComboValid = false;
		// Button mask: 5 sets bits 0 and 2 (close and equip); 3 below sets bits 0 and 1 (close and
		// unequip) when the combo is already in a slot.
		int numbuttons = 5;
        CardDefinition cd = GameCore.CardDatabase.CardDefinition(m_CardID);
		if( cd != null )
		{
             RewardDefinition r = GameCore.RewardsDatabase.Reward(cd.reward);
			 if( r != null )
			 {
				 m_ComboID = r.reward;
                Combo c = GameCore.ComboDatabase.Combo(m_ComboID);
				if (c != null)
				{
                    bComboValid = true;
				}
			 }

			 //determine if the card is already one of the player's combos
			 if( IsComboEquipped( m_ComboID ) )
			 {
				 numbuttons = 3;
			 }
		}

		UIHelpers.ShowButtons(m_Buttons, numbuttons );
		// The equip button stays visible but is disabled when the reward's combo is not found in
		// the combo database.
		UIHelpers.EnableButton(m_Buttons[2], bComboValid );
	}

	/// <summary>
	/// Refreshes the 3D card straight away; the text and buttons update only on the next OnEnable
	/// or RefreshCombos.
	/// </summary>
	public void SetSelectedCardID( int CardID, bool _owned )
	{
		m_CardID = CardID;
		m_Card.m_CardID = m_CardID;
		m_Card.Refresh();
		cardowned = _owned;
	}

	public void OnEnable()
	{
		m_overlaymode = OverlayMode.None; //force refresh

		// Timer state is reset on every open, so a cooldown from the previous card is not shown
		// until its own reply arrives.
		UIHelpers.ShowGameObject( m_timerroot, false );

		TimerReady = false;
		cooldowntimer = 0;
		SetOverlayMode( OverlayMode.CardDetails );
		ShowCard();

		if (!m_StandAloneMode)
		{
			// Paired with the removal in OnDisable so that a closed overlay does not receive slot
			// changes.
			PlayerBase.Player.GetPlayerState().AssignedCombos().OnModified += OnComboModified;
		}

		RefreshCombos();
	}

	public void OnDisable()
	{
		if (!m_StandAloneMode)
		{
			PlayerBase.Player.GetPlayerState().AssignedCombos().OnModified -= OnComboModified;
		}
	}

	public void OnComboModified()
	{
		RefreshCombos();
	}

	/// <summary>
	/// Copies each assigned combo into the local array, the slot visuals and the slot's
	/// interactable state (locked slots cannot be chosen), then calls ShowCard so the buttons match
	/// the new slots.
	/// </summary>
	public void RefreshCombos()
	{
		if (!m_StandAloneMode)
		{
			PlayerStateClient player = PlayerBase.Player.GetPlayerState();
			for (int i = 0; i < player.AssignedCombos().Count; i++)
			{
				m_Combos[i] = player.AssignedCombos()[i];
				m_comboslots[i].SetCombo(m_Combos[i]);
				m_comboslots[i].GetToggle().interactable = player.IsComboSlotUnlocked(i);
			}
		}

		ShowCard();
	}

    /// <summary>
    /// Checks the local copy, so it is only as current as the last RefreshCombos or EquipCombo
    /// preview.
    /// </summary>
    public Boolean IsComboEquipped( int ComboID )
    {
        if (ComboID == 0)
        {
            return false; //can never equip 0
        }

		for( int i=0; i<m_Combos.Length; i++ )
		{
			if( m_Combos[i] == ComboID )
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Redraws only when the mode changes; masks pick root 0 for details and root 1 for both combo
	/// screens.
	/// </summary>
	public void SetOverlayMode( OverlayMode mode )
	{
		if( m_overlaymode != mode )
		{
			m_overlaymode = mode;

			if( m_overlaymode == OverlayMode.CardDetails )
			{
				UIHelpers.ShowObjects( m_roots, 1 );
			}
			else if( m_overlaymode == OverlayMode.EquipCombo )
			{
                // Entering slot picking always clears any earlier slot choice and hides the
                // blocker so the toggles can be clicked.
                ClearComboToggles();
                UIHelpers.ShowObjects(m_roots, 2);
                UIHelpers.ShowButtons( m_Buttons2, 3 );
				UIHelpers.ShowGameObject( m_ComboBlocker, false );
			}
            else if (m_overlaymode == OverlayMode.ConfirmCombo)
            {
                // Confirmation reuses the slot-picking root, puts the blocker over the toggles and
                // shows mask 12, bits 2 and 3, the cancel and confirm buttons.
                UIHelpers.ShowObjects(m_roots, 2);
                UIHelpers.ShowGameObject(m_ComboBlocker, true);
                UIHelpers.ShowButtons(m_Buttons2, 12);
            }
        }
	}
}
