// Stand-in for UnityEngine.Networking: there is no network here, so every request completes on the next frame with a connection error, unless a test's own call gives the answer (StandIn.Web).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
    public partial class UnityWebRequest : IDisposable
    {
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; set; }
        public string method { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public string error { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public bool isDone => result != Result.InProgress;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public static UnityWebRequest Post(string uri, string postData) => new UnityWebRequest(uri, "POST")
        {
            uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")),
            downloadHandler = new DownloadHandlerBuffer()
        };

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation(this);
            op.Start(() =>
            {
                if (StandIn.Web.Answer != null)
                {
                    downloadHandler.data = Encoding.UTF8.GetBytes(StandIn.Web.Answer);
                    result = Result.Success;
                    return;
                }
                error = "Cannot connect to destination host";
                result = Result.ConnectionError;
            });
            return op;
        }

        public void Dispose()
        {
        }

        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }

        public UnityWebRequest webRequest { get; }
    }

    public abstract class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }

        public void Dispose()
        {
        }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) => this.data = data;
    }

    public abstract class DownloadHandler
    {
        public byte[] data { get; internal set; } = Array.Empty<byte>();
        public string text => Encoding.UTF8.GetString(data);
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }
}

namespace StandIn
{
    // The server's side of the web requests: offline; only a test's own call sets the body that every request then receives.
    public static class Web
    {
        public static string Answer;
    }
}
