/*
 * Authenticates users against a server by posting login ID, password and the machine's MAC address
 * to the base URL's /user/login endpoint, and turns a JSON reply whose status is 1 into a User.
 * The synchronous call does the work and the async version runs it on the thread pool, while the
 * group-ID variant is separate and awaits the download itself. Any other status yields null, and a
 * reply that cannot be read is logged and its exception rethrown.
 */
using System.Threading.Tasks;
using DalnoDex.Core.Models;
using DalnoDex.Core.Utils;
using Newtonsoft.Json.Linq;
using System.Collections.Specialized;

namespace DalnoDex.Core.Services.Authentication
{
    public class RemoteAuthenticationService : IAuthenticationService
    {
        private readonly string _baseUrl;
        private readonly string _macAddress;

        /// <summary>
        /// baseUrl is prefixed directly to "/user/login" with no separator handling, and macAddress
        /// is sent with every login.
        /// </summary>
        public RemoteAuthenticationService(string baseUrl, string macAddress)
        {
            _baseUrl = baseUrl;
            _macAddress = macAddress;
        }

        public Task<User> AuthenticateUserAsync(string loginId, string clearTextPassword)
        {
            return Task.Run(() =>
            {
                return AuthenticateUser(loginId, clearTextPassword);
            });
        }

        public User AuthenticateUser(string loginId, string clearTextPassword)
        {
            return Authenticate(loginId, clearTextPassword);
        }

        private User Authenticate(string loginId, string clearTextPassword)
        {
            using (ExtWebClient client = new ExtWebClient())
            {
                // loginId must not be null because Trim is called on it; the trimmed value is both
                // sent and used as the fallback login ID.
                string trimLoginId = loginId.Trim();
                client.PostParam = new NameValueCollection();
                client.PostParam["login_id"] = trimLoginId;
                client.PostParam["password"] = clearTextPassword;
                client.PostParam["mac_address"] = _macAddress;

                Logger.Info("loginUrl=" + _baseUrl + "/user/login");
                string r = client.DownloadString(_baseUrl + "/user/login");
                Logger.Debug("LoginResponse=" + r);
                try
                {
                    JObject json = JObject.Parse(r);
                    int status = 0;
                    // A missing or non-numeric status makes TryParse return false and leaves
                    // status at 0, which falls to the null branch, so only a status of 1 counts as
                    // success.
                    int.TryParse((string)json["status"], out status);
                    
                    if (status == 1)
                    {
                        // If the reply lacks login_id, the trimmed input is used; the confirm name
                        // fields are copied as given and stay null when absent.
                        return new User((string)json["login_id"] ?? trimLoginId,
                                        (string)json["session_id"],
                                        (string)json["user_id"])
                        {
                            ConfirmFirstName = (string)json["confirm_first_name"],
                            ConfirmFirstNameRuby = (string)json["confirm_first_name_ruby"],
                            ConfirmFamilyName = (string)json["confirm_family_name"],
                            ConfirmFamilyNameRuby = (string)json["confirm_family_name_ruby"],
                        };
                    }
                    else
                    {
                        return null;
                    }
                }
                catch
                {
                    // Only failures inside the try, such as JSON parsing or reading fields, reach
                    // here; a network error from the download above propagates without this log.
                    Logger.Error("Response=" + r);
                    throw;
                }
            }
        }

        /// <summary>
        /// FT連携用のログイン認証。グループIDも送信して認証する
        /// </summary>
        /// <param name="loginId">ログインID</param>
        /// <param name="clearTextPassword">パスワード</param>
        /// <param name="gropId">グループID</param>
        public async Task<User> AuthenticateFtUserAsync(string loginId, string clearTextPassword, string gropId)
        {
            using (ExtWebClient client = new ExtWebClient())
            {
                string trimLoginId = loginId.Trim();
                client.PostParam = new NameValueCollection();
                client.PostParam["login_id"] = trimLoginId;
                client.PostParam["password"] = clearTextPassword;
                client.PostParam["mac_address"] = _macAddress;
                // Same request as the plain login plus grop_id; the reply handling differs only in
                // that the confirm name fields are not filled.
                client.PostParam["grop_id"] = gropId;

                Logger.Info("loginUrl=" + _baseUrl + "/user/login");
                string r = await client.DownloadStringTaskAsync(_baseUrl + "/user/login");
                Logger.Debug("LoginResponse=" + r);
                try
                {
                    Logger.Debug("LoginResponse=" + r);
                    JObject json = JObject.Parse(r);
                    int status = 0;
                    int.TryParse((string)json["status"], out status);
                    if (status == 1)
                    {
                        return new User((string)json["login_id"] ?? trimLoginId,
                                        (string)json["session_id"],
                                        (string)json["user_id"]);
                    }
                    else
                    {
                        return null;
                    }
                }
                catch
                {
                    Logger.Error("Response=" + r);
                    throw;
                }
            }
        }
    }
}
