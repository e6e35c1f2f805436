/*
 * Runs a two-slot flight minigame. It holds the map definition, the player and enemy registries,
 * the split-screen cameras and HUD, and the tuning values other flight components read. Awake
 * publishes the instance and OnEnable picks the definition and start mode. Start waits for
 * loading, then fades to black; the fade callback raises OnMinigameRestarted, whose listener
 * resets the cameras and calls InitialiseFlightMiniGame to spawn characters for the start mode.
 * Player slots are indices 0 and 1, and a player's partner is always found with index ^ 1. Players
 * and enemies register themselves, and the manager answers hit, targeting, score, death and
 * race-finish queries; Update drives pausing and the end-of-race timer.
 */
using Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

[Serializable]
public class MiniGameManager : MonoBehaviour
{
    /// <summary>
    /// OnEnable overwrites this: it is Toys by default and Online when the core reports the main
    /// game, so an inspector value does not survive enabling.
    /// </summary>
    public MiniGameManager.StartMode m_StartMode;

    public float CAMERA_OFFSET_LERP = 0.85f;
    public Vector2 CAMERA_MAX_SPLINE_OFFSET = new Vector2(5f, 5f);
    public float SPLINE_SMOOTHING_DISTANCE = 20f;
    public float CAMERA_DISTANCE = 15f;

    /// <summary>
    /// The eight Expose properties below are static wrappers over the s_ fields at the end of the
    /// class. Values set through them are shared by every instance and outlive any one manager;
    /// this group holds the toy input settings.
    /// </summary>
    [Expose("Flight Minigame")]
    public static float ToySensitivity
    {
        get
        {
            return MiniGameManager.s_ToySensitivity;
        }
        set
        {
            MiniGameManager.s_ToySensitivity = value;
        }
    }

    [Expose("Flight Minigame")]
    public static float ToyDeadZone
    {
        get
        {
            return MiniGameManager.s_ToyDeadZone;
        }
        set
        {
            MiniGameManager.s_ToyDeadZone = value;
        }
    }

    [Expose("Flight Minigame")]
    public static float ToyInputLerp
    {
        get
        {
            return MiniGameManager.s_ToyInputLerp;
        }
        set
        {
            MiniGameManager.s_ToyInputLerp = value;
        }
    }

    [Expose("Flight Minigame")]
    public static float ToyRotationLerp
    {
        get
        {
            return MiniGameManager.s_ToyRotationLerp;
        }
        set
        {
            MiniGameManager.s_ToyRotationLerp = value;
        }
    }

    /// <summary>
    /// Same pattern for the device input settings, backed by the s_Device statics.
    /// </summary>
    [Expose("Flight Minigame")]
    public static float DeviceSensitivity
    {
        get
        {
            return MiniGameManager.s_DeviceSensitivity;
        }
        set
        {
            MiniGameManager.s_DeviceSensitivity = value;
        }
    }

    [Expose("Flight Minigame")]
    public static float DeviceDeadZone
    {
        get
        {
            return MiniGameManager.s_DeviceDeadZone;
        }
        set
        {
            MiniGameManager.s_DeviceDeadZone = value;
        }
    }

    [Expose("Flight Minigame")]
    public static float DeviceInputLerp
    {
        get
        {
            return MiniGameManager.s_DeviceInputLerp;
        }
        set
        {
            MiniGameManager.s_DeviceInputLerp = value;
        }
    }

    [Expose("Flight Minigame")]
    public static float DeviceRotationLerp
    {
        get
        {
            return MiniGameManager.s_DeviceRotationLerp;
        }
        set
        {
            MiniGameManager.s_DeviceRotationLerp = value;
        }
    }

