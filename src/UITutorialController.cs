using UnityEngine;
using System;
using System.Collections.Generic;


public class UITutorialController : MonoBehaviour
{
	public UIInventory m_inventoryscreen;
	
#region Menu Tutorial	
	[Serializable] public class tutorial
	{
		public GameObject m_TutorialCanvas;
		public Animator m_TutorialAnimController;
	};
	
	[Tutorial]
	public int[] MenuTutorials; // Tutorials for various menu items.
	public tutorial[] m_Tutorials;	
	int m_TutorialIndex = 0;
	
	public string m_IncrementTrigger = "Increment";
	public string m_ResetTrigger = "Reset";	
#endregion

#region Card Tutorial
	public GameObject m_TutorialCanvasRoot;
	public GameObject m_CardTutorialRoot;
	public UITutorialCard[] m_TutorialCards;
#endregion
		
	// is a menu tutorial showing
	bool m_bIsMenuTutorial = false;
	
	// cooldown after the game was paused
    int dirtycooldown = 0;

    // Tutorial IDs
    static int ComboTutorialID = 10230938;
	static int CorestoneTutorialID = 11222403;
	static int FragmentTutorialID = 9153259;
	static int GearTutorialID = 10091783;
	static int CombatPickupTutorialID = 61573561;
	
    // dirty way to determine craft learned
	int dirtyfragmentcount = -1;

    // UITutorialController
    static UITutorialController m_Dialog = null;

    // dirty way to put tuts in the queue, kind of hate it, it's a useful safety cheke though
    static List<int> m_PendingTutorials = new List<int>();
	
	/// <summary>
	/// Registers this instance as the static dialog used by the static entry points; until Start
	/// runs, ShowMenuTutorial, HideMenuTutorial and SwitchOff do nothing.
	/// </summary>
	void Start()
	{		
		m_Dialog = this;// just doing this instead of the awake thing
		m_bIsMenuTutorial = false;
	}

	void SetTutorialComplete(int tutorialID)
	{
		PlayerStateClient playerStateClient = GameCoreClient.PlayerStateClient;
		if(playerStateClient != null)
			playerStateClient.SetTutorialComplete(tutorialID);
	}

    // This method is called by menu buttons to show category specific tutorials.
	public void _ShowMenuTutorial(int tutorialindex)
	{
		// Throws if tutorialindex is outside MenuTutorials; the flag set next keeps
		// EndCardTutorial from unpausing the game.
		int TutorialID = MenuTutorials[tutorialindex];
		m_bIsMenuTutorial = true;
		_ShowCardTutorial(TutorialID);
	}

	public void _HideMenuTutorial()
	{	
		m_bIsMenuTutorial = false;
		UIHelpers.ShowGameObject(m_CardTutorialRoot, false);
        UIHelpers.ShowGameObject(m_TutorialCanvasRoot, false);
    }

	/// <summary>
	/// Only card definitions are shown here; any other tutorial type or an unknown ID is silently
	/// ignored, leaving the game unpaused.
	/// </summary>
	void _ShowCardTutorial(int TutorialID)
	{
        CardTutorialDefinition cardTutorialDefinition = GameCoreClient.TutorialDatabase.Tutorial(TutorialID) as CardTutorialDefinition;
		if(cardTutorialDefinition != null)
		{
			// The game stays paused until EndCardTutorial runs, and Update consumes no queued
			// tutorials while it is paused.
			GameCoreClient.PauseGame(true);
			PopulateCards(cardTutorialDefinition.cards);
			UIHelpers.ShowGameObject(m_TutorialCanvasRoot, true);	
			UIHelpers.ShowGameObject(m_CardTutorialRoot, true);	
			// Completion is recorded as soon as the cards are shown, not when the player closes
			// them.
			SetTutorialComplete(TutorialID);
		}
	}	

