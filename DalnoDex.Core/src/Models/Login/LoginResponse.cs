using DalnoDex.Core.Exceptions;

namespace DalnoDex.Core.Models.Login
{
    /// <summary>
    /// The /user/login reply (snake_case keys)
    /// </summary>
    public class LoginResponse : ILoginResponse
    {
        public string Status { get; set; }
        public string LoginId { get; set; }
        public string UserId { get; set; }
        public string SessionId { get; set; }
        public string FullMenuUrl { get; set; }
        public int FullscreenFlag { get; set; }
        public int KioskFlag { get; set; }
        public int LicenseFlag { get; set; }
        public string LicenseTitle { get; set; }
        public string LicenseBody { get; set; }
        public int SelectInputFlag { get; set; }

        /// <summary>
        /// サーバからのエラーメッセージ
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// 色反転を使用する
        /// </summary>
        public bool EnabledInversion { get; set; }

        /// <summary>
        /// NumLockを強制する
        /// </summary>
        public bool IsForceNumlock { get; set; }

        public string ConfirmFirstName { get; set; }
        public string ConfirmFirstNameRuby { get; set; }
        public string ConfirmFamilyName { get; set; }
        public string ConfirmFamilyNameRuby { get; set; }
        public string ConfirmBirthday { get; set; }

        /// <summary>
        /// Only the value 1 counts as set; 0, 2 or any other number reads as false.
        /// </summary>
        public bool NeedsFullscreen => FullscreenFlag == 1;
        public bool NeedsKiosk => KioskFlag == 1;
        public bool HasLicense => LicenseFlag == 1;
        public bool HasSelectInput => SelectInputFlag == 1;

        /// <summary>
        /// Throws with the server's text when the reply carries an error message.
        /// </summary>
        public void CheckErrorMessage()
        {
            // Any non-empty message throws, whatever Status holds, and the server's text becomes
            // the exception message under InvalidStatus.
            if (!string.IsNullOrEmpty(ErrorMessage))
            {
                throw new CbtCustomMessageException(CbtExceptionType.InvalidStatus, ErrorMessage);
            }
        }

        /// <summary>
        /// Only the ids, the session and the four name fields pass to User; ConfirmBirthday and the
        /// flags stay on the response.
        /// </summary>
        public User ToUser()
        {
            return new User(LoginId, SessionId, UserId)
            {
                ConfirmFirstName = ConfirmFirstName,
                ConfirmFirstNameRuby = ConfirmFirstNameRuby,
                ConfirmFamilyName = ConfirmFamilyName,
                ConfirmFamilyNameRuby = ConfirmFamilyNameRuby,
            };
        }
    }

    /// <summary>
    /// The /test_program/login reply
    /// </summary>
    public class TestProgramLoginResponse : Clients.ICbtResponse
    {
        public string Status { get; set; }
        public string TestProgramUserId { get; set; }
        public string SessionId { get; set; }
    }
}
