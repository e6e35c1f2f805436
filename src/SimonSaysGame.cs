/*
 * Runs a one- or two-player Simon Says minigame: front-end menus, toy-figure linkup, and a
 * per-frame state machine in Update. InitMiniGame builds four random moves and sets Init. Update
 * then waits three seconds, flashes each move for half a second on both arrow sets, and opens the
 * arrows for input. AddPlayerMove compares each input against the sequence and scores it, while
 * the player controllers report success or failure back through PlayerSuccess and PlayerFail. Once
 * the controllers report ReadyForNextRound, NextRound grows the sequence by one move, or
 * RetryRound replays it after a failure. m_PlayerIDs holds linked figure IDs, with a fixed value
 * meaning unset.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

public class SimonSaysGame : MonoBehaviour
{
	/// <summary>
	/// When false, SetCamera uses a single full-screen player 1 camera even with two players.
	/// </summary>
	public bool m_SplitScreen = true;
	public int m_NumPlayers = 1;

	/// <summary>
	/// Viewport rects are in normalized screen units; the defaults split the screen into left and
	/// right halves.
	/// </summary>
	public Rect m_Player1CameraRect = new Rect(0.0f, 0.0f, 0.5f, 1.0f);
	public Rect m_Player2CameraRect = new Rect(0.5f, 0.0f, 0.5f, 1.0f);
	
	public CharacterRace m_Player1Race = CharacterRace.Tyrax;
	public CharacterRace m_Player2Race = CharacterRace.Mako;

	public Camera m_Player1Camera = null;
	public Camera m_Player2Camera = null;

	public SimonSaysPlayerController m_Player1Controller = null;
	public SimonSaysPlayerController m_Player2Controller = null;

	public GameObject m_Player1Root = null;
	public GameObject m_Player2Root = null;

	public GameObject m_HUDCentreBar = null;
	public GameObject m_HUDFrontEnd = null;
	public GameObject m_HUDOnePlayer = null;
	public GameObject m_HUDTwoPlayer = null;
	public GameObject m_HUDInGame = null;
	public GameObject m_HUDPlayer1Score = null;
	public GameObject m_HUDPlayer2Score = null;
	public GameObject m_HUDPaused = null;

	public GameObject m_HUDFeedbackTextBoxP1 = null;
	public GameObject m_HUDFeedbackTextBoxP2 = null;
	public GameObject m_HUDFeedbackContentP1 = null;
	public GameObject m_HUDFeedbackContentP2 = null;

	public Text m_HUDFeedbackTextP1 = null;
	public Text m_HUDFeedbackTextP2 = null;

	public GameObject m_HUDDirectionsP1 = null;
	public GameObject m_HUDDirectionsP2 = null;

	Text m_Player1ScoreText = null;
	Text m_Player2ScoreText = null;

	/// <summary>
	/// Shown through UIHelpers.ShowObjects with the id DoOnePlayerToyLinkup picks: 1 while
	/// connecting, 2 once a figure can start the game.
	/// </summary>
	public GameObject[] m_SinglePlayerConnectingRoots;
	public Text m_SinglePlayerConnectedText;

	/// <summary>
	/// Selected with a combined id from DoTwoPlayerToyLinkup: 1, 2 or 4 for player 1 and 8, 16 or
	/// 32 for player 2.
	/// </summary>
	public GameObject[] m_TwoPlayerConnectingRoots;
	public Text[] m_TwoPlayerToyConnectedText;

	/// <summary>
	/// Target sequence; each entry is 0 to 3 and indexes the arrow arrays. m_MovePosition is the
	/// entry being flashed during ShowSequence.
	/// </summary>
	List<int> m_Moves = new List<int>();
	int m_MovePosition = 0;
	public enum GameFlowMode
	{
		FrontEnd,
		Init,
		WaitPreShowSequence,
		ShowSequence,
		PlayerGetReady,
		PlayerDoSequence,
		PlayerResults,
	};

	public GameObject[] m_Player1Arrows;
	public GameObject[] m_Player2Arrows;

	/// <summary>
	/// Seconds each move stays on display before the next one flashes.
	/// </summary>
	float m_MoveDisplayTimer = 0.5f;

	/// <summary>
	/// Inputs made this round, checked against the matching prefix of m_Moves.
	/// </summary>
	List<int> m_Player1Sequence = new List<int>();
	List<int> m_Player2Sequence = new List<int>();
	
	int m_Player1Score = 0;
	int m_Player2Score = 0;
	
	/// <summary>
	/// Set by PlayerFail and cleared by PlayerSuccess; Update reads them to choose NextRound or
	/// RetryRound.
	/// </summary>
	bool m_Player1Failed = false;
	bool m_Player2Failed = false;


	public void Awake()
	{
		// m_Instance lets the static ToggleTouchInput reach the live game; OnDisable clears it.
		m_Instance = this;
		m_AllowTouchInput = false;
	}
	
	public void OnEnable()
	{
		// Keeps the device screen awake while the game is enabled; OnDisable restores the system
		// setting.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}
	
	public void OnDisable()
	{
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		m_Instance = null;
	}
	
	public void Start()
	{
		GameCoreClient.InputHub.GetTouchDown(true);
		UIHelpers.ShowGameObject(m_HUDCentreBar, false);
		
		InitTouchInput();
		InitUI();
		ResetPlayerIDs();

		m_GameFlowMode = GameFlowMode.FrontEnd;

		GameCoreClient.AudioManager.PlayMusic( "SlimeAttackMusic", 1f, 0.5f, false, false );

		// Both score HUDs need a child named ScoreText, because Update writes these texts every
		// frame.
		m_Player1ScoreText = m_HUDPlayer1Score.FindChildGameObjectByName("ScoreText", true ).GetComponent<Text>();
		m_Player2ScoreText = m_HUDPlayer2Score.FindChildGameObjectByName("ScoreText", true ).GetComponent<Text>();

	}

	// Initialise the minigame
	public void InitMiniGame()
	{
		// Called by the start methods once a race is chosen; m_NumPlayers must already be set by
		// OnClickOnePlayer or OnClickTwoPlayer.
		UIHelpers.ShowGameObject(m_HUDInGame, true);	// Show the in game HUD

		m_GameFlowMode = GameFlowMode.Init;

		SetCharacters(m_NumPlayers);
		SetCamera(m_NumPlayers);

		UIHelpers.ShowGameObject(m_HUDPlayer1Score, false);
		UIHelpers.ShowGameObject(m_HUDPlayer2Score, false);

		UIHelpers.ShowGameObject(m_HUDDirectionsP1, false);
		UIHelpers.ShowGameObject(m_HUDDirectionsP2, false);
		UIHelpers.ShowGameObject(m_HUDFeedbackTextBoxP1, false);
		UIHelpers.ShowGameObject(m_HUDFeedbackTextBoxP2, false);

		if (m_NumPlayers==1)
		{
			UIHelpers.ShowGameObject(m_HUDCentreBar, false);
			UIHelpers.ShowGameObject(m_HUDPlayer1Score, true);

			UIHelpers.ShowGameObject(m_HUDDirectionsP1, true);
			UIHelpers.ShowGameObject(m_HUDFeedbackTextBoxP1, true);
		}
		else
		{
			UIHelpers.ShowGameObject(m_HUDCentreBar, true);
			UIHelpers.ShowGameObject(m_HUDPlayer1Score, true);
			UIHelpers.ShowGameObject(m_HUDPlayer2Score, true);

			UIHelpers.ShowGameObject(m_HUDDirectionsP1, true);
			UIHelpers.ShowGameObject(m_HUDDirectionsP2, true);
			UIHelpers.ShowGameObject(m_HUDFeedbackTextBoxP1, true);
			UIHelpers.ShowGameObject(m_HUDFeedbackTextBoxP2, true);
		}

		UIHelpers.ShowGameObject(m_HUDFrontEnd, false);
		UIHelpers.ShowGameObject(m_HUDOnePlayer, false);
		UIHelpers.ShowGameObject(m_HUDTwoPlayer, false);

		UIHelpers.ShowGameObject(m_HUDFeedbackContentP1, false);
		UIHelpers.ShowGameObject(m_HUDFeedbackContentP2, false);

		// The arrows stay non-interactive until the whole sequence has been shown.
		EnableArrowsTouch(0, false);
		EnableArrowsTouch(1, false);

		// make a new sequence of moves
		m_Moves.Clear();
		// Random.Range with int bounds excludes the maximum, so each move is 0 to 3.
		m_Moves.Add(UnityEngine.Random.Range(0,4));
		m_Moves.Add(UnityEngine.Random.Range(0,4));
		m_Moves.Add(UnityEngine.Random.Range(0,4));
		m_Moves.Add(UnityEngine.Random.Range(0,4));

		// start game state
		m_GameFlowMode = GameFlowMode.Init;
		// Three seconds are spent in WaitPreShowSequence before the first flash.
		m_GameFlowTimer = 3.0f;
		m_Player1Score = 0;
		m_Player2Score = 0;

		m_Player1Failed = false;
		m_Player2Failed = false;
	}

	public void NextRound()
	{
		// Earlier moves are kept, so each passed round adds one move (4, then 5, then 6); scores
		// carry over.
		m_Moves.Add(UnityEngine.Random.Range(0,4));

		m_GameFlowMode = GameFlowMode.Init;
		m_GameFlowTimer = 3.0f;

		UIHelpers.ShowGameObject(m_HUDFeedbackContentP1, false);
		UIHelpers.ShowGameObject(m_HUDFeedbackContentP2, false);

	}

	public void RetryRound()
	{
		// The sequence is unchanged, so the same moves are shown again.
		m_GameFlowMode = GameFlowMode.Init;
		m_GameFlowTimer = 3.0f;

		UIHelpers.ShowGameObject(m_HUDFeedbackContentP1, false);
		UIHelpers.ShowGameObject(m_HUDFeedbackContentP2, false);
	}

	// Setup the UI
	public void InitUI()
	{
		// The front end uses only the player 1 camera, at full screen.
		SetCamera(1);
	
		UIHelpers.ShowGameObject(m_HUDFrontEnd, true);
		UIHelpers.ShowGameObject(m_HUDCentreBar, false);
		UIHelpers.ShowGameObject(m_HUDOnePlayer, false);
		UIHelpers.ShowGameObject(m_HUDTwoPlayer, false);
		UIHelpers.ShowGameObject(m_HUDInGame, false);

		UIHelpers.ShowGameObject(m_HUDFeedbackTextBoxP1, false);
		UIHelpers.ShowGameObject(m_HUDFeedbackTextBoxP2, false);

		UIHelpers.ShowGameObject(m_HUDDirectionsP1, false);
		UIHelpers.ShowGameObject(m_HUDDirectionsP2, false);

		UIHelpers.ShowGameObject(m_Player1Root, false);
		UIHelpers.ShowGameObject(m_Player2Root, false);

		// Clears linked figures, so the connect screens start over.
		ResetPlayerIDs();

		m_InGame = false;
		m_IsPaused = false;
	}
	
	public void InitTouchInput()
	{
	}
	
	// Is the game session running
	public bool IsInGame()
	{
		return m_InGame;
	}

	// Return the game session's timer
	public float GetTimeRemaining()
	{
		return m_GameTimer;
	}

	// Sets up the game based on the number of players
	public void SetCharacters(int numPlayers)
	{
		UIHelpers.ShowGameObject(m_Player1Root, false);
		UIHelpers.ShowGameObject(m_Player2Root, false);
		if (numPlayers==1)
		{
			UIHelpers.ShowGameObject(m_Player1Root, true);
			m_Player1Controller.SetCharacterRace(m_Player1Race);
			m_Player1Controller.SetPlayerNumber(0);
		}
		else
		{
			UIHelpers.ShowGameObject(m_Player1Root, true);
			UIHelpers.ShowGameObject(m_Player2Root, true);
			m_Player1Controller.SetCharacterRace(m_Player1Race);
			m_Player2Controller.SetCharacterRace(m_Player2Race);
			m_Player1Controller.SetPlayerNumber(0);
			m_Player2Controller.SetPlayerNumber(1);
		}
	}

	// Sets up the cameras based on the number of players
	public void SetCamera(int numPlayers)
	{
		Vector3 targetPosition = Vector3.zero;
		// The player 1 rect becomes the whole screen and the player 2 camera is turned off.
		if (numPlayers==1||m_SplitScreen==false)
		{
			Rect camrect = m_Player1Camera.rect;
			camrect.x = 0.0f;
			camrect.y = 0.0f;
			camrect.width = 1.0f;
			camrect.height = 1.0f;
			m_Player1Camera.rect = camrect;
			m_Player1Controller.SetCamera(m_Player1Camera);
			m_Player2Camera.enabled = false;

		}
		else
		{
			m_Player1Camera.rect = m_Player1CameraRect;
			m_Player1Camera.enabled = true;
			m_Player1Controller.SetCamera(m_Player1Camera);

			m_Player2Camera.rect = m_Player2CameraRect;
			m_Player2Camera.enabled = true;
			m_Player2Controller.SetCamera(m_Player2Camera);
		}
	}

	[Expose("MiniGame")]
	public static void TouchControls()
	{
		ToggleTouchInput();
	}

	public static void ToggleTouchInput()
	{
		m_AllowTouchInput = !m_AllowTouchInput;
		// With no enabled game, only the static flag flips.
		if (m_Instance!=null)
			m_Instance.InitTouchInput();
	}
	
	public void ResetPlayerIDs() 
	{
		// This value marks a slot as having no linked figure. The linkup and reconnect code
		// compares against the same literal, so all uses must match.
		m_PlayerIDs[0] = 16045690984833335023;	// Random Number
		m_PlayerIDs[1] = 16045690984833335023;	// Random Number
	}

	public void Update()
	{
		// Update the connected toies
		DoOnePlayerToyLinkup();
		DoTwoPlayerToyLinkup();

		m_Player1ScoreText.text = m_Player1Score.ToString();
		m_Player2ScoreText.text = m_Player2Score.ToString();

		// The state checks below are separate ifs, not else-ifs. Init therefore calls RoundStart
		// and falls straight into WaitPreShowSequence, whose timer starts counting in the same
		// frame.
		if (m_GameFlowMode==GameFlowMode.Init)
		{
			m_Player1Controller.RoundStart();

			if (m_NumPlayers==2)
				m_Player2Controller.RoundStart();

			m_GameFlowMode = GameFlowMode.WaitPreShowSequence;
		}

		if (m_GameFlowMode==GameFlowMode.WaitPreShowSequence)
		{
			m_GameFlowTimer -= Time.deltaTime;
			if (m_GameFlowTimer<=0.0f)
			{
				m_MoveDisplayTimer = 0.5f;
				m_MovePosition = 0;
				m_GameFlowMode = GameFlowMode.ShowSequence;
				m_Shown = false;

				// Both arrow sets are shown and flashed even in one-player mode.
				ShowArrows(0, true);
				ShowArrows(1, true);
			}
		}

		if (m_GameFlowMode==GameFlowMode.ShowSequence)
		{
			// m_Shown makes each move flash once, at the start of its half-second window.
			if (m_Shown==false)
			{
				FlashArrow(0, m_Moves[m_MovePosition]);
				FlashArrow(1, m_Moves[m_MovePosition]);
				m_Shown=true;
			}
			m_MoveDisplayTimer -= Time.deltaTime;
			if (m_MoveDisplayTimer<=0.0f)
			{
				m_Shown = false;
				m_MovePosition++;
				m_MoveDisplayTimer = 0.5f;

				// With four moves, the fourth timeout raises m_MovePosition to 4 and input opens.
				if (m_MovePosition>=m_Moves.Count)
				{
					// the sequence has all been displayed

					EnableArrowsTouch(0, true);
					EnableArrowsTouch(1, true);

					m_GameFlowMode = GameFlowMode.PlayerDoSequence;

					m_Player1Controller.InputStart();
					m_Player1Sequence.Clear();

					if (m_NumPlayers==2) {
						m_Player2Controller.InputStart();
						m_Player2Sequence.Clear();
					}
				}
			}
		}
		
		if (m_GameFlowMode==GameFlowMode.PlayerDoSequence)
		{
			// In two-player mode both controllers must be ready, and a failure by either player
			// makes both retry.
			if (m_NumPlayers==1) {
				if (m_Player1Controller.ReadyForNextRound()) {
					if (m_Player1Failed==false) {
						NextRound();
					}
					else {
						RetryRound();
					}
				}
			}
			if (m_NumPlayers==2) {
				if (m_Player1Controller.ReadyForNextRound() && m_Player2Controller.ReadyForNextRound()) {
					if (m_Player1Failed==false && m_Player2Failed==false)
						NextRound();
					else
						RetryRound();
				}
			}
		}


		// Update the game
		if((!m_IsPaused) && m_InGame)
        {
			// Check if either players toy is disconnected
			for(int i=0; i<m_PlayerIDs.Length; ++i)
			{
				// Only slots holding a linked figure are checked; a figure that has dropped from
				// the connected list gets a reconnect attempt.
				if(m_PlayerIDs[i] != 16045690984833335023)	// Is set
				{
					if(GetFigure(m_PlayerIDs[i]) == null)	// Is disconnected
					{
						// Try to reconnect
						m_ToyConnector.AutoReconnectFigure(m_PlayerIDs[i]);
					}
				}
			}
			m_GameTimer -= Time.deltaTime;
			// The timer is clamped to zero and the game paused once it goes negative.
			if(m_GameTimer < 0)
			{
				m_GameTimer = 0;
				// Timer ran out, game is over!
                m_IsPaused = true;
			}
		}
	}

	public void EnableArrowsTouch(int playernumber, bool enabled)
	{
		// Player number 0 selects player 1's arrows and any other value selects player 2's. Arrows
		// without a Button are skipped.
		if (playernumber==0)
		{
			for (int i=0; i<m_Player1Arrows.Length; i++)
			{
				Button arrowbutton = m_Player1Arrows[i].GetComponent<Button>();

				if (arrowbutton!=null) {
					arrowbutton.interactable = enabled;
				}
			}
		}
		else
		{
			for (int i=0; i<m_Player2Arrows.Length; i++)
			{
				Button arrowbutton = m_Player2Arrows[i].GetComponent<Button>();
				
				if (arrowbutton!=null) {
					arrowbutton.interactable = enabled;
				}
			}
		}
	}
	
	public void ShowArrows(int playernumber, bool visible)
	{
		if (playernumber==0)
		{
			for (int i=0; i<m_Player1Arrows.Length; i++)
			{
				UIHelpers.ShowGameObject(m_Player1Arrows[i], visible);
			}
		}
		else
		{
			for (int i=0; i<m_Player2Arrows.Length; i++)
			{
				UIHelpers.ShowGameObject(m_Player2Arrows[i], visible);				
			}
		}
	}

	public void FlashArrow(int playernumber, int move)
	{
		Animator arrowanimator;

		if (playernumber==0) {
			// The move indexes the arrow array directly, so each array needs at least four entries
			// for moves 0 to 3.
			arrowanimator = m_Player1Arrows[move].GetComponent<Animator>();
		} else {
			arrowanimator = m_Player2Arrows[move].GetComponent<Animator>();
		}

		if (arrowanimator!=null)
			arrowanimator.Play("Flash");


	}
	
	/// <summary>
	/// Plays only the pressed visual; the move itself is recorded through AddPlayerMove.
	/// </summary>
	public void PressedArrow(int playernumber, int move)
	{
		Animator arrowanimator;
		
		if (playernumber==0) {
			arrowanimator = m_Player1Arrows[move].GetComponent<Animator>();
		} else {
			arrowanimator = m_Player2Arrows[move].GetComponent<Animator>();
		}
		
		if (arrowanimator!=null)
			arrowanimator.Play("Pressed");
	}

	/// <summary>
	/// Appends the input, then rechecks the whole prefix against m_Moves, so each input index must
	/// stay below m_Moves.Count. Each correct input scores 10, and completing the sequence adds
	/// 100: four correct moves give 40 + 100 = 140. A wrong input scores nothing and calls the
	/// controller's PlayerFail. Any further input fails again, because the wrong entry stays in the
	/// list.
	/// </summary>
	public void AddPlayerMove(int playernumber, int move)
	{
		// evaluate
		if (playernumber==0)
		{
			m_Player1Sequence.Add(move);

			bool fail = false;
			// step through sequence and make sure the input sequence up to now is correct
			for (int i=0; i<m_Player1Sequence.Count; i++)
			{
				if (m_Player1Sequence[i]!=m_Moves[i])
				{
					m_Player1Controller.PlayerFail();
					fail = true;
					break;
				}
			}

			if (fail==false)
				m_Player1Score+=10;

			if (fail==false && m_Player1Sequence.Count==m_Moves.Count) {
				m_Player1Controller.PlayerSuccess();
				m_Player1Score+=100;
			}
		}
		else
		{
			m_Player2Sequence.Add(move);


			bool fail = false;
			// step through sequence and make sure the input sequence up to now is correct
			for (int i=0; i<m_Player2Sequence.Count; i++)
			{
				if (m_Player2Sequence[i]!=m_Moves[i])
				{
					m_Player2Controller.PlayerFail();
					fail = true;
					break;
				}
			}


			if (fail==false)
				m_Player2Score+=10;

			if (fail==false && m_Player2Sequence.Count==m_Moves.Count) {
				m_Player2Controller.PlayerSuccess();
				m_Player2Score+=100;
			}
		}
	}

	/// <summary>
	/// Player numbers other than 0 and 1 change nothing.
	/// </summary>
	public void PlayerSuccess(int playerNumber)
	{
		string message = "AMAZING!";

		if (playerNumber==0)
		{
			UIHelpers.ShowGameObject(m_HUDFeedbackContentP1,true);
			m_HUDFeedbackTextP1.text = message;
			
			m_Player1Failed = false;
		}
		else if (playerNumber==1)
		{
			UIHelpers.ShowGameObject(m_HUDFeedbackContentP2,true);
			m_HUDFeedbackTextP2.text = message;
			
			m_Player2Failed = false;
		}
	}

	/// <summary>
	/// Sets the failed flag, which makes Update choose RetryRound once the controllers are ready.
	/// </summary>
	public void PlayerFail(int playerNumber)
	{
		string message = "DOH! UNLUCKY";

		if (playerNumber==0)
		{
			UIHelpers.ShowGameObject(m_HUDFeedbackContentP1,true);
			m_HUDFeedbackTextP1.text = message;
			
			m_Player1Failed = true;
		}
		else if (playerNumber==1)
		{
			UIHelpers.ShowGameObject(m_HUDFeedbackContentP2,true);
			m_HUDFeedbackTextP2.text = message;
			
			m_Player2Failed = true;
		}
	}
		
	public void DoOnePlayerToyLinkup()
	{
		// Runs only while the one-player connect screen is active. The first connected figure is
		// linked once; after that, holding button 0 or 1 on it starts the game with its race.
		if(m_HUDOnePlayer.activeInHierarchy)
		{
			int showId = 1;	// Select/Connecting
			
			m_ToyConnector.AutoConnectFigures(1);
			ReadOnlyCollection<MiniGameFigure> figures = m_ToyConnector.GetConnectedFigures();
			if(figures != null && figures.Count > 0)
			{
				// Toy connected, don't allow connecting to anything else
				if(m_PlayerIDs[0] == 16045690984833335023)
				{
					m_PlayerIDs[0] = figures[0].figure.FigureId.Id;	// Is set
					string text = GameCoreClient.TextDatabase.Text("MiniGameConnected");
					m_SinglePlayerConnectedText.text = text.Replace("{0}", UITextHelpers.GetRaceString(figures[0].Race));
				}
				else
				{
					MiniGameFigure figure = GetFigure(m_PlayerIDs[0]);
					if(figure != null)
					{
						showId = 2;	// Start
						if(figure.IsButtonDown(0) || figure.IsButtonDown(1))
						{
							StartGameUsingToy(figure.Race);
						}
					}
				}
			} else {
				// Show select toy...
			}
			UIHelpers.ShowObjects(m_SinglePlayerConnectingRoots, showId);
		}
	}
	
	public void DoTwoPlayerToyLinkup()
	{
		if(m_HUDTwoPlayer.activeInHierarchy)
		{
			int player1ShowId = 1;	// Player 1 Select/Connecting
			int player2ShowId = 8;	// Player 2 Select/Connecting
			
			m_ToyConnector.AutoConnectFigures(2);
			
			ReadOnlyCollection<MiniGameFigure> figures = m_ToyConnector.GetConnectedFigures();

			if(figures != null && figures.Count > 0)
			{
				// Player 1...
				if(m_PlayerIDs[0] == 16045690984833335023)
				{
					m_PlayerIDs[0] = figures[0].figure.FigureId.Id;	// Is set
					string text = GameCoreClient.TextDatabase.Text("MiniGameConnected");
					m_TwoPlayerToyConnectedText[0].text = text.Replace("{0}", UITextHelpers.GetRaceString(figures[0].Race));
				}
				else
				{
					player1ShowId = 4;	// Player 1 Start

					MiniGameFigure figure = GetFigure(m_PlayerIDs[0]);
					if(figure != null)
					{
						if(figure.IsButtonDown(0) || figure.IsButtonDown(1))
						{
							// Readiness and race go into static fields, so a player stays ready
							// across frames while the other one presses.
							race1 = figure.Race;
							p1ready = true;
						}
					}
				}

				// Player 2...
				if(figures.Count > 1)
				{
					if(m_PlayerIDs[1] == 16045690984833335023)
					{					
						m_PlayerIDs[1] = figures[1].figure.FigureId.Id;	// Is set
						string text = GameCoreClient.TextDatabase.Text("MiniGameConnected");
						m_TwoPlayerToyConnectedText[1].text = text.Replace("{0}", UITextHelpers.GetRaceString(figures[1].Race));
					}
					else
					{
						player2ShowId = 32;	// Player 2 Start
						
						MiniGameFigure figure = GetFigure(m_PlayerIDs[1]);
						if(figure != null)
						{
							if(figure.IsButtonDown(0) || figure.IsButtonDown(1))
							{
								race2 = figure.Race;
								p2ready = true;
							}
						}
					}
				}

				// The game starts only once both linked figures have pressed a button.
				if(p1ready && p2ready) StartGameUsingToy(race1, race2);
			}

			// Ready states replace the start ids, so with both ready the id is 2 | 16 = 18.
			if(p1ready) player1ShowId = 2;
			if(p2ready) player2ShowId = 16;
			UIHelpers.ShowObjects(m_TwoPlayerConnectingRoots, player1ShowId | player2ShowId);
		}
		else
		{
			// Leaving the two-player screen clears readiness, so both players must press again
			// after coming back.
			race1 = CharacterRace.None;
			race2 = CharacterRace.None;
			p1ready = false;
			p2ready = false;
		}
	}

	/// <summary>
	/// Linear search of the connected figures by ID; returns null when the figure is absent or the
	/// list is null or empty.
	/// </summary>
	public MiniGameFigure GetFigure(ulong figureid)
	{
		ReadOnlyCollection<MiniGameFigure> figures = m_ToyConnector.GetConnectedFigures();
		if (figures != null && figures.Count > 0) 
		{
			for(int i = 0; i < figures.Count; ++i)
			{
				if(figures[i].figure.FigureId.Id == figureid)
				{
					return figures[i];
				}
			}
		}
		return null;
	}

	public MiniGameFigure GetPlayerFigure(int index)
	{
		return GetFigure(m_PlayerIDs[index]);
	}
	
	/// <summary>
	/// The static flag also stops Update's reconnect checks and game timer.
	/// </summary>
	public void Pause()
	{
		m_IsPaused = true;
		
		UIHelpers.ShowGameObject(m_HUDPaused, true);
		Debug.Log("Minigame Paused");
	}
	
	public void UnPause()
	{
		m_IsPaused = false;
		
		UIHelpers.ShowGameObject(m_HUDPaused, false);
		Debug.Log("Minigame UnPaused");
	}

	public int GetNumPlayers()
	{
		return m_NumPlayers;
	}
	
	
	
	// UI stuff
	
	public void OnClickOnePlayer()
	{
		m_NumPlayers = 1;
		
		UIHelpers.ShowGameObject(m_HUDFrontEnd, false);
		UIHelpers.ShowGameObject(m_HUDOnePlayer, true);
	}
	
	
	public void OnClickTwoPlayer()
	{
		m_NumPlayers = 2;
		
		UIHelpers.ShowGameObject(m_HUDFrontEnd, false);
		UIHelpers.ShowGameObject(m_HUDTwoPlayer, true);
	}
	
	public void OnClickExitMinigame()
	{
		GameCoreClient.QuitToTitle();
	}
		
	public void OnClickBackToFrontEnd()
	{
		InitUI();
	}
	
	public void StartSinglePlayerAsTyrax()
	{
		m_PlayerIDs[0] = 16045690984833335023;	// Random Number
		m_Player1Race = CharacterRace.Tyrax;
		InitMiniGame();
	}
	public void StartSinglePlayerAsMari()
	{
		m_PlayerIDs[0] = 16045690984833335023;	// Random Number
		m_Player1Race = CharacterRace.Mako;
		InitMiniGame();
	}
	
	/// <summary>
	/// The one-player toy start; only player 1's race is replaced.
	/// </summary>
	public void StartGameUsingToy(CharacterRace race)
	{
		m_Player1Race = race;
		InitMiniGame();
	}
	
	public void StartGameUsingToy(CharacterRace race1, CharacterRace race2)
	{
		m_Player1Race = race1;
		m_Player2Race = race2;
		InitMiniGame();
	}
	static SimonSaysGame m_Instance = null;
	public static bool m_AllowTouchInput;
	public static bool m_IsPaused;

	public MiniGameFigureConnector m_ToyConnector;
	
	private ulong[] m_PlayerIDs = new ulong[2];
	private bool m_InGame;

	private float m_GameTimer;
	private GameFlowMode m_GameFlowMode;
	private float m_GameFlowTimer;
	private bool m_Shown;

	/// <summary>
	/// Static, so these values are shared by every instance and outlive a disabled game.
	/// </summary>
	private static CharacterRace race1, race2;
	private static bool p1ready, p2ready;
}
