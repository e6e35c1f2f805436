/*
 * Builds a single network root object and brings up the server side, then the client side, once
 * their configuration is ready. BootstrapNetwork instantiates the prefab, and Awake records it as
 * Instance. The Start coroutine waits frame by frame for the three config singletons to
 * initialise. For each available side it may load a scene additively, move that scene's root
 * objects under this object and unload it. It then sets that side's enabled flag and raises its
 * event. The event accessors replay the notification to late subscribers, so handlers are called
 * whether they subscribe before or after setup.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Framework
{    
    public class NetworkBootstrap : MonoBehaviour
    {
        private readonly Logger logger = Logging.GetLogger(typeof(NetworkBootstrap));

        private bool autoLoginClient;

        public static NetworkBootstrap Instance { get; private set; }

        /// <summary>
        /// Sets up the network environment and starts client/server configuration.
        /// 
        /// This should be called by a bootstrap scene to initialise network functionality.
        /// i.e. the MultiplayerNetorkServerBootstrap and MultiplayerNetworkClientBootstrap scenes
        /// </summary>
        public static NetworkBootstrap BootstrapNetwork(string bootstrapPrefab = "NetworkBootstrap", bool autoLoginClient = false)
        {
            if (Instance == null)
            {
                var bootstrapPrefabObj = Resources.Load("NetworkBootstrap") as GameObject;
                var bootstrapGameObject = (GameObject)GameObject.Instantiate(bootstrapPrefabObj);
                // Awake has already run during Instantiate and set Instance, so this assignment
                // writes the same component again.
                Instance = bootstrapGameObject.GetComponent<NetworkBootstrap>();
                bootstrapGameObject.name = "Network";
                // Start runs after Instantiate returns, so this flag is set before the client
                // event passes it on.
                Instance.autoLoginClient = autoLoginClient;
            }
            return Instance;
        }

        public event Action<bool> OnClientEnabled
        {
            add
            {
                onClientEnabled += value;
                // Start raises the client event only once, so a handler added after client setup
                // is called here at once with the stored autoLoginClient value.
                if (IsClientEnabled)
                {
                    value(autoLoginClient);
                }
            }
            remove
            {
                onClientEnabled -= value;
            }
        } 
        
        private event Action<bool> onClientEnabled;

        public bool IsClientEnabled { get; private set; }

        public event Action OnServerEnabled
        {
            add
            {
                onServerEnabled += value;
                // Same replay as the client event: a handler added after server setup is called
                // immediately.
                if (IsServerEnabled)
                {
                    value();
                }
            }
            remove
            {
                onServerEnabled -= value;
            }
        }

        private event Action onServerEnabled;

        public bool IsServerEnabled { get; private set; }

        void Awake()
        {
            Instance = this; // Must happen in Awake.
        }

        public IEnumerator Start()
        {
            Json.Init();

            var serverConfig = ServerConfig.Instance;
            var clientConfig = ClientConfig.Instance;
            var sharedConfig = SharedConfig.Instance;

            // Yields one frame at a time until all three configs report initialised; neither
            // server nor client setup starts before then.
            while (!serverConfig.IsInitialised ||
                   !clientConfig.IsInitialised ||
                   !sharedConfig.IsInitialised)
            {
                yield return null;
            }

            // Configure Server Data
            if (serverConfig.isAvailable)
            {
                // UID data is awaited only when the server is available, so client-only runs never
                // wait on it.
                var uidData = UidData.Instance;
                while (!uidData.IsInitialised)
                {
                    yield return null;
                }

                if (serverConfig.serverScenePath != null)
                {
                    var scene = SceneManager.GetSceneByPath(serverConfig.serverScenePath);
                    // If the scene is already loaded, the load, reparent and unload steps are
                    // skipped, but the enabled flag and event still follow.
                    if (!scene.isLoaded)
                    {
                        SceneManager.LoadScene(serverConfig.ServerScene, LoadSceneMode.Additive);

                        // The load is not finished when LoadScene returns, so the scene is looked
                        // up again by path and polled each frame until isLoaded.
                        scene = SceneManager.GetSceneByPath(serverConfig.serverScenePath);
                        if (!scene.IsValid())
                        {
                            // Throwing here ends the coroutine, so neither side becomes enabled
                            // when the server scene is invalid.
                            throw new Exception("Invalid server scene: " + serverConfig.serverScenePath);
                        }
                        
                        while (!scene.isLoaded)
                        {
                            yield return null;
                        }

                        // This reparenting is a performance issue.
                        foreach (var rootGameObject in scene.GetRootGameObjects())
                        {
                            // Moving the root objects under this object before the unload keeps
                            // them alive after their scene is unloaded.
                            rootGameObject.transform.SetParent(transform);
                        }

                        logger.Log("Loaded server scene");
                        SceneManager.UnloadSceneAsync(scene.name);
                    }
                }

                // The flag is set before the event is raised, so a handler that subscribes while
                // the event runs is called at once by the add accessor.
                IsServerEnabled = true;
                if (onServerEnabled != null)
                {
                    onServerEnabled();    
                }
            }

            // Configure Client Data
            if (clientConfig.isAvailable)
            {
                if (clientConfig.clientScenePath != null)
                {
                    var scene = SceneManager.GetSceneByPath(clientConfig.clientScenePath);
                    if (!scene.isLoaded)
                    {
                        SceneManager.LoadScene(clientConfig.ClientScene, LoadSceneMode.Additive);

                        scene = SceneManager.GetSceneByPath(clientConfig.clientScenePath);
                        if (!scene.IsValid()) 
                        {
                            // Throwing here ends the coroutine after server setup has already
                            // finished, leaving only the client disabled.
                            throw new Exception("Invalid client scene: " + clientConfig.clientScenePath);
                        }
                        
                        while (!scene.isLoaded)
                        {
                            yield return null;
                        }

                        // This reparenting is a performance issue.
                        foreach (var rootGameObject in scene.GetRootGameObjects())
                        {
                            rootGameObject.transform.SetParent(transform);
                        }

                        logger.Log("Loaded client scene");
                        SceneManager.UnloadSceneAsync(scene.name);
                    }
                }

                IsClientEnabled = true;
                if (onClientEnabled != null)
                {
                    // Handlers get the value passed to BootstrapNetwork, or false when the object
                    // was created some other way.
                    onClientEnabled(autoLoginClient);
                }
            }
        }
    }
}
