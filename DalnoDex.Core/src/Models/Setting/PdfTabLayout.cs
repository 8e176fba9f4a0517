/*
 * Default is 2, not 0, so a zero-initialized field is BottomHorizontal.
 */
namespace DalnoDex.Core.Models.Setting
{
    public enum PdfTabLayout
    {
        BottomHorizontal = 0,
        LeftVertical = 1,
        Default = 2,
    }
}
