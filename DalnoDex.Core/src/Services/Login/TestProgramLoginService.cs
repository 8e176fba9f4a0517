/*
 * Logs a test-program user in through the client's TestPrograms endpoint, sending only the login
 * ID and password and returning the reply as a TestProgramLoginResponse.
 */
using DalnoDex.Core.Clients;
using DalnoDex.Core.Models.Login;
using System.Threading.Tasks;

namespace DalnoDex.Core.Services.Login
{
    public class TestProgramLoginService
    {
        private readonly RemoteCbtClient _client;

        public TestProgramLoginService(RemoteCbtClient client)
        {
            _client = client;
        }

        public async Task<TestProgramLoginResponse> LoginAsync(string login_id,string password)
        {
            return await _client.TestPrograms.LoginAsync<TestProgramLoginResponse>(new { login_id = login_id, password = password });
        }
    }
}
