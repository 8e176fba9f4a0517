/*
 * Declares saving user data and settings, loading settings and adding index entries; AddUserIndex
 * takes its type as a string, with an optional null hash.
 */
using DalnoDex.Core.Models;
using DalnoDex.Core.Models.UserData;

namespace DalnoDex.Core.Services.Users
{
    public interface IUserService
    {
        void SaveUserData(UserData userData);

        void AddUserIndex(string path, string type, string hash = null);

        UserSetting LoadUserSetting();

        void SaveUserSetting(UserSetting userSetting);
    }
}
