using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace DralaRia.Game.Online
{
    /// <summary>
    /// The network engine for the backend client: an HttpMessageHandler that performs its
    /// requests through UnityWebRequest, which is the HTTP stack Unity ships on every platform.
    /// </summary>
    public sealed class UnityWebRequestHandler : HttpMessageHandler
    {
        private readonly int _timeoutSeconds;

        public UnityWebRequestHandler(int timeoutSeconds)
        {
            _timeoutSeconds = timeoutSeconds;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            byte[] body = null;
            string contentType = null;
            if (request.Content != null)
            {
                // Reading the whole body up front lets it go to UnityWebRequest as one raw upload;
                // a request with no content sends no upload handler and no Content-Type.
                body = await request.Content.ReadAsByteArrayAsync();
                contentType = request.Content.Headers.ContentType?.ToString();
            }

            using UnityWebRequest web = new UnityWebRequest(request.RequestUri.AbsoluteUri, request.Method.Method);
            web.downloadHandler = new DownloadHandlerBuffer();
            if (body != null)
            {
                web.uploadHandler = new UploadHandlerRaw(body);
                if (contentType != null)
                {
                    web.SetRequestHeader("Content-Type", contentType);
                }
            }
            foreach (var header in request.Headers)
            {
                // Multi-valued headers are folded into one comma-separated value, since
                // UnityWebRequest takes a single string per header name.
                web.SetRequestHeader(header.Key, string.Join(", ", header.Value));
            }

            // UnityWebRequest counts its timeout in whole seconds.
            web.timeout = _timeoutSeconds;
            // Cancellation aborts the request.
            var done = new TaskCompletionSource<bool>();
            // Disposing the registration once the request completes keeps a later cancellation
            // from ending the wait for a request that has already finished.
            using (cancellationToken.Register(() => done.TrySetCanceled()))
            {
                web.SendWebRequest().completed += _ => done.TrySetResult(true);
                try
                {
                    await done.Task;
                }
                catch (OperationCanceledException)
                {
                    // The await resumes on the thread that started the request, where Abort is allowed.
                    web.Abort();
                    throw;
                }
            }

            // A response code of 0 means no HTTP response came back at all, so it is raised as a
            // failure rather than turned into a status.
            if (web.responseCode == 0)
            {
                throw new HttpRequestException(web.error ?? "No connection.");
            }

            // Any real status, including 4xx and 5xx, comes back as a response for the caller to
            // judge; only a missing connection throws.
            var response = new HttpResponseMessage((HttpStatusCode)web.responseCode)
            {
                RequestMessage = request,
                Content = new ByteArrayContent(web.downloadHandler.data ?? Array.Empty<byte>()),
            };
            string responseType = web.GetResponseHeader("Content-Type");
            // An unparsable Content-Type is dropped rather than failing the whole response.
            if (!string.IsNullOrEmpty(responseType) && MediaTypeHeaderValue.TryParse(responseType, out var media))
            {
                response.Content.Headers.ContentType = media;
            }

            return response;
        }
    }
}
