/*
 * Layout codes 0 to 9 for common text, where NotUseCommon (0) is the zero value.
 */
namespace DalnoDex.Core.Models.Examination
{
    public enum UseCommonType
    {
        NotUseCommon = 0,
        Vertical = 1,
        Horizontal = 2,
        VerticalAndImage = 3,
        HorizontalAndImage = 4,
        AbsoluteSupport = 5,
        VerticalAndAbsoluteSupport = 6,
        HorizontalAndAbsoluteSupport = 7,
        Left = 8,   // 共通文章を左に表示
        Right = 9,  // 共通文章を右に表示
    }
}
