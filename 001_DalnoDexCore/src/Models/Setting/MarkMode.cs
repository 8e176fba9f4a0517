namespace DalnoDex.Core.Models.Setting
{
    public enum MarkMode
    {
        Page = 1,           //ページ毎チェック入力（問題マークモード）
        Statement = 2,      //使用しない
        Set = 3,            //一括チェック入力
    }
}
