namespace DalnoDex.Core.Models.Setting
{
    /// <summary>
    /// 制御コードClacKeyType
    /// </summary>
    public enum CalculatorKeyType
    {
        None = 0,           //標準の動作（そのまま入力する）
        Root = 1,           //自前で経験に差し込みを行うモード
        Power = 2,          //自前で経験に差し込みを行うモード
    }
}