	/// <summary>
	/// Supports one to three cards across three slots. Each bit of the mask shows one slot, lowest
	/// bit first: one card uses the middle slot (0x02), two use the outer slots (0x05), three use
	/// all slots (0x07).
	/// </summary>
	void PopulateCards(int[] Cards)
	{
		// Null input, or more than three cards, leaves the mask at zero, so every card slot is
		// hidden.
		int CollapsedHandMask = 0x00;	// 000 - Exact binary value of the discard card combination. For cross combinations etc.
		if(Cards != null)
		{
			int nCards = Cards.Length;
			if(nCards == 1) // MASK 0 10
			{
				CollapsedHandMask = 0x02;
				// Assumes m_TutorialCards has at least three entries, because index 2 is written
				// directly.
				m_TutorialCards[1].m_CardID = Cards[0];
			}

			if(nCards == 2) // MASK 1 01
			{
				CollapsedHandMask = 0x05;
				m_TutorialCards[0].m_CardID = Cards[0];
				m_TutorialCards[2].m_CardID = Cards[1];			
			}

			if(nCards == 3) // MASK 1 11
			{
				CollapsedHandMask = 0x07;				
				m_TutorialCards[0].m_CardID = Cards[0];
				m_TutorialCards[1].m_CardID = Cards[1];			
				m_TutorialCards[2].m_CardID = Cards[2];						
			}				
		}

		// Shifting right one bit per card slot reads the mask from the lowest bit up; any slot
		// past the third always sees zero and is hidden.
		for(int i = 0; i < m_TutorialCards.Length; ++i)
		{
			UIHelpers.ShowGameObject(m_TutorialCards[i].gameObject, (CollapsedHandMask & 0x01) == 0x01);
			CollapsedHandMask >>= 1;
		}
	}

    // Closes the card tutorial and resumes the game unless it was a menu tutorial.
	public void EndCardTutorial()
	{
		UIHelpers.PlayUIAudio_Tap();			
		for(int i = 0; i < m_TutorialCards.Length; ++i)
			UIHelpers.ShowGameObject(m_TutorialCards[i].gameObject, false);	
		
		UIHelpers.ShowGameObject(m_CardTutorialRoot, false);
        UIHelpers.ShowGameObject(m_TutorialCanvasRoot, false);

		// Menu tutorials never paused the game, so only a queued card tutorial resumes play here.
		if(!m_bIsMenuTutorial)
			GameCoreClient.PauseGame(false);	
		
		m_bIsMenuTutorial = false;		
	}

	void _ShowInteractiveTutorial(int tutorialID)
	{	
        int tutindex = -1;
		
        InteractiveTutorialDefinition InteractiveTutorialDefinition = GameCoreClient.TutorialDatabase.Tutorial(tutorialID) as InteractiveTutorialDefinition;
		if(InteractiveTutorialDefinition != null)
		{
			tutindex = InteractiveTutorialDefinition.index;
			m_TutorialIndex = tutindex;
			// The definition's index selects m_Tutorials directly and is kept so AdvanceTutorial
			// and EndTutorial act on the same entry.
			m_Tutorials[m_TutorialIndex].m_TutorialCanvas.SetActive(true);
			m_Tutorials[m_TutorialIndex].m_TutorialAnimController.gameObject.SetActive(true);//show whole tutorial each time, otherwise it will report anim offscreen for the first bit            
			m_Tutorials[m_TutorialIndex].m_TutorialAnimController.enabled = true;	// start tutorial animation
					
			SetTutorialComplete(tutorialID);
			GameCoreClient.PauseGame(true);	
		}
	} 

    // This method advances the active tutorial to the next page
	public void AdvanceTutorial()
	{
	    // Uses the index from the last interactive tutorial shown; if none has been shown it acts
	    // on entry 0.
	    m_Tutorials[m_TutorialIndex].m_TutorialAnimController.SetTrigger(m_IncrementTrigger);
	}

