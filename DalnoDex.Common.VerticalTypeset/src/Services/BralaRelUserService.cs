/*
 * Stores one BralaRelUserSetting per user and MAC address as JSON in the user's folder. Loading
 * returns defaults when the file is absent and otherwise deserializes the text that the base
 * class's ReadOrDecrypt returns. Saving stamps the time, encrypts when a common key is set, writes
 * to a .tmp file and then swaps it into place while holding LockSetting.
 */
using DalnoDex.Common.VerticalTypeset.Models;
using DalnoDex.Core.Services.Environment;
using DalnoDex.Core.Services.Users;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Utils.Json;
using System;
using System.IO;
using System.Threading;

namespace DalnoDex.Common.VerticalTypeset.Services
{
    public class BralaRelUserService : UserAggregateService
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="environmentService"></param>
        /// <param name="userId"></param>
        /// <param name="macAddress"></param>
        public BralaRelUserService(IEnvironmentService environmentService, string userId, string macAddress, string commonKey)
            :base(environmentService, userId, macAddress, commonKey)
        {

        }

        /// <summary>
        /// 漢字検定のユーザ情報の取得
        /// </summary>
        /// <param name="userId">ユーザId</param>
        /// <param name="macAddress">MacAdress</param>
        /// <returns></returns>
        public string GetBralaRelUserSettingPath(string userId, string macAddress)
        {
            // For example, user "u1" and MAC "m1" give "u1-bralarel.m1" inside that user's folder.
            return Path.Combine(EnvironmentService.GetUserFolder(userId), $"{userId}-bralarel.{macAddress}");
        }

        /// <summary>
        /// 漢字検定ユーザ設定の読み込み
        /// </summary>
        /// <returns></returns>
        public BralaRelUserSetting LoadBralaRelUserSetting()
        {
            var userSettingPath = GetBralaRelUserSettingPath(_userId, _macAddress);

            // A missing file yields a setting with default enum values and a default UpdatedAt.
            if (!FileUtil.Exists(userSettingPath))
            {
                return new BralaRelUserSetting() { };
            }

            var text = ReadOrDecrypt(userSettingPath);
            return CoreJsonConverter.DeserializeObject<BralaRelUserSetting>(text);
        }

        /// <summary>
        /// 漢字検定ユーザ設定の保存
        /// </summary>
        /// <param name="userSetting"></param>
        public void SaveBralaRelUserSetting(BralaRelUserSetting userSetting)
        {
            // The caller's object is changed: UpdatedAt is set to local time before serializing.
            userSetting.UpdatedAt = DateTime.Now;
            var serializedJson = CoreJsonConverter.SerializeObject(userSetting);

            var userSettingPath = GetBralaRelUserSettingPath(_userId, _macAddress);
            // The real file is touched only by Replace or Move after the temporary write has been
            // closed.
            var tmpPath = $"{userSettingPath}.tmp";
            try
            {
                lock (LockSetting)
                {
                    // FileMode.Create truncates any leftover .tmp file, and FileShare.None blocks
                    // other opens while writing.
                    using (var stream = new FileStream(tmpPath, FileMode.Create, FileAccess.Write, FileShare.None))
                    using (var sw = new StreamWriter(stream))
                    {
                        // With a null common key, the JSON is written as plain text.
                        sw.Write(_commonKey != null ? AesUtil.CreateEntryptedJson(serializedJson, _commonKey) : serializedJson);
                    }


                    if (FileUtil.Exists(userSettingPath))
                    {
                        // File.Replace needs an existing destination, hence the Move branch; a
                        // null backup name means no backup copy is kept.
                        File.Replace(tmpPath, userSettingPath, null);
                    }
                    else
                    {
                        File.Move(tmpPath, userSettingPath);
                    }
                }
            }
            catch (IOException ex)
            {
                // Only IOException is logged here; other exceptions propagate without logging.
                Logger.Info(ex.Message);
                Logger.Info(ex.StackTrace);
                // An IO failure is reported to the caller instead of being retried here.
                throw;
            }
        }
    }
}
