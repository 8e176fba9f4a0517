/*
 * Names the two dominant-hand choices, right-handed and left-handed.
 */
namespace DalnoDex.Common.VerticalTypeset.Utils
{
    public enum DominantHandType
    {
        Righty, // 右利き
        Lefty   // 左利き
    }
}
