/*
 * Drives a per-player flight mini-game camera that aims at a named target object each frame.
 * RegisterPlayer fetches the camera for a player index from the mini-game manager and binds the
 * player to it. TargetObject finds or creates the target. LateUpdate stays idle until both the
 * player and the target are set, and Unity only calls it once the component is enabled. Each frame
 * the player places the camera first, then the camera turns to face the target, rolls with the
 * player's bank in race games, lets the player place reticles, and applies shake.
 */
using UnityEngine;
using UnityEngine.UI;

public class FlightMiniGameCamera : MonoBehaviour
{
    //----------------------------------------------------------------------------------------------------
    // Public fields

    public GameObject m_TargetObject;

    //----------------------------------------------------------------------------------------------------
    // Private fields

    private FlightMiniGamePlayerControl m_Player;
    /// <summary>
    /// Index passed to camera shake so each player's camera shakes on its own.
    /// </summary>
    private int m_PlayerIndex;
    private Camera m_Camera;

    public float m_CameraSmoothing = 5.0f;

    //----------------------------------------------------------------------------------------------------
    // Public methods

    public Camera Camera()
    {
        // Null until Awake has run, since Awake is what reads the Camera component.
        return m_Camera;
    }

    public static FlightMiniGameCamera RegisterPlayer(FlightMiniGamePlayerControl Player, int PlayerIndex)
    {
        // The camera comes from the manager's per-player array rather than from this object, so
        // registration only works once that slot is filled.
        FlightMiniGameCamera MiniGameCamera = MiniGameManager.Instance.m_PlayerCameras[PlayerIndex];
        if (MiniGameCamera == null)
        {
            Debug.LogError("Failed to find camera for player " + PlayerIndex);
            return null;
        }
        // Binding the player is what lets LateUpdate run, because LateUpdate returns early while
        // m_Player is null.
        MiniGameCamera.m_Player = Player;
        MiniGameCamera.m_PlayerIndex = PlayerIndex;
        return MiniGameCamera;
    }

    public GameObject TargetObject(int PlayerIndex)
    {
        // Index 0 maps to the first target name and every other index maps to the second one.
        string cameraTargetName = PlayerIndex == 0 ? "Camera Target (Player1)" : "Camera Target (Player2)";
        // Overwrites m_TargetObject on every call, so the most recent lookup or creation is the
        // one LateUpdate follows.
        m_TargetObject = GameObject.Find(cameraTargetName);

        if (m_TargetObject == null)
        {
            // An empty object with the expected name is created when none exists, so later calls
            // with the same index find it instead of creating another.
            m_TargetObject = new GameObject(cameraTargetName);
        }

        return m_TargetObject;
    }

    //----------------------------------------------------------------------------------------------------
    // Private methods
    private void Awake()
    {
        // Cached so LateUpdate can pass it to the fog and far-clip setup without looking it up
        // each frame.
        m_Camera = this.GetComponent<Camera>();

        // If this camera is attached to UI camera, we want it to start off
        enabled = false;
    }

    public void LateUpdate()
    {
        if (m_TargetObject == null || m_Player == null)
            return;

        // Runs before the target position is read and the rotation is computed, so the look
        // direction uses this frame's camera placement.
        m_Player.PositionCamera();

        Vector3 currentTarget = m_TargetObject.transform.position;

        //Draw distance setup
        GameCoreClient.EffectsManager.SetFogAndFarClipFromCurrentValues(m_Camera);

        // Looks from the camera's current position toward the target.
        Quaternion lookat = Quaternion.LookRotation(currentTarget - transform.position);
        if (MiniGameManager.Instance.IsRaceGame)
        {
            Vector3 bankAmmount = m_Player.BankRotation() * MiniGameManager.Instance.CAMERA_BANKING_MULTIPLIER;
            // Multiplying on the right rolls the camera about its own forward axis after the look
            // rotation. For example, a bank z of 10 with a multiplier of 1.5 gives a 15 degree
            // roll.
            lookat = lookat * Quaternion.Euler(0.0f, 0.0f, bankAmmount.z);//Banking
        }
        transform.rotation = lookat;

        // Apply camera reticle offsets
        m_Player.PositionReticles();

        // Shake is applied after the final rotation is set and is skipped while the game is
        // paused.
        if (!GameCoreClient.IsGamePaused())
        {
            GameCoreClient.EffectsManager.ApplyCameraShake(transform, m_PlayerIndex);
        }
    }
}
