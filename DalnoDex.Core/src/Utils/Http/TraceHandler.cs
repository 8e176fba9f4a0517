/*
 * Delegating handler that logs every outgoing request's method and URI at debug level and, when
 * IsDebug is set, also the request body, then passes the request on unchanged.
 */
using System.Net.Http;
using System.Threading.Tasks;
using DalnoDex.Core.Utils;

namespace DalnoDex.Core.Utils.Http
{
    internal class TraceHandler : DelegatingHandler
    {
        public bool IsDebug { get; }

        public TraceHandler(bool isDebug = false) : base(new HttpClientHandler())
        {
            IsDebug = isDebug;
        }

        /// <summary>
        /// This constructor leaves IsDebug false, so only the method and URI are logged.
        /// </summary>
        public TraceHandler(HttpMessageHandler innerHandler) : base(innerHandler) { }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, System.Threading.CancellationToken cancellationToken)
        {
            Logger.Debug($"HttpRequest={request.Method} {request.RequestUri}");
            if (IsDebug)
            {
                if (request.Content == null)
                {
                    Logger.Debug("Params=null");
                }
                else
                {
                    // Logging the body awaits the whole content as a string before the request is
                    // sent.
                    Logger.Debug("Params=" + await request.Content.ReadAsStringAsync());
                }
            }

            return await base.SendAsync(request, cancellationToken);
        }
    }
}
