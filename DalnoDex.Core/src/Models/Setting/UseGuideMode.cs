namespace DalnoDex.Core.Models.Setting
{
    /// <summary>
    /// 制御コードUseGuideMode
    /// </summary>
    public enum UseGuideMode 
    {
        Default = 0,    //スクリプトが指定しない場合はお題全体の設定を適用する
        Use = 1,        //通常モード
        NotUse = 2,     //情報提示ボタンを非表示にする
        UseZoom = 3,     //ドラッグ可能モード
        UseMulti = 4,     //セット内全PDF情報提示(通常モード)
        UseModal = 5,    //63243 通常モード「（情報提示ダイアログで）操作不能にします」
        UseZoomModal = 6,    //63243 ドラッグ可能モード「（情報提示ダイアログで）操作不能にします」
        UseMultiModal = 7,    //63243 セット内全PDF情報提示「（情報提示ダイアログで）操作不能にします」
    }
}
