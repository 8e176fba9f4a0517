/*
 * Fetches the menu for the logged-in user and decrypts the common key the server returns. Each
 * call generates a fresh AES key and sends it hex-encoded as common_key, alongside the user id,
 * session id and MAC address. It then uses that same key to decrypt the response's CommonKey, if
 * there is one.
 */
using DalnoDex.Core.Models;
using DalnoDex.Core.Utils;
using System;
using System.Security.Cryptography;
using DalnoDex.Core.Models.Menu;
using System.Collections.Specialized;
using DalnoDex.Core.Utils.Json;
using System.Threading.Tasks;

namespace DalnoDex.Core.Services.Examination
{
    /// <summary>
    /// メニュー画面の情報を取得するサービス
    /// </summary>
    public class MenuService
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="user">ログインユーザー</param>
        public MenuService(User user, string macAddress, string baseUrl)
        {
            User = user;
            MacAddress = macAddress;
            BaseUrl = baseUrl;
        }

        /// <summary>
        /// サーバからメニュー情報を取得する。ブロックする。
        /// </summary>
        /// <returns>メニュー情報</returns>
        public MenuResponse GetMenu()
        {
            using (var wc = new ExtWebClient())
            {
                wc.PostParam = new NameValueCollection
                {
                    ["user_id"] = User.UserId,
                    ["session_id"] = User.SessionId,
                    ["mac_address"] = MacAddress
                };
                var aesManaged = new AesManaged();
                aesManaged.GenerateKey();
                // BitConverter writes bytes as dash-separated hex pairs; removing the dashes
                // leaves one uppercase hex string, 64 characters for the default 256-bit key.
                var commonKey = BitConverter.ToString(aesManaged.Key).Replace("-", "");
                wc.PostParam["common_key"] = commonKey;

                var response = wc.DownloadString(BaseUrl + "/user/menu");
                Logger.Info("Menu response=" + response);
                var json = CoreJsonConverter.DeserializeObject<MenuResponse>(response);
                // A null CommonKey is left null; otherwise it is replaced by its decrypted form.
                if (json.CommonKey != null)
                {
                    json.CommonKey = AesUtil.Decrypt(json.CommonKey, commonKey);
                }
                return json;
            }
        }

        /// <summary>
        /// Runs the blocking GetMenu on the thread pool.
        /// </summary>
        public Task<MenuResponse> GetMenuAsync()
        {
            return Task.Run(() => GetMenu());
        }

        public User User { get; private set; }
        public string MacAddress { get; private set; }
        public string BaseUrl { get; private set; }
    }
}
