/*
 * Two input methods, with Roma as the zero value.
 */
namespace DalnoDex.Common.Utils
{
    public enum InputMethodType
    {
        Roma = 0,
        Kana = 1,
    }
}
