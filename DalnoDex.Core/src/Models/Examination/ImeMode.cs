/*
 * Two IME settings, with All (0) as the zero value.
 */
namespace DalnoDex.Core.Models.Examination
{
    public enum ImeMode : int
    {
        All = 0,    // 全ての入力モードを許可
        Off = 1,    // 半角英数字モードを使用
    }
}
