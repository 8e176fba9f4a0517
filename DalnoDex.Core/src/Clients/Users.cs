/*
 * User login and menu requests posted to the /user endpoints; the two LoginAsync overloads hit the
 * same path and differ only in response type.
 */
using System.Threading.Tasks;

namespace DalnoDex.Core.Clients
{
    public class Users : ApiBase
    {
        public Users(RemoteCbtClient client) : base(client)
        {
        }

        public Task<UserResponse> LoginAsync(object parameters)
        {
            return Client.PostAsync<UserResponse>("/user/login", parameters);
        }

        public Task<T> LoginAsync<T>(object parameters)
        {
            return Client.PostAsync<T>("/user/login", parameters);
        }

        public Task<T> MenuAsync<T>(object parameters)
        {
            return Client.PostAsync<T>("/user/menu", parameters);
        }
    }
}
