// Stand-in for the Unity engine: UnityWebRequest, sent with .NET's HttpClient. The result comes
// back on the main thread at a frame, where the operation's completed event is raised; a request
// that gets no answer has responseCode 0 and an error, as in Unity.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityStandIn;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] m_Data;
        public byte[] data => m_Data;
        /// <summary>
        /// Dispose does nothing here, while Unity's frees the handler's native buffer.
        /// </summary>
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public class UploadHandler : IDisposable
    {
        internal byte[] m_Data;
        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { m_Data = data; }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation { }

    public sealed class UnityWebRequest : IDisposable
    {
        static readonly HttpClient s_Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        readonly string m_Url, m_Method;
        readonly HttpRequestMessage m_Request;
        readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
        HttpResponseMessage m_Response;

        public UnityWebRequest(string url, string method)
        {
            m_Url = url;
            m_Method = method;
            m_Request = new HttpRequestMessage(new HttpMethod(method), url);
        }

        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        /// <summary>Seconds; 0 waits without a limit.</summary>
        public int timeout { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }

        public void SetRequestHeader(string name, string value)
        {
            if (!m_Request.Headers.TryAddWithoutValidation(name, value))
            {
                m_Pending ??= new System.Collections.Generic.List<(string, string)>();
                m_Pending.Add((name, value));
            }
        }
        System.Collections.Generic.List<(string, string)> m_Pending;

        public string GetResponseHeader(string name)
        {
            if (m_Response == null) return null;
            if (m_Response.Headers.TryGetValues(name, out var values)) return string.Join(", ", values);
            if (m_Response.Content.Headers.TryGetValues(name, out values)) return string.Join(", ", values);
            return null;
        }

        /// <summary>
        /// Unity throws if a request is sent a second time; here a second call is not rejected and
        /// starts another send of the same request message.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            SynchronizationContext main = SynchronizationContext.Current;
            Task.Run(async () =>
            {
                try
                {
                    if (uploadHandler?.m_Data != null)
                    {
                        m_Request.Content = new ByteArrayContent(uploadHandler.m_Data);
                        if (m_Pending != null)
                            foreach (var (n, v) in m_Pending) m_Request.Content.Headers.TryAddWithoutValidation(n, v);
                    }
                    using var limit = CancellationTokenSource.CreateLinkedTokenSource(m_Cancel.Token);
                    if (timeout > 0) limit.CancelAfter(TimeSpan.FromSeconds(timeout));
                    m_Response = await s_Client.SendAsync(m_Request, limit.Token).ConfigureAwait(false);
                    byte[] body = await m_Response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    if (downloadHandler != null) downloadHandler.m_Data = body;
                    responseCode = (long)m_Response.StatusCode;
                    if (responseCode >= 400) error = "HTTP/1.1 " + responseCode + " " + m_Response.ReasonPhrase;
                }
                catch (OperationCanceledException) { responseCode = 0; error = m_Cancel.IsCancellationRequested ? "Request aborted" : "Request timeout"; }
                catch (Exception e) { responseCode = 0; error = "Cannot connect to destination host (" + e.Message + ")"; }
                if (main != null) main.Post(_ => op.Complete(), null);
                else op.Complete();
            });
            return op;
        }

        public void Abort() => m_Cancel.Cancel();

        public void Dispose()
        {
            m_Request.Dispose();
            m_Response?.Dispose();
        }
    }
}
