namespace DalnoDex.Core.Models.Setting
{
    /// <summary>
    /// 情報提示モードの種類
    /// </summary>
    public enum UseMode
    {
        Default = 0,    //0の場合は配信からもらったものを使用する
        Use = 1,        //配信からもらってきたものより
        NotUse = 2,     //優先度高く制御する
        UseZoom = 3,     //ドラッグ可能モード
        UseMulti = 4,     //セット内全PDF情報提示(通常モード)
        UseModal = 5,    //63243 通常モード「（情報提示ダイアログで）操作不能にします」
        UseZoomModal = 6,    //63243 ドラッグ可能モード「（情報提示ダイアログで）操作不能にします」
        UseMultiModal = 7,    //63243 セット内全PDF情報提示「（情報提示ダイアログで）操作不能にします」
    }
}