    public AnimationCurve m_SpeedUpgradeCurve;
    public AnimationCurve m_AttractCurve;
    /// <summary>
    /// Slot indices are 0 and 1. The loops below hard-code 2 instead of using this constant, and
    /// the partner slot is taken by XOR with 1.
    /// </summary>
    public const int MaxPlayers = 2;
    /// <summary>
    /// A slot is null until a player registers in it; InitialiseFlightMiniGame clears both slots.
    /// </summary>
    private FlightMiniGamePlayerControl[] m_FlightMiniGamePlayers = new FlightMiniGamePlayerControl[2];
    public UIFlightMiniGameHUDController m_HudController;
    private MiniGameFigureConnector m_FigureConnector;
    public FlightMiniGameCharacterSpawner[] m_CharacterSpawners;
    public FlightMiniGameCamera[] m_PlayerCameras;
    /// <summary>
    /// Enemies are appended in registration order and removed by reference; hit and bomb queries
    /// walk this list.
    /// </summary>
    private List<FlightMiniGameEnemyControl> m_FlightMiniGameEnemies = new List<FlightMiniGameEnemyControl>(32);
    public float TURNING_RATE_MIN = 30f;
    public float TURNING_RATE_MAX_SPEED = 100f;
    public float TURNING_RATE_MAX_SCALAR = 2f;
    public float VIBRATE_MAX_SPEED = 100f;
    public float VIBRATE_TERRAIN_MIN = 0.2f;
    public float VIBRATE_TERRAIN_MAX = 0.3f;
    public float VIBRATE_TERRAIN_DURATION = 0.2f;
    public float VIBRATE_PROJECTILE_HIT = 0.3f;
    public float VIBRATE_PROJECTILE_DURATION = 0.1f;
    public float SPEED_BOOST_FOV = 90f;
    public float SPEED_BOOST_FOV_DURATION = 0.5f;
    public float SPEED_BOOST_FOV_LERP = 2f;
    public float CAMERA_BANKING_MULTIPLIER = -0.25f;
    public float PLAYER_BANKING_MULTIPLIER = 1.5f;
    public float PLAYER_PITCH_MULTIPLIER = 0.25f;
    public float DRIFT_MULTIPLIER = 5f;
    public float MAX_DRIFT = 20f;
    /// <summary>
    /// AddScore multiplies by this, so a raw score of 7 is stored as 70.
    /// </summary>
    public int SCORE_MULTIPLIER = 10;
    public float SPEED_BOOST_TIME = 3f;
    public float SPEED_BOOST = 50f;
    public float INVINCIBLE_TIME = 3f;
    public float INVINCIBLE_SPEED_BOOST = 15f;
    public float MAX_SPEED_UPGRADE_MOD = 5f;
    public int MAX_SPEED_UPGRADES = 10;
    public int INITIAL_AMMO = 15;
    public int MAX_AMMO = 10;
    public int AMMO_PER_PICKUP = 3;
    public float TREACLE_TIME = 5f;
    public float TREACLE_SPEED_REDUCTION_MOD = 0.75f;
    public float MIN_ACCELERATION = 3f;
    public float MAX_ACCELERATION = 5f;
    public float MIN_SPEED = 30f;
    public float MIN_RUBBERBAND_DISTANCE = 10f;
    public float MAX_RUBBERBAND_DISTANCE = 500f;
    public float MAX_RUBBERBAND_MODIFIER = 20f;
    /// <summary>
    /// Seconds between the last finisher and GameOver; PlayerRaceComplete starts the timer and
    /// Update checks it.
    /// </summary>
    public float END_OF_RACE_TIMEOUT = 5f;
    public float PLAYER_FIRE_RATE = 8f;
    public float PICKUP_ATTRACT_ACCELERATION = 1f;
    public float PICKUP_ATTRACT_MAX_ACCELERATION = 5f;
    public float RETICLE_IDLE_BLEND_DELAY = 1f;
    public float RETICLE_IDLE_BLEND_RATE = 10f;
    public int COIN_LOSS_PERCENTAGE = 5;
    public int COIN_LOSS_FIXED = 3;
    /// <summary>
    /// Set to -1 on initialisation and incremented only by UpdateInterval.
    /// </summary>
    private int m_CurrentInterval;
    /// <summary>
    /// The last spline point UpdateInterval accepted; -1 means none yet, and then any point is
    /// accepted.
    /// </summary>
    private int m_LastIntervalSplinePoint;
    [Player]
    public int[] m_OnDevicePlayers;
    /// <summary>
    /// Not bounds-checked: registering into an occupied slot still increments it.
    /// OnMiniGameRestarted sets it back to 0.
    /// </summary>
    private int m_NumRegisteredPlayers;
    private bool m_GameStarted;
    private int m_RaceFinishedPlayerCount;
    private Timer m_RaceCompleteTimer = new Timer();
    /// <summary>
    /// Used only when the core's current map is not a MiniGameDefinition.
    /// </summary>
    [Map]
    public int m_BackupMiniGameMapDefinition;
    private MiniGameDefinition m_MiniGameMapDefinition;

    /// <summary>
    /// Set in Awake, so the most recently awakened manager wins.
    /// </summary>
    public static MiniGameManager Instance { get; private set; }

    public MiniGameFigureConnector FigureConnector()
    {
        return this.m_FigureConnector;
    }

    /// <summary>
    /// While true, Update keeps the core paused.
    /// </summary>
    public bool ArePlayersConnecting { get; set; }

    public int CurrentInterval()
    {
        return this.m_CurrentInterval;
    }

    public FlightMiniGamePlayerControl[] PlayerTargets()
    {
        return this.m_FlightMiniGamePlayers;
    }

    public int NumRegisteredPlayers()
    {
        return this.m_NumRegisteredPlayers;
    }

    public bool PlayingOnDevice { get; set; }

    public int PlayersInGame { get; set; }

    public bool IsFading { get; set; }

    /// <summary>
    /// Uses equality with PlayersInGame. One finisher ends a single-player game; two are needed
    /// when PlayersInGame is 2.
    /// </summary>
    public bool RaceFinished
    {
        get
        {
            return m_RaceFinishedPlayerCount == PlayersInGame;
        }
    }

