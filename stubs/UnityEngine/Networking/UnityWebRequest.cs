// Stand-in for the Unity engine: UnityWebRequest, its upload and download handlers and WWWForm, making
// real HTTP requests (and file:// reads) in the background.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) { m_Fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        public Dictionary<string, string> headers { get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; } }
        public byte[] data { get { return Encoding.UTF8.GetBytes(string.Join("&", m_Fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)))); } }
    }
}

namespace UnityEngine.Networking
{
    public class UploadHandler : IDisposable
    {
        internal byte[] m_Data;
        public byte[] data { get { return m_Data; } }
        public string contentType { get; set; }
        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { m_Data = data; }
    }

    public class DownloadHandler : IDisposable
    {
        internal byte[] m_Data;
        public byte[] data { get { return m_Data; } }
        public string text { get { return m_Data == null ? null : Encoding.UTF8.GetString(m_Data); } }
        public bool isDone { get; internal set; }
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        static readonly HttpClient s_Client = new HttpClient();
        readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();
        UnityWebRequestAsyncOperation m_Operation;
        volatile bool m_Finished;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        /// <summary>
        /// Any timeout set here is only stored: the request below never stops on its own, unlike
        /// Unity, which aborts it after this many seconds.
        /// </summary>
        public int timeout { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isError { get { return error != null && responseCode == 0; } }
        public bool isNetworkError { get { return isError; } }
        public bool isHttpError { get { return responseCode >= 400; } }
        public bool isDone { get { return m_Finished; } }
        /// <summary>
        /// Progress here is 0 until the request finishes and then 1, unlike Unity, which also
        /// reports progress while the transfer is running.
        /// </summary>
        public float downloadProgress { get { return isDone ? 1f : 0f; } }
        public float uploadProgress { get { return isDone ? 1f : 0f; } }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null); }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(formData.data) { contentType = "application/x-www-form-urlencoded" });
            return request;
        }

        public static UnityWebRequest Post(string uri, string postData)
        {
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData)) { contentType = "application/x-www-form-urlencoded" });
        }

        public void SetRequestHeader(string name, string value) { m_Headers[name] = value; }
        /// <summary>
        /// This stub gives null for every response header, unlike Unity, which returns the value
        /// the server sent.
        /// </summary>
        public string GetResponseHeader(string name) { return null; }

        public UnityWebRequestAsyncOperation Send() { return SendWebRequest(); }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Operation != null) return m_Operation;
            m_Operation = new UnityWebRequestAsyncOperation { webRequest = this };
            var task = Run();
            EngineHost.WhenDone(() => m_Finished, () => m_Operation.Complete());
            return m_Operation;
        }

        async Task Run()
        {
            try
            {
                if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                {
                    var path = "/" + url.Substring(5).TrimStart('/');
                    if (File.Exists(path)) { SetBody(File.ReadAllBytes(path)); responseCode = 200; }
                    else error = "Cannot read file " + path;
                    return;
                }
                var message = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), url);
                if (uploadHandler != null)
                {
                    message.Content = new ByteArrayContent(uploadHandler.data ?? new byte[0]);
                    if (uploadHandler.contentType != null) message.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
                }
                foreach (var header in m_Headers)
                    if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
                    {
                        message.Content.Headers.Remove(header.Key);
                        message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                var response = await s_Client.SendAsync(message).ConfigureAwait(false);
                responseCode = (long)response.StatusCode;
                SetBody(await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false));
                if (!response.IsSuccessStatusCode) error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            finally
            {
                if (downloadHandler != null) downloadHandler.isDone = true;
                m_Finished = true;
            }
        }

        void SetBody(byte[] body) { if (downloadHandler != null) downloadHandler.m_Data = body; }

        /// <summary>
        /// Abort and Dispose do nothing here: the request keeps running, unlike Unity, where Abort
        /// stops the transfer and Dispose releases the request.
        /// </summary>
        public void Abort() { }
        public void Dispose() { }
    }
}
