/*
 * Moves into and out of the AR camera scene, and while enabled sets up the FusionTag client and
 * forwards its callbacks. LoadIntegration stores the host. The front-end route calls LoadFrontEnd.
 * The in-game route fades to black, pauses, and loads ARCamera either as a single or an additive
 * scene, depending on device memory. unloadedOtherScenes records which route ran, so
 * UnloadIntegration either quits to title or changes zone, or unloads the added scene and resumes.
 * OnEnable keeps the screen awake, configures the client, registers batch folders and prepares
 * both UIs, and OnDisable undoes the client and sleep setting.
 */
using System;
using System.IO;
using System.Linq;
using Framework;
using UnityEngine;
using UnityEngine.SceneManagement;

public class FusionTagClientIntegration : MonoBehaviour
{
    /// <summary>
    /// Compared with SystemInfo.systemMemorySize, which Unity reports in MB.
    /// </summary>
    private const int MIN_MEMORY_MB_FOR_CONCURRENT_LOAD = 1500; // devices with less than this limit will perform sequential loads CURRENTLY HARDCODED
    private const int MIN_FUSIONTAG_BATCH_ID = 1;
    /// <summary>
    /// Batches 1 to 13 inclusive, 13 folders in all.
    /// </summary>
    private const int MAX_FUSIONTAG_BATCH_ID = 13;

    private static readonly Logger logger = Logging.GetLogger(typeof(FusionTagClientIntegration));

    public static FusionTagClientIntegrationHost CurrentHost { get; private set; }
    /// <summary>
    /// Static, so the load route is still known when the scene's instance enables and when the
    /// integration unloads.
    /// </summary>
    private static bool unloadedOtherScenes = false;

    public static void LoadIntegration(FusionTagClientIntegrationHost host)
    {
        CurrentHost = host;
        if (CurrentHost == FusionTagClientIntegrationHost.FRONTEND)
        {
            MonoSingleton<SystemClient>.Instance.OnDisconnectionLogOut = null;
        }
        if (host == FusionTagClientIntegrationHost.FRONTEND)
        {
            unloadedOtherScenes = true;
            GameCoreClient.LoadFrontEnd("ARCamera");
        }
        else
        {
            // The in-game route continues in LoadIntegrationFromGameAfterFade once the screen is
            // black.
            UIFader.FadeToBlack(UIFader.FadeType.LeftRight, LoadIntegrationFromGameAfterFade);
        }
    }

    private static void LoadIntegrationFromGameAfterFade()
    {
        GameCoreClient.PauseGame(true);
        AsyncOperation sceneLoad;
        // Example: a 1024 MB device loads ARCamera as Single and drops the game scene, while a
        // 2048 MB device adds it alongside.
        if (SystemInfo.systemMemorySize < MIN_MEMORY_MB_FOR_CONCURRENT_LOAD)
        {
            unloadedOtherScenes = true;
            GameCoreClient.TransitionToCameraFromGame();
            sceneLoad = SceneManager.LoadSceneAsync("ARCamera", LoadSceneMode.Single);
        }
        else
        {
            unloadedOtherScenes = false;
            sceneLoad = SceneManager.LoadSceneAsync("ARCamera", LoadSceneMode.Additive);
        }
        // The fade back in waits until the async load reports done.
        Async.Instance.Wait(() => sceneLoad.isDone, () =>
        {
            UIFader.FadeFromBlack(UIFader.FadeType.SmoothCircle);
        });
    }

    public static void UnloadIntegration()
    {
        UIFader.FadeToBlack(UIFader.FadeType.LeftRight, UnloadIntegrationAfterFade);
    }

    private static void UnloadIntegrationAfterFade()
    {
        // The way out mirrors the way in. Replaced scenes are left by quitting to title or by a
        // zone transition.
        if (unloadedOtherScenes)
        {
            if (CurrentHost == FusionTagClientIntegrationHost.FRONTEND)
            {
                GameCoreClient.QuitToTitle();
            }
            else if (CurrentHost == FusionTagClientIntegrationHost.INGAME)
            {
                NetworkClient.ActiveClient.PlayerNetworkEntity.GetComponent<UserClient>().selectedCharacter.TransitionToZone(-1);
            }
        }
        else
        {
            // Additive case: after the unload, the front end logs out, and in game the screen
            // fades in and the game resumes.
            AsyncOperation sceneUnload = SceneManager.UnloadSceneAsync("ARCamera");
            Async.Instance.Wait(() => sceneUnload.isDone, () =>
            {
                if (CurrentHost == FusionTagClientIntegrationHost.FRONTEND)
                {
                    MonoSingleton<SystemClient>.Instance.Logout();
                }
                else
                {
                    UIFader.FadeFromBlack(UIFader.FadeType.Basic);
                    GameCoreClient.PauseGame(false);
                }
            });
        }
    }

