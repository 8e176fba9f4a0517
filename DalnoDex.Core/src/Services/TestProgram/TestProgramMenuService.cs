/*
 * Requests the test-program menu for a user and session. Each call generates a fresh AES key,
 * sends it as hex, and uses it to decrypt the common key returned in the response. The async
 * method runs the same request through Task.Run.
 */
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.Threading.Tasks;
using DalnoDex.Core.Models;
using DalnoDex.Core.Models.Menu;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Utils.Json;

namespace DalnoDex.Core.Services.TestProgram
{
    public class TestProgramMenuService
    {
        public TestProgramMenuService(User user, string macAddress, string baseUrl)
        {
            User = user;
            MacAddress = macAddress;
            BaseUrl = baseUrl;
        }

        public MenuResponse GetMenu()
        {
            using (var cl = new ExtWebClient())
            {
                cl.PostParam = new NameValueCollection();
                cl.PostParam["test_program_user_id"] = User.UserId;
                cl.PostParam["session_id"] = User.SessionId;

                // 暗号化したペイロードを受け取る
                var aes = new AesManaged();
                aes.GenerateKey();
                // AesManaged defaults to a 256-bit key, so this gives 64 hex characters; for
                // example, bytes 1F A0 give "1F-A0", then "1FA0".
                var key = System.BitConverter.ToString(aes.Key).Replace("-", "");
                cl.PostParam["common_key"] = key;
                var body = cl.DownloadString(BaseUrl + "/test_program/menu");
                Logger.Info($"Response={body}");

                var response = CoreJsonConverter.DeserializeObject<MenuResponse>(body);
                // Only a present CommonKey is decrypted; a null one is returned as is.
                if (response.CommonKey != null)
                {
                    response.CommonKey = AesUtil.Decrypt(response.CommonKey, key);
                }
                
                return response;
            }
        }
        
        public Task<MenuResponse> GetMenuAsync()
        {
            return Task.Run(() => GetMenu());
        }

        public User User { get; private set; }
        public string MacAddress { get; private set; }
        public string BaseUrl { get; private set; }
    }
}
