// Stand-in for UnityWebRequest and its handlers (UnityEngine.Networking): there is no network here, so a sent request
// contacts nothing and completes on the next frame with a connection error.
using System;
using System.Net;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3 }

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public string url { get; }
        public string method { get; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);

        public UnityWebRequestAsyncOperation SendWebRequest() => new UnityWebRequestAsyncOperation(this);

        internal void FailToConnect()
        {
            result = Result.ConnectionError;
            error = "Cannot connect to destination host";
            responseCode = 0;
        }

        /// <summary>
        /// Does nothing here; Unity's Dispose releases the request's native object and disposes its
        /// handlers.
        /// </summary>
        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) : base(request.FailToConnect) { webRequest = request; }
        public UnityWebRequest webRequest { get; }
    }

    public class DownloadHandler
    {
        // Nothing is ever received.
        public string text => string.Empty;
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public static string GetContent(UnityWebRequest www) => www.downloadHandler.text;
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        // Nothing is ever received, so there is no texture.
        public Texture2D texture => null;
    }

    public class UploadHandler
    {
        public string contentType { get; set; }
        public byte[] data { get; protected set; }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; contentType = "application/octet-stream"; }
    }
}
