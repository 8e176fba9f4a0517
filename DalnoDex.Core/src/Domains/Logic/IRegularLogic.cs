/*
 * Declares lookups by statement id for the item index and the group statement id.
 */
using DalnoDex.Core.Models.Index;

namespace DalnoDex.Core.Domains.Logic
{
    public interface IRegularLogic
    {
        ItemIndex GetItemIndexByStatementId(string statementId);

        /// <summary>
        /// 通常問題ではGroupStatementIdやVideoConfigIdが同一ならば同じグループ
        /// IRT問題は明示的に同一GroupIdを設定する
        /// </summary>
        /// <returns></returns>
        string GetGroupStatementIdByStatementId(string statementId);

    }
}
