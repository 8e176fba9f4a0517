/*
 * Requires an integer Status, unlike ICbtResponse, whose Status is a string.
 */
namespace DalnoDex.Core.Models
{
    public interface IResponse
    {
        int Status { get; }
    }
}