    /// <summary>
    /// This and the other definition-backed properties read m_MiniGameMapDefinition, which is
    /// assigned in OnEnable.
    /// </summary>
    public bool IsRaceGame
    {
        get
        {
            return this.m_MiniGameMapDefinition.IsFlightRace();
        }
    }

    public bool IsShooter
    {
        get
        {
            return this.m_MiniGameMapDefinition.IsFlightShooter();
        }
    }

    public bool IsCoinCollect
    {
        get
        {
            return this.m_MiniGameMapDefinition.IsFlightCoinCollect();
        }
    }

    public bool IsBoostRace
    {
        get
        {
            return this.m_MiniGameMapDefinition.IsFlightBoost();
        }
    }

    public int NumLaps
    {
        get
        {
            return this.m_MiniGameMapDefinition.m_NumLaps;
        }
    }

    public int TrackConfig
    {
        get
        {
            return this.m_MiniGameMapDefinition.m_TrackConfig;
        }
    }

    public float Countdown
    {
        get
        {
            return this.m_MiniGameMapDefinition.m_Countdown;
        }
    }

    public MiniGameDefinition MiniGameMapDefinition()
    {
        return m_MiniGameMapDefinition;
    }

    /// <summary>
    /// Hides the partner camera, stretches this player's viewport to full screen, starts the game
    /// and logs out the partner. For PlayerIndex 1 the slots are swapped afterwards, so the
    /// remaining player sits in slot 0; that is why slot 0's health HUD is reset. StartGame runs
    /// before the swap, so it activates whoever occupies the slots at that moment.
    /// </summary>
    public void StartSinglePlayerGame(int PlayerIndex)
    {
        // Set before StartGame so split screen is turned off and the HUD is built for one player.
        this.PlayersInGame = 1;
        this.m_HudController.DisableCentreBar();
        this.m_PlayerCameras[PlayerIndex ^ 1].gameObject.SetActive(false);
        Rect rect = this.m_PlayerCameras[PlayerIndex].Camera().rect;
        rect.Set(0f, 0f, 1f, 1f);
        this.m_PlayerCameras[PlayerIndex].Camera().rect = rect;
        this.StartGame();
        if (this.m_FlightMiniGamePlayers[PlayerIndex ^ 1] != null)
        {
            this.m_FlightMiniGamePlayers[PlayerIndex ^ 1].LogOut();
        }
        if (PlayerIndex == 1)
        {
            FlightMiniGamePlayerControl flightMiniGamePlayerControl = this.m_FlightMiniGamePlayers[0];
            this.m_FlightMiniGamePlayers[0] = this.m_FlightMiniGamePlayers[1];
            this.m_FlightMiniGamePlayers[1] = flightMiniGamePlayerControl;
        }
        this.m_HudController.ResetPlayerHealthHUD(0);
    }

    /// <summary>
    /// Holds PlayOnDevice's argument until the fade callback, because the Action takes no
    /// parameters.
    /// </summary>
    private int m_OnDevicePlayerIndex;

    /// <summary>
    /// Pauses the core, then fades out; the rest happens in PlayOnDeviceAfterFade.
    /// </summary>
    public void PlayOnDevice(int PlayerIndex)
    {
        this.m_OnDevicePlayerIndex = PlayerIndex;
        this.IsFading = true;
        GameCoreClient.PauseGame(true);
        UIFader.FadeToBlack(UIFader.FadeType.Wibble, new Action(this.PlayOnDeviceAfterFade));
    }

    /// <summary>
    /// The restart event runs first: its listener calls InitialiseFlightMiniGame, which clears the
    /// slots and sets PlayingOnDevice to false. Setting the flag and spawning only after that call
    /// keeps them from being wiped.
    /// </summary>
    private void PlayOnDeviceAfterFade()
    {
        this.IsFading = false;
        GameEventManager.OnMinigameRestarted.Invoke();
        UIFader.FadeFromBlack(UIFader.FadeType.Wibble);
        this.PlayingOnDevice = true;
        this.ActivateSpawner(0, null, m_OnDevicePlayers[m_OnDevicePlayerIndex]);
        this.m_HudController.PlayOnDevice(true);
        this.StartSinglePlayerGame(0);
    }

    /// <summary>
    /// Has no fade and no spawn; InitialiseFlightMiniGame spawns slot 0 with the client's character
    /// ID just before calling this.
    /// </summary>
    public void PlayOnDeviceOnline()
    {
        this.PlayingOnDevice = true;
        this.m_HudController.PlayOnDevice(true);
        this.StartSinglePlayerGame(0);
    }

