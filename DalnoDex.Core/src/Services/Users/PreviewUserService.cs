/*
 * Implements IUserService with no storage: the save and index calls do nothing, and
 * LoadUserSetting returns a new default UserSetting on each call, so nothing done in a preview
 * persists.
 */
using DalnoDex.Core.Models;
using DalnoDex.Core.Models.UserData;

namespace DalnoDex.Core.Services.Users
{
    /// <summary>
    /// プレビュー用のでタを保存しない「UserService」
    /// </summary>
    public class PreviewUserService : IUserService
    {
        public void SaveUserData(UserData userData)
        {
        }

        public void AddUserIndex(string path, string type, string hash = null)
        {
        }

        public UserSetting LoadUserSetting()
        {
            return new UserSetting();
        }

        public void SaveUserSetting(UserSetting userSetting)
        {
        }
    }
}
