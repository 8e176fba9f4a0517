/*
 * Builds the local file and folder paths the client uses, rooted at the company and product folder
 * under the user's local application data. The constructor creates the product, Data and User
 * folders up front. Per-user paths go through GetUserFolder, which needs BaseUrl set first and
 * creates the folder on demand, so those methods throw ArgumentException until BaseUrl holds
 * non-blank text. Per-user file names mostly combine user ID, skill or statement ID and MAC
 * address through the format constants, so files from different machines can share one folder.
 */
using System;
using System.IO;
using System.Linq;

namespace DalnoDex.Core.Services.Environment
{
    public class WindowsEnvironmentService : IEnvironmentService
    {
        /// <summary>
        /// Relative company-then-product segment, computed once and appended to the local
        /// application data folder by GetProductFolder.
        /// </summary>
        private readonly string _companyProduct;
        private const string ClientSetting = "client-setting";
        private const string ServerSetting = "server-setting";
        private const string DataIndex = "data-index";
        private const string DataSetting = "data-setting";
        private const string LocalMenu = "menu";
        /// <summary>
        /// Placeholders are filled in the order the Get...Path methods pass their arguments, e.g.
        /// UserIndex with user "42" and MAC "m1" gives "42-index.m1".
        /// </summary>
        private const string UserIndex = "{0}-index.{1}";
        private const string UserSound = "{0}_{1}.{2}";
        private const string UserSoundAndIndex = "{0}_{1}.{2}-{3}";
        private const string UserCat = "{0}-{1}-cat.{2}";
        private const string UserSetting = "{0}-setting.{1}";
        private const string UserSuccess = "{0}-success.{1}";
        private const string IndexList = "index";
        private const string UserLog = "{0}-log.{1}";
        private const string DataFolderName = "Data";
        private const string UserFolderName = "User";
        private const string LogFolderName = "Log";
        private const string MediaFolderName = "Media";
        private const string TempFolderName = "Temp";
        private const string DisableUpdateFileName = "DisableUpdate";
        private const string MachineFileName = "Machine";

        public string CompanyName { get; }
        public string ProductName { get; }
        /// <summary>
        /// Server base URL; per-user folders are keyed on it, so it must be set before any per-user
        /// path method is called, and changing it switches to a different folder.
        /// </summary>
        public string BaseUrl { get; set; }

        public WindowsEnvironmentService(string companyName, string productName)
        {
            CompanyName = companyName;
            ProductName = productName;

            _companyProduct = Path.Combine(companyName, productName);

            // profile presets
            Directory.CreateDirectory(GetProductFolder());
            Directory.CreateDirectory(GetDataFolder());
            Directory.CreateDirectory(GetUsersFolder());
        }

        public string GetLocalApplicationDataFolderPath()
        {
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
        }

        public string GetProductFolder()
        {
            return Path.Combine(GetLocalApplicationDataFolderPath(), _companyProduct);
        }

        public string GetDataFolder()
        {
            return Path.Combine(GetProductFolder(), DataFolderName);
        }

        public string GetUsersFolder()
        {
            return Path.Combine(GetProductFolder(), UserFolderName);
        }

        /// <summary>
        /// ユーザーフォルダーを返し、存在しない場合は作成する。
        /// ただし BaseUrl が未セットか空の場合は例外。
        /// </summary>
        public string GetUserFolder(string userId)
        {
            if (string.IsNullOrWhiteSpace(BaseUrl))
            {
                throw new ArgumentException("BaseUrlが不正", nameof(userId));
            }

            // Folder name is the user ID, a hyphen and the first eight characters of
            // HashUtil.Sha1Digest(BaseUrl), so the same user ID used against two servers gets two
            // separate folders.
            var folderName = userId + "-" + Utils.HashUtil.Sha1Digest(BaseUrl).Substring(0, 8);
            var folderPath = Path.Combine(GetUsersFolder(), folderName);
            // Runs on every call, so any method built on GetUserFolder creates the folder as a
            // side effect; CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory(folderPath);

            return folderPath;
        }

        public string GetUserFilePath(string userId, string filename)
        {
            return Path.Combine(GetUserFolder(userId), filename);
        }

        public string GetMachineFilePath()
        {
            return Path.Combine(GetProductFolder(), MachineFileName);
        }

        public string GetLocalMenuPath()
        {
            return Path.Combine(GetDataFolder(), LocalMenu);
        }

        public string GetDataIndexPath(string path)
        {
            // path names a subfolder of Data, and the data-index, data-setting and parted files
            // all live inside that same subfolder.
            return Path.Combine(GetDataFolder(), path, DataIndex);
        }

        public string GetDataSettingPath(string path)
        {
            return Path.Combine(GetDataFolder(), path, DataSetting);
        }

        public string GetDataPartedPath(string path, string groupStatementId)
        {
            return Path.Combine(GetDataFolder(), path, groupStatementId);
        }

        public string GetUserListPath()
        {
            return Path.Combine(GetUsersFolder(), IndexList);
        }

        public string GetUserIndexPath(string userId, string macAddress)
        {
            var fileName = string.Format(UserIndex, userId, macAddress);
            return Path.Combine(GetUserFolder(userId), fileName);
        }

