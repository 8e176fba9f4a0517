namespace DalnoDex.Common.Controls
{
    /// <summary>
    /// PlaceHolderTextBox の文字数の数え方.
    /// </summary>
    public enum TextCountingMode
    {
        /// <summary>文字数で制限しない.</summary>
        None,
        /// <summary>TextCountingLimit 文字まで（改行は数えない）.</summary>
        Letters,
    }
}
