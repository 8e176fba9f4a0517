/*
 * Codes start at 1, so a zero-initialized field holds an unnamed value.
 */
namespace DalnoDex.Core.Models.Setting
{
    public enum MarkMode
    {
        Page = 1,           //ページ毎チェック入力（問題マークモード）
        Statement = 2,      //使用しない
        Set = 3,            //一括チェック入力
        STATEMENT_GROUP = 4,    //問題（大問）ごとの番号表示
        EXPLANATION = 5,        //解説表示
        CustomOnly = 6,         //解答のある問題のみ一覧表示
        ActiveOnly = 7,         //解答状態を色分けしない一覧表示
    }
}