    private void OnEnable()
    {
        // -1 is Unity's SleepTimeout.NeverSleep, so the screen stays on while the minigame is
        // enabled; OnDisable restores the system setting.
        Screen.sleepTimeout = -1;
        this.m_MiniGameMapDefinition = (GameCoreClient.Instance.currentMap as MiniGameDefinition);
        if (this.m_MiniGameMapDefinition == null)
        {
            this.m_MiniGameMapDefinition = GameCore.MapDatabase.GetMiniGameDefinition(this.m_BackupMiniGameMapDefinition);
        }
        // Restarts triggered by either fade callback reach OnMiniGameRestarted through this
        // listener.
        GameEventManager.OnMinigameRestarted.AddListener(new UnityEngine.Events.UnityAction(this.OnMiniGameRestarted));
        this.m_StartMode = MiniGameManager.StartMode.Toys;
        if (GameCoreClient.IsInMainGame())
        {
            this.m_StartMode = MiniGameManager.StartMode.Online;
        }
    }

    public void OnDisable()
    {
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        GameEventManager.OnMinigameRestarted.RemoveListener(new UnityEngine.Events.UnityAction(this.OnMiniGameRestarted));
    }

    /// <summary>
    /// Sets the core pause state every frame from the HUD pause and connection flags. A
    /// PauseGame(true) made elsewhere therefore lasts only until the next Update that finds both
    /// flags false.
    /// </summary>
    private void Update()
    {
        if (this.m_HudController.PauseState || this.ArePlayersConnecting)
        {
            GameCoreClient.PauseGame(true);
        }
        else
        {
            GameCoreClient.PauseGame(false);
        }
        this.m_HudController.Toggle321GoPause(GameCoreClient.IsGamePaused());
        // The timer is stopped right away, so GameOver is raised once per finished race.
        if (this.RaceFinished && this.m_RaceCompleteTimer.IsRunning() && this.m_RaceCompleteTimer.IsFinished())
        {
            this.m_RaceCompleteTimer.Stop();
            this.m_HudController.GameOver();
        }
    }

    public void QuitToTitle()
    {
        GameCoreClient.Instance.ExitMinigame();
    }

    private void RestartAfterFade()
    {
        this.IsFading = false;
        GameEventManager.OnMinigameRestarted.Invoke();
        UIFader.FadeFromBlack(UIFader.FadeType.Wibble);
    }

    /// <summary>
    /// Pauses and fades to black; RestartAfterFade then raises the restart event, which
    /// reinitialises the game, and fades back in.
    /// </summary>
    public void RestartFlightMiniGame()
    {
        this.IsFading = true;
        GameCoreClient.PauseGame(true);
        UIFader.FadeToBlack(UIFader.FadeType.Wibble, new Action(this.RestartAfterFade));
    }

    /// <summary>
    /// Reports paused during the HUD's 3-2-1 countdown, while the core is paused, or while a fade
    /// is in progress.
    /// </summary>
    public bool IsGamePaused()
    {
        bool isFading = true;
        return this.m_HudController.Is321TimerActive || GameCoreClient.IsGamePaused() || this.IsFading == isFading;
    }

    /// <summary>
    /// Resets the player count before InitialiseFlightMiniGame so the new spawns count from zero.
    /// It also restores the split layout and reactivates any camera that single-player mode hid:
    /// camera 0 gets rect (0, 0, 0.5, 1) and camera 1 gets (0.5, 0, 0.5, 1).
    /// </summary>
    public void OnMiniGameRestarted()
    {
        GameCoreClient.EffectsManager.CancelCameraShakes();
        this.m_NumRegisteredPlayers = 0;
        for (int i = 0; i < 2; i++)
        {
            Rect rect = this.m_PlayerCameras[i].Camera().rect;
            rect.Set(0.5f * (float)i, 0f, 0.5f, 1f);
            this.m_PlayerCameras[i].Camera().rect = rect;
            this.m_PlayerCameras[i].gameObject.SetActive(true);
        }
        this.m_HudController.Toggle321Go(false);
        this.InitialiseFlightMiniGame();
    }

    /// <summary>
    /// The m_GameStarted guard means activation, the countdown and the split-screen flag happen
    /// once per initialisation; only players already in a slot at that moment are activated. The
    /// HUD is re-enabled on every call with the current PlayersInGame.
    /// </summary>
    public void StartGame()
    {
        if (!m_GameStarted)
        {
            m_GameStarted = true;
            for (int i = 0; i < 2; i++)
            {
                if (this.m_FlightMiniGamePlayers[i] != null)
                {
                    this.m_FlightMiniGamePlayers[i].IsActive = true;
                }
            }
            m_HudController.Toggle321Go(true);
            GameCoreClient.IsSplitScreen = (this.PlayersInGame == 2);
        }
        this.m_HudController.EnableInGameHUD(this.PlayersInGame);
    }

    /// <summary>
    /// The keyboard modes pass a null figure with -1; the device and online paths pass a character
    /// ID that overrides the figure.
    /// </summary>
    public void ActivateSpawner(int PlayerIndex, MiniGameFigure _Figure, int OverridingCharacterID)
    {
        this.m_CharacterSpawners[PlayerIndex].SpawnCharacterGameplayObject(_Figure, OverridingCharacterID);
    }

    private void Awake()
    {
        MiniGameManager.Instance = this;
        this.m_FigureConnector = base.GetComponent<MiniGameFigureConnector>();
    }

