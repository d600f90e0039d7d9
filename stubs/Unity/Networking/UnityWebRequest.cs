// Stand-in for the Unity engine: UnityWebRequest and its upload/download handlers.
// Real HTTP through one shared HttpClient. The reply is taken over on the main thread, when the player loop
// or the game looks at isDone, as Unity does. Network error on a failed connection or a timeout; HTTP error
// when the status is 400 or more (the body is kept then too). timeout is in seconds (real time), 0 means none.
// The Content-Type set with SetRequestHeader wins over the upload handler's contentType.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        internal enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        // A connection idle for 10 s is not reused: the server stand-in closes one after 15 s idle.
        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseCookies = false, PooledConnectionIdleTimeout = TimeSpan.FromSeconds(10) })
        {
            Timeout = Timeout.InfiniteTimeSpan
        };

        readonly List<KeyValuePair<string, string>> requestHeaders = new List<KeyValuePair<string, string>>();
        readonly string method;
        Task<Reply> task;
        CancellationTokenSource cancel;
        UnityWebRequestAsyncOperation operation;
        bool sent;
        bool done;
        bool aborted;

        internal UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }

        public UploadHandler uploadHandler { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        public int timeout { get; set; }

        public long responseCode { get; private set; }

        public string error { get; private set; }

        Result result;

        public bool isDone
        {
            get
            {
                TakeReply();
                return done;
            }
        }

        public bool isNetworkError
        {
            get { return result == Result.ConnectionError || result == Result.DataProcessingError; }
        }

        public bool isHttpError
        {
            get { return result == Result.ProtocolError; }
        }

        public float downloadProgress
        {
            get { return isDone ? 1f : (sent ? 0.5f : -1f); }
        }

        public void SetRequestHeader(string name, string value)
        {
            if (sent)
                throw new InvalidOperationException("UnityWebRequest has already been sent and its request headers cannot be altered");
            for (int i = 0; i < requestHeaders.Count; i++)
            {
                if (string.Equals(requestHeaders[i].Key, name, StringComparison.OrdinalIgnoreCase))
                {
                    requestHeaders[i] = new KeyValuePair<string, string>(name, value);
                    return;
                }
            }
            requestHeaders.Add(new KeyValuePair<string, string>(name, value));
        }

        public string GetRequestHeader(string name)
        {
            foreach (var header in requestHeaders)
            {
                if (string.Equals(header.Key, name, StringComparison.OrdinalIgnoreCase))
                    return header.Value;
            }
            return null;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (sent)
                throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin request");
            sent = true;
            operation = new UnityWebRequestAsyncOperation(this);
            result = Result.InProgress;

            HttpRequestMessage message;
            try
            {
                message = BuildMessage();
            }
            catch (Exception e)
            {
                Finish(Result.ConnectionError, e is UriFormatException || e is InvalidOperationException ? "Malformed URL" : e.Message);
                return operation;
            }
            cancel = new CancellationTokenSource();
            if (timeout > 0)
                cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            task = Exchange(message, cancel.Token);
            return operation;
        }

        // Aborts a request still under way.
        public void Dispose()
        {
            if (!sent || done)
                return;
            aborted = true;
            cancel?.Cancel();
            Finish(Result.ConnectionError, "Request aborted");
        }

        HttpRequestMessage BuildMessage()
        {
            var message = new HttpRequestMessage(new HttpMethod(method), new Uri(url));
            byte[] body = uploadHandler?.data;
            if (body != null)
            {
                message.Content = new ByteArrayContent(body);
                message.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType ?? "application/octet-stream");
            }
            foreach (var header in requestHeaders)
            {
                if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    // The header set on the request wins over the upload handler's content type.
                    if (message.Content != null)
                    {
                        message.Content.Headers.Remove("Content-Type");
                        message.Content.Headers.TryAddWithoutValidation("Content-Type", header.Value);
                    }
                    continue;
                }
                if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
                    message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            return message;
        }

        sealed class Reply
        {
            public int status;
            public byte[] body;
            public Result result;
            public string error;
        }

        static async Task<Reply> Exchange(HttpRequestMessage message, CancellationToken token)
        {
            var reply = new Reply();
            try
            {
                using (message)
                using (HttpResponseMessage response = await client.SendAsync(message, HttpCompletionOption.ResponseContentRead, token).ConfigureAwait(false))
                {
                    reply.status = (int)response.StatusCode;
                    reply.body = await response.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
                    if (reply.status >= 400)
                    {
                        reply.result = Result.ProtocolError;
                        reply.error = "HTTP/1.1 " + reply.status + " " + response.ReasonPhrase;
                    }
                    else
                    {
                        reply.result = Result.Success;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                reply.result = Result.ConnectionError;
                reply.error = "Request timeout";
            }
            catch (HttpRequestException e)
            {
                reply.result = Result.ConnectionError;
                reply.error = ConnectionMessage(e);
            }
            catch (Exception e)
            {
                reply.result = Result.ConnectionError;
                reply.error = e.Message;
            }
            return reply;
        }

        static string ConnectionMessage(HttpRequestException e)
        {
            if (e.InnerException is SocketException se)
            {
                if (se.SocketErrorCode == SocketError.HostNotFound || se.SocketErrorCode == SocketError.TryAgain || se.SocketErrorCode == SocketError.NoData)
                    return "Cannot resolve destination host";
                return "Cannot connect to destination host";
            }
            if (e.HttpRequestError == HttpRequestError.NameResolutionError)
                return "Cannot resolve destination host";
            if (e.HttpRequestError == HttpRequestError.ConnectionError)
                return "Cannot connect to destination host";
            if (e.HttpRequestError == HttpRequestError.SecureConnectionError)
                return "Unable to complete SSL connection";
            return "Unknown Error";
        }

        // Moves a finished reply into the request, on the main thread.
        internal void TakeReply()
        {
            if (done || task == null || !task.IsCompleted)
                return;
            Reply reply = task.Result;
            if (aborted)
                return;
            if (reply.status != 0)
                responseCode = reply.status;
            if (reply.body != null && downloadHandler != null)
                downloadHandler.ReceiveData(reply.body, reply.result == Result.Success);
            Result outcome = reply.result;
            string message = reply.error;
            if (outcome == Result.Success && downloadHandler != null && downloadHandler.failedMessage != null)
            {
                outcome = Result.DataProcessingError;
                message = downloadHandler.failedMessage;
            }
            Finish(outcome, message);
        }

        void Finish(Result outcome, string message)
        {
            if (done)
                return;
            done = true;
            result = outcome;
            error = message;
            cancel?.Dispose();
            cancel = null;
            operation?.Complete();
        }

        // --- factories ---

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET", new DownloadHandler(), null);
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            byte[] data = formData?.data;
            var upload = new UploadHandlerRaw(data) { contentType = "application/x-www-form-urlencoded" };
            return new UnityWebRequest(uri, "POST", new DownloadHandler(), upload);
        }

        public static string UnEscapeURL(string s)
        {
            return s == null ? null : WebUtility.UrlDecode(s);
        }
    }

    // Yielded by a coroutine until the request's reply has arrived.
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        readonly UnityWebRequest webRequest;

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }

        public override bool isDone
        {
            get
            {
                webRequest.TakeReply();
                return base.isDone;
            }
        }

        public override float progress
        {
            get { return webRequest.downloadProgress; }
        }

        internal void Complete()
        {
            SetDone();
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            return new UnityWebRequest(uri, "GET", new DownloadHandlerTexture(), null);
        }
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc)
        {
            return new UnityWebRequest(uri, "GET", new DownloadHandlerAssetBundle(uri), null);
        }

        public static UnityWebRequest GetAssetBundle(Uri uri, uint version, uint crc)
        {
            return GetAssetBundle(uri.AbsoluteUri, version, crc);
        }
    }
}
