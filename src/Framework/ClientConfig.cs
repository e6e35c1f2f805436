/*
 * Holds the client's settings in a lazily created singleton. The first read of Instance fills a
 * ClientConfig with defaults and asks StreamingAssetsAsyncLoader for clientconfig.json. The load
 * callback overwrites the fields from the JSON and then sets IsInitialised, so values read before
 * that flag is true may still be the defaults. If the file text is null, the defaults stay and the
 * flag is still set. Serialise writes the current fields back as indented JSON to the same path,
 * skipping the members marked JsonIgnore.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Framework
{
    public class ClientConfig
    {
        /// <summary>
        /// Read from the JSON as an integer index, so member order matters: 0 is None, 1 is
        /// eu_west_1 and 2 is us_west_1.
        /// </summary>
        public enum ServerLocation
        {
            None,
            eu_west_1,
            us_west_1,
            ap_southeast_2,
            ap_northeast_2,
        }

        [JsonIgnore]
        public static readonly string configFilename = "clientconfig.json";

        [JsonIgnore]
        public static readonly string clientStreamingAssetsDirectoryName = "Client";
        
        [JsonIgnore]
        public static readonly string keepInProductionSubPath = Path.Combine(clientStreamingAssetsDirectoryName, "KeepInProduction");

        [JsonIgnore]
        public static readonly string changeInProductionSubPath = Path.Combine(clientStreamingAssetsDirectoryName, "ChangeInProduction");

        [JsonIgnore]
        public static readonly string keepInProductionPath = Path.Combine(Application.streamingAssetsPath, keepInProductionSubPath);

        [JsonIgnore]
        public static readonly string changeInProductionPath = Path.Combine(Application.streamingAssetsPath, changeInProductionSubPath);

        /// <summary>
        /// Resolves to streamingAssetsPath/Client/ChangeInProduction/clientconfig.json; the loader
        /// and Serialise both use this path.
        /// </summary>
        [JsonIgnore]
        public static readonly string configFilePath = Path.Combine(changeInProductionPath, configFilename);

        /// <summary>
        /// Compared with the file's version during load, and the file's number is then stored in
        /// version, which stays 0 while no file has been read.
        /// </summary>
        public static readonly int currentVersion = 1;

        // See ServerConfig for a singleton-usage example
        private static ClientConfig _instance;

        public bool isAvailable;
        public int version;
        public string clientVersion;
        public string clientScenePath;

        public bool randomiseClientIds;
        /// <summary>
        /// Stays -1 unless the file has a clientIdOverride key.
        /// </summary>
        public int clientIdOverride;
        public string staticConnectAddress;
        public int staticConnectPort;
        public bool loadBalancedMode;
        public string loadBalancerURL;
        public string bugReportURL;
        public ServerLocation forceServerLocation;

        public bool reportClientErrors;
        public string clientErrorReportURL;

        public string publicKeyName;

        public bool useSimulator;
        public int minOutDelay;
        public int maxOutDelay;
        public int minInDelay;
        public int maxInDelay;
        public float packetLossPercentage;
        public string appsFlyerDevKey;
        public string iTunesConnectAppId;

        public static ClientConfig Instance
        {
            get
            {
                if( _instance == null )
                {
                    _instance = new ClientConfig();
                    _instance.clientVersion = "0.0.0";
                    _instance.clientScenePath = String.Empty;
                    _instance.staticConnectAddress = "127.0.0.1";
                    _instance.staticConnectPort = 8888;
                    _instance.loadBalancedMode = false;
                    _instance.loadBalancerURL = String.Empty;
                    _instance.bugReportURL = String.Empty;
                    _instance.forceServerLocation = ServerLocation.None;
                    _instance.reportClientErrors = false;
                    _instance.clientErrorReportURL = String.Empty;
                    _instance.isAvailable = false;
                    _instance.clientIdOverride = -1;
                    _instance.publicKeyName = String.Empty;
                    _instance.useSimulator = false;

                    StreamingAssetsAsyncLoader.LoadAsset(configFilePath, false, true, (jsonText) =>
                    {
                        if( jsonText != null )
                        {
                            // A key read through a cast on GetValue is required. A missing int or
                            // bool key makes the cast throw and stops this callback before
                            // IsInitialised is set, while a missing string key just yields null.
                            var jsonData = Json.ParseJObject(jsonText);
                            var configVersion = (int)jsonData.GetValue("version");
                            if( configVersion < currentVersion )
                            {
                            }
                            _instance.version = configVersion;
                            _instance.clientVersion = (string)jsonData.GetValue("clientVersion");
                            _instance.clientScenePath = (string)jsonData.GetValue("clientScenePath");
                            _instance.staticConnectAddress = (string)jsonData.GetValue("staticConnectAddress");
                            _instance.staticConnectPort = (int)jsonData.GetValue("staticConnectPort");
                            _instance.loadBalancedMode = (bool)jsonData.GetValue("loadBalancedMode");
                            _instance.loadBalancerURL = (string)jsonData.GetValue("loadBalancerURL");
                            _instance.bugReportURL = (string)jsonData.GetValue("bugReportURL");
                            JToken jToken;
                            // forceServerLocation and clientIdOverride are optional and keep their
                            // defaults when absent.
                            if (jsonData.TryGetValue("forceServerLocation", out jToken))
                            {
                                // The integer becomes the enum by cast, so 3 gives ap_southeast_2;
                                // the cast does not check the number against the members.
                                _instance.forceServerLocation = (ServerLocation) jToken.Value<int>();
                            }
                            _instance.reportClientErrors = (bool)jsonData.GetValue("reportClientErrors");
                            _instance.clientErrorReportURL = (string)jsonData.GetValue("clientErrorReportURL");
                            _instance.isAvailable = (bool)jsonData.GetValue("isAvailable");
                            _instance.randomiseClientIds = (bool)jsonData.GetValue("randomiseClientIds");
                            JToken clientIdToken;
                            if (jsonData.TryGetValue("clientIdOverride", out clientIdToken))
                            {
                                _instance.clientIdOverride = (int) clientIdToken;
                            }
                            _instance.publicKeyName = (string)jsonData.GetValue("publicKeyName");
                            _instance.useSimulator = (bool)jsonData.GetValue("useSimulator");
                            _instance.minInDelay = (int)jsonData.GetValue("minInDelay");
                            _instance.maxInDelay = (int)jsonData.GetValue("maxInDelay");
                            _instance.minOutDelay = (int)jsonData.GetValue("minOutDelay");
                            _instance.maxOutDelay = (int)jsonData.GetValue("maxOutDelay");
                            _instance.packetLossPercentage = (float)jsonData.GetValue("packetLossPercentage");

                            _instance.appsFlyerDevKey = (string)jsonData.GetValue("appsFlyerDevKey");
                            _instance.iTunesConnectAppId = (string)jsonData.GetValue("iTunesConnectAppId");
                        }

                        // Set only after every field has been assigned, so a reader that waits for
                        // the flag sees the whole file.
                        _instance.IsInitialised = true;
                    });
                }

                return _instance;
            }
        }

        [JsonIgnore]
        public bool IsInitialised { get; private set; }

        [JsonIgnore]
        public string ClientScene
        {
            get
            {
                if( clientScenePath == String.Empty )
                    return String.Empty;
                // Only "/" counts as a separator, and the name is cut at its first ".", so
                // "a.b.unity" gives "a". A name with no "." makes IndexOf return -1 and Substring
                // throw.
                string fileString = clientScenePath.Substring(clientScenePath.LastIndexOf("/") + 1);
                return fileString.Substring(0, fileString.IndexOf("."));
            }
        }

        public void Serialise()
        {
            // Json.NET writes public instance fields and the properties not marked JsonIgnore,
            // leaving out static members, and the file is replaced whole.
            var configJson = JsonConvert.SerializeObject(this, Formatting.Indented);
            System.IO.File.WriteAllText(configFilePath, configJson);
        }
    }
}
