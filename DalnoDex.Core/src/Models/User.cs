/*
 * User model implementing IUser; identifiers can be set only through the three-argument
 * constructor, which also starts an empty examination list.
 */
using System.Collections.Generic;
using DalnoDex.Core.Models.Menu;
namespace DalnoDex.Core.Models {
    public class User : IUser {
        public string Username { get; set; }
        public string LoginId { get; private set; }
        public string SessionId { get; private set; }
        public string UserId { get; private set; }
        public List<ExaminationItem> ExaminationList { get; set; }
        /// <summary>
        /// 本人確認用の氏名（ログイン応答から）
        /// </summary>
        public string ConfirmFirstName { get; set; }
        public string ConfirmFirstNameRuby { get; set; }
        public string ConfirmFamilyName { get; set; }
        public string ConfirmFamilyNameRuby { get; set; }
        /// <summary>
        /// Leaves the IDs null, since their setters are private, and leaves ExaminationList null
        /// until someone assigns it.
        /// </summary>
        public User() {
        }
        public User(string loginId, string sessionId, string userId) {
            UserId = userId;
            LoginId = loginId;
            SessionId = sessionId;
            ExaminationList = new List<ExaminationItem>();
        }
    }
}
