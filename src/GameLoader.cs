using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

using Framework;

public class GameLoader : MonoBehaviour {

    bool initialised;
    bool loggerInitialised;
    OBBDownloader obbDownloader;

    // NOTE: This must be a TextAsset as loading it as a string causes encoding issues.
    public TextAsset androidPublicLicenseKey;

    public string sceneName = "UIFrontend";
    
    Logger logger = Logging.GetLogger(typeof(GameLoader));

    void Start() {
        if (Application.platform == RuntimePlatform.Android)
        {
            // Trimmed because a trailing newline in the text asset would corrupt the key.
            string licenseKey = androidPublicLicenseKey.text.Trim();
            logger.Log("Got licenseKey of: " + licenseKey);
            obbDownloader = new OBBDownloader(licenseKey);
            obbDownloader.DownloadOBBsIfNeeded();
        }

        // Set the game to always run, even when the app loses focus
        Application.runInBackground = true;
    }
    
    void Update() {
		// Initialise game.
		if (!initialised)
        {
			// Off Android there is no downloader, so the game starts on the first frame.
			if (obbDownloader == null || !obbDownloader.NeedsOBBDownload()) {
				logger.Log("Any expansion files are ready - initialising game");
				
				NetworkBootstrap.BootstrapNetwork("NetworkBootstrap", false);

				// The scene only loads once the network client is enabled, not straight after
				// bootstrapping.
				NetworkBootstrap.Instance.OnClientEnabled += (bool autoLoginClient) => {
					SceneManager.LoadSceneAsync(sceneName);
				};
				
				// Set last so bootstrap and handler registration happen exactly once.
				initialised = true;
			}
        }
        
		// Hook up client error logging when ClientConfig is ready.
        if( ! loggerInitialised && ClientConfig.Instance.IsInitialised && ClientConfig.Instance.isAvailable )
        {
            // Attach the error reporter if enabled.
            if( ClientConfig.Instance.reportClientErrors )
            {
				ClientErrorReporter clientErrorReporter = ClientErrorReporter.Instance;
                // Log handlers are added for every other level; the reporter's filter decides what
                // is sent.
                clientErrorReporter.FilterLogType = LogType.Exception;

                Logging.AddLogHandler( LogType.Log, clientErrorReporter.HandleLog );
                Logging.AddLogHandler( LogType.Warning, clientErrorReporter.HandleLog );
                Logging.AddLogHandler( LogType.Assert, clientErrorReporter.HandleLog );
                Logging.AddLogHandler( LogType.Error, clientErrorReporter.HandleLog );
            }
            
            // Marked done even when reporting is off, so the config check stops running each
            // frame.
            loggerInitialised = true;
        }
	}
}
