/*
 * Resolves the folder and file paths the application reads or writes, plus company, product and
 * base URL values. Most per-user paths take a macAddress alongside the user id.
 */
namespace DalnoDex.Core.Services.Environment
{
    /// <summary>
    /// ローカル環境及び配信の環境を扱うインタフェイス
    /// </summary>
    public interface IEnvironmentService
    {
        string CompanyName { get; }

        string ProductName { get; }

        /// <summary>
        /// PCがWindows時の実装で利用。Tabletの場合は設定から取得されている
        /// </summary>
        string BaseUrl { get; set; }
        
        string GetProductFolder();

        string GetDataFolder();

        string GetUsersFolder();

        string GetUserFolder(string userId);

        string GetUserFilePath(string userId, string filename);

        string GetDataIndexPath(string path);

        string GetDataSettingPath(string path);

        /// <summary>
        /// LocalUserUserIndex builds every index read and write from this path, using
        /// LocalUser.UserId and LocalUser.MacAddress.
        /// </summary>
        string GetUserIndexPath(string userId, string macAddress);

        string GetUserResponsePath(string userId, string skill, string macAddress, string reservationId);

        /// <summary>
        /// Unlike GetUserResponsePath, the search variant takes no macAddress.
        /// </summary>
        string SearchUserResponsePath(string userId, string skill, string reservationId);

        string GetUserSoundPath(string userId, string loginId, string macAddress, string statementId);

        string GetUserCatPath(string userId, string skill, string macAddress);

        string GetUserSettingPath(string userId, string macAddress);

        string GetUserSuccessPath(string userId, string macAddress);

        string GetUserLogPath(string userId, string macAddress);

        string GetUserListPath();

        string GetLogPath(string logFile);

        /// <summary>
        /// This overload builds the log path from a product name and a DateTime instead of a file
        /// name.
        /// </summary>
        string GetLogPath(string productName, System.DateTime entryDateTime);

        string GetDataPartedPath(string path, string groupStatementId);

        string GetClientSettingPath();

        string GetServerSettingPath();

        string GetLocalMenuPath();

        string GetMediaFilePath(string name);

        string GetTempFilePath(string name);

        string GetDisableUpdateFilePath();

        string GetOsTempFolder();

        string GetOsTempFilePath(string filename);

        string GetMachineFilePath();
    }
}
