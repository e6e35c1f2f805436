/*
 * Provides a per-client device id and device key that are created on first use and kept in
 * PlayerPrefs under a prefix plus the client number. The id prefers the platform's native device
 * id with the client number appended, and falls back to a random GUID. The key is a random GUID.
 * Once a value is stored, later calls return it unchanged.
 */
using UnityEngine;

namespace Framework
{
    public class DeviceId
    {
        static UnityEngine.Logger logger = Logging.GetLogger(typeof(DeviceId));

        public const string DEVICE_ID_PREF_PREFIX = "deviceID_";
        public const string DEVICE_KEY_PREF_PREFIX = "deviceKey_";

        public static string GetDeviceId(int clientId, bool forceRandomGuid = false)
        {
            string key = DEVICE_ID_PREF_PREFIX + clientId;
            string id = PlayerPrefs.GetString(key);
            // PlayerPrefs.GetString returns an empty string for a missing key, so empty means
            // nothing has been stored yet.
            if (id == string.Empty)
            {
                id = MonoSingleton<NativeHelpers>.Instance.GetDeviceID();
                // With no native id a random GUID is used, and it is stored before the error is
                // logged, since a client error report asks for the device id again.
                if (id == null)
                {
                    id = System.Guid.NewGuid().ToString();
                    PlayerPrefs.SetString(key, id);
                    LoggerExt.LogError(logger, "Failed to get a device ID");
                }
                else if (forceRandomGuid)
                {
                    // forceRandomGuid only matters when no id is stored yet; once an id is saved,
                    // later calls return it whatever the flag.
                    id = System.Guid.NewGuid().ToString();
                }
                else
                {
                    // E.g. a native id "abc" with client 2 is stored as "abc_2".
                    id = id + "_" + clientId;
                }
                PlayerPrefs.SetString(key, id);
                logger.Log("Created new device ID: " + id);
            }
            logger.Log("Using device ID: " + id);
            return id;
        }

        public static string GetDeviceKey(int clientId)
        {
            // The key has its own prefix, so a client's key and id never share a PlayerPrefs
            // entry.
            string key = DEVICE_KEY_PREF_PREFIX + clientId;
            string deviceKey = PlayerPrefs.GetString(key);
            if (deviceKey == string.Empty)
            {
                deviceKey = System.Guid.NewGuid().ToString();
                PlayerPrefs.SetString(key, deviceKey);
                logger.Log("Created new device key");
            }
            logger.Log("Using device key");
            return deviceKey;
        }
    }
}
