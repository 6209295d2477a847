// Stand-in for BestHTTP's HTTPRequest, HTTPResponse and HTTPCacheService. Requests really go out through
// System.Net.Http (GET, or POST of the WWWForm's fields) on a background task, to this machine only (127.0.0.1,
// localhost): any other host fails with State Error, as there is no network here. The finished callback and
// OnProgress run on the engine's main thread (UnityEngine.EngineHost.Post). No cache is kept.
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);
    public delegate void OnDownloadProgressDelegate(HTTPRequest originalRequest, int downloaded, int downloadLength);

    public enum HTTPMethods : byte { Get, Head, Post, Put, Delete, Patch }

    public enum HTTPRequestStates { Initial, Queued, Processing, Finished, Error, Aborted, ConnectionTimedOut, TimedOut }

    public class HTTPResponse
    {
        private string text;

        internal HTTPResponse(int statusCode, string message, byte[] data)
        {
            StatusCode = statusCode;
            Message = message;
            Data = data;
        }

        public int StatusCode { get; private set; }
        public string Message { get; private set; }
        public byte[] Data { get; private set; }
        public bool IsSuccess { get { return (StatusCode >= 200 && StatusCode < 300) || StatusCode == 304; } }
        public string DataAsText { get { return text ?? (text = Encoding.UTF8.GetString(Data)); } }
    }

    public class HTTPRequest
    {
        private static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false }) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        private readonly CancellationTokenSource abort = new CancellationTokenSource();
        private byte[] formData;

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback) { }

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = methodType;
            Callback = callback;
        }

        public Uri Uri { get; private set; }
        public HTTPMethods MethodType { get; set; }
        public OnRequestFinishedDelegate Callback { get; set; }
        public OnDownloadProgressDelegate OnProgress;
        public TimeSpan Timeout = TimeSpan.FromSeconds(60);
        public HTTPRequestStates State { get; private set; }
        public HTTPResponse Response { get; internal set; }
        public Exception Exception { get; private set; }

        public void SetFields(WWWForm wwwForm)
        {
            formData = wwwForm.data;
        }

        /// <summary>Requests sent whose callback has not run yet (the host's side, no BestHTTP counterpart).</summary>
        public static int Pending { get { return pending; } }
        private static int pending;

        public HTTPRequest Send()
        {
            Interlocked.Increment(ref pending);
            State = HTTPRequestStates.Queued;
            Task.Run(Run);
            return this;
        }

        public void Abort()
        {
            abort.Cancel();
        }

        private async Task Run()
        {
            State = HTTPRequestStates.Processing;
            var timeout = new CancellationTokenSource(Timeout);
            CancellationToken token = CancellationTokenSource.CreateLinkedTokenSource(timeout.Token, abort.Token).Token;
            try
            {
                // Unlike BestHTTP, which sends to any host, this stub refuses every address that
                // is not loopback before anything is sent, so such a request reaches its callback
                // with State Error and a null Response.
                if (!Uri.IsLoopback) throw new HttpRequestException("No network here: only this machine (127.0.0.1) can be reached");
                var request = new HttpRequestMessage(new HttpMethod(MethodType.ToString().ToUpperInvariant()), Uri);
                if (formData != null)
                {
                    request.Content = new ByteArrayContent(formData);
                    request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
                }
                using (HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token))
                {
                    int length = (int)(response.Content.Headers.ContentLength ?? 0);
                    var body = new MemoryStream();
                    using (Stream stream = await response.Content.ReadAsStreamAsync(token))
                    {
                        var buffer = new byte[65536];
                        int read;
                        while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                        {
                            body.Write(buffer, 0, read);
                            int downloaded = (int)body.Length;
                            if (OnProgress != null) EngineHost.Post(() => { if (OnProgress != null) OnProgress(this, downloaded, length); });
                        }
                    }
                    Response = new HTTPResponse((int)response.StatusCode, response.ReasonPhrase, body.ToArray());
                    State = HTTPRequestStates.Finished;
                }
            }
            catch (OperationCanceledException e)
            {
                Exception = e;
                State = abort.IsCancellationRequested ? HTTPRequestStates.Aborted : HTTPRequestStates.TimedOut;
            }
            catch (Exception e)
            {
                Exception = e;
                State = HTTPRequestStates.Error;
            }
            EngineHost.Post(() => { Interlocked.Decrement(ref pending); if (Callback != null) Callback(this, Response); });
        }
    }
}

namespace BestHTTP.Caching
{
    public static class HTTPCacheService
    {
        // Nothing is cached here, so there is nothing to clear.
        public static void BeginClear() { }
    }
}
