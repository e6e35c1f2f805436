// Stand-in for the Unity engine: WWW, reading file:// URLs and making real HTTP requests in the background.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient s_Client = new HttpClient();
        readonly Task m_Task;

        public string url { get; }
        public byte[] bytes { get; private set; }
        public string error { get; private set; }
        public string text { get { return bytes == null ? "" : Encoding.UTF8.GetString(bytes); } }
        public bool isDone { get { return m_Task.IsCompleted; } }
        /// <summary>
        /// Stays 0 until the task completes and then jumps to 1, whereas Unity reports the fraction
        /// downloaded so far.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
        public override bool keepWaiting { get { return !isDone; } }

        public WWW(string url) : this(url, (byte[])null) { }

        public WWW(string url, byte[] postData)
        {
            this.url = url;
            m_Task = Fetch(url, postData);
        }

        async Task Fetch(string url, byte[] postData)
        {
            try
            {
                if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                {
                    var path = "/" + url.Substring(5).TrimStart('/');
                    if (!File.Exists(path)) { error = "Couldn't open file " + path; return; }
                    bytes = File.ReadAllBytes(path);
                    return;
                }
                var response = postData == null
                    ? await s_Client.GetAsync(url).ConfigureAwait(false)
                    : await s_Client.PostAsync(url, new ByteArrayContent(postData)).ConfigureAwait(false);
                bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }

        /// <summary>
        /// The body is empty here, whereas Unity's Dispose aborts an unfinished request and frees
        /// its resources.
        /// </summary>
        public void Dispose() { }
    }
}