    /// <summary>
    /// Waits for the load to finish: hiding the loading screen starts a fade from black, which would
    /// replace the restart fade's callback and leave the game uninitialised.
    /// </summary>
    private System.Collections.IEnumerator Start()
    {
        yield return new WaitWhile(() => GameCoreClient.isLoading);
        this.RestartFlightMiniGame();
    }

    /// <summary>
    /// Overwrites the slot without checking it, and increments the count each time.
    /// </summary>
    public void RegisterFlightMiniGamePlayer(FlightMiniGamePlayerControl _Player, int PlayerIndex)
    {
        this.m_FlightMiniGamePlayers[PlayerIndex] = _Player;
        this.m_NumRegisteredPlayers++;
    }

    public void DeregisterFlightMiniGamePlayer(int PlayerIndex)
    {
        this.m_FlightMiniGamePlayers[PlayerIndex] = null;
        this.m_NumRegisteredPlayers--;
    }

    /// <summary>
    /// XOR maps 0 to 1 and 1 to 0; the result is null when the partner slot is empty.
    /// </summary>
    public FlightMiniGamePlayerControl OtherFlightMiniGamePlayer(int PlayerIndex)
    {
        return this.m_FlightMiniGamePlayers[PlayerIndex ^ 1];
    }

    /// <summary>
    /// Resets the per-run state and defaults to two players, then spawns for the start mode. Online
    /// with a character client spawns slot 0 with the first connected figure if there is one,
    /// otherwise with the client's character ID on device. Toys spawns nothing here and only opens
    /// the player-connect UI.
    /// </summary>
    public void InitialiseFlightMiniGame()
    {
        this.m_HudController.Restart();
        this.m_CurrentInterval = -1;
        this.m_LastIntervalSplinePoint = -1;
        this.m_FlightMiniGamePlayers[0] = (this.m_FlightMiniGamePlayers[1] = null);
        this.PlayersInGame = 2;
        this.m_GameStarted = false;
        this.m_RaceFinishedPlayerCount = 0;
        this.PlayingOnDevice = false;
        switch (this.m_StartMode)
        {
            case MiniGameManager.StartMode.OnePlayerKeyboard:
                this.ActivateSpawner(0, null, -1);
                this.StartSinglePlayerGame(0);
                break;
            case MiniGameManager.StartMode.TwoPlayerKeyboard:
                this.ActivateSpawner(0, null, -1);
                this.ActivateSpawner(1, null, -1);
                this.StartGame();
                break;
            case MiniGameManager.StartMode.Online:
                if (GameCoreClient.CharacterClient != null)
                {
                    ReadOnlyCollection<MiniGameFigure> connectedFigures = this.m_FigureConnector.GetConnectedFigures();
                    int figureCount = connectedFigures.Count;
                    if (figureCount > 0)
                    {
                        this.ActivateSpawner(0, connectedFigures[0], -1);
                        this.StartSinglePlayerGame(0);
                    }
                    else
                    {
                        this.ActivateSpawner(0, null, (int)GameCoreClient.CharacterClient.m_CharacterDatabaseID);
                        this.PlayOnDeviceOnline();
                    }
                }
                this.m_HudController.EnablePlayerConnect();
                break;
            default:
                this.m_HudController.EnablePlayerConnect();
                break;
        }
    }

    /// <summary>
    /// Accepts a spline point only if it directly follows the last accepted one, modulo
    /// NumSplinePoints, or if none has been accepted yet. For example, with 10 points and a last
    /// value of 9, point 0 is accepted and point 5 is ignored. The point advances even when
    /// IncrementInterval is false. NumSplinePoints must be positive, because integer modulo by zero
    /// throws.
    /// </summary>
    public void UpdateInterval(int SplinePoint, int NumSplinePoints, bool IncrementInterval)
    {
        int nextSplinePoint = (this.m_LastIntervalSplinePoint + 1) % NumSplinePoints;
        if (SplinePoint == nextSplinePoint || this.m_LastIntervalSplinePoint == -1)
        {
            if (IncrementInterval)
            {
                this.m_CurrentInterval++;
            }
            this.m_LastIntervalSplinePoint = SplinePoint;
        }
    }

    public void RegisterFlightMiniGameEnemy(FlightMiniGameEnemyControl Enemy)
    {
        this.m_FlightMiniGameEnemies.Add(Enemy);
    }

    public void DeregisterFlightMiniGameEnemy(FlightMiniGameEnemyControl Enemy)
    {
        this.m_FlightMiniGameEnemies.Remove(Enemy);
    }

