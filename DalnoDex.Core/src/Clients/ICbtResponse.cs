/*
 * Requires client responses to expose a read-only string Status.
 */
namespace DalnoDex.Core.Clients
{
    public interface ICbtResponse
    {        
        string Status { get; }
    }
}
