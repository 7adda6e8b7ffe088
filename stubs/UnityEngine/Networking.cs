// Stand-in for UnityEngine.Networking (not the engine): a real request with HttpClient, file://
// read from disk. Setting HostMap points a host name at a folder (file:///...) or an address here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        // Setting: host name -> base URL, e.g. "assets.example" -> "file:///srv/assets/".
        public static readonly Dictionary<string, string> HostMap = new Dictionary<string, string>();
        static readonly HttpClient client = new HttpClient();

        public string url;
        public string method = "GET";
        public DownloadHandler downloadHandler = new DownloadHandler();
        public string error { get; private set; }
        byte[] body;
        string contentType;

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest { url = uri };
        }

        public static UnityWebRequest Post(string uri, string postData, string contentType)
        {
            return new UnityWebRequest { url = uri, method = "POST", body = Encoding.UTF8.GetBytes(postData), contentType = contentType };
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            return new UnityWebRequestAsyncOperation(Send(Map(url)));
        }

        static string Map(string uri)
        {
            var u = new Uri(uri);
            return HostMap.TryGetValue(u.Host, out var root) ? root.TrimEnd('/') + u.AbsolutePath : uri;
        }

        async Task Send(string uri)
        {
            try
            {
                if (uri.StartsWith("file://"))
                {
                    string path = Uri.UnescapeDataString(new Uri(uri).AbsolutePath);
                    if (!File.Exists(path)) { error = "Cannot connect to destination host"; return; }
                    downloadHandler.Receive(await File.ReadAllBytesAsync(path));
                    return;
                }
                var request = new HttpRequestMessage(new HttpMethod(method), uri);
                if (body != null) request.Content = new ByteArrayContent(body) { Headers = { { "Content-Type", contentType } } };
                using var response = await client.SendAsync(request);
                var data = await response.Content.ReadAsByteArrayAsync();
                // On an HTTP error the body is dropped, where Unity still hands it to the download
                // handler.
                if (!response.IsSuccessStatusCode)
                    error = string.Format("HTTP/1.1 {0} {1}", (int)response.StatusCode, response.ReasonPhrase);
                else
                    downloadHandler.Receive(data);
            }
            catch (Exception e)
            {
                error = e is HttpRequestException ? "Cannot connect to destination host" : e.Message;
            }
            finally
            {
                if (error != null) downloadHandler.Abort();
            }
        }

        /// <summary>
        /// Releases nothing, where Unity's Dispose frees the request's native resources.
        /// </summary>
        public void Dispose() { }
    }

    // Done on a later frame than the one that sent it, as in the engine.
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        readonly Task task;
        readonly int sentFrame = EngineHost.FrameCount;

        internal UnityWebRequestAsyncOperation(Task task) { this.task = task; }

        public override bool isDone => task.IsCompleted && EngineHost.FrameCount > sentFrame;
        /// <summary>
        /// Jumps from 0 to 1, where Unity reports partial progress while data arrives.
        /// </summary>
        public override float progress => isDone ? 1f : 0f;
    }

    public class DownloadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string text => data == null ? null : Encoding.UTF8.GetString(data);

        internal virtual void Receive(byte[] bytes) { data = bytes; }
        internal virtual void Abort() { }
        public void Dispose() { }
    }

    public class DownloadHandlerFile : DownloadHandler
    {
        readonly string path;
        public bool removeFileOnAbort;

        public DownloadHandlerFile(string path)
        {
            this.path = path;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
        }

        /// <summary>
        /// Writes the whole body at the end, where Unity's DownloadHandlerFile streams it to disk
        /// as it arrives.
        /// </summary>
        internal override void Receive(byte[] bytes) { File.WriteAllBytes(path, bytes); }

        internal override void Abort()
        {
            if (removeFileOnAbort && File.Exists(path)) File.Delete(path);
        }
    }
}
