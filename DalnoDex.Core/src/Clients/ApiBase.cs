/*
 * Base for endpoint groups: keeps the remote client they send requests through.
 */
namespace DalnoDex.Core.Clients
{
    public abstract class ApiBase
    {
        public RemoteCbtClient Client { get; }

        protected ApiBase(RemoteCbtClient client)
        {
            Client = client;
        }
    }
}
