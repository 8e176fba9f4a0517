/*
 * Fetches the exam menu for the current user by sending a freshly generated random key with the
 * request, then uses that same key to decrypt the common key the server returns. A new key is made
 * on each call, so one GetMenuAsync call both sends the key and decrypts with it.
 */
using DalnoDex.Core.Clients;
using DalnoDex.Core.Models;
using DalnoDex.Core.Models.Menu;
using DalnoDex.Core.Services.Examination;
using DalnoDex.Core.Utils;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace DalnoDex.FrontEnd.BeltaLor.Services
{
    public class MenuService : IMenuService
    {
        private readonly RemoteCbtClient _client;
        private readonly User _user;

        public MenuService(RemoteCbtClient client, User user)
        {
            _client = client;
            _user = user;
        }

        /// <summary>
        /// Generates a random AES key and returns it as uppercase hex with BitConverter's dashes
        /// removed; the default 32-byte key becomes a 64-character string.
        /// </summary>
        private string CreateCommonKey()
        {
            var aes = new AesManaged();
            aes.GenerateKey();
            return System.BitConverter.ToString(aes.Key).Replace("-", "");
        }

        public async Task<MenuResponse> GetMenuAsync()
        {
            string commonKey = CreateCommonKey();
            var response = await _client.Users.MenuAsync<MenuResponse>(new
            {
                type = "exam",
                session_id = _user.SessionId,
                user_id = _user.UserId,
                common_key = commonKey
            });
            // The status is checked before the returned key is decrypted.
            response.EnsureSuccessStatusCode();

            // The returned key is optional; when it is absent the response passes through
            // unchanged, otherwise the field is replaced in place by its decrypted form.
            if (response.CommonKey != null)
            {
                response.CommonKey = AesUtil.Decrypt(response.CommonKey, commonKey);
            }

            return response;
        }
    }
}
