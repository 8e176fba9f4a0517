/*
 * Declares a response's settable Type, read-only answered flag and Order.
 */
namespace DalnoDex.Core.Models.UserResponse
{
    public interface IUserResponse
    {
        int Type { get; set; }
        bool IsAnswered { get; }
        int Order { get; }
    }
}
