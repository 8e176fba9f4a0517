namespace DalnoDex.Common.Controls
{
    /// <summary>
    /// 計算機の状態.
    /// </summary>
    internal enum State
    {
        /// <summary>クリア直後（表示は 0）.</summary>
        Initialize,
        /// <summary>数字を入力中.</summary>
        Number,
        /// <summary>演算子を押した直後.</summary>
        Operater,
        /// <summary>= で結果を表示中.</summary>
        Result,
        /// <summary>エラー表示中（クリアまで入力を受け付けない）.</summary>
        Error,
    }
}
