/*
 * Codes 1 to 3 match the switch in LocalUserUserIndex.Add; any other value makes that method
 * throw.
 */
namespace DalnoDex.Core.Models.UserData
{
    public enum UserIndexType
    {
        Responses = 1,
        Sounds = 2,
        Logs = 3,
    }
}
