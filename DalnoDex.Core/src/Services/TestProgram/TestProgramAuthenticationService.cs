/*
 * Authenticates and logs out test-program users against the test_program endpoints under the base
 * URL, implementing IAuthenticationService. Each call posts its fields through a fresh
 * ExtWebClient, parses the JSON reply and treats a status of 1 as success. The async methods only
 * run the synchronous ones on a thread-pool thread, so a pool thread stays blocked for the whole
 * request.
 */
using System.Collections.Specialized;
using System.Threading.Tasks;
using DalnoDex.Core.Exceptions;
using DalnoDex.Core.Models;
using DalnoDex.Core.Models.TestProgram;
using DalnoDex.Core.Services.Authentication;
using DalnoDex.Core.Utils;
using Newtonsoft.Json.Linq;

namespace DalnoDex.Core.Services.TestProgram
{
    public class TestProgramAuthenticationService : IAuthenticationService
    {
        private readonly string _baseUrl;
        private readonly string _macAddress;

        public TestProgramAuthenticationService(string baseUrl, string macAddress)
        {
            _baseUrl = baseUrl;
            _macAddress = macAddress;
        }

        public Task<User> AuthenticateUserAsync(string loginId, string clearTextPassword)
        {
            return Task.Run(() => AuthenticateUser(loginId, clearTextPassword));
        }

        /// <summary>
        /// Returns the TestProgramUser as the base User type, or null when the server rejects the
        /// credentials.
        /// </summary>
        public User AuthenticateUser(string loginId, string clearTextPassword)
        {
            return Authenticate(loginId, clearTextPassword);
        }

        TestProgramUser Authenticate(string loginId, string clearTextPassword)
        {
            using (var webClient = new ExtWebClient())
            {
                webClient.PostParam = new NameValueCollection
                {
                    {"login_id", loginId},
                    {"password", clearTextPassword}
                };

                var response = webClient.DownloadString(_baseUrl + "/test_program/login");

                // If the reply is not valid JSON or a field cannot be cast, the raw response is
                // logged and the original exception is rethrown unchanged.
                try
                {
                    var json = JObject.Parse(response);

                    // A missing or non-numeric status leaves 0, so such a reply counts as a failed
                    // login rather than an error.
                    var status = 0;
                    int.TryParse((string)json["status"], out status);

                    if (status != 1)
                    {
                        // ログインID、パスワードが不正でも200 OKで返ってくるので、
                        // 1以外はログインできていないとして例外を投げない
                        return null;
                    }

                    return new TestProgramUser((string)json["test_program_user_id"], (string)json["session_id"]);
                }
                catch
                {
                    Logger.Error("Response=" + response);
                    throw;
                }
            }
        }

        public void Logout(User user)
        {
            using (var webClient = new ExtWebClient())
            {
                webClient.PostParam = new NameValueCollection
                {
                    {"test_program_user_id", user.UserId},
                    {"session_id", user.SessionId}
                };

                var response = webClient.DownloadString(_baseUrl + "/test_program/logout");

                try
                {
                    var json = JObject.Parse(response);

                    var status = 0;
                    // As in login, a missing or non-numeric status parses to 0 and so counts as a
                    // failed logout.
                    int.TryParse((string)json["status"], out status);

                    if (status == 1)
                    {
                        // ログアウトできた
                        return;
                    }
                    // This CantLogout exception is thrown inside the try, so it too is caught,
                    // logged with the response and rethrown.
                    throw new CbtException(CbtExceptionType.CantLogout);
                }
                catch
                {
                    Logger.Error("Response=" + response);
                    throw;
                }
            }
        }

        public Task LogoutAsync(User user)
        {
            return Task.Run(() => Logout(user));
        }
    }
}
