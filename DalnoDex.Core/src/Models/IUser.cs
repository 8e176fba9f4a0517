using System.Collections.Generic;
using DalnoDex.Core.Models.Examination;
using DalnoDex.Core.Models.Menu;

namespace DalnoDex.Core.Models
{
    public interface IUser
    {
        /// <summary>
        /// ユーザ氏名
        /// </summary>
        string Username { get; }

        /// <summary>
        /// ログインID
        /// </summary>
        string LoginId { get; }
        
        /// <summary>
        /// 認証ユーザーの認証セッションID
        /// </summary>
        string SessionId { get; }

        /// <summary>
        /// ユーザーID
        /// </summary>
        string UserId { get; }

        /// <summary>
        /// 受験イベント一覧
        /// </summary>
        List<ExaminationItem> ExaminationList { get; }
    }
}
