namespace DalnoDex.Core.Models.Setting
{
    /// <summary>
    /// 制御コードClacKeyType
    /// </summary>
    public enum ButtonCalculatorType
    {
        Default = 0,        //スクリプトが指定しない場合はお題全体の設定を適用する
        App = 1,            //アプリ起動
        None = 2,           //処理なし
        Os  = 3,            //OS標準の電卓アプリを起動させる
        CustomApp = 4,      //ユーザーが選択した任意のアプリを起動
    }
}
