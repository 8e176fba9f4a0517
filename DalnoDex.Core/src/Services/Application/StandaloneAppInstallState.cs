/*
 * No explicit values, so NotInstalled is 0 and UpToDate is 2.
 */
namespace DalnoDex.Core.Services.Application
{
    public enum StandaloneAppInstallState
    {
        NotInstalled,
        VersionMismatch,
        UpToDate
    }
}
