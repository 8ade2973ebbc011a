/*
 * Declares the COM contracts for driving an online backup: an API whose calls each return a
 * ResultCode, a record of a run's progress and a record of backup settings. All three interfaces
 * are dual, so a COM client can bind early through the vtable or late through IDispatch, and their
 * fixed GUIDs keep each interface's identity the same from build to build.
 */
using System.Runtime.InteropServices;

namespace DorbeVex.Api.Online.Backup
{
    [ComVisible(true)]
    public enum FileTypeFilterState
    {
    }

    [Guid("571705eb-0509-11e0-b88e-001d60af2322")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface IOnlineBackupApi
    {
        ResultCode Login(string username, string password);

        ResultCode Logout();

        ResultCode SetProxySettings(bool enableProxy, string address, int port, string username, string password);

        /// <summary>
        /// The rejected entries come back through the two out arrays, separate from the call's
        /// ResultCode.
        /// </summary>
        ResultCode ProtectFilesOrFolders(string[] filesList, string[] folderList, out string[] errorFiles, out string[] errorFolders);

        ResultCode RunOnlineBackup();

        /// <summary>
        /// This takes the class OnlineBackupProperties, not the IOnlineBackupProperties interface.
        /// </summary>
        ResultCode SetOnlineBackupProperties(OnlineBackupProperties properties);

        ResultCode SetScanSettings(int scanSettings);

        ResultCode CreateScheduleTask(string daily, string hourly, string user, string password, bool isInteractive);
    }

    [Guid("571705ed-0509-11e0-b88e-001d60af2322")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface IOnlineBackupDetails
    {
        int FilesProcessed { get; set; }

        int FilesTotal { get; set; }

        int FilesInBackup { get; set; }

        int FilesConfirmed { get; set; }

        string CurrentFileProcessed { get; set; }

        string ProcessingStep { get; set; }

        string CurrentPackageTransferred { get; set; }

        long SizeOfCurrentPackage { get; set; }

        long KBytesOfCurrentPackageTrasferred { get; set; }
    }

    [Guid("571705ef-0509-11e0-b88e-001d60af2322")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface IOnlineBackupProperties
    {
        int ConnectionSpeed { get; set; }

        string ReportsEmailAddress { get; set; }

        bool SendEmailReport { get; set; }

        FileTypeFilterState FileTypeFilterState { get; set; }

        string FileTypeFilterExtensions { get; set; }
    }
}
