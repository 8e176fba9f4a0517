/*
 * Two zoom settings, with Default as the zero value.
 */
namespace DalnoDex.Core.Models.Examination.Statements
{
    public enum UseAbsZoomType
    {
        Default = 0,    //うまく表示されていないのならば完全な新規であるのでデフォルトで使用
        Use = 1,        //新規の判定に依らずに使用
    }
}
