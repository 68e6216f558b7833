/*
 * Sends one HTTP request to a local chat server and reports the outcome through
 * UnityWebRequest-style fields, so a coroutine can yield on SendWebRequest. The constructor admits
 * only two path and verb pairs on one loopback host and port. SendWebRequest runs the exchange on
 * a thread-pool task that writes responseCode, responseText and result, and the coroutine polls
 * until that task ends. Dispose cancels and frees the handlers, but it disposes the
 * CancellationTokenSource only once the task has finished.
 */
using System;
using System.Collections;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace DorteRel.Reborn
{
    /// <summary>
    /// Loopback-only Unity-compatible request. The caller still waits without
    /// blocking the main thread; timeout and cancellation close the detached request.
    /// </summary>
    public sealed class LocalModelRequest : IDisposable
    {
        /// <summary>
        /// Bodies above these byte limits are refused, not truncated.
        /// </summary>
        public const int MaxResponseBytes = 32 * 1024;
        public const int MaxRequestBytes = 64 * 1024;
        /// <summary>
        /// One client is shared by all requests, with proxies and redirect following turned off, so
        /// a redirect response comes back as is.
        /// </summary>
        static readonly HttpClient client = new HttpClient(new HttpClientHandler
        { UseProxy = false, AllowAutoRedirect = false });

        readonly string url; readonly string method;
        readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        /// <summary>
        /// disposed, cancellationDisposed and started are 0/1 flags flipped with Interlocked, so
        /// each guarded step runs once across threads.
        /// </summary>
        Task worker; int disposed, cancellationDisposed, started;
        public UploadHandlerRaw uploadHandler;
        public DownloadHandlerBuffer downloadHandler;
        public long responseCode;
        public UnityWebRequest.Result result;
        /// <summary>
        /// Given in seconds, and clamped to 1–60 when sending.
        /// </summary>
        public int timeout = 45;
        public string responseText = "";

        public LocalModelRequest(string endpoint, string verb)
        {
            Uri uri;
            // Any user info, query or fragment, any other scheme, host or port, or any other path
            // and verb pair throws ArgumentException.
            if (!Uri.TryCreate(endpoint, UriKind.Absolute, out uri) ||
                uri.Scheme != Uri.UriSchemeHttp || uri.Host != "127.0.0.1" || uri.Port != 8080 ||
                !string.IsNullOrEmpty(uri.UserInfo) || !string.IsNullOrEmpty(uri.Query) ||
                !string.IsNullOrEmpty(uri.Fragment) ||
                !(uri.AbsolutePath == "/v1/models" && verb == "GET") &&
                !(uri.AbsolutePath == "/v1/chat/completions" && verb == "POST"))
                throw new ArgumentException("Unsupported local model endpoint");
            url = endpoint; method = verb;
        }

        public static LocalModelRequest Get(string endpoint) { return new LocalModelRequest(endpoint, "GET"); }

        /// <summary>Headers are fixed for the bounded DorteRel API; no arbitrary header reaches HTTP.</summary>
        public void SetRequestHeader(string name, string value) { }

        /// <summary>
        /// Cancel is skipped once the source is disposed; the catch covers a dispose that lands
        /// between the check and the call.
        /// </summary>
        public void Abort() { if (Volatile.Read(ref cancellationDisposed) == 0) { try { cancellation.Cancel(); } catch (ObjectDisposedException) { } } }
        void DisposeCancellation()
        {
            if (Interlocked.Exchange(ref cancellationDisposed, 1) == 0) cancellation.Dispose();
        }
        public void Dispose()
        {
            // Only the first call proceeds past this line.
            if (Interlocked.Exchange(ref disposed, 1) != 0) return;
            Abort(); uploadHandler?.Dispose(); downloadHandler?.Dispose(); uploadHandler = null; downloadHandler = null;
            // A running task may still use the token, so in that case the source is disposed in a
            // continuation after the task completes.
            Task pending = worker; if (pending == null || pending.IsCompleted) { DisposeCancellation(); return; }
            pending.ContinueWith(_ => { DisposeCancellation(); }, TaskScheduler.Default);
        }

        public IEnumerator SendWebRequest()
        {
            LocalModelRequest request = this;
            // A second call, or a call after Dispose, ends at once with ConnectionError; setting
            // started here lets only the first call send.
            if (Volatile.Read(ref disposed) != 0 || Interlocked.Exchange(ref started, 1) != 0)
            { result = UnityWebRequest.Result.ConnectionError; yield break; }
            // The body is taken here on the calling thread, so the task never touches
            // uploadHandler, which Dispose may release.
            byte[] body = uploadHandler == null ? null : uploadHandler.data;
            if (body != null && body.Length > MaxRequestBytes) { result = UnityWebRequest.Result.DataProcessingError; yield break; }
            CancellationToken token = cancellation.Token;
            // Example: timeout 45 cancels after 45 s, while 0 becomes 1 s and 120 becomes 60 s.
            // The same token aborts both the send and the body reads.
            cancellation.CancelAfter(TimeSpan.FromSeconds(Math.Max(1, Math.Min(60, timeout))));
            // The lambda writes through request, the captured this; the coroutine reads those
            // fields only after the task completes.
            worker = Task.Run(async () =>
            {
                try
                {
                    using (HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(request.method), request.url))
                    {
                        if (body != null)
                        {
                            message.Content = new ByteArrayContent(body);
                            message.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                        }
                        // ResponseHeadersRead returns as soon as the headers arrive, so the size
                        // check runs before any body is buffered.
                        using (HttpResponseMessage response = await client.SendAsync(message,
                            HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false))
                        {
                            request.responseCode = (long)response.StatusCode;
                            // Refuse before accepting an unexpectedly large compatible-server response.
                            if (response.Content == null || response.Content.Headers.ContentLength > MaxResponseBytes)
                            { request.result = UnityWebRequest.Result.DataProcessingError; return; }
                            // A missing Content-Length compares false against the limit, so such
                            // bodies pass the header check and are bounded by the running count
                            // below.
                            using (Stream source = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                            using (var data = new System.IO.MemoryStream())
                            {
                                byte[] buffer = new byte[2048]; int count;
                                while ((count = await source.ReadAsync(buffer, 0, buffer.Length,
                                    token).ConfigureAwait(false)) > 0)
                                {
                                    // Stops as soon as the total would pass the limit, and
                                    // responseText then keeps its earlier value.
                                    if (data.Length + count > MaxResponseBytes)
                                    { request.result = UnityWebRequest.Result.DataProcessingError; return; }
                                    data.Write(buffer, 0, count);
                                }
                                // A cancellation that arrives right as reading ends still lands in
                                // the ConnectionError catch.
                                token.ThrowIfCancellationRequested();
                                // The strict decoder throws on invalid UTF-8, and the catch turns
                                // that into ConnectionError.
                                request.responseText = new UTF8Encoding(false, true).GetString(data.ToArray());
                            }
                            // A status outside 2xx still keeps its body in responseText but
                            // reports ProtocolError.
                            request.result = response.IsSuccessStatusCode ? UnityWebRequest.Result.Success
                                : UnityWebRequest.Result.ProtocolError;
                        }
                    }
                }
                catch (OperationCanceledException) { request.result = UnityWebRequest.Result.ConnectionError; }
                catch (Exception) { request.result = UnityWebRequest.Result.ConnectionError; }
            });
            while (!worker.IsCompleted) yield return null;
        }
    }
}
