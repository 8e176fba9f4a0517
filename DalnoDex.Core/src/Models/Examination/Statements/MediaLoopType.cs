namespace DalnoDex.Core.Models.Examination.Statements
{
    public enum MediaLoopType
    {
        Disable = 0,    //無効 ループ再生しない
        Enable = 1,     //有効 問題文を自動ループ再生する
    }
}
