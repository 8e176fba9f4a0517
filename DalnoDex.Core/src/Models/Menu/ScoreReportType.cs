/*
 * Only Disable (0) and Enable (1); unlike the sibling enums it has no Default member.
 */
namespace DalnoDex.Core.Models.Menu
{
    public enum ScoreReportType
    {
        Disable = 0,
        Enable = 1
    }
}
