/*
 * Logs a user in through the client's Users endpoint, sending the login ID, password and machine
 * key as one anonymous object and returning the reply as a LoginResponse.
 */
using DalnoDex.Core.Clients;
using DalnoDex.Core.Models.Login;
using System.Threading.Tasks;

namespace DalnoDex.Core.Services.Login
{
    public class LoginService
    {
        private readonly RemoteCbtClient _client;

        public LoginService(RemoteCbtClient client)
        {
            _client = client;
        }

        public async Task<LoginResponse> LoginAsync(string login_id, string password, string machine_key)
        {
            return await _client.Users.LoginAsync<LoginResponse>(new { login_id = login_id, password = password, machine_key = machine_key });
        }
    }
}