    // Ends an interactive tutorial
	public void EndTutorial()
	{
		// The reset trigger is fired before the animator is disabled, so the walkthrough starts
		// from its first page the next time it is shown.
		m_Tutorials[m_TutorialIndex].m_TutorialAnimController.SetTrigger(m_ResetTrigger);					
		m_Tutorials[m_TutorialIndex].m_TutorialAnimController.enabled = false;
		m_Tutorials[m_TutorialIndex].m_TutorialAnimController.gameObject.SetActive(false);
		m_Tutorials[m_TutorialIndex].m_TutorialCanvas.SetActive(false);
        GameCoreClient.PauseGame(false);
    }
	
	public void _switchoff()
	{
		EndTutorial();
	}

    // This has been added for debug purposes, as a tute can occur server side without client recognising.
    static public void SwitchOff()
	{		
		if(m_Dialog != null)
			m_Dialog._switchoff();
    }

    // CanPlayerEquipGear
    public bool CanPlayerEquipItem(Item item, int playerLevel, CharacterRace playerRace)
    {
        bool canEquip = true;

        int requiredLevel = 0;
        CharacterRace requiredRace = CharacterRace.None;

        if (item != null)
        {
            requiredLevel = item.GetItemLevelRestriction();
            requiredRace = item.GetItemRaceRestriction();
        }

        // If there is a racial requirement that is not met, cannot equip.
        if (requiredRace != CharacterRace.None)
        {
            if (requiredRace != playerRace)
            {
                canEquip = false;
            }
        }

        // If there is a level requirement that is not met, cannot equip.
        if (requiredLevel > 0)
        {
            if (requiredLevel > playerLevel)
            {
                canEquip = false;
            }
        }

        return canEquip;

    }

    // Check if there's a valid item the gear tutorial can display
    private bool PrepareEquipGearTutorial()
    {
        int playerLevel = PlayerBase.Player.GetPlayerState().PlayerLevel;
        CharacterRace playerRace = PlayerBase.Player.GetPlayerState().GetPlayerConfig().race;

        int itemToEquip = -1;

        // Check if there is an item to equip in the inventory.
        for (int i = 0; i < 60; ++i)
        {
            InventoryItem invItem = PlayerBase.Player.GetInventoryItem(InventorySlot.Bag, i);
            if (!invItem.IsEmpty)
            {
                if (invItem.Item(GameCoreClient.UserInventoryClient).IsArmour() || invItem.Item(GameCoreClient.UserInventoryClient).IsTrinket())
                {
                    if (CanPlayerEquipItem(invItem.Item(GameCoreClient.UserInventoryClient), playerLevel, playerRace))
                    {
                        // Cache the index for immediate use
                        itemToEquip = i;
                        break;
                    }
                }
            }
        }

        // If there is a candidate
        if (itemToEquip != -1)
        {
            // If the item is not in the 0 index, we need to move it so that it will be highlighted in the showcase tutorial
            if (itemToEquip > 0)
            {
                // Slot 0 is where the walkthrough highlights the item, so the candidate is moved
                // there before the tutorial plays.
                PlayerBase.Player.GetCharacterInventory().MoveItem(InventorySlot.Bag, itemToEquip, InventorySlot.Bag, 0, 1);
            }

            // Manually set EQUIP tab
            m_inventoryscreen.OnTabClicked(0);

            return true;
        }

        return false;
    }
	
	/// <summary>
	/// After any pause a two-frame cooldown runs before pending tutorials are shown, unless the
	/// queue is already non-empty, which ends the cooldown at once.
	/// </summary>
	public void Update()
	{
		// Queued tutorials are never shown while paused, so only one tutorial is on screen at a
		// time.
		if(GameCoreClient.IsGamePaused())
        {
            dirtycooldown = 2;
            return;
        }

        // dirtycooldown - there is another order dependency like with tutorial server sends
        // and client sends, here NetworkedPlayer will have a template for a while as items etc
        // are setup, but once world loaded, the last thing we could do is a tut, if we do the 
        // above check now, we can pending the tuts and get to them after the cooldown but consuming
        // tuts during cooldown
        if (dirtycooldown > 0)
        {
            if (m_PendingTutorials.Count == 0)
            {
                dirtycooldown--;
                return;
            }

            dirtycooldown = 0;
        }

        PlayerBase Player = PlayerBase.Player;
		if (Player == null)
            return;

        // Tutorial description, this method gets pending tutorials
        //from the queue and attempts to show them.
        ShowPendingTutorial();		
	}

