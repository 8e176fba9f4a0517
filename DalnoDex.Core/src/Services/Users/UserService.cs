/*
 * Stores each user's answers and settings as plain JSON files at paths from IEnvironmentService,
 * one response file per skill, MAC address and reservation. Writes go to a .tmp file first, which
 * then replaces or becomes the target. Each write runs under a static lock shared by all instances
 * in the process: one lock for responses and one for settings. After a response save, AddUserIndex
 * records the file name with an uppercase SHA-1 of its content in the per-user index, and
 * AddUserList adds the user id to the shared list. Failures in that index step are swallowed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using DalnoDex.Core.Exceptions;
using DalnoDex.Core.Models;
using DalnoDex.Core.Models.UserData;
using DalnoDex.Core.Services.Environment;
using DalnoDex.Core.Utils.Json;
using Newtonsoft.Json.Linq;

namespace DalnoDex.Core.Services.Users
{
    /// <summary>
    /// ユーザが保存されている場所(インデックスファイルに記載)
    /// 
    /// 受験ディレクトリ/logs/ユーザID/index.json
    /// 受験ディレクトリ/logs/response_ユーザID_技能_macアドレス_予約ID.json
    /// 受験ディレクトリ/logs/setting_ユーザID_macアドレス.json
    /// </summary>
    public class UserService : IUserService
    {
        // 録音時にファイルの排他制御を行うためのオブジェクト
        private static readonly object LockResponse = new object();
        
        // ユーザ設定録音時にファイルの排他制御を行うためのオブジェクト
        // 複数の UserService が存在し、それぞれ個別に需要な初期化処理が走ったりする場合があるため
        private static readonly object LockSetting = new object();
        
        private readonly IEnvironmentService _environmentService;
        
        /// <summary>
        /// ユーザ識別子
        /// 基本的にWindows起動時にJWTトークンから取得
        /// </summary>
        private readonly string _userId;

        /// <summary>
        /// Macアドレス
        /// Windows起動時にJWTトークンから取得
        /// </summary>
        private readonly string _macAddress;

        public UserService(IEnvironmentService environmentService, string userId, string macAddress)
        {
            _environmentService = environmentService;
            _userId = userId;
            _macAddress = macAddress;
        }

        /// <summary>
        /// データ(UserDataオブジェクト)をシリアライズ化し、ファイルに保存する
        ///
        /// 受験ディレクトリ/logs/response_ユーザID_技能_macアドレス_予約ID.json
        /// </summary>
        /// <param name="userData">保存対象のデータ</param>
        /// <exception cref="CbtException">保存に失敗した場合</exception>
        public void SaveUserData(UserData userData)
        {
            // The caller's object gets the new UpdatedAt before serialisation, so the timestamp
            // changes even when the write fails.
            userData.UpdatedAt = DateTime.Now;
            
            // JSONに変換            
            string serialized = CoreJsonConverter.SerializeUserData(userData, false);
            
            // The path comes from userData's own user id, skill, MAC address and reservation, not
            // from the fields set in the constructor.
            var path = _environmentService.GetUserResponsePath(userData.UserId, userData.CurrentSkill, userData.MacAddress, userData.ReservationId);

            // ファイルに書き込む
            string temporaryFilePath = path + ".tmp";
            // Both catches rethrow, so the index update after this block runs only after a
            // successful write and hashes the content just written.
            try
            {
                // The lock is static, so instances writing in the same process take turns; it does
                // not coordinate with other processes.
                lock (LockResponse)
                {
                    // FileMode.Create truncates a leftover .tmp from an earlier failed write, and
                    // FileShare.None keeps other handles off the file while it is written.
                    using (var stream = new FileStream(temporaryFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                    using (var writer = new StreamWriter(stream))
                    {
                        writer.Write(serialized);
                    }

                    // 一時ファイルとして書き込んだ後ファイルを置き換えることで書き込み中のファイルを上書きするのを防ぐ
                    if (File.Exists(path))
                    {
                        // A null backup name means File.Replace keeps no copy of the previous
                        // content.
                        File.Replace(temporaryFilePath, path, null);
                    }
                    else
                    {
                        // Move is needed for the first save because File.Replace requires the
                        // destination to exist.
                        File.Move(temporaryFilePath, path);
                    }
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                // Access denied is treated as permanent and rethrown. Every other error is logged and rethrown.
                throw new CbtException(CbtExceptionType.CantWriteUserData, ex);
            }
            catch (Exception ex)
            {
                Utils.Logger.Exception(ex);
                // The failure is reported to the caller instead of being retried here.
                throw new CbtException(CbtExceptionType.CantWriteUserData, ex);
            }

            // インデックスファイルに記録する
            AddUserIndex(path, "responses");
        }

        /// <summary>
        /// 解答データをファイルから読み込む
        /// </summary>
        /// <returns>読み込んだデータ、ファイルが存在しない場合はnull</returns>
        /// <exception cref="CbtException"></exception>
        /// <param name="currentSkill"></param>
        /// <param name="macAddress"></param>
        /// <param name="reservationId"></param>
        public UserData LoadUserData(string currentSkill, string macAddress, string reservationId)
        {
            // Reads the response for this service's _userId. The content is parsed as plain JSON
            // with no decryption step, and a missing file returns null rather than throwing.
            var path = _environmentService.GetUserResponsePath(_userId, currentSkill, macAddress, reservationId);

            if (!File.Exists(path))
            {
                return null;
            }
            
            try
            {
                return CoreJsonConverter.DeserializeUserData(File.ReadAllText(path));
            }
            catch (Exception ex)
            {
                throw new CbtException(CbtExceptionType.CantReadUserData, ex);
            }
        }
        
        /// <summary>
        /// ユーザが変更した設定をファイルに保存する
        /// </summary>
        public void SaveUserSetting(UserSetting userSetting)
        {
            // The timestamp is set on the caller's object before the write, as in SaveUserData.
            userSetting.UpdatedAt = DateTime.Now;
            
            var serialized = CoreJsonConverter.SerializeObject(userSetting);
            var path = _environmentService.GetUserSettingPath(_userId, _macAddress);

            // ファイルに書き込む
            string temporaryFilePath = path + ".tmp";
            try
            {
                // This uses LockSetting, separate from LockResponse, so a settings write never
                // waits for a response write.
                lock (LockSetting)
                {
                    using (var stream = new FileStream(temporaryFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                    using (var writer = new StreamWriter(stream))
                    {
                        writer.Write(serialized);
                    }

                    // 一時ファイルとして書き込んだ後ファイルを置き換えることで書き込み中のファイルを上書きするのを防ぐ
                    if (File.Exists(path))
                    {
                        File.Replace(temporaryFilePath, path, null);
                    }
                    else
                    {
                        File.Move(temporaryFilePath, path);
                    }
                }
            }
            catch (IOException ex)
            {
                // Only IOException is logged here, and it is rethrown unwrapped; other exceptions,
                // including UnauthorizedAccessException, propagate without logging.
                Utils.Logger.Info(ex.Message);
                Utils.Logger.Info(ex.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// ユーザが変更した設定を以前に保存したファイルから読み込む
        /// ファイルが無い場合は初期値
        /// </summary>
        public UserSetting LoadUserSetting()
        {
            // Reads the settings as plain JSON; a missing file gives a default UserSetting.
            var path = _environmentService.GetUserSettingPath(_userId, _macAddress);
            
            if (!File.Exists(path))
            {
                return new UserSetting();
            }
            
            return CoreJsonConverter.DeserializeObject<UserSetting>(File.ReadAllText(path));
        }

        /// <summary>
        /// インデックスファイルにファイルを記録する
        /// (Logフォルダのデータ読み込みの検索を追加するのを避けるため）
        /// 
        /// 受験ディレクトリ/logs/response_ユーザID_技能_macアドレス_予約ID.json
        /// </summary>
        public void AddUserIndex(string path, string type, string fileHash = null)
        {
            // Every exception in this method is discarded, so a save never fails because of the
            // index or user list, and the index can then lag behind the files.
            try
            {
                var indexPath = _environmentService.GetUserIndexPath(_userId, _macAddress);
            
                var index = new JObject();

                // With no index yet, an empty object is used and written out at the end.
                if (File.Exists(indexPath))
                {
                    index = JObject.Parse(Utils.FileUtil.ReadAllText(indexPath));
                }

                if (index[type] == null)
                {
                    index[type] = new JArray();
                }

                bool isExisted = false;
                
                var sha1 = new SHA1CryptoServiceProvider();
                
                var filename = Path.GetFileName(path);
                
                var entries = (JArray) index[type];

                // The loop does not stop at the first match, so every entry with this file name
                // gets the new hash.
                foreach (var item in entries)
                {
                    if ((string) item["file"] == filename)
                    {
                        // 互換性のためにハッシュは大文字で保存する
                        byte[] hash = sha1.ComputeHash(Utils.FileUtil.ReadAllBytes(path));
                        // BitConverter gives dash-separated uppercase hex such as "3F-A9";
                        // removing the dashes leaves "3FA9", which is 40 characters for a full
                        // SHA-1.
                        item["hash"] = BitConverter.ToString(hash).Replace("-", string.Empty);
                        isExisted = true;
                    }
                }
                
                if (!isExisted)
                {
                    var info = new JObject
                    {
                        ["file"] =  filename
                    };
                    // 互換性のためにハッシュは大文字で保存する
                    byte[] hash = sha1.ComputeHash(Utils.FileUtil.ReadAllBytes(path));
                    info["hash"] = BitConverter.ToString(hash).Replace("-", string.Empty);

                    entries.Add(info);
                }

                // The index is written on every call, even when only a hash changed.
                Utils.FileUtil.WriteAllText(indexPath, index.ToString());

                AddUserList();
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// ユーザ一覧にユーザが存在しない場合は追加
        /// </summary>
        public void AddUserList()
        {
            // Reading and parsing the list sit outside the try, so a corrupt list file throws to a
            // direct caller; only the write is guarded.
            var path = _environmentService.GetUserListPath();
            var userIdList = new List<string>();

            if (File.Exists(path))
            {
                userIdList = JArray.Parse(Utils.FileUtil.ReadAllText(path)).Values<string>().ToList();
            }

            if (!userIdList.Contains(_userId))
            {
                userIdList.Add(_userId);
            }
            
            try
            {
                // The list is written on every call, even when the id was already present.
                Utils.FileUtil.WriteAllText(path, JArray.FromObject(userIdList).ToString());
            }
            catch (Exception)
            {
            }
        }
    }
}
