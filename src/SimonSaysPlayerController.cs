/*
 * Runs one player's side of a follow-the-sequence minigame as a per-frame state machine.
 * InputStart opens the DoMove state, where a controller tilt or a touch arrow becomes one move
 * reported to SimonSaysGame. ReleaseMove then blocks further moves until the stick is centred, or
 * for 0.2 seconds with touch input. The game ends input by calling PlayerSuccess or PlayerFail; a
 * pose then plays, the game is told the result, and ReadyForNextRound turns true five seconds
 * later. SetCharacterRace must run first, because Update skips all state logic while no Animator
 * is cached, and RoundStart and GameStart use the Animator directly.
 */
using UnityEngine;

public class SimonSaysPlayerController : MonoBehaviour 
{
    [System.Serializable]
    public class MiniGameCharacter
    {
        public GameObject m_Character;
        public CharacterRace m_Race;
    }
    public MiniGameCharacter[] m_Characters;
    public SimonSaysGame m_MiniGame;

    private Animator m_Animator;
    private Transform m_Transform;
    private Camera m_Camera;
    /// <summary>
    /// Index passed to SimonSaysGame to look up this player's figure, arrows and results.
    /// </summary>
    private int m_PlayerNumber;

    public enum PlayerState
    {
        Wait,       // Wait for round Start
        DoMove,     // Wait for player to do a move
        ReleaseMove,// Waiting to release joystick
        FinishedMoves,// wait 1 second for playerPressed animation to finish
        Success,    // Player Success Victory pose
        Fail,       // Player Fail pose
    }
    /// <summary>
    /// Seconds left before a touch move is released. It is only counted down when no controller
    /// figure is present.
    /// </summary>
    private float m_ArrowShownCount = 0.0f;

    /// <summary>
    /// Shared countdown: 1 second in FinishedMoves, then 5 seconds in Success or Fail.
    /// </summary>
    private float m_Counter;
    private bool m_Success;
    private bool m_ReadyForNextRound;
    /// <summary>
    /// Bit set of PlayerMove flags gathered by the OnClick handlers. DoMove reads it only when no
    /// controller figure is connected.
    /// </summary>
    int m_Clicks = 0;
    private PlayerState m_PlayerState = PlayerState.Wait;

    /// <summary>
    /// Each flag is a single bit, so several touch presses can be combined in m_Clicks.
    /// </summary>
    public enum PlayerMove
    {
        Left = 1,
        Right = 1<<1,
        Up = 1<<2,
        Down = 1<<3,
    }

    private void Start()
    {
        if( m_Transform == null)
        {
            m_Transform = GetComponent<Transform>();
        }

        m_PlayerState = PlayerState.Wait;
    }