    // This method gets pending tutorials from the queue and attempts to show them on every frame.
	private void ShowPendingTutorial()
	{
		// Only the head of the queue is tried each frame, so tutorials are shown in the order they
		// were added.
		if (m_PendingTutorials.Count > 0)
        {
			int tutorialID = m_PendingTutorials[0];
			TutorialDefinition tutorialDefinition = GameCoreClient.TutorialDatabase.Tutorial(tutorialID);

            // A head whose ID is unknown, or of neither tutorial type, is never removed and blocks
            // the rest of the queue.
            if (tutorialDefinition != null)
            {                
				CardTutorialDefinition cardTutorialDefinition = tutorialDefinition as CardTutorialDefinition;
                if (cardTutorialDefinition != null)
                {
					_ShowCardTutorial(tutorialID);
                    m_PendingTutorials.RemoveAt(0);
                    return;
                }

				InteractiveTutorialDefinition interactiveTutorialDefinition = tutorialDefinition as InteractiveTutorialDefinition;
                if (interactiveTutorialDefinition != null)
                {
                    bool showTut = true;

                    // We need to specially condition the Equip Item tut (index 3) on having a valid gear item.
                    if (interactiveTutorialDefinition.index == 3)
                    {
                        // Prep the equip gear tutorial
                        if (PrepareEquipGearTutorial() == false)
                        {
                            showTut = false;
                        }
                    }

                    if (showTut)
                    {
                        _ShowInteractiveTutorial(tutorialID);
                        m_PendingTutorials.RemoveAt(0);
                    }
                    
                    return;
                }
            }
        }
	} 

    // This method attempts to add tutorials to the queue in the correct order.
	private void TriggerTutorials()
	{
		PlayerStateClient playerStateClient = GameCoreClient.PlayerStateClient;
		UserInventoryClient invClient = GameCoreClient.UserInventoryClient;
		
		if(playerStateClient == null || invClient == null)
			return;
			
		// First check of Combo has happened, and if player is level 5, fire combo tutorial, but mark complete once shown
		if(!IsTutorialComplete(ComboTutorialID) && playerStateClient.PlayerLevel == 5)
		{
			Debug.Log("Firing Combo tutorial...");
			ShowTutorial(ComboTutorialID);
			return;
		}
		
		// Got a Gear item ie. check if an armour or trinket item is in inventory and the tutorial is not completed
		if(!IsTutorialComplete(GearTutorialID) && HasGotArmourItem())	
		{
			Debug.Log("Firing Gear tutorial...");
			ShowTutorial(GearTutorialID);
			return;
		}	
		
		// Got a Corestone item ie. check if a "Corestone" item is in inventory and the tutorial is not completed
		if(!IsTutorialComplete(CorestoneTutorialID) && HasGotCorestoneItem())		
		{
			Debug.Log("Firing Corestone tutorial...");
			ShowTutorial(CorestoneTutorialID);
			// Records the fragment currency when the corestone tutorial fires, so the fragment
			// tutorial only fires after that amount grows. While this is -1, any fragment amount
			// of 0 or more passes that check.
			dirtyfragmentcount = invClient.GetCurrency("Fragment");
			return;			
		}		
		
		// Got a Fragment Item (got defeated ?) so fire off the fragment tutorial
		if(!IsTutorialComplete(FragmentTutorialID) && HasGotCorestoneItem() && invClient.GetCurrency("Fragment") > dirtyfragmentcount)
		{
			Debug.Log("Firing Fragment tutorial...");
			ShowTutorial(FragmentTutorialID);
			return;	
		}	
	}
	
	
	bool HasGotCorestoneItem()
	{
		PlayerBase Player = PlayerBase.Player;	
		// Assumes the bag has 60 slots and that PlayerBase.Player is not null.
		for(int i = 0; i < 60; ++i)
		{
			InventoryItem invItem = Player.GetInventoryItem(InventorySlot.Bag, i);
			if(!invItem.IsEmpty)
			{		
				if(invItem.Item(GameCoreClient.UserInventoryClient).IsCorestone())
					return true;
			}
		}		
		return false;
	}
	
