/*
 * Keeps all of a user's answers in one UserAggregateData object and writes the whole object to a
 * single response file on every save, passing the common key to FileUtil.WriteAllText. Each saved
 * or backed-up file is recorded by name in the per-user index, and each index update also makes
 * sure the user id is in the shared user list. Reads go through ReadOrDecrypt, which accepts plain
 * JSON or an encrypted wrapper. UserAggregateData must be assigned before SaveAll, SaveUserData,
 * Delete or GetUserResponsePath is called, because all of them read it.
 */
using DalnoDex.Core.Exceptions;
using DalnoDex.Core.Models;
using DalnoDex.Core.Models.UserData;
using DalnoDex.Core.Services.Environment;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Utils.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace DalnoDex.Core.Services.Users
{
    /// <summary>
    /// デフォルトアプリの「UserService」
    /// 全体の解答データを同時に保存する
    /// </summary>
    public class UserAggregateService : IUserService
    {
        // ユーザ設定録音時にファイルの排他制御を行うためのオブジェクト
        // 複数の UserService が存在し、それぞれ個別に需要な初期化処理が走ったりする場合があるため
        protected static readonly object LockSetting = new object();

        /// <summary>
        /// Supplies the response, index, setting and user-list paths used here.
        /// </summary>
        protected readonly IEnvironmentService EnvironmentService;

        /// <summary>
        /// ユーザ識別子
        /// 基本的にWindows起動時にJWTトークンから取得
        /// </summary>
        protected readonly string _userId;

        /// <summary>
        /// Macアドレス
        /// Windows起動時にJWTトークンから取得
        /// </summary>
        protected readonly string _macAddress;

        /// <summary>
        /// 暗号化したプロパティを暗号化アルゴリズムの共通鍵を元に内包するプロパティ
        /// startupを読み込むタイミングで暗号化に用いる共通鍵とともに受け取る
        /// </summary>
        protected readonly string _commonKey;

        /// <summary>
        /// This is the object that SaveAll and SaveUserData serialise. Its UserId, Skill,
        /// MacAddress and ReservationId also decide the file path, so changing them moves where the
        /// next save goes.
        /// </summary>
        public UserAggregateData UserAggregateData { get; set; }

        public UserAggregateService(IEnvironmentService environmentService, string userId, string macAddress, string commonKey)
        {
            EnvironmentService = environmentService;
            _userId = userId;
            _macAddress = macAddress;
            _commonKey = commonKey;
        }

        /// <summary>
        /// Tries the path for the given MAC address first, then asks EnvironmentService to search
        /// for a file under any MAC address for the same user, skill and reservation. Returns null
        /// when neither exists; a file that exists but cannot be read raises CantReadUserData.
        /// </summary>
        public UserAggregateData LoadUserAggregateData(string skill, string macAddress, string reservationId)
        {
            // The macAddress argument, not the _macAddress field, selects the file here.
            string path = EnvironmentService.GetUserResponsePath(_userId, skill, macAddress, reservationId);
            if (FileUtil.Exists(path))
            {
                try
                {
                    Logger.Info($"ローカルから解答データの読み込み: {path}");
                    return CoreJsonConverter.DeserializeObject<UserAggregateData>(ReadOrDecrypt(path));
                }
                catch (Exception ex)
                {
                    throw new CbtException(CbtExceptionType.CantReadUserData, ex);
                }
            }
            else
            {
                Logger.Info("ローカルから解答データの読み込み: 非存在");
                Logger.Info("    異なるMacアドレスの解答データを探索");
                path = EnvironmentService.SearchUserResponsePath(_userId, skill, reservationId);
                // The search may return null, which is treated like a missing file.
                if (path != null && FileUtil.Exists(path))
                {
                    try
                    {
                        Logger.Info($"　　ローカルから解答データの読み込み: {path}");
                        return CoreJsonConverter.DeserializeObject<UserAggregateData>(ReadOrDecrypt(path));
                    }
                    catch (Exception ex)
                    {
                        throw new CbtException(CbtExceptionType.CantReadUserData, ex);
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// 全体の解答データを保存
        /// 並列的にファイル操作が行われないため排他制御は一旦無し
        /// </summary>
        public void SaveAll()
        {
            // Only the aggregate's timestamp is set. The file is overwritten with the whole
            // aggregate, and AddUserIndex adds its name only if it is not yet listed.
            UserAggregateData.UpdatedAt = DateTime.Now;
            var serialized = CoreJsonConverter.SerializeObject(UserAggregateData);
            string path = GetUserResponsePath();
            FileUtil.WriteAllText(path, serialized, _commonKey);
            AddUserIndex(path, "responses");
            Logger.Success("SaveAll");
        }

        /// <summary>
        /// 対象の解答データが存在する場合はバックアップ
        /// </summary>
        /// <param name="skill"></param>
        /// <param name="macAddress"></param>
        /// <param name="reservationId"></param>
        public void Backup(string skill, string macAddress, string reservationId)
        {
            string path = EnvironmentService.GetUserResponsePath(_userId, skill, macAddress, reservationId);

            if (!FileUtil.Exists(path))
            {
                // 対象の解答情報が存在しない場合バックアップ対象が無いのでスキップ
                return;
            }

            // 復号化ファイルの読み込みによる検証
            try
            {
                // The result is discarded. The read only proves the file parses, and decrypts when
                // flagged, before any copy is made, so an unreadable file raises CantReadUserData
                // and no backup is written.
                ReadOrDecrypt(path);
            }
            catch (Exception ex)
            {
                throw new CbtException(CbtExceptionType.CantReadUserData, ex);
            }

            // 末尾に連番を付加して、ファイルが存在しない連番を生成する
            int seq = 2;
            string destPath = null;
            while (true)
            {
                // Suffixes start at -2: if resp.json and resp.json-2 both exist, the loop stops at
                // resp.json-3.
                destPath = path + "-" + seq;
                if (!FileUtil.Exists(destPath))
                {
                    break;
                }
                seq++;
            }

            File.Copy(path, destPath, true);
            // The backup is indexed under its own file name, so it appears alongside the original
            // in the responses list.
            AddUserIndex(destPath, "responses");
            Logger.Success("Backup");
        }

        /// <summary>
        /// ファイルを削除する
        /// </summary>
        public void Delete()
        {
            // The path is recomputed from UserAggregateData for both the check and the delete; a
            // missing file only logs a failure and does not throw.
            if (FileUtil.Exists(GetUserResponsePath()))
            {
                File.Delete(GetUserResponsePath());
                Logger.Success("Delete");
            }
            else
            {
                Logger.Failed("Delete");
            }
        }

        public string GetUserResponsePath()
        {
            // Derives the path from the aggregate's own fields rather than from the service's
            // _userId and _macAddress.
            return EnvironmentService.GetUserResponsePath(UserAggregateData.UserId, UserAggregateData.Skill, UserAggregateData.MacAddress,
                UserAggregateData.ReservationId);
        }

        /// <summary>
        /// JSONデータ化しファイルに保存する
        ///
        /// 現状排他制御はしていない
        /// </summary>
        public void SaveUserData(UserData userData)
        {
            // Saves in the Startup state are skipped entirely, leaving the file as it was.
            if (userData.CurrentState == "Startup")
            {
                return;
            }

            userData.UpdatedAt = DateTime.Now;
            // The passed userData is only timestamped here; the file receives the serialised
            // UserAggregateData, not userData directly.
            UserAggregateData.UpdatedAt = DateTime.Now;
            // JSONに変換
            var serialized = CoreJsonConverter.SerializeObject(UserAggregateData);
            string path = GetUserResponsePath();
            FileUtil.WriteAllText(path, serialized, _commonKey);
            AddUserIndex(path, "responses");
            Logger.Success("SaveUserData");
        }

        /// <summary>
        /// インデックスファイルにバックアップを記録
        /// (Logフォルダのデータ読み込みの検索を追加するのを避けるため）
        /// </summary>
        public void AddUserIndex(string path, string type, string hash = null)
        {
            try
            {
                string indexPath = EnvironmentService.GetUserIndexPath(_userId, _macAddress);
                var index = new JObject();

                if (FileUtil.Exists(indexPath))
                {
                    index = JObject.Parse(FileUtil.ReadAllText(indexPath));
                }

                // Creates the list for a new type, for example the first "responses" entry in a
                // fresh index.
                if (index[type] == null)
                {
                    index[type] = new JArray();
                }

                var filename = Path.GetFileName(path);

                var entries = (JArray)index[type];

                // Entries are matched by file name only, so a second save of the same file leaves
                // the index untouched and skips the write.
                if (entries.All(item => (string)item["file"] != filename))
                {
                    var info = new JObject {
                        ["file"] = filename,
                    };

                    entries.Add(info);

                    // The index is written with the two-argument FileUtil.WriteAllText, without
                    // passing the common key.
                    FileUtil.WriteAllText(indexPath, index.ToString());
                }

                // This runs on every call, even when nothing new was added; a CantUpdateUserList
                // from it is caught below and rethrown wrapped in CantUpdateUserIndex.
                AddUserList();
            }
            catch (IOException ioex)
            {
                // IO errors, such as a file locked by another process, are reported to the caller
                // instead of being retried here.
                Logger.Exception(ioex);
                throw new CbtException(CbtExceptionType.CantUpdateUserIndex, ioex);
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                throw new CbtException(CbtExceptionType.CantUpdateUserIndex, ex);
            }
        }

        public UserSetting LoadUserSetting()
        {
            // A missing file gives a default UserSetting. An existing file goes through
            // ReadOrDecrypt, and its parse or decrypt errors are not wrapped.
            var path = EnvironmentService.GetUserSettingPath(_userId, _macAddress);

            if (!FileUtil.Exists(path))
            {
                return new UserSetting();
            }

            return CoreJsonConverter.DeserializeObject<UserSetting>(ReadOrDecrypt(path));
        }

        /// <summary>
        /// ユーザが変更した設定をファイルに保存する
        /// </summary>
        public void SaveUserSetting(UserSetting userSetting)
        {
            // The timestamp is set on the caller's object before serialising, so the caller sees
            // the new UpdatedAt even if the write then fails.
            userSetting.UpdatedAt = DateTime.Now;

            var serialized = CoreJsonConverter.SerializeObject(userSetting);
            var path = EnvironmentService.GetUserSettingPath(_userId, _macAddress);
            try
            {
                FileUtil.WriteAllText(path, serialized, _commonKey);
            }
            catch (IOException ex)
            {
                Logger.Exception(ex);
                // An IO failure is reported to the caller instead of being retried here.
                throw;
            }
        }

        /// <summary>
        /// ユーザ一覧にユーザが存在しない場合は追加
        /// </summary>
        private void AddUserList()
        {
            try
            {
                var path = EnvironmentService.GetUserListPath();
                var userIdList = new List<string>();

                if (FileUtil.Exists(path))
                {
                    // The list file holds a JSON array of user id strings.
                    userIdList = JArray.Parse(FileUtil.ReadAllText(path)).Values<string>().ToList();
                }

                // The file is rewritten only when the id is new, so repeat calls do no write.
                if (!userIdList.Contains(_userId))
                {
                    userIdList.Add(_userId);

                    FileUtil.WriteAllText(path, JArray.FromObject(userIdList).ToString());
                }
            }
            catch (Exception ex)
            {
                // Read, parse and write failures all become CantUpdateUserList.
                throw new CbtException(CbtExceptionType.CantUpdateUserList, ex);
            }
        }

        /// <summary>
        /// 読み込んだファイルデータが暗号化されている場合は復号する
        /// それ以外はそのまま返す
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        protected string ReadOrDecrypt(string path)
        {
            // The file must be JSON in both forms: either the plain document, or an object with
            // encrypted set to 1 and the ciphertext in data.
            var data = FileUtil.ReadAllText(path);
            var decoded = JObject.Parse(data);
            // checking if data was encoded
            data = (decoded["encrypted"] != null && (int)decoded["encrypted"] == 1)
                ? AesUtil.Decrypt((string)decoded["data"], _commonKey)
                : data;

            return data;
        }
    }
}
