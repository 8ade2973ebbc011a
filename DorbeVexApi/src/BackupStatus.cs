/*
 * Two-state enum telling whether a backup is running or not.
 */
namespace DorbeVex.Api
{
    public enum BackupStatus
    {
        BackupIsRunning,
        BackupNotRunning,
    }
}
