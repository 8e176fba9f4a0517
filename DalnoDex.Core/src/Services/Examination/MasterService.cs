/*
 * Calls the master endpoints that read back and reset a student's exam result for one reservation.
 * Both requests post the MAC address, reservation id, session id and user id, together with an
 * auth code built the same way by chaining SHA-1 over a string that starts with the login id and
 * reservation id. GetResult blocks and returns the parsed result, decrypting it with the given
 * common key when the server marks it encrypted. ResetAsync awaits the call and reports whether
 * the server answered with status 1.
 */
using DalnoDex.Core.Exceptions;
using DalnoDex.Core.Models;
using DalnoDex.Core.Models.Result;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Utils.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;

namespace DalnoDex.Core.Services.Examination
{
    public class MasterService
    {
        private string _macAddress;
        private User _user;
        private string _baseUrl;
        public MasterService(string macAddress, User user, string baseUrl)
        {
            _macAddress = macAddress;
            _user = user;
            _baseUrl = baseUrl;
        }

        // 生徒が受験完了を通知した模擬試験の結果を確認する
        public ResultResponse GetResult(string reservationId, string commonKey = null)
        {
            using (var wc = new ExtWebClient())
            {
                var postParam = new NameValueCollection();
                postParam["mac_address"] = _macAddress;
                postParam["reservation_id"] = reservationId;
                postParam["session_id"] = _user.SessionId;
                postParam["user_id"] = _user.UserId;
                var authCode = _user.LoginId + reservationId + postParam["hash"];
                // Each round hashes the previous round's output, so the posted value is SHA-1
                // applied 1000 times; changing the count or the seed string changes the code the
                // server receives.
                for (var i = 0; i < 1000; i++)
                {
                    authCode = HashUtil.Sha1Digest(authCode);
                }
                postParam["auth_code"] = authCode;
                Logger.Info("Notify hash=" + postParam["hash"]);
                // The auth code itself is masked in the log.
                Logger.Info("Notify auth_code=***");
                wc.PostParam = postParam;
                var response = wc.DownloadString(_baseUrl + "/master/get_result");
                Logger.Debug("get_result response=" + response);
                var json = JObject.Parse(response);
                // Any status other than 1 is raised as InvalidGetResult before the other fields
                // are read.
                if ((int)json["status"] != 1)
                {
                    throw new CbtException(CbtExceptionType.InvalidGetResult, (string)null);
                }
                var result = new ResultResponse()
                {
                    Status = (int)json["status"],
                    Type = (string)json["type"],
                };
                // The encrypted flag must be present and numeric. When it is 1, value is a
                // ciphertext string that decrypts to a JSON array of strings; otherwise value is
                // already that array.
                if ((int)json["encrypted"] == 1)
                {
                    // 生徒端末での commonKey セット時に AES 暗号化をしているので復号処理をする
                    var decryptStr = AesUtil.Decrypt((string)json["value"], commonKey);
                    result.Value = CoreJsonConverter.DeserializeObject<IEnumerable<string>>(decryptStr);
                }
                else
                {
                    result.Value = json["value"].ToObject<List<string>>();
                }
                return result;
            }
        }

        // 生徒が模擬試験を受験し直す場合のリセット処理
        public async Task<bool> ResetAsync(string reservationId)
        {
            using (var wc = new ExtWebClient())
            {
                var postParam = new NameValueCollection();
                postParam["mac_address"] = _macAddress;
                postParam["reservation_id"] = reservationId;
                postParam["session_id"] = _user.SessionId;
                postParam["user_id"] = _user.UserId;
                var authCode = _user.LoginId + reservationId + postParam["hash"];
                for (var i = 0; i < 1000; i++)
                {
                    authCode = HashUtil.Sha1Digest(authCode);
                }
                postParam["auth_code"] = authCode;
                Logger.Info("Notify hash=" + postParam["hash"]);
                Logger.Info("Notify auth_code=***");
                wc.PostParam = postParam;
                var response = await wc.DownloadStringTaskAsync(_baseUrl + "/master/reset");
                Logger.Debug("reset response=" + response);
                var result = CoreJsonConverter.DeserializeObject<ResponseBase>(response);
                // Only status 1 counts as success; every other status returns false instead of
                // throwing, unlike GetResult.
                return (result.Status == 1);
            }
        }
    }
}
