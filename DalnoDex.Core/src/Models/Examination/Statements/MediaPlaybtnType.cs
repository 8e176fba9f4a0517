namespace DalnoDex.Core.Models.Examination.Statements
{
    public enum MediaPlaybtnType
    {
        Disable = 0,    //無効 再生ボタンは自動で非表示になる
        Enable = 1,     //有効 問題文の再生ボタンを表示する
    }
}
