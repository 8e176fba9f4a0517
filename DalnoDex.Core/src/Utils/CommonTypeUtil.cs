/*
 * Classifies UseCommonType values into four overlapping flags (absolute support, vertical,
 * horizontal and image), so a combined value answers true for each of its parts.
 */
using DalnoDex.Core.Models.Examination;

namespace DalnoDex.Core.Utils
{
    public class CommonTypeUtil
    {
        /// <summary>
        /// For example, VerticalAndAbsoluteSupport returns true here and also from IsVertical.
        /// </summary>
        public static bool IsAbsolute(UseCommonType type)
        {
            return type == UseCommonType.AbsoluteSupport
                   || type == UseCommonType.VerticalAndAbsoluteSupport
                   || type == UseCommonType.HorizontalAndAbsoluteSupport;
        }

        public static bool IsVertical(UseCommonType type)
        {
            return type == UseCommonType.Vertical
                   || type == UseCommonType.VerticalAndImage
                   || type == UseCommonType.VerticalAndAbsoluteSupport;
        }
        public static bool IsHorizontal(UseCommonType type)
        {
            return type == UseCommonType.Horizontal
                   || type == UseCommonType.HorizontalAndImage
                   || type == UseCommonType.HorizontalAndAbsoluteSupport;
        }

        /// <summary>
        /// Only the two image combinations count; plain Vertical or Horizontal return false.
        /// </summary>
        public static bool IsImage(UseCommonType type)
        {
            return type == UseCommonType.HorizontalAndImage
                   || type == UseCommonType.VerticalAndImage;
        }
    }
}
