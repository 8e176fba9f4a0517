namespace DalnoDex.Core.Domains.Checkers
{
    /// <summary>
    /// 試験環境因子のチェッカー
    /// </summary>
    public interface IChecker
    {
        /// <summary>
        /// 試験環境因子のチェック
        /// </summary>
        void Check();

        /// <summary>
        /// チェック終了？
        /// </summary>
        bool Done { get; }

        /// <summary>
        /// 条件に合致するか
        /// </summary>
        bool Result { get; }

        /// <summary>
        /// 条件確認エラー
        /// </summary>
        bool Failure { get; }

        /// <summary>
        /// 条件名
        /// </summary>
        string CheckName { get; }

        /// <summary>
        /// 要求条件
        /// </summary>
        string Requirement { get; }

        /// <summary>
        /// チェック結果メッセージ
        /// </summary>
        string ResultMessage { get; }
    }

    public enum OsType
    {
        WindowsVista = 0,
        Windows7 = 1,
        Windows8 = 2,
        Windows10 = 3,
        Windows11 = 4,
        Windows = 5,    // どのバージョンでもよい
    }

    public interface IOsVersionDetector
    {
        int[] Detect();
    }
}
