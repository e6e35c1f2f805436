using UnityEngine;
using System;
using Framework;
using UnityEngine.UI;

/// <summary>
/// Runs the slime minigame for one or two players, joined by toy figures or by touch. It is driven
/// from Update, and the static IsPaused flag gates all spawning and the countdown.
/// </summary>
public class WackaMoleGame : MonoBehaviour
{
	/**
	 * The Map ID that's looked up for this object when it gets created.
	 */
	[Map]
	public int MapID;

	/**
	 * The mapdef for the map this object represents.
	 * Used for messing with booleans when the map is loaded and unloaded.
	 */
	public MiniGameDefinition mapdef;

	
	// These curves describe at different points in the game, how long the next slime will be on screen for in seconds.
	public AnimationCurve m_SlimeRespawnMin;
	public AnimationCurve m_SlimeRespawnMax;
	/// <summary>
	/// Read from the map definition in Start. The difficulty curves are sampled at 0..1 across this
	/// span.
	/// </summary>
	float TimerMax;

	//Despanw timers
	public AnimationCurve m_BlueSlimeDespawnMin;
	public AnimationCurve m_BlueSlimeDespawnMax;
	
	public AnimationCurve m_CyanSlimeDespawnMin;
	public AnimationCurve m_CyanSlimeDespawnMax;
	
	public AnimationCurve m_GreenSlimeDespawnMin;
	public AnimationCurve m_GreenSlimeDespawnMax;
	
	public AnimationCurve m_RedSlimeDespawnMin;
	public AnimationCurve m_RedSlimeDespawnMax;

	// Whether we can use touch input or not. Only allow when running in Editor or the touch control visual aid
	// Is on.
	public static bool m_allowtouchinput = false;

	// When it's true, we're paused. Things that reference this should stop doing anything.
	public static bool IsPaused = false;

	// Whether or not we are currently in game.
	bool InGame = false;

	// The available slimes controller components on objects in the scene.
	public SlimeController[] m_Slimes;
	public GameObject m_PauseRoot;
	public MiniGameFigureConnector m_ToyConnector;

	public GameObject m_FrontendCanvas;
	public GameObject[] m_InputCanvas;
	public GameObject m_OnePlayerUI;
	public GameObject m_TwoPlayerUI;
	public GameObject m_InGameUI;
	public GameObject m_CountdownUI;

	// current number of players active.
	private int m_numplayers;
	public GameObject m_p1Score;
	public GameObject m_p2Score;

	public UICameraBlender m_camerablender;
	public Transform GamePlayRoot;
	public GameObject Player1Root;
	public GameObject Player2Root;

	public GameObject[] m_SinglePlayerConnectingRoots;
	public Text m_SinglePlayerConnectedText;

	public Text m_TimerText;

	public GameObject[] m_TwoPlayerConnectingRoots;

	public GameObject m_GameOverRoot;
	public Text[] m_TwoPlayerToyConnectedText;

	public GameObject[] m_FrontendInputCanvas;

	public RobotArm m_Characters1;
	public RobotArm m_Characters2;

	// The id used when no toy is assigned to a player.
	private const ulong NoPlayerID = 0xDEADBEEFDEADBEEF;

	ulong[] m_playerIDs = new ulong[2];

	float m_gametimer = 0;


	[SFX]
	public int[] m_soundIDs;

	/// <summary>
	/// Index 0 uses the cyan curves, 1 red and 2 green, and any other index falls through to blue.
	/// Outside a game this returns a flat 2..4 seconds.
	/// </summary>
	public float GetDespawnTimer(int SlimeColourIndex)
	{
		float min = 2;
		float max = 4;


		if( InGame == false )
		{
			return UnityEngine.Random.Range(min, max);
		}

		// This is the fraction of the game already elapsed. With TimerMax 60 and 15 seconds left,
		// Remap gives 0.25, so the curves are sampled at 0.75.
		float livecounter = 1.0f - Mathf.Clamp01(UIHelpers.Remap(m_gametimer, 0, TimerMax, 0, 1));

		// Ok, we're in game. We need to adapt based on our time left.
		if (SlimeColourIndex == 0)
		{
			min = m_CyanSlimeDespawnMin.Evaluate(livecounter);
			max = m_CyanSlimeDespawnMax.Evaluate(livecounter);
		}
		else if( SlimeColourIndex == 1) // red
		{
			min = m_RedSlimeDespawnMin.Evaluate(livecounter);
			max = m_RedSlimeDespawnMax.Evaluate(livecounter);
		}
		else if (SlimeColourIndex == 2) // green
		{
			min = m_GreenSlimeDespawnMin.Evaluate(livecounter);
			max = m_GreenSlimeDespawnMax.Evaluate(livecounter);
		}
		else // blue
		{
			min = m_BlueSlimeDespawnMin.Evaluate(livecounter);
			max = m_BlueSlimeDespawnMax.Evaluate(livecounter);
		}

		return UnityEngine.Random.Range(min, max);
	}

