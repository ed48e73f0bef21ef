// Stand-in for the Unity engine (UnityEngine.Networking, WWW, Caching, Hash128): real HTTP through
// .NET on a worker thread, to loopback addresses only; the frame loop polls isDone as Unity's does.
// HTTPS takes the loopback server's own self-signed certificate.
// Not Unity's source.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        private readonly object gate = new object();
        private Dictionary<string, string> responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private long contentLength = -1;
        private long received;
        private volatile bool done;
        private HttpWebRequest transfer;
        private bool disposed;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isDone => done;
        public ulong downloadedBytes => (ulong)Interlocked.Read(ref received);
        public float downloadProgress => done ? 1f : contentLength > 0 ? (float)Interlocked.Read(ref received) / contentLength : 0f;

        public static UnityWebRequest Get(string uri) =>
            new UnityWebRequest(uri, kHttpVerbGET) { downloadHandler = new DownloadHandlerBuffer() };

        public static UnityWebRequest GetAssetBundle(string uri) =>
            new UnityWebRequest(uri, kHttpVerbGET) { downloadHandler = new DownloadHandlerAssetBundle() };

        public static UnityWebRequest Post(string uri, WWWForm formData) =>
            new UnityWebRequest(uri, kHttpVerbPOST)
            {
                uploadHandler = new UploadHandlerRaw(formData.data) { contentType = "application/x-www-form-urlencoded" },
                downloadHandler = new DownloadHandlerBuffer(),
            };

        private readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>();

        public void SetRequestHeader(string name, string value) => requestHeaders[name] = value;

        public string GetResponseHeader(string name)
        {
            lock (gate) return responseHeaders.TryGetValue(name, out var value) ? value : null;
        }

        /// <summary>
        /// Each call starts a further transfer on a new thread; Unity throws
        /// InvalidOperationException when a request is sent a second time.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var thread = new Thread(Transfer) { IsBackground = true };
            thread.Start();
            return new UnityWebRequestAsyncOperation(this);
        }

        private void Transfer()
        {
            try
            {
                var uri = new Uri(url);
                if (!uri.IsLoopback) throw new WebException("The stand-in reaches loopback addresses only: " + uri.Host, WebExceptionStatus.NameResolutionFailure);
                var request = (HttpWebRequest)WebRequest.Create(uri);
                request.Method = method;
                request.Proxy = null;
                request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
                lock (gate)
                {
                    transfer = request;
                    if (disposed) request.Abort();
                }
                foreach (var header in requestHeaders) request.Headers[header.Key] = header.Value;
                if (uploadHandler != null)
                {
                    request.ContentType = uploadHandler.contentType;
                    using (var body = request.GetRequestStream()) body.Write(uploadHandler.data, 0, uploadHandler.data.Length);
                }
                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException e) when (e.Response is HttpWebResponse failed)
                {
                    response = failed;
                    error = "HTTP/1.1 " + (int)failed.StatusCode + " " + failed.StatusDescription;
                }
                using (response)
                {
                    lock (gate)
                    {
                        foreach (string key in response.Headers.AllKeys) responseHeaders[key] = response.Headers[key];
                    }
                    responseCode = (long)response.StatusCode;
                    contentLength = response.ContentLength;
                    downloadHandler?.OnContentLength(contentLength);
                    using (var stream = response.GetResponseStream())
                    {
                        var buffer = new byte[64 * 1024];
                        int read;
                        while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            downloadHandler?.OnData(buffer, read);
                            Interlocked.Add(ref received, read);
                        }
                    }
                    downloadHandler?.OnComplete();
                }
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = e is WebException web && web.Status == WebExceptionStatus.ConnectFailure ? "Cannot connect to destination host" : e.Message;
            }
            done = true;
        }

        /// <summary>Stops the transfer, as Unity's does, so that a request left running frees its connection, and disposes the download handler.</summary>
        public void Dispose()
        {
            lock (gate)
            {
                disposed = true;
                transfer?.Abort();
            }
            downloadHandler?.Dispose();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        private readonly UnityWebRequest request;

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            this.request = request;
        }

        public override bool isDone => request.isDone;

        public override float progress => request.downloadProgress;
    }

    public abstract class DownloadHandler : IDisposable
    {
        private readonly MemoryStream received = new MemoryStream();

        public byte[] data => GetData();

        public string text => Encoding.UTF8.GetString(data);

        protected virtual byte[] GetData()
        {
            lock (received) return received.ToArray();
        }

        internal virtual void OnContentLength(long length)
        {
        }

        internal virtual void OnData(byte[] bytes, int length)
        {
            lock (received) received.Write(bytes, 0, length);
        }

        internal virtual void OnComplete()
        {
        }

        public virtual void Dispose()
        {
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        public AssetBundle assetBundle => AssetBundle.LoadFromMemory(data);
    }

    /// <summary>Receives the body in chunks, through the methods a subclass overrides.</summary>
    public abstract class DownloadHandlerScript : DownloadHandler
    {
        private readonly byte[] preallocated;

        protected DownloadHandlerScript(byte[] preallocatedBuffer)
        {
            preallocated = preallocatedBuffer;
        }

        protected virtual bool ReceiveData(byte[] data, int dataLength) => true;

        protected virtual void CompleteContent()
        {
        }

        protected virtual void ReceiveContentLength(int contentLength)
        {
        }

        protected virtual float GetProgress() => 0f;

        protected override byte[] GetData() => null;

        internal override void OnContentLength(long length) => ReceiveContentLength((int)Math.Max(length, 0));

        internal override void OnData(byte[] bytes, int length)
        {
            for (int offset = 0; offset < length; offset += preallocated.Length)
            {
                int count = Math.Min(preallocated.Length, length - offset);
                Array.Copy(bytes, offset, preallocated, 0, count);
                // The bool that ReceiveData returns is not checked, so returning false does not
                // stop the download as it does in Unity.
                ReceiveData(preallocated, count);
            }
        }

        internal override void OnComplete() => CompleteContent();
    }

    public abstract class UploadHandler
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }
}

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly StringBuilder fields = new StringBuilder();

        public void AddField(string fieldName, string value)
        {
            if (fields.Length > 0) fields.Append('&');
            fields.Append(Uri.EscapeDataString(fieldName)).Append('=').Append(Uri.EscapeDataString(value));
        }

        public byte[] data => Encoding.UTF8.GetBytes(fields.ToString());
    }

    /// <summary>The old download class: a GET whose body becomes an asset bundle.</summary>
    public class WWW : IDisposable
    {
        private readonly Networking.UnityWebRequest request;

        public WWW(string url)
        {
            request = Networking.UnityWebRequest.Get(url);
            request.SendWebRequest();
        }

        /// <summary>
        /// Both overloads ignore the hash, crc and version and download every time, keeping nothing
        /// in a cache; Unity returns a matching cached bundle without downloading it again.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash, uint crc) => new WWW(url);

        public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url);

        public bool isDone => request.isDone;

        public int bytesDownloaded => (int)request.downloadedBytes;

        public string error => request.isDone ? request.error : null;

        public AssetBundle assetBundle => AssetBundle.LoadFromMemory(request.downloadHandler.data);

        public void Dispose()
        {
        }
    }

    public static class Caching
    {
        /// <summary>
        /// These are fixed values because no cache exists here: ClearCache clears nothing and still
        /// reports success.
        /// </summary>
        public static bool ready => true;

        public static bool ClearCache() => true;
    }

    public struct Hash128
    {
        private readonly string text;

        private Hash128(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// The text is kept as given, with null becoming empty, and ToString returns it unchanged;
        /// Unity parses the hex digits into a 128-bit value and prints it back as 32 hex digits.
        /// </summary>
        public static Hash128 Parse(string hashString) => new Hash128(hashString ?? string.Empty);

        public override string ToString() => text;
    }
}
