/*
 * Default is the zero value, so an unset field means no direction override.
 */
namespace DalnoDex.Core.Models.Setting
{
    public enum PdfDirection
    {
        Default = 0,
        RightToLeft = 1,
        LeftToRight = 2,
    }
}
