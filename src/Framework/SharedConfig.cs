/*
 * Holds disconnect and ping timeouts, two drop thresholds and a Google Play server client id in a
 * lazily created singleton. The first read of Instance sets defaults and asks
 * StreamingAssetsAsyncLoader for sharedconfig.json through its two-argument overload. The callback
 * replaces the values from the JSON and then sets IsInitialised, which readers should wait for
 * before trusting the fields. Serialise writes the fields back to the same file.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Framework
{
    public class SharedConfig
    {
        [JsonIgnore]
        public static readonly string configFilename = "sharedconfig.json";

        [JsonIgnore]
        public static readonly string sharedStreamingAssetsDirectoryName = "Shared";

        [JsonIgnore]
        public static readonly string keepInProductionSubPath = Path.Combine(sharedStreamingAssetsDirectoryName, "KeepInProduction");

        [JsonIgnore]
        public static readonly string changeInProductionSubPath = Path.Combine(sharedStreamingAssetsDirectoryName, "ChangeInProduction");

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
        private static SharedConfig _instance;

        public int version;
        public string googlePlayServerClientId;
        public uint disconnectTimeout;
        public uint pingTimeout;
        /// <summary>
        /// Byte fields, so the JSON values must lie in 0 to 255; both default to 20.
        /// </summary>
        public byte networkDropThreshold;
        public byte overflowDropThreshold;

        public SharedConfig()
        {
        }

        public static SharedConfig Instance
        {
            get
            {
                if( _instance == null )
                {
                    _instance = new SharedConfig();
                    // version keeps currentVersion even after a load, because the file's version
                    // is compared but not stored.
                    _instance.version = currentVersion;
                    _instance.googlePlayServerClientId = String.Empty;
                    _instance.disconnectTimeout = 10000;
                    _instance.pingTimeout = 500;
                    _instance.networkDropThreshold = 20;
                    _instance.overflowDropThreshold = 20;

                    StreamingAssetsAsyncLoader.LoadAsset(configFilePath, jsonText =>
                    {
                        if( jsonText != null )
                        {
                            var jsonData = Json.ParseJObject(jsonText);
                            var configVersion = (int) jsonData.GetValue("version");
                            if( configVersion < currentVersion )
                            {
                            }
                            // Only this key falls back to null when missing. The four numeric
                            // casts below throw on a missing key, which ends the callback before
                            // IsInitialised is set.
                            _instance.googlePlayServerClientId = jsonData.Value<string>("googlePlayServerClientId");
                            _instance.disconnectTimeout = (uint) jsonData.GetValue("disconnectTimeout");
                            _instance.pingTimeout = (uint) jsonData.GetValue("pingTimeout");
                            _instance.networkDropThreshold = (byte) jsonData.GetValue("networkDropThreshold");
                            _instance.overflowDropThreshold = (byte) jsonData.GetValue("overflowDropThreshold");
                        }
                        // Also reached when the text is null, leaving the defaults above in place.
                        _instance.IsInitialised = true;
                    });
                }

                return _instance;
            }
        }

        [JsonIgnore]
        public bool IsInitialised { get; private set; }

        public void Serialise()
        {
            // Writes version and the five settings, while JsonIgnore keeps IsInitialised out.
            string configJson = JsonConvert.SerializeObject(this, Formatting.Indented);
            File.WriteAllText(configFilePath, configJson);
        }
    }
}
