/*
 * Lazily creates one instance per derived config type and starts an asynchronous load of its JSON
 * file from the streaming assets folder. When the text arrives, it is parsed and the subclass
 * fills itself from the root container. IsInitialised becomes true once the load callback has run.
 * WhenAvailable reads that flag to either run its callback at once or defer it until the flag is
 * set.
 */
using System;
using System.IO;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Framework
{
    public abstract class JsonConfigSingleton<T, J> where T : JsonConfigSingleton<T,J>, new() where J : JContainer
    {
        [JsonIgnore]
        public string ConfigFilePath { get { return Path.Combine(Application.streamingAssetsPath, ConfigFileName); } }
        public abstract string ConfigFileName { get; }

        [JsonIgnore]
        public bool IsInitialised { get; private set; }

        private static T _instance;
        public static T Instance
        {
            get
            {
                if(_instance == null)
                {
                    _instance = new T();
                    // The new instance is returned without waiting for this callback, so config
                    // values may still be defaults. Callers should check IsInitialised or use
                    // WhenAvailable.
                    StreamingAssetsAsyncLoader.LoadAsset(_instance.ConfigFilePath, delegate(string jsonText)
                        {
                            if (jsonText != null)
                            {
                                var jtok = JToken.Parse(jsonText);
                                // The explicit cast throws if the root token is not a J, for
                                // example a JSON array when J is JObject.
                                _instance.DeserialiseJsonConfig((J)jtok);
                            }

                            // The flag is also set when jsonText is null, so a null load result
                            // still counts as initialised, with the fields left as constructed.
                            _instance.IsInitialised = true;
                        });
                }

                return _instance;
            }
        }

        protected abstract void DeserialiseJsonConfig(J configAsJObject);

        public static void WhenAvailable(Action<T> whenAvailable)
        {
            if (Instance.IsInitialised)
            {
                whenAvailable(Instance);
            }
            else
            {
                Async.Instance.Wait(() => Instance.IsInitialised, delegate()
                    {
                        whenAvailable(Instance);
                    }, null);
            }
        }

    }
}
