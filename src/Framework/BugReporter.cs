/*
 * Builds a JSON bug report from the caller's description, reproduction steps and severity, plus
 * device hardware details and the per-device id and key. Subscribers to OnExtraInfoNeeded can then
 * add fields to the report, and a coroutine posts it as a JSON body to the configured URL. Nothing
 * is built or sent when no URL is configured.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;
using Newtonsoft.Json.Linq;
using Framework;

namespace Framework
{
    public class BugReporter : MonoSingleton<BugReporter>
    {
        /// <summary>
        /// Handlers receive the report object itself just before sending, so any field they add or
        /// change is included in the upload.
        /// </summary>
        public event Action<JObject> OnExtraInfoNeeded;

        public void SendBugReport(string description, string reproduction, int severity)
        {
            if (ClientConfig.Instance.bugReportURL.IsNullOrEmpty())
            {
                return;
            }

            JObject components = new JObject();
            components.Add("short_message", description);
            components.Add("_reproduction", reproduction);
            components.Add("_bug_severity", severity);
            components.Add("level", 6);
            // Milliseconds divided by 1000.0 gives seconds with a fraction, e.g. 1500 ms becomes
            // 1.5.
            components.Add("_client_timestamp", DateTimeExt.UnixTimeMS() / 1000.0);

            // Add extra stuff here
            components.Add("_os", SystemInfo.operatingSystem);
            components.Add("_gpu", SystemInfo.graphicsDeviceName);
            components.Add("_gpu_memory", SystemInfo.graphicsMemorySize);
            components.Add("_system_memory", SystemInfo.systemMemorySize);
            components.Add("_device_model", SystemInfo.deviceModel);
            components.Add("_gpu_driver_version", SystemInfo.graphicsDeviceVersion);

            // Both calls use client id 1, so they read or create the same PlayerPrefs entries that
            // DeviceId keeps for that client.
            components.Add("_device_id", DeviceId.GetDeviceId(1));
            components.Add("_device_key", DeviceId.GetDeviceKey(1));

            if (OnExtraInfoNeeded != null)
            {
                OnExtraInfoNeeded(components);
            }

            StartCoroutine(SubmitBugReport(components));
        }

        private IEnumerator SubmitBugReport(JObject result)
        {
            UnityWebRequest webRequest = new UnityWebRequest(ClientConfig.Instance.bugReportURL);
            // JObject.ToString produces indented JSON, which is encoded as UTF-8 for the raw
            // request body.
            UploadHandler uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(result.ToString()));
            webRequest.method = "POST";
            webRequest.SetRequestHeader("Content-Type", "application/json");
            webRequest.uploadHandler = uploadHandler;
            // The coroutine only waits for the send to finish and does not read the response.
            yield return webRequest.Send();
        }
    }
}
