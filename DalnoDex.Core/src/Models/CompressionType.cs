namespace DalnoDex.Core.Models
{
    /// <summary>
    /// 圧縮タイプのこと。
    /// <remarks>
    /// 圧縮タイプは、今後増える予定で、文字列定数として定義する
    /// </remarks>
    /// </summary>
    public static class CompressionType
    {
        /// <summary>
        /// ヌルデフォルト
        /// </summary>
        public const string Default = null;

        /// <summary>
        /// なにもしない
        /// </summary>
        public const string None = "none";

        /// <summary>
        /// Deflate圧縮
        /// </summary>
        public const string Deflate = "deflate";
    }
}
