using System.Threading.Tasks;

namespace DalnoDex.Core.Services.Authentication
{
    /// <summary>
    /// ユーザー認証を司るインタフェイス
    /// </summary>
    public interface IAuthenticationService
    {
        /// <summary>
        /// DBや配信のプロバイダを通じて認証を試みる
        /// </summary>
        /// <param name="loginId">ログインID</param>
        /// <param name="clearTextPassword">暗号化されていないパスワード</param>
        /// <returns></returns>
        Task<Models.User> AuthenticateUserAsync(string loginId, string clearTextPassword);
    }
}