    public enum FusionTagClientIntegrationHost
    {
        FRONTEND,
        INGAME
    }

    public CameraUI cameraInterface;
    public AROverlay arOverlayInterface;

    FusionTagClient client;

    void Awake()
    {
        NetworkRPC.RegisterDelegateFactory<FusionTagProcessResult>();
    }

    void OnEnable()
    {
        // Saved so OnDisable can restore the device's sleep setting.
        sleepTimeoutOnEntry = Screen.sleepTimeout;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        NetworkBootstrap.BootstrapNetwork("NetworkBootstrap", false);

        if (unloadedOtherScenes)
        {
            // This listener is switched on only when ARCamera replaced the other scenes.
            gameObject.GetComponent<AudioListener>().enabled = true;
        }

        // A new client component is added on each enable and destroyed on disable. Handlers are
        // attached before prepare and activate.
        client = gameObject.AddComponent<FusionTagClient>();
        client.onCategoryDataLoaded += OnCategoryDataLoaded;
        client.onFrameAnalysed += OnFrameAnalysed;
        client.onCategoryMatch += OnCategoryMatch;
        client.onObjectTracked += OnObjectTracked;
        client.onObjectLost += OnObjectLost;
        client.onCardMatch += OnCardMatch;
        client.onCardChecksumFailed += OnCardChecksumFailed;
        client.prepare();
        client.setConfiguration(
            12.5f, // wider horizontal since that's the aspect most likely cropped
            0.8f, // lowest useful value is 0.7 and 0.9 is more stable
            0, // debug off
            0, // experimental off
            100, // tap area number of neighbours
            5, // tap area number of pixels horizontal
            15 // tap area number of pixels vertical
            );
        client.setTrackingConfiguration(21, 21, 7, 0.1f, 1.0f, 100, 0.995f);
        string fusionTagPath = Path.Combine(ClientConfig.keepInProductionPath, "FusionTag");
        // Registers each folder from keepInProductionPath/FusionTag/1 to /13.
        for (int batchId = MIN_FUSIONTAG_BATCH_ID; batchId <= MAX_FUSIONTAG_BATCH_ID; batchId++)
        {
            string batchDirectory = Path.Combine(fusionTagPath, batchId.ToString());
            client.registerBatch(batchDirectory);
        }
        // cameraInterface is told the result either way, but arOverlayInterface is prepared only
        // when the camera works.
        bool cameraWorks = client.activate();

        cameraInterface.Prepare(client, cameraWorks);
        if (cameraWorks)
        {
            arOverlayInterface.Prepare(client);
        }

        Resources.UnloadUnusedAssets();
        GC.Collect();

        logger.Log("FusionTagClientIntegration initialised");
    }

    void OnDisable()
    {
        // Relies on OnEnable having created client.
        client.deactivate();
        Destroy(client);
        Screen.sleepTimeout = sleepTimeoutOnEntry;

        // Frees memory behind a fade out and fade in.
        UIFader.FadeToBlack(UIFader.FadeType.Misc1, () =>
        {
            Resources.UnloadUnusedAssets();
            GC.Collect();
            UIFader.FadeFromBlack(UIFader.FadeType.Misc1);
        });

        logger.Log("FusionTagClientIntegration disabled");
    }

    private int sleepTimeoutOnEntry;

    void OnCategoryDataLoaded()
    {
        cameraInterface.OnCategoryDataLoaded();
    }

    void OnFrameAnalysed(ulong sourceTime, bool homographySuccess, uint matchedPointsRough, uint matchedPointsFine, float[] savedMatchedPoints)
    {
        // Only the rough and fine match counts are forwarded. The time, homography flag and saved
        // points are dropped.
        cameraInterface.OnFrameAnalysed(matchedPointsRough, matchedPointsFine);
    }

    void OnCategoryMatch(ulong sourceTime, string categoryName, double[] homography)
    {
        cameraInterface.OnCategoryMatch(categoryName);
    }

    void OnObjectTracked(ulong sourceTime, string categoryName, uint categoryImageWidth, uint categoryImageHeight, Vector3 centreOfImage, Vector3 rightAlongImage, Vector3 downAlongImage, Vector3 intoImage, bool newlyFound)
    {
        arOverlayInterface.OnObjectTracked(categoryName, categoryImageWidth, categoryImageHeight, centreOfImage, rightAlongImage, downAlongImage, intoImage, newlyFound);
    }

    void OnObjectLost(ulong sourceTime, string categoryName)
    {
        arOverlayInterface.OnObjectLost(categoryName);
    }

    void OnCardMatch(ulong tag, uint batchId)
    {
        // The batch id is not passed on.
        cameraInterface.OnCardMatch(tag);
    }

    void OnCardChecksumFailed()
    {
        cameraInterface.OnCardChecksumFailed();
    }
}