	public float GetRespawnTimer()
	{
		if (InGame == false)
		{
			// Outside a game, such as on the frontend, respawns use a fixed 2.9..5.5 second range
			// instead of the curves.
			return UnityEngine.Random.Range(2.9f, 5.5f);
		}

		float livecounter = 1.0f - Mathf.Clamp01(UIHelpers.Remap(m_gametimer, 0, TimerMax, 0, 1));
		
		// Ok, we're in game. We need to adapt based on our time left.
		float min = m_SlimeRespawnMin.Evaluate(livecounter);
		float max = m_SlimeRespawnMax.Evaluate(livecounter);

		return UnityEngine.Random.Range(min, max);
	}

	public void Awake()
	{
		// The static Instance lets static toggles such as ToggleTouchInput reach the live game. It
		// is cleared in OnDisable.
		Instance = this;
		
		// Always disable a bunch of this stuff to start with.
		m_allowtouchinput = false;
	}

	public void OnEnable()
	{
		// Keeps the screen awake while the minigame is enabled. OnDisable hands control back to
		// the system setting.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}

	public void OnDisable()
	{
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		Instance = null;
		m_Slimes[0].RemoveAnimationEvents();
	}

	// Use this for initialization
	public void Start()
	{
		mapdef = GameCore.MapDatabase.Definition(MapID) as MiniGameDefinition;
		TimerMax = mapdef.m_Countdown;

		// Make sure we clean up all the ids for the touch fingers, incase
		// we didn't exit the game last time.
		GameCoreClient.InputHub.GetTouchDown(true);

		InitTouchInput();

		InitUI();

		// The base background music
		GameCoreClient.AudioManager.PlayMusic("SlimeAttackMusic", 1.0f, 0.5f , false, false);

		// When a character is active, the frontend is skipped and play starts straight away, using
		// a connected figure if one exists and touch input otherwise.
		if( IsInMainGame() )
		{
			// Laas we're in main game, always hide the frontend for now.
			SetCamera(1);
			ShowFrontend(false);

			// Get the character we're currently using.
			CharacterClient character = GameCoreClient.CharacterClient;
			if ( character != null )
			{
				CharacterRace race = GameCore.CharacterDatabase.GetCharacter(character.m_CharacterDatabaseID).race;

				System.Collections.ObjectModel.ReadOnlyCollection<MiniGameFigure> figures = m_ToyConnector.GetConnectedFigures();
				if( figures.Count > 0 )
				{
					// The first connected figure becomes player 1, so Update can watch it for
					// disconnects.
					m_playerIDs[0] = figures[0].figure.FigureId.Id;
					StartGameUsingToy( race );
				}
				else
				{
					if( race == CharacterRace.Mako )
					{
						StartSinglePlayerAsMari();
					}
					else
					{
						StartSinglePlayerAsTyrax();
					}

				}

			}


		}
	}

	public void InitUI()
	{
		// Start with the tutorial style view.
		SetCamera(1);

		// Start on frontend always.
		ShowFrontend(true);

		// hide all input UI.
		UIHelpers.ShowGameObject(m_OnePlayerUI, false);
		UIHelpers.ShowGameObject(m_TwoPlayerUI, false);
		UIHelpers.ShowGameObject(m_InGameUI, false);
		UIHelpers.ShowGameObject(m_GameOverRoot, false);
		UIHelpers.ShowGameObject(m_CountdownUI, false);

		// Both player slots go back to NoPlayerID, so the linkup checks can assign figures afresh.
		ResetPlayerIDs();

		InGame = false;
		IsPaused = false;
	}

	public void InitTouchInput()
	{
	}

	public bool IsInGame()
	{
		return InGame;
	}

	public float GetTimeRemaining()
	{
		return m_gametimer;
	}

	public void OnClickOnePlayer()
	{
		SetCamera(1);
		ShowFrontend(false);
		UIHelpers.ShowGameObject(m_OnePlayerUI, true);
	}

	public void OnClickTwoPlayer()
	{
		SetCamera(2);
		ShowFrontend(false);
		UIHelpers.ShowGameObject(m_TwoPlayerUI, true);
	}

	public bool IsInMainGame()
	{
		// If the character is Valid, then we're in main game.
		// Apparently...
		return ( GameCoreClient.CharacterClient != null );
	}

	public void OnClickExitMinigame()
	{
			// Quit back to main title.
			GameCoreClient.QuitToTitle();
	}

	public void OnClickBackToFrontEnd()
	{
		if (IsInMainGame() == true)
		{
			MonoSingleton<GameCoreClient>.Instance.ExitMinigame();
		}
		else
		{
			// We're on frontend, go back to title.
			InitUI();
		}
	}

	public void ShowIngameUI()
	{
		ShowFrontend(false);
		UIHelpers.ShowGameObject(m_OnePlayerUI, false);
		UIHelpers.ShowGameObject(m_TwoPlayerUI, false);
		UIHelpers.ShowGameObject(m_CountdownUI, true);

		GameCoreClient.AudioManager.PlaySFX2D(m_soundIDs[0]); // The 321 GO!

		// Pausing here stops the countdown and spawning until After321 runs. After321 only sets
		// InGame and does not clear IsPaused, so something else has to unpause.
		IsPaused = true; // We shouldn't really spawn much until the 321 go is done.

		// Despawn any slimes that happen to be on screen.
		for (int i = 0; i < m_Slimes.Length; i++)
		{
			m_Slimes[i].ForceDespawn();
		}
	}

	// Spawn the first two Slimes onto the screen
	private void SpawnFirstSlime()
	{
		// Put on of the red ones on.
		int firstSlime = UnityEngine.Random.Range(0, 3);
		m_Slimes[firstSlime].SpawnFast();

		// And one of the blue ones on. Top ones are Red, bottom ones are Blue
		int secondSlime = UnityEngine.Random.Range(4, 7);
		m_Slimes[secondSlime].SpawnFast();
	}

	public void After321()
	{
		// Show the first couple of slimes
		SpawnFirstSlime();

		// Sound of the game start...
		GameCoreClient.AudioManager.PlaySFX2D(m_soundIDs[1]); // GO!

		// We start in Camera index 1, and blend to either 2 or 3
		if( m_numplayers == 1 ) // Single player
		{
			m_camerablender.BlendToCamera(2, 0.5f);
		}
		else //two player
		{
			m_camerablender.BlendToCamera(3, 0.5f);
		}

		UIHelpers.ShowGameObject(m_InGameUI, false);

		// Show score based on numplayers
		bool p1 = true; // We always want the P1 score for now.
		bool p2 = false; // We only want the P2 score for 2 player.
		if( m_numplayers == 2 )
			p2 = true;

		UIHelpers.ShowGameObject(m_p1Score, p1);
		UIHelpers.ShowGameObject(m_p2Score, p2);

		// Start the game and update the timer.
		InGame = true;
		// The countdown restarts from the full map duration each time a round begins.
		m_gametimer = TimerMax;

		UIHelpers.ShowGameObject(m_InGameUI, true);
	}

	public void StartGameUsingToy(CharacterRace race)
	{
		UIHelpers.ShowGameObject(m_InputCanvas[0], false);
		UIHelpers.ShowGameObject(m_InputCanvas[1], false);

		// Import index 2 is used for Mako and 1 for every other race. This matches
		// StartSinglePlayerAsMari and StartSinglePlayerAsTyrax.
		int playerImportIndex = 1;
		if ( race == CharacterRace.Mako )
		{
			playerImportIndex = 2;
		}

		m_Characters1.SetCharacter(playerImportIndex);

		ShowIngameUI();
	}

	public void StartGameUsingToy(CharacterRace race1, CharacterRace race2)
	{
		UIHelpers.ShowGameObject(m_InputCanvas[0], false);
		UIHelpers.ShowGameObject(m_InputCanvas[1], false);

		int playerImportIndex1 = 1;
		if ( race1 == CharacterRace.Mako)
		{
			playerImportIndex1 = 2;
		}

		m_Characters1.SetCharacter(playerImportIndex1);

		int playerImportIndex2 = 1;
		if ( race2 == CharacterRace.Mako)
		{
			playerImportIndex2 = 2;
		}
		m_Characters2.SetCharacter(playerImportIndex2);

		ShowIngameUI();
	}

	public void StartSinglePlayerAsTyrax()
	{
		// Show A Players input, hide B Players.
		UIHelpers.ShowGameObject(m_InputCanvas[0], true);
		UIHelpers.ShowGameObject(m_InputCanvas[1], false);

		// Use A Players input controller ids blindly.
		m_playerIDs[0] = NoPlayerID;

		m_Characters1.SetCharacter(1);

		ShowIngameUI();
	}

	public void StartSinglePlayerAsMari()
	{
		// Show A Players input, hide B Players.
		UIHelpers.ShowGameObject(m_InputCanvas[0], true);
		UIHelpers.ShowGameObject(m_InputCanvas[1], false);

		// Use A Players input controller ids blindly.
		m_playerIDs[0] = NoPlayerID;

		m_Characters1.SetCharacter(2);

		ShowIngameUI();
	}

	public void StartGameUsingTouch()
	{

		m_Characters1.SetCharacter(1);
		m_Characters2.SetCharacter(2);

		ShowIngameUI();
	}

	public void ShowFrontend(bool bFlag)
	{
		UIHelpers.ShowGameObject(m_FrontendCanvas, bFlag);
	}

	/// <summary>
	/// The numplayers argument selects the camera and layout and also sets m_numplayers. After321
	/// reads that value later to pick which camera to blend to.
	/// </summary>
	public void SetCamera(int numplayers)
	{
		// Turn off all Camera roots
		UIHelpers.ShowGameObject(Player1Root, false);
		UIHelpers.ShowGameObject(Player1Root, false);

		
		Vector3 CameraOffset = new Vector3(0.0f, 0.0f, 0.0f);

		if (numplayers == 1)
		{
			m_camerablender.SnapToCamera(0);

			Camera.main.fieldOfView = 30;

			UIHelpers.ShowGameObject(Player1Root, true);
			UIHelpers.ShowGameObject(Player2Root, false);

			m_numplayers = 1;
		}
		else
		{
			m_camerablender.SnapToCamera(1);
			
			Camera.main.fieldOfView = 38;

			// The two-player layout moves the whole gameplay root sideways. The one-player layout
			// resets it to the origin.
			CameraOffset.x = -197.98f;
			CameraOffset.z = 0.4f;

			UIHelpers.ShowGameObject(Player1Root, true);
			UIHelpers.ShowGameObject(Player2Root, true);

			m_numplayers = 2;
		}

		GamePlayRoot.position = CameraOffset;
		m_Characters1.HideAllPlayers();
		m_Characters2.HideAllPlayers();
	}

	/*
	 * Used to enable touch controls manually, to show them off with the touch control
	 * 3D character template.
	 * The expose attribute will show this as a button on the debug panel.
	 */
	[Expose("MiniGame")]
	public static void TouchControls()
	{
		ToggleTouchInput();
	}
	
	/*
	 * Quick toggle function to turn on or off touch input.
	 * This can be used to support FusionCoreEmulation so we can allow touch input to come through
	 * for whatever we need to test.
	 */
	public static void ToggleTouchInput()
	{
		m_allowtouchinput = !m_allowtouchinput;
		if (Instance != null)
		{
			// Reinit stuff for touch input.
			Instance.InitTouchInput();
		}
	}

	// Reset the toy ids back to invalid....
	public void ResetPlayerIDs()
	{
		m_playerIDs[0] = NoPlayerID;
		m_playerIDs[1] = NoPlayerID;
	}

	public void Update()
	{
		// If on single player screen and have a good figure, lets go.
		DoOnePlayerToyLinkup(); // Check for toys and stuff. If one connects, start the game.
		DoTwoPlayerToyLinkup();



		if (IsPaused == false && InGame == true)
		{

			// Any tracked toy missing from the connector's list is asked to reconnect on every
			// frame while play is running.
			for (int i = 0; i < m_playerIDs.Length; i++)
			{
				// If we don't have a player Id assigned, bail on this. We shouldn't have to do this, but just in case we do!
				if (m_playerIDs[i] == NoPlayerID)
				{
					continue;
				}
					
				// Verify the players ids haven't been disconnected.
				// Check the main list of characters first.
				MiniGameFigure figure = GetFigure(m_playerIDs[i]);

				// Ok, didn't find it.
				// Just do an autoreconnect to see if the toy is available.
				if (figure == null)
				{
					m_ToyConnector.AutoReconnectFigure(m_playerIDs[i]);
				}
			}

			m_gametimer -= Time.deltaTime;

			// Clamping at zero stops the display going negative. Setting IsPaused freezes further
			// updates and shows the game-over screen.
			if (m_gametimer < 0.0f)
			{
				m_gametimer = 0.0f;
				IsPaused = true;
				UIHelpers.ShowGameObject(m_InGameUI, false);
				UIHelpers.ShowGameObject(m_GameOverRoot, true);
			}

			// The first field shows whole minutes, the middle field whole seconds within the
			// minute, and the last field hundredths. For example, 75.37 seconds shows as 01:15:37.
			int ms = Mathf.FloorToInt(m_gametimer * 100.0f % 100.0f);
			int secs = Mathf.FloorToInt(m_gametimer / 60 % 60);
			int mins = Mathf.FloorToInt(m_gametimer % 60);
			
			m_TimerText.text = String.Format("{0:D2}:{1:D2}:{2:D2}", secs, mins, ms);
		}
	}

	public void DoOnePlayerToyLinkup()
	{
		if( m_OnePlayerUI.activeInHierarchy == true)
		{
			// This value is a bit mask passed to ShowObjects: 0x01 is the waiting screen and 0x02
			// the connected screen.
			int pushdown = 0x01; // The None screen. All other UI should be disabled/low layer.

			// config connector to 1 device only.
			m_ToyConnector.AutoConnectFigures(1);

			// Auto connect..
			System.Collections.ObjectModel.ReadOnlyCollection<MiniGameFigure> figures = m_ToyConnector.GetConnectedFigures();
			if( figures != null && figures.Count > 0)
			{
				if (m_playerIDs[0] == NoPlayerID)
				{
					// The first frame a figure appears, it is only recorded. A button press on a
					// later frame is needed to start.
					m_playerIDs[0] = figures[0].figure.FigureId.Id;

					// Set the text to "connected xxx toy"
					string connectionstring = GameCoreClient.TextDatabase.Text("MiniGameConnected");
					m_SinglePlayerConnectedText.text = connectionstring.Replace("{0}", UITextHelpers.GetRaceString(figures[0].Race));
				}
				else
				{
					// see which of the ids is actually available.
					MiniGameFigure selectedFigure = GetFigure(m_playerIDs[0]);
					if (selectedFigure != null)
					{
						// Found this one..
						pushdown = 0x02; // the connected screen.

						// If button 1 or 2 pressed start the game now!
						if (selectedFigure.IsButtonDown( 0 ) == true || selectedFigure.IsButtonDown( 1 ) == true )
						{
							StartGameUsingToy( selectedFigure.Race );															
						}
					}
				}
			}

			UIHelpers.ShowObjects(m_SinglePlayerConnectingRoots, pushdown);
		}
	}

	// cached copy of the race's we're using for Dual Player.
	private static CharacterRace race1 = CharacterRace.None;
	private static CharacterRace race2 = CharacterRace.None;
	
	// cached copy of the ready state of each player
	private static bool p1ready = false;
	private static bool p2ready = false;
	
	// Copy of the Instance reference, this can be lost when we call over to minigames, So keep a copy so we have it afterwards!
	private static WackaMoleGame Instance = null;
	
	public void DoTwoPlayerToyLinkup()
	{
		//If on dual player screen and have at least 2 devices, lets go.
		if( m_TwoPlayerUI.activeInHierarchy == true)
		{
			// Player 1 uses bits 0x01, 0x02 and 0x04 and player 2 uses 0x08, 0x10 and 0x20. The
			// two are ORed together into one mask for ShowObjects.
			int p1pushdown = 0x01; // The None screen. All other UI should be disabled/low layer.
			int p2pushdown = 0x08; // The None screen. All other UI should be disabled/low layer.

			// config connector to 2 devices.
			m_ToyConnector.AutoConnectFigures(2);
			
			// Auto connect..
			System.Collections.ObjectModel.ReadOnlyCollection<MiniGameFigure> figures = m_ToyConnector.GetConnectedFigures();
			if( figures != null && figures.Count > 0) // at least 1 toy connected
			{
				// Make sure id 1 is linked...
				if (m_playerIDs[0] == NoPlayerID)
				{
					m_playerIDs[0] = figures[0].figure.FigureId.Id;
					
					// Set the text to "connected xxx toy"
					string connectionstring = GameCoreClient.TextDatabase.Text("MiniGameConnected");
					m_TwoPlayerToyConnectedText[0].text = connectionstring.Replace("{0}", UITextHelpers.GetRaceString(figures[0].Race));
				}
				else
				{
					p1pushdown = 0x04; // The other properly should disable, and only player 1 screen state shows.

					MiniGameFigure selectedFigure = GetFigure(m_playerIDs[0]);
					if ( selectedFigure != null)
					{
						if (selectedFigure.IsButtonDown( 0 ) == true || selectedFigure.IsButtonDown( 1 ) == true )
						{
							race1 = selectedFigure.Race;
							p1ready = true;
						}
					}
				}
				
				
				// ok if more than 1 attached, use second device.
				if (figures.Count > 1) // 2 Toys connected
				{
					if (m_playerIDs[1] == NoPlayerID)
					{
						m_playerIDs[1] = figures[1].figure.FigureId.Id;
						
						// Set the text to "connected xxx toy"
						string connectionstring = GameCoreClient.TextDatabase.Text("MiniGameConnected");
						m_TwoPlayerToyConnectedText[1].text = connectionstring.Replace("{0}", UITextHelpers.GetRaceString(figures[1].Race));
					}
					else
					{
						p2pushdown = 0x20; // The other properly should disable, and only player 2 screen state shows.

						MiniGameFigure selectedFigure = GetFigure(m_playerIDs[1]);
						if ( selectedFigure != null)
						{
							if (selectedFigure.IsButtonDown( 0 ) == true || selectedFigure.IsButtonDown( 1 ) == true )
							{
								race2 = selectedFigure.Race;
								p2ready = true;							
							}
						}
					}
				}
				
				// See if were ready to start the game.
				if (p1ready == true && p2ready == true)
				{
					// The game starts only once both figures have had a button pressed. Each ready
					// flag stays set after it is first raised.
					StartGameUsingToy( race1, race2 );
				}
			}

			// Update ready flags for the screens.
			if (p1ready == true)
			{
				p1pushdown = 0x02; // the connected and ready screen.
			}

			// Update ready flags for the screens.
			if (p2ready == true)
			{
				p2pushdown = 0x10; // the connected and ready screen.
			}


			UIHelpers.ShowObjects(m_TwoPlayerConnectingRoots, p1pushdown | p2pushdown );
		}
		else
		{
			// No point keeping this around when we're not in 2 player mode.
			race1 = CharacterRace.None;
			race2 = CharacterRace.None;

			p1ready = false;
			p2ready = false;
		}
	}
	
	/// <summary>
	/// Returns the connected figure whose id matches, or null if the connector has no such figure
	/// or no figures at all.
	/// </summary>
	public MiniGameFigure GetFigure(ulong figureid)
	{
		System.Collections.ObjectModel.ReadOnlyCollection<MiniGameFigure> figures = m_ToyConnector.GetConnectedFigures();
		if( figures != null && figures.Count > 0)
		{
			for(int i = 0; i < figures.Count; i++)
			{
				if (figures[i].figure.FigureId.Id == figureid)
				{
					return figures[i];
				}
			}
		}
		
		return null;
	}

	public MiniGameFigure GetPlayerFigure(int index)
	{
		// This returns null for an empty slot unless a connected figure actually carries the
		// NoPlayerID value as its id.
		return GetFigure(m_playerIDs[index]);
	}

	public void Pause()
	{
		IsPaused = true;
		UIHelpers.ShowGameObject(m_PauseRoot, true);
	}

	public void UnPause()
	{
		IsPaused = false;
		UIHelpers.ShowGameObject(m_PauseRoot, false);
	}

	public int GetNumPlayers()
	{
		return m_numplayers;
	}
}
