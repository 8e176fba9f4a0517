/*
 * Tests whether a URI answers an HTTP GET with a success status. The check runs only
 * asynchronously, and the response body is discarded.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using DalnoDex.Core.Utils;

namespace DalnoDex.Core.Domains.Checkers
{
    public class NetworkReachabilityChecker : IChecker
    {
        private readonly Uri _uri;

        public NetworkReachabilityChecker(Uri uri, int timeout = 120)
        {
            _uri = uri;
            CheckName = "Network Reachability";
            Requirement = "-";
        }

        public async Task CheckAsync()
        {
            var httpClient = new HttpClient();
            try
            {
                // A non-success status makes GetStringAsync throw HttpRequestException, which
                // counts as unreachable.
                await httpClient.GetStringAsync(_uri);
                Result = true;
                ResultMessage = "-";
            }
            catch (HttpRequestException e)
            {
                Result = false;
                ResultMessage = "-";
                Logger.Exception(e);
            }
            // Other exceptions, such as the cancellation raised on HttpClient's timeout, are not
            // caught here and leave Done false.
            Done = true;
        }

        public void Check()
        {
            // Callers must use CheckAsync instead.
            throw new NotSupportedException();
        }

        public bool Done { get; private set; }

        public bool Result { get; private set; }

        public bool Failure { get { return !Result; } }

        public string CheckName { get; private set; }

        public string Requirement { get; private set; }

        public string ResultMessage { get; private set; }
    }
}