	bool HasGotArmourItem()
	{
		PlayerBase Player = PlayerBase.Player;	
		for (int i = 0; i < 60; ++i)
		{
			InventoryItem invItem = Player.GetInventoryItem(InventorySlot.Bag, i);
			if(!invItem.IsEmpty)
			{		
				if(invItem.Item(GameCoreClient.UserInventoryClient).IsArmour() || invItem.Item(GameCoreClient.UserInventoryClient).IsTrinket())
					return true;
			}
		}			
		return false;
	}

    // Clears the completion of a tutorial and shows it again.
    public static void DebugShowTutorial(int tutorialID)
    {
        PlayerStateClient playerStateClient = GameCoreClient.PlayerStateClient;
        TutorialDefinition tutorialDefinition = GameCoreClient.TutorialDatabase.Tutorial(tutorialID);

        if (playerStateClient != null && tutorialDefinition != null)
        {
            playerStateClient.ClearTutorialComplete(tutorialID);
            ShowTutorial(tutorialID);
        }
    }

    // This is our new high level exposed method called to show Tutorials.
    //It will determine if it's a card tutorial and whether it can be displayed.
    public static void ShowTutorial(int tutorialID)
	{
        TutorialDefinition td = GameCoreClient.TutorialDatabase.Tutorial(tutorialID);

        if (td != null)
		{
            CardTutorialDefinition cardTutorialDefinition = td as CardTutorialDefinition;
			if(cardTutorialDefinition != null)
			{
				Debug.Log("Adding pending Card Tutorial: " + cardTutorialDefinition.name);
				AddPendingTutorial(tutorialID);
				return;
			}

			PlayerStateClient playerStateClient = GameCoreClient.PlayerStateClient;
			
			// Assumes PlayerStateClient is set here; unlike IsTutorialComplete, this path has no
			// null check.
			if(playerStateClient.IsTutorialComplete(tutorialID))
				return;

			InteractiveTutorialDefinition InteractiveTutorialDefinition = td as InteractiveTutorialDefinition;
			if(InteractiveTutorialDefinition != null)
			{
				Debug.Log("Adding pending Interactive Tutorial: " + InteractiveTutorialDefinition.name);
				AddPendingTutorial(tutorialID);
			}
		}
		else
		{
			Debug.LogError("ERROR: NewShowTutorial() Tutorial ID not found: " + tutorialID);
		}
    }
	
	// Add a tutorial
	static void AddPendingTutorial(int tutorialID)
	{
		m_PendingTutorials.Add(tutorialID);
	}
	
	// Force Clear
	public static void ClearPendingTutorials()
	{
		m_PendingTutorials.Clear();
	}
	
	/// <summary>
	/// Returns false while there is no player state, so callers treat the tutorial as not yet done.
	/// </summary>
	public static bool IsTutorialComplete(int tutorialID)
	{
		PlayerStateClient playerStateClient = GameCoreClient.PlayerStateClient;
		if(playerStateClient != null)
			return playerStateClient.IsTutorialComplete(tutorialID);

		return false;
	}

    // This method shows the pickup item tutorial if it hasn't been shown.
    public static void FirePickupTutorialIfRequired()
    {
        if(!IsTutorialComplete(CombatPickupTutorialID))
            ShowTutorial(CombatPickupTutorialID);
    }
	
	// Exposed method for showing a menu tutorial by index
    public static void ShowMenuTutorial(int tutorialindex)
    {
		if(m_Dialog != null)
			m_Dialog._ShowMenuTutorial(tutorialindex);
	}
	
	public static void HideMenuTutorial()
	{
		if(m_Dialog != null)
			m_Dialog._HideMenuTutorial();
	}	
}