    /// <summary>
    /// States are tested one after another within a frame, so a state entered earlier in the frame,
    /// such as ReleaseMove right after a move, is also processed in that same frame.
    /// </summary>
    private void Update()
    {
        if( m_Animator != null)
        {
            MiniGameFigure ply = m_MiniGame.GetPlayerFigure( m_PlayerNumber);

            if( m_PlayerState == PlayerState.DoMove)
            {
                int move = 0;

                if ( ply != null)
                {
                    // A tilt only counts when exactly one axis is non-zero, so a diagonal gives no
                    // move.
                    if (ply.AccelerometerJoystickXY.y > 0.0f && ply.AccelerometerJoystickXY.x == 0.0f)
                    {
                        move |= (int)PlayerMove.Up;
                    }
                    else if (ply.AccelerometerJoystickXY.y < 0.0f && ply.AccelerometerJoystickXY.x == 0.0f)
                    {
                        move |= (int)(PlayerMove.Down);
                    }
                    else if (ply.AccelerometerJoystickXY.x < 0.0f && ply.AccelerometerJoystickXY.y == 0.0f)
                    {
                        move |= (int)(PlayerMove.Left);
                    }
                    else if (ply.AccelerometerJoystickXY.x > 0.0f && ply.AccelerometerJoystickXY.y == 0.0f)
                    {
                        move |= (int)(PlayerMove.Right);
                    }
                }
                else
                {
                    move = m_Clicks;
                }

                bool moved=false;
                int moveValue = 0;
                // If several touch bits are set, each matching clip is started but the later test
                // wins: Right beats Left, Left beats Down, Down beats Up, and only that one move
                // is reported. moveValue is 0 for Up, 1 for Down, 2 for Left and 3 for Right, not
                // the flag values.
                if( (move & (int)PlayerMove.Up) != 0)
                {
                    m_Animator.CrossFade("Up", 0.0f);
                    moved = true;
                    moveValue = 0;
                }
                if( (move & (int)PlayerMove.Down) != 0)
                {
                    m_Animator.CrossFade("Down", 0.0f);
                    moved = true;
                    moveValue = 1;
                }
                if( (move & (int)PlayerMove.Left) != 0)
                {
                    m_Animator.CrossFade("Left", 0.0f);
                    moved = true;
                    moveValue = 2;
                }
                if( (move & (int)PlayerMove.Right) != 0)
                {
                    m_Animator.CrossFade("Right", 0.0f);
                    moved = true;
                    moveValue = 3;
                }

                if( moved)
                {
                    // Clearing m_Clicks drops any other presses that arrived along with this move.
                    m_Clicks = 0;
                    m_PlayerState = PlayerState.ReleaseMove;
                    m_ArrowShownCount = 0.2f; // time the arrow is shown
                    m_MiniGame.PressedArrow( m_PlayerNumber, moveValue);
                    m_MiniGame.AddPlayerMove( m_PlayerNumber, moveValue);
                }
            }

            if( m_PlayerState == PlayerState.ReleaseMove)
            {
                if( ply != null)
                {
                    if( ply.AccelerometerJoystickXY.x == 0.0f &&
                       ply.AccelerometerJoystickXY.y == 0.0f)
                    {
                        m_PlayerState = PlayerState.DoMove;
                    }
                }
                else
                {
                    // With no controller there is no stick to release, so the 0.2 second arrow
                    // time gates the next move instead.
                    if (m_ArrowShownCount > 0.0f)
                    {
                        m_ArrowShownCount -= Time.deltaTime;
                        if (m_ArrowShownCount <= 0.0f)
                        {
                            m_PlayerState = PlayerState.DoMove;
                        }
                    }
                }

            }

            if( m_PlayerState == PlayerState.FinishedMoves)
            {
                m_Counter -= Time.deltaTime;
                if( m_Counter <= 0.0f)
                {
                    m_MiniGame.EnableArrowsTouch( m_PlayerNumber, false);
                    if( m_Success)
                    {
                        m_Animator.CrossFade("Success", 0.0f);
                        m_PlayerState = PlayerState.Success;
                        m_MiniGame.PlayerSuccess(m_PlayerNumber);
                    }
                    else
                    {
                        m_Animator.CrossFade("Fail", 0.0f);
                        m_PlayerState = PlayerState.Fail;
                        m_MiniGame.PlayerFail(m_PlayerNumber);
                    }
                    // Starts the 5 second wait after which ReadyForNextRound becomes true.
                    m_Counter = 5.0f;
                }
            }

            if( m_PlayerState == PlayerState.Success)
            {
                m_Counter -= Time.deltaTime;

                if( m_Counter < 0.0f)
                {
                    m_ReadyForNextRound = true;
                }
            }

            if( m_PlayerState == PlayerState.Fail)
            {
                m_Counter -= Time.deltaTime;
                
                if( m_Counter < 0.0f)
                {
                    m_ReadyForNextRound = true;
                }
            }
        }

        // Keeps the camera 1.5 units up and 3.2 units along world +z from the character, aimed at
        // a point 1.5 units above it. m_Transform is set in Start, so this depends on Start having
        // run.
        if( m_Camera != null)
        {
            Vector3 vCam = m_Transform.position;;
            Vector3 vChar = m_Transform.position;

            vCam += new Vector3( 0.0f, 1.5f, 3.2f);
            vChar += new Vector3( 0.0f, 1.5f, 0.0f);

            m_Camera.transform.position = vCam;
            m_Camera.transform.LookAt( vChar);
        }
    }

    public void SetCamera( Camera camera)
    {
        m_Camera = camera;
    }

	public void SetCharacterRace( CharacterRace characterRace)
	{
		// Every entry is shown or hidden. If several entries share the race, the last match's
		// Animator is kept; if none match, m_Animator keeps its previous value.
		for( int i = 0; i < m_Characters.Length; ++i)
		{
			if( m_Characters[i].m_Race == characterRace)
			{
				GameObject pCharacterGameObject = m_Characters[i].m_Character;
				m_Animator = pCharacterGameObject.GetComponentInChildren<Animator>();
				// show the character game object
				UIHelpers.ShowGameObject( m_Characters[i].m_Character, true);
			}
			else
			{
				// Hide the character game object
				UIHelpers.ShowGameObject( m_Characters[i].m_Character, false);
			}
		}
		
	}

    public void SetPlayerNumber( int playernumber)
    {
        m_PlayerNumber = playernumber;
    }

    public void RoundStart()
    {
        m_PlayerState = PlayerState.Wait;
        m_ReadyForNextRound = false;

        m_Animator.Play("Idle");
    }

    public void InputStart()
    {
        m_PlayerState = PlayerState.DoMove;
        m_ReadyForNextRound = false;

        m_Clicks = 0;

        // Touch arrows are enabled for both player slots here, while FinishedMoves disables only
        // this player's.
        m_MiniGame.EnableArrowsTouch( 0, true);
        m_MiniGame.EnableArrowsTouch( 1, true);
    }

    public void PlayerSuccess()
    {
        m_PlayerState = PlayerState.FinishedMoves;
        m_Counter = 1.0f; // wait 1 second for animation to play
        m_Success = true;
    }

    public void PlayerFail()
    {
        m_PlayerState = PlayerState.FinishedMoves;
        m_Counter = 1.0f; // wait 1 second for animation to play
        m_Success = false;
    }

    public bool ReadyForNextRound()
    {
        return m_ReadyForNextRound;
    }

    public void GameStart()
    {
        m_Animator.Play("Idle");
    }

    public void OnClickUp()
    {
        m_Clicks |= (int)PlayerMove.Up;
    }
    public void OnClickDown()
    {
        m_Clicks |= (int)PlayerMove.Down;        
    }
    public void OnClickLeft()
    {
        m_Clicks |= (int)PlayerMove.Left;        
    }
    public void OnClickRight()
    {
        m_Clicks |= (int)PlayerMove.Right;        
    }

}
