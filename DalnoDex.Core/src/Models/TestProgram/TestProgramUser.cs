/*
 * A User built from a session and user ID, with null passed as the first base argument.
 */
namespace DalnoDex.Core.Models.TestProgram
{
    public class TestProgramUser : User
    {
        public TestProgramUser(string userId, string sessionId)
            :base(null, sessionId, userId)
        {
            
        }
    }
}
