/*
 * Turns Unity log entries into GELF-style JSON records and posts them to the configured client
 * error report URL. HandleLog, which has the signature of a Unity log callback, drops an entry
 * that fails the filter or when no URL is set. Otherwise it fills the standard fields and
 * underscore-prefixed custom fields, lets OnExtraInfoNeeded subscribers add more, and then starts
 * a coroutine that sends the POST.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Text;
using System;
using Newtonsoft.Json.Linq;
using GrayLog;

namespace Framework
{
    /// <summary>
    /// The sibling of BugReporter for client errors: log entries that pass the filter are posted as
    /// GELF records to the client error report URL.
    /// </summary>
    public class ClientErrorReporter : MonoSingleton<ClientErrorReporter>
    {
        /// <summary>
        /// Subscribers get the record before it is sent and may add their own fields to it.
        /// </summary>
        public event Action<JObject> OnExtraInfoNeeded;

        public LogType FilterLogType = LogType.Error;

        public void HandleLog(string condition, string stackTrace, LogType type)
        {
            // The filter works as Unity's logger filter does: exceptions always pass, and a filter
            // of Exception lets every level through.
            bool allowed = type == LogType.Exception || FilterLogType == LogType.Exception || type <= FilterLogType;
            if (!allowed || ClientConfig.Instance.clientErrorReportURL.IsNullOrEmpty())
            {
                return;
            }

            JObject components = new JObject();
            components.Add("short_message", condition);
            components.Add("full_message", stackTrace);
            // The level is the numeric syslog severity from ToSyslogLevel, for example Critical
            // for an exception.
            components.Add("level", (int) ToSyslogLevel(type));
            components.Add("_log_type", type.ToString());
            // Seconds since the epoch, keeping milliseconds as a fraction; for example, 1500 ms
            // gives 1.5.
            components.Add("_client_timestamp", DateTimeExt.UnixTimeMS() / 1000.0);
            components.Add("_os", SystemInfo.operatingSystem);
            components.Add("_device_model", SystemInfo.deviceModel);
            components.Add("_device_id", DeviceId.GetDeviceId(1));

            if (OnExtraInfoNeeded != null)
            {
                OnExtraInfoNeeded(components);
            }

            StartCoroutine(SubmitErrorReport(components));
        }

        private static SyslogLevel ToSyslogLevel(LogType type)
        {
            switch (type)
            {
                case LogType.Exception: return SyslogLevel.Critical;
                case LogType.Error: return SyslogLevel.Error;
                case LogType.Assert: return SyslogLevel.Error;
                case LogType.Warning: return SyslogLevel.Warning;
                // Log, and any type not listed above, counts as Informational.
                default: return SyslogLevel.Informational;
            }
        }

        private IEnumerator SubmitErrorReport(JObject result)
        {
            UnityWebRequest webRequest = new UnityWebRequest(ClientConfig.Instance.clientErrorReportURL);
            webRequest.method = "POST";
            webRequest.SetRequestHeader("Content-Type", "application/json");
            webRequest.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(result.ToString()));
            // The response is never read; the coroutine just ends once the request completes.
            yield return webRequest.Send();
        }
    }
}