        public string GetUserResponsePath(string userId, string skill, string macAddress, string reservationId)
        {
            // Gives userId-reservationId-skill-response.macAddress; SearchUserResponsePath finds
            // these files without knowing the MAC part.
            var fileName = userId + "-" + reservationId + "-" + skill + "-response" + "." + macAddress;
            return Path.Combine(GetUserFolder(userId), fileName);
        }

        /// <summary>
        /// 回答ファイルを更新日時が新しいものから順に検索し、.tmp以外の最初のものを返す
        /// </summary>
        /// <param name="userId">ユーザーID</param>
        /// <param name="skill">出題種目</param>
        /// <param name="reservationId">予約ID</param>
        /// <returns>回答ファイルのパス</returns>
        public string SearchUserResponsePath(string userId, string skill, string reservationId)
        {
            // The .* wildcard matches any MAC suffix, so files written by other machines and .tmp
            // files are candidates; the newest by last write time that does not end in .tmp wins,
            // and null comes back when nothing matches.
            var expectedResponseName = userId + "-" + reservationId + "-" + skill + "-" + "response" + @".*";
            return Directory.EnumerateFiles(GetUserFolder(userId), expectedResponseName)
                                    .Select(f => new FileInfo(f)).OrderByDescending(fi => fi.LastWriteTime)
                                    .Select(f => f.FullName).FirstOrDefault(f => !f.EndsWith(".tmp"));
        }

        /// <summary>
        /// 録音ファイルのパスを作成する
        /// 既に存在する場合は連番を付ける
        /// </summary>
        /// <param name="userId">ユーザーID</param>
        /// <param name="loginId">ログインID</param>
        /// <param name="macAddress">MACアドレス</param>
        /// <param name="statementId">大問ID</param>
        public string GetUserSoundPath(string userId, string loginId, string macAddress, string statementId)
        {
            var fileName = string.Format(UserSound, statementId, loginId, macAddress);
            var path = Path.Combine(GetUserFolder(userId), fileName);
            // index starts at 1 but is incremented before use, so the first numbered name ends in
            // -2: with "s1_u.m" and "s1_u.m-2" present, the result is "s1_u.m-3".
            int index = 1;
            while (Utils.FileUtil.Exists(path))
            {
                index++;
                fileName = string.Format(UserSoundAndIndex, statementId, loginId, macAddress, index);
                path = Path.Combine(GetUserFolder(userId), fileName);
            }
            return path;
        }

        /// <summary>
        /// 各出題種目ごとのcatファイルのパスを取得する
        /// </summary>
        /// <param name="userId">ユーザーID</param>
        /// <param name="skill">出題種目</param>
        /// <param name="macAddress">MACアドレス</param>
        public string GetUserCatPath(string userId, string skill, string macAddress)
        {
            // One cat file per user, skill and MAC, e.g. "42-listening-cat.m1".
            var fileName = string.Format(UserCat, userId, skill, macAddress);
            return Path.Combine(GetUserFolder(userId), fileName);
        }

        public string GetUserSettingPath(string userId, string macAddress)
        {
            var fileName = string.Format(UserSetting, userId, macAddress);
            return Path.Combine(GetUserFolder(userId), fileName);
        }

        public string GetUserSuccessPath(string userId, string macAddress)
        {
            var fileName = string.Format(UserSuccess, userId, macAddress);
            return Path.Combine(GetUserFolder(userId), fileName);
        }

        public string GetUserLogPath(string userId, string macAddress)
        {
            var fileName = string.Format(UserLog, userId, macAddress);
            return Path.Combine(GetUserFolder(userId), fileName);
        }

        public string GetLogPath(string logFile)
        {
            // Takes a bare file name and places it directly in the product folder, unlike the
            // dated overload, which uses the Log subfolder.
            return Path.Combine(GetProductFolder(), logFile);
        }

        public string GetLogFolder()
        {
            return Path.Combine(GetProductFolder(), LogFolderName);
        }

        public string GetLogPath(string productName, DateTime entryDateTime)
        {
            // Daily file named by product and the entry date as yyyyMMdd, so all entries from the
            // same day go to the same file.
            return Path.Combine(GetLogFolder(), string.Format("{0}-{1:yyyyMMdd}.log", productName, entryDateTime));
        }

        public string GetClientSettingPath()
        {
            return Path.Combine(GetProductFolder(), ClientSetting);
        }

        public string GetServerSettingPath()
        {
            return Path.Combine(GetProductFolder(), ServerSetting);
        }

        public string GetMediaFilePath(string name)
        {
            // Media and Temp subfolders are not created here, unlike Data and User in the
            // constructor, so callers writing there need the folder to exist already.
            return Path.Combine(GetProductFolder(), MediaFolderName, name);
        }

        public string GetTempFilePath(string name)
        {
            return Path.Combine(GetProductFolder(), TempFolderName, name);
        }

        public string GetDisableUpdateFilePath()
        {
            return Path.Combine(GetProductFolder(), DisableUpdateFileName);
        }

        public string GetOsTempFolder()
        {
            // Uses only ProductName under the system temp path, not the company-and-product
            // segment.
            return Path.Combine(Path.GetTempPath(), ProductName);
        }

        public string GetOsTempFilePath(string name)
        {
            return Path.Combine(GetOsTempFolder(), name);
        }
    }
}
