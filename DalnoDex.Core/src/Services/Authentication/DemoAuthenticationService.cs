/*
 * Stands in for remote login with fixed credentials: only login ID "demo" with password "demo"
 * yields a user built from fixed values, and anything else gives null. The async path waits one
 * second before checking.
 */
using System.Threading.Tasks;
using DalnoDex.Core.Models;

namespace DalnoDex.Core.Services.Authentication
{
    public class DemoAuthenticationService : IAuthenticationService
    {
        public async Task<User> AuthenticateUserAsync(string loginId, string clearTextPassword)
        {
            await Task.Delay(1000);
            return AuthenticateUser(loginId, clearTextPassword);
        }

        public User AuthenticateUser(string loginId, string clearTextPassword)
        {
            if (loginId == "demo" && clearTextPassword == "demo")
            {
                return CreateUser();
            }

            return null;
        }

        private static User CreateUser()
        {
            return new User("demo", "1234", "1");
        }
    }
}
