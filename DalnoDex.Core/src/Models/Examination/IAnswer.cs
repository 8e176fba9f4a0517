/*
 * Declares an answer: a settable response, read-only Direction, Type and Order, and settable
 * display text fields.
 */
using DalnoDex.Core.Models.UserResponse;

namespace DalnoDex.Core.Models.Examination
{
    public interface IAnswer
    {
        IUserResponse Response { get; set; }
        int Direction { get; }
        int Type { get; }
        int Order { get; }
        string Indication { get; set; }
        string PreAnswerStatement { get; set; }
        int StatementLinebreak { get; set; }
    }
}