    /// <summary>
    /// Returns the first enemy in registration order whose movement this frame passes within the
    /// combined radii of the bullet's movement. Enemies without a target point are skipped.
    /// </summary>
    public FlightMiniGameEnemyControl PlayerBulletIntersectsEnemy(ProjectileHandler _Projectile)
    {
        int count = this.m_FlightMiniGameEnemies.Count;
        Vector3 bulletPrevious = _Projectile.PreviousPosition();
        Vector3 bulletCurrent = _Projectile.transform.position;
        float radius = _Projectile.Projectile().m_NonParabolicData.m_Radius;
        for (int i = 0; i < count; i++)
        {
            if (!(m_FlightMiniGameEnemies[i].TargetPoint() == null))
            {
                Vector3 enemyPrevious = m_FlightMiniGameEnemies[i].PreviousPosition();
                Vector3 position = m_FlightMiniGameEnemies[i].TargetPoint().position;
                float collisionRadius = m_FlightMiniGameEnemies[i].CharacterConfig().m_CollisionRadius;
                if (this.BulletIntersects(bulletPrevious, bulletCurrent, radius, enemyPrevious, position, collisionRadius))
                {
                    return m_FlightMiniGameEnemies[i];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Tests every occupied slot except the one whose PlayerIndex matches the projectile's, with a
    /// fixed player radius of 0.5.
    /// </summary>
    public FlightMiniGamePlayerControl EnemyBulletIntersectsPlayer(ProjectileHandler _Projectile)
    {
        int count = this.m_FlightMiniGamePlayers.Length;
        Vector3 bulletPrevious = _Projectile.PreviousPosition();
        Vector3 bulletCurrent = _Projectile.transform.position;
        float radius = _Projectile.Projectile().m_NonParabolicData.m_Radius;
        for (int i = 0; i < count; i++)
        {
            if (!(this.m_FlightMiniGamePlayers[i] == null) && !(_Projectile.PlayerIndex == this.m_FlightMiniGamePlayers[i].PlayerIndex))
            {
                Vector3 playerPrevious = this.m_FlightMiniGamePlayers[i].PreviousPosition();
                Vector3 position = this.m_FlightMiniGamePlayers[i].transform.position;
                if (this.BulletIntersects(bulletPrevious, bulletCurrent, radius, playerPrevious, position, 0.5f))
                {
                    return this.m_FlightMiniGamePlayers[i];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// A hit is when the distance MathUtil.LineToLineDistance reports between the two
    /// previous-to-current paths is strictly below the summed radii. For example, radii of 0.3 and
    /// 0.5 hit below 0.8, but not at exactly 0.8.
    /// </summary>
    private bool BulletIntersects(Vector3 BulletPreviousPosition, Vector3 BulletCurrentPosition, float BulletRadius, Vector3 TestPreviousPosition, Vector3 TestCurrentPosition, float TestRadius)
    {
        Vector3 closestPoint;
        float distance = MathUtil.LineToLineDistance(BulletPreviousPosition, BulletCurrentPosition, TestPreviousPosition, TestCurrentPosition, out closestPoint);
        return distance < BulletRadius + TestRadius;
    }

    /// <summary>
    /// Returns null when the asset ID is unknown or the pool returns nothing. Initialise runs only
    /// when the pooled object carries a pickup component.
    /// </summary>
    public FlightMiniGamePickupControl CreatePickup(Vector3 Position, string PickupID, int PickupListID, FlightMiniGamePickupWaveConfig WaveConfig, int SpawnIndex, Vector3 Velocity, int PlayerIndex = -1)
    {
        FlightMiniGamePickupControl flightMiniGamePickupControl = null;
        GameAsset gameAsset = GameCoreClient.GameAssetDatabase.Asset(PickupID);
        if (gameAsset != null)
        {
            PooledItemHandler pooledItemHandler = GameCoreClient.PoolInstantiate(gameAsset.id, Position, Quaternion.identity, true, false);
            if (pooledItemHandler != null)
            {
                // Spawned pickups are parented under the shared instanced-object root.
                pooledItemHandler.transform.SetParent(GameCoreClient.InstancedObjectRoot);
                flightMiniGamePickupControl = pooledItemHandler.GetComponent<FlightMiniGamePickupControl>();
            }
        }
        if (flightMiniGamePickupControl != null)
        {
            flightMiniGamePickupControl.Initialise(PickupListID, WaveConfig, SpawnIndex, Velocity, PlayerIndex);
        }
        return flightMiniGamePickupControl;
    }

    /// <summary>
    /// Empty slots add nothing.
    /// </summary>
    public int GetTotalScore()
    {
        int total = 0;
        for (int i = 0; i < 2; i++)
        {
            if (this.m_FlightMiniGamePlayers[i] != null)
            {
                total += this.m_FlightMiniGamePlayers[i].Score();
            }
        }
        return total;
    }

    /// <summary>
    /// The slot must be occupied; there is no null check here.
    /// </summary>
    public void AddScore(int Score, int PlayerIndex)
    {
        this.m_FlightMiniGamePlayers[PlayerIndex].AddScore(Score * this.SCORE_MULTIPLIER);
    }

    /// <summary>
    /// An empty slot reports 0 health; the same applies to respawn time below.
    /// </summary>
    public float PlayerHealth(int PlayerIndex)
    {
        return (this.m_FlightMiniGamePlayers[PlayerIndex] == null) ? 0f : this.m_FlightMiniGamePlayers[PlayerIndex].Health(true);
    }

    public int PlayerRespawnTime(int PlayerIndex)
    {
        return (this.m_FlightMiniGamePlayers[PlayerIndex] == null) ? 0 : this.m_FlightMiniGamePlayers[PlayerIndex].RespawnTimeRemaining();
    }

    /// <summary>
    /// The partner, possibly null, is passed to Respawn.
    /// </summary>
    public void RespawnPlayer(int PlayerIndex)
    {
        this.m_HudController.DisablePlayerRespawn();
        this.m_FlightMiniGamePlayers[PlayerIndex].Respawn(this.m_FlightMiniGamePlayers[PlayerIndex ^ 1]);
        this.m_HudController.ResetPlayerHealthHUD(PlayerIndex);
    }

    /// <summary>
    /// Empty slots count as dead. In single player the empty slot already counts as one, so any
    /// death reaches PlayersInGame 1 and ends the game. With two players, one death gives a count
    /// of 1 below 2 and shows that player's respawn prompt.
    /// </summary>
    public void PlayerDied(int PlayerIndex)
    {
        int deadCount = 0;
        for (int i = 0; i < 2; i++)
        {
            if (this.m_FlightMiniGamePlayers[i] == null || this.m_FlightMiniGamePlayers[i].IsDead())
            {
                deadCount++;
            }
        }
        if (deadCount >= this.PlayersInGame)
        {
            this.m_HudController.GameOver();
        }
        else
        {
            this.m_HudController.EnablePlayerRespawn(PlayerIndex);
        }
    }

    /// <summary>
    /// Keeps an enemy only if it is within 60 degrees of the player's yaw, within 45 degrees of
    /// pitch, at most 200 units away, not blocked by terrain or player colliders from the camera,
    /// and has its projected centre on screen. It then builds a padded viewport box from the
    /// enemy's collision radius. Among enemies whose box holds the reticle, the one whose centre is
    /// nearest the reticle wins, but the current target is kept whenever it still qualifies.
    /// </summary>
    public FlightMiniGameEnemyControl GetClosestEnemyToReticle(FlightMiniGamePlayerControl _Player, FlightMiniGameEnemyControl CurrentEnemy, Camera _Camera, Vector3 ReticlePosition, float ReticleScale)
    {
        int count = this.m_FlightMiniGameEnemies.Count;
        Vector3 reticleViewport = _Camera.WorldToViewportPoint(ReticlePosition);
        // Flips y so that the reticle and the enemy corners below share a top-down viewport
        // convention.
        reticleViewport.y = 1f - reticleViewport.y;
        // A 100-pixel margin converted to viewport units: at 1000 pixels wide and scale 1 it adds
        // 0.1 to the box width.
        float marginX = 100f / (float)_Camera.pixelWidth * ReticleScale;
        float marginY = 100f / (float)_Camera.pixelHeight * ReticleScale;
        float playerYaw = _Player.transform.eulerAngles.y;
        bool currentEnemyInReticle = false;
        FlightMiniGameEnemyControl closestEnemy = null;
        // The starting limit is in squared viewport units, so it is 10 viewport widths away.
        float closestSqrDistance = 100f;
        for (int i = 0; i < count; i++)
        {
            FlightMiniGameEnemyControl enemy = this.m_FlightMiniGameEnemies[i];
            Vector3 dir = enemy.TargetPoint().position - _Player.transform.position;
            Vector2 xYAngles = dir.GetXYAngles();
            if (Mathf.Abs(FloatExt.ConstrainSignedAngle(Mathf.DeltaAngle(xYAngles.y, playerYaw))) <= 60f)
            {
                if (Mathf.Abs(FloatExt.ConstrainSignedAngle(xYAngles.x)) <= 45f)
                {
                    float magnitude = dir.magnitude;
                    if (magnitude <= 200f)
                    {
                        RaycastHit raycastHit;
                        // The ray starts at the camera, not the player, and any hit on these
                        // layers rejects the enemy.
                        if (!PhysicsUtil.RayCast(_Camera.transform.position, dir, Layers.TerrainMask | Layers.CollideWithPlayerMask, magnitude, out raycastHit, -1f))
                        {
                            // Offsets the corners in the camera's plane, so the box matches the
                            // enemy's on-screen size.
                            Vector3 topLeft = enemy.TargetPoint().position + _Camera.transform.rotation * new Vector3(-enemy.CharacterConfig().m_CollisionRadius, enemy.CharacterConfig().m_CollisionRadius);
                            Vector3 bottomRight = enemy.TargetPoint().position + _Camera.transform.rotation * new Vector3(enemy.CharacterConfig().m_CollisionRadius, -enemy.CharacterConfig().m_CollisionRadius);
                            topLeft = _Camera.WorldToViewportPoint(topLeft);
                            bottomRight = _Camera.WorldToViewportPoint(bottomRight);
                            topLeft.y = 1f - topLeft.y;
                            bottomRight.y = 1f - bottomRight.y;
                            Vector3 centre = (topLeft + bottomRight) * 0.5f;
                            if (centre.x >= 0f && centre.x <= 1f && centre.y >= 0f && centre.y <= 1f)
                            {
                                float width = bottomRight.x - topLeft.x + marginX;
                                float height = bottomRight.y - topLeft.y + marginY;
                                // Enlarging the current target's box by 1.5 keeps the lock from
                                // dropping as soon as the reticle drifts off it.
                                if (CurrentEnemy == enemy)
                                {
                                    width *= 1.5f;
                                    height *= 1.5f;
                                }
                                if (new Rect(centre.x - width * 0.5f, centre.y - height * 0.5f, width, height).Contains(reticleViewport))
                                {
                                    if (enemy == CurrentEnemy)
                                    {
                                        currentEnemyInReticle = true;
                                    }
                                    float sqrDistance = (reticleViewport - centre).SqrMagnitudeXY();
                                    if (sqrDistance < closestSqrDistance)
                                    {
                                        closestEnemy = enemy;
                                        closestSqrDistance = sqrDistance;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        if (currentEnemyInReticle)
        {
            return CurrentEnemy;
        }
        return closestEnemy;
    }

    /// <summary>
    /// Walks the list backwards, so if ApplyDamage leads to an enemy deregistering, removing index
    /// i does not shift the entries still to be visited. Enemies exactly at Radius are not hit.
    /// </summary>
    public void ExplodeBomb(Vector3 Position, float Damage, float Radius, int PlayerIndex)
    {
        int count = this.m_FlightMiniGameEnemies.Count;
        for (int i = count - 1; i >= 0; i--)
        {
            Vector3 position = this.m_FlightMiniGameEnemies[i].TargetPoint().position;
            float magnitude = (position - Position).magnitude;
            if (magnitude < Radius)
            {
                this.m_FlightMiniGameEnemies[i].ApplyDamage(Damage, PlayerIndex);
            }
        }
    }

    /// <summary>
    /// Acts only on slot 0, which after a single-player swap is always the remaining player.
    /// </summary>
    public void UsePlayer1Item()
    {
        if (this.m_FlightMiniGamePlayers[0] != null)
        {
            this.m_FlightMiniGamePlayers[0].PickupHandler().UseItem();
        }
    }

    /// <summary>
    /// Forces the partner's race-complete check. An empty partner slot is ignored.
    /// </summary>
    public void EndRaceForOtherPlayer(int PlayerIndex)
    {
        int otherIndex = PlayerIndex ^ 1;
        if (this.m_FlightMiniGamePlayers[otherIndex] != null)
        {
            this.m_FlightMiniGamePlayers[otherIndex].CheckRaceComplete(true);
        }
    }

    /// <summary>
    /// Returns true only for the first finisher. When the count reaches PlayersInGame, the end
    /// timer starts. For example, with two players the first call returns true with a count of 1;
    /// the second returns false, makes the count 2 and starts the END_OF_RACE_TIMEOUT timer.
    /// </summary>
    public bool PlayerRaceComplete()
    {
        bool result = m_RaceFinishedPlayerCount == 0;
        ++m_RaceFinishedPlayerCount;
        if (this.RaceFinished)
        {
            this.m_RaceCompleteTimer.Start(this.END_OF_RACE_TIMEOUT, false);
        }
        return result;
    }

    /// <summary>
    /// Takes the strongest influence from any occupied player position. The loop stops early once
    /// it exceeds 0.99, because a higher value no longer changes the volume.
    /// </summary>
    public float CalcSFXVolume(Vector3 Position, float InnerRadius, float OuterRadus)
    {
        float result = 0f;
        for (int i = 0; i < 2; i++)
        {
            if (this.m_FlightMiniGamePlayers[i] != null)
            {
                float influence = MathUtil.CalculateInnerOuterRadiusInfluence(this.m_FlightMiniGamePlayers[i].transform.position, Position, InnerRadius, OuterRadus);
                if (influence > result)
                {
                    result = influence;
                    if (result > 0.99f)
                    {
                        break;
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// OnEnable only ever assigns Toys or Online; the keyboard modes take effect only if
    /// m_StartMode is changed after enabling.
    /// </summary>
    public enum StartMode
    {
        Toys,
        OnePlayerKeyboard,
        TwoPlayerKeyboard,
        Online
    }

    /// <summary>
    /// Defaults for the exposed static properties; being static, they keep tuned values across
    /// restarts and manager instances.
    /// </summary>
    static public float s_ToySensitivity = 4f;
    static public float s_ToyDeadZone = 0.05f;
    static public float s_ToyInputLerp = 4f;
    static public float s_ToyRotationLerp = 2f;
    static public float s_DeviceSensitivity = 4f;
    static public float s_DeviceDeadZone = 0.05f;
    static public float s_DeviceInputLerp = 4f;
    static public float s_DeviceRotationLerp = 2f;
}
