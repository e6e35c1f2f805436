/*
 * Holds the server's settings in a lazily created singleton. The first read of Instance fills
 * defaults and asks StreamingAssetsAsyncLoader for serverconfig.json. The callback copies the JSON
 * into the fields and applies environment overrides when running containerised. It then builds
 * clientVersionRange from clientVersionRequirements and sets IsInitialised last. Readers should
 * wait for that flag: before it the fields hold defaults and clientVersionRange is null. Serialise
 * writes the fields back as indented JSON, leaving out the parsed version objects so that only
 * their source strings are stored.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using SemanticVersioning;
using UnityEngine;
using Range = SemanticVersioning.Range;
using Version = SemanticVersioning.Version;

namespace Framework
{
    public class ServerConfig
    {
        public enum ProfileMode
        {
            Local,
            Remote
        }

        [JsonIgnore]
        public static readonly string configFilename = "serverconfig.json";

        [JsonIgnore]
        public static readonly string serverStreamingAssetsDirectoryName = "Server";

        [JsonIgnore]
        public static readonly string keepInProductionSubPath = Path.Combine(serverStreamingAssetsDirectoryName, "KeepInProduction");

        [JsonIgnore]
        public static readonly string changeInProductionSubPath = Path.Combine(serverStreamingAssetsDirectoryName, "ChangeInProduction");

        [JsonIgnore]
        public static readonly string keepInProductionPath = Path.Combine(Application.streamingAssetsPath, keepInProductionSubPath);

        [JsonIgnore]
        public static readonly string changeInProductionPath = Path.Combine(Application.streamingAssetsPath, changeInProductionSubPath);

        [JsonIgnore]
        public static readonly string configFilePath = Path.Combine(changeInProductionPath, configFilename);

        public static readonly int currentVersion = 1;

        // Singleton Usage:
        // - NEVER mutate the values of the returned config
        // - Read the property once at app-start, and subscribe to asset-changed events.
        private static ServerConfig _instance;

        public bool isAvailable;
        public int version;
        public string serverScenePath;
        public string networkBootstrapScenePath;
        public string listenAddress;
        public int listenPort;

        public string advertisedFrontendAddress;
        public int advertisedFrontendPort;
        public string advertisedMSMAddress;
        public int advertisedMSMPort;

        public string sslCertificateName;
        public string sslCertificatePassword;

        public bool behindLoadBalancer;
        public int maxConnections;

        public ushort maxSentMessageQueueSize;
        public ushort maxCombinedReliableMessageCount;
        public ushort maxCombinedReliableMessageSize;

        public string networkServiceVersion;
        public string clientVersionRequirements;
        /// <summary>
        /// Parsed from clientVersionRequirements when the load finishes, with or without a file.
        /// The default "0.0.0" admits only 0.0.0, while "&gt;=1.2.0 &lt;2.0.0" admits 1.5.3 but not
        /// 2.0.0.
        /// </summary>
        [JsonIgnore] public Range clientVersionRange;

        public string buildVersion;
        /// <summary>
        /// Built only when the file has a buildVersion; otherwise it stays null.
        /// </summary>
        [JsonIgnore] public Version buildVersionChecker;

        public string privateKeyName;
        public string expectedBundleIdIOS;
        public string expectedBundleIdOSX;

        /// <summary>
        /// Written as the member name rather than a number, which matches the Enum.Parse of a name
        /// when the file is read back.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public DoryConnectionType doryConnectionType;

        public string doryFilename;
        public string doryAddress;
        public int doryPort;

        public string kafkaTopicOverride;

        public int standaloneFrameRate;

        /// <summary>
        /// Assigns nothing, so a ServerConfig built directly has type defaults rather than the
        /// values Instance sets.
        /// </summary>
        public ServerConfig()
        {
        }

        public static ServerConfig Instance
        {
            get
            {
                if( _instance == null )
                {
                    // Defaults kept when no file is read. Fields without a line here, such as
                    // buildVersion, doryAddress and doryPort, stay null or 0.
                    _instance = new ServerConfig();
                    // version keeps this value even after a load: the file's version is only
                    // compared, never stored.
                    _instance.version = currentVersion;
                    _instance.serverScenePath = String.Empty;
                    _instance.networkBootstrapScenePath = String.Empty;
                    _instance.listenAddress = "127.0.0.1";
                    _instance.listenPort = 8888;
                    _instance.advertisedFrontendAddress = "127.0.0.1";
                    _instance.advertisedFrontendPort = 8888;
                    _instance.advertisedMSMAddress = "127.0.0.1";
                    _instance.advertisedMSMPort = 8888;
                    _instance.sslCertificateName = String.Empty;
                    _instance.sslCertificatePassword = String.Empty;
                    _instance.behindLoadBalancer = false;
                    _instance.maxConnections = 100;
                    _instance.maxCombinedReliableMessageSize = 100;
                    _instance.maxCombinedReliableMessageCount = 10;
                    _instance.maxSentMessageQueueSize = 128;
                    _instance.networkServiceVersion = "1.0.0";
                    _instance.clientVersionRequirements = "0.0.0";
                    _instance.isAvailable = false;
                    _instance.privateKeyName = String.Empty;
                    _instance.expectedBundleIdIOS = String.Empty;
                    _instance.expectedBundleIdOSX = String.Empty;
                    _instance.kafkaTopicOverride = String.Empty;
                    _instance.standaloneFrameRate = 20;
                    StreamingAssetsAsyncLoader.LoadAsset(configFilePath, false, true, jsonText =>
                    {
                        if( jsonText != null )
                        {
                            // A cast on GetValue needs its key. A missing int, bool or ushort key
                            // throws and stops the callback before IsInitialised is set.
                            var jsonData = Json.ParseJObject(jsonText);
                            var configVersion = (int) jsonData.GetValue("version");
                            if( configVersion < currentVersion )
                            {
                            }
                            _instance.serverScenePath = (string) jsonData.GetValue("serverScenePath");
                            _instance.networkBootstrapScenePath = (string) jsonData.GetValue("networkBootstrapScenePath");
                            _instance.listenAddress = (string) jsonData.GetValue("listenAddress");
                            _instance.listenPort = (int)jsonData.GetValue("listenPort");
                            // Value<T> gives the type's default (null, 0 or false) for a missing
                            // key instead of throwing, which is how the keys from here to
                            // behindLoadBalancer and the dory and frame-rate keys are read.
                            _instance.advertisedFrontendAddress = jsonData.Value<string>("advertisedFrontendAddress");
                            _instance.advertisedFrontendPort = jsonData.Value<int>("advertisedFrontendPort");
                            _instance.advertisedMSMAddress = jsonData.Value<string>("advertisedMSMAddress");
                            _instance.advertisedMSMPort = jsonData.Value<int>("advertisedMSMPort");
                            _instance.sslCertificateName = jsonData.Value<string>("sslCertificateName");
                            _instance.sslCertificatePassword = jsonData.Value<string>("sslCertificatePassword");
                            _instance.behindLoadBalancer = jsonData.Value<bool>("behindLoadBalancer");
                            _instance.maxConnections = (int) jsonData.GetValue("maxConnections");
                            _instance.maxCombinedReliableMessageSize = (ushort) jsonData.GetValue("maxCombinedReliableMessageSize");
                            _instance.maxCombinedReliableMessageCount = (ushort) jsonData.GetValue("maxCombinedReliableMessageCount");
                            _instance.maxSentMessageQueueSize = (ushort) jsonData.GetValue("maxSentMessageQueueSize");
                            _instance.networkServiceVersion = (string) jsonData.GetValue("networkServiceVersion");
                            _instance.clientVersionRequirements = (string) jsonData.GetValue("clientVersionRequirements");
                            _instance.buildVersion = (string) jsonData.GetValue("buildVersion");
                            // A missing buildVersion gives null from the string cast, and only a
                            // present string such as "2.1.0" is parsed as a semantic version.
                            if( _instance.buildVersion != null )
                            {
                                _instance.buildVersionChecker = new Version(_instance.buildVersion);
                            }
                            _instance.isAvailable = (bool) jsonData.GetValue("isAvailable");
                            _instance.privateKeyName = (string) jsonData.GetValue("privateKeyName");
                            _instance.expectedBundleIdIOS = (string) jsonData.GetValue("expectedBundleIdIOS");
                            _instance.expectedBundleIdOSX = (string) jsonData.GetValue("expectedBundleIdOSX");
                            // Enum.Parse matches member names case-sensitively, and a missing key
                            // gives null, which Enum.Parse rejects with an exception.
                            _instance.doryConnectionType = (DoryConnectionType) Enum.Parse(typeof(DoryConnectionType), jsonData.Value<string>("doryConnectionType"));
                            _instance.doryFilename = jsonData.Value<string>("doryFilename");
                            _instance.doryAddress = jsonData.Value<string>("doryAddress");
                            _instance.doryPort = jsonData.Value<int>("doryPort");
                            _instance.kafkaTopicOverride = jsonData.Value<string>("kafkaTopicOverride");
                            _instance.standaloneFrameRate = jsonData.Value<int>("standaloneFrameRate");

                            // Overrides apply only when a file was read and MSM_CONTAINERISED is
                            // exactly "true" in lowercase; each variable below replaces its field
                            // only when it is set.
                            if( "true".Equals(Environment.GetEnvironmentVariable("MSM_CONTAINERISED")) )
                            {
                                if( Environment.GetEnvironmentVariable("MSM_ADDRESS") != null )
                                {
                                    _instance.advertisedMSMAddress = Environment.GetEnvironmentVariable("MSM_ADDRESS");
                                }
                                int port;
                                // A port replaces the file value only if it parses as an int, so
                                // MSM_PORT=abc keeps the configured port.
                                if( Environment.GetEnvironmentVariable("MSM_PORT") != null && int.TryParse(Environment.GetEnvironmentVariable("MSM_PORT"), out port) )
                                {
                                    _instance.advertisedMSMPort = port;
                                }
                                if( Environment.GetEnvironmentVariable("FRONTEND_ADDRESS") != null )
                                {
                                    _instance.advertisedFrontendAddress = Environment.GetEnvironmentVariable("FRONTEND_ADDRESS");
                                }
                                int port2;
                                if( Environment.GetEnvironmentVariable("FRONTEND_PORT") != null && int.TryParse(Environment.GetEnvironmentVariable("FRONTEND_PORT"), out port2) )
                                {
                                    _instance.advertisedFrontendPort = port2;
                                }
                                if( Environment.GetEnvironmentVariable("DORY_CONNECTION_TYPE") != null )
                                {
                                    // The type is replaced first, then only the settings its
                                    // transport uses. Unix socket types take DORY_FILENAME, TCP
                                    // takes DORY_ADDRESS and a parseable DORY_PORT, and any other
                                    // type changes nothing else.
                                    _instance.doryConnectionType = (DoryConnectionType) Enum.Parse(typeof(DoryConnectionType), Environment.GetEnvironmentVariable("DORY_CONNECTION_TYPE"));
                                    switch( _instance.doryConnectionType )
                                    {
                                    case DoryConnectionType.UNIX_DATAGRAM_SOCKET:
                                    case DoryConnectionType.UNIX_STREAM_SOCKET:
                                        // An unset DORY_FILENAME sets the field to null here,
                                        // since it is not checked like the variables above.
                                        _instance.doryFilename = Environment.GetEnvironmentVariable("DORY_FILENAME");
                                        break;
                                    case DoryConnectionType.TCP_SOCKET:
                                        _instance.doryAddress = Environment.GetEnvironmentVariable("DORY_ADDRESS");
                                        int port3;
                                        if( int.TryParse(Environment.GetEnvironmentVariable("DORY_PORT"), out port3) )
                                        {
                                            _instance.doryPort = port3;
                                        }
                                        break;
                                    }
                                }
                                if( Environment.GetEnvironmentVariable("KAFKA_TOPIC_OVERRIDE") != null )
                                {
                                    _instance.kafkaTopicOverride = Environment.GetEnvironmentVariable("KAFKA_TOPIC_OVERRIDE");
                                }
                            }
                        }
                        // Runs whether or not a file was read, so the range matches the final
                        // clientVersionRequirements, default or loaded, before the flag is set.
                        _instance.clientVersionRange = new Range(_instance.clientVersionRequirements);
                        _instance.IsInitialised = true;
                    });
                }
                return _instance;
            }
        }

        [JsonIgnore]
        public bool IsInitialised { get; private set; }

        [JsonIgnore]
        public string ServerScene
        {
            get
            {
                // Same rule as the client scene name: "Assets/Scenes/Server.unity" gives "Server",
                // and a file name with no "." makes Substring throw.
                if( serverScenePath == String.Empty ) return String.Empty;
                string fileString = serverScenePath.Substring(serverScenePath.LastIndexOf("/") + 1);
                return fileString.Substring(0, fileString.IndexOf("."));
            }
        }

        public void Serialise()
        {
            // The two parsed version objects and IsInitialised are JsonIgnore, so only strings
            // such as clientVersionRequirements are saved, and the objects are rebuilt on the next
            // load.
            string configJson = JsonConvert.SerializeObject(this, Formatting.Indented);
            File.WriteAllText(configFilePath, configJson);
        }
    }
}
