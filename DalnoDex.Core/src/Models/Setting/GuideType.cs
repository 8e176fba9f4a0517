namespace DalnoDex.Core.Models.Setting
{
    /// <summary>
    /// 制御コードGuideType
    /// </summary>
    public enum GuideType
    {
        Default = 0,        //スクリプトが指定しない場合はお題全体の設定を適用する
        Normal = 1,         //通常の情報提示ダイアログ
        Zoom = 2,           //ドラッグ可能な情報提示ダイアログ
    }
}
