/*
 * No explicit values, so Download is 0 through GettingDirs at 5.
 */
namespace DalnoDex.Core.Domains.Data
{
    public enum DataSyncStatusType
    {
        Download,
        Hash,
        Remove,
        GettingIndex,
        GettingSetting,
        GettingDirs
    }
}
