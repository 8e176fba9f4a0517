namespace DalnoDex.Core.Models.Setting
{
    /// <summary>
    /// ワイド表示
    /// </summary>
    public enum UseWideMode
    {
        Default = 0,    //配信からもらったものを使用する
        Use = 1,        //配信からもらってきたものより
        NotUse = 2,     //優先度高く制御する
        Auto = 3,       //引数でサイズを判定する
    }
}
