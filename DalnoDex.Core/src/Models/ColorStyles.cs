/*
 * Two colour styles, with Normal as the zero value.
 */
namespace DalnoDex.Core.Models
{
    public enum ColorStyles
    {
        Normal = 0,
        Inverse = 1,
    }
}
