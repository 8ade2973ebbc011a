/*
 * Declares the COM contracts for online recovery: a dual API for sign-in and proxy settings, an
 * IDispatch-only callback interface for recovery events, and two dual property records. The
 * callbacks report errors, the start and success of each item, byte and step progress, and a final
 * result, all carried as enum values, strings and counts.
 */
using System;
using System.Runtime.InteropServices;

namespace DorbeVex.Api.Online.Recover
{
    [ComVisible(true)]
    public enum RecoveryErrorType
    {
    }

    [ComVisible(true)]
    public enum RecoveryProgressStep
    {
    }

    [ComVisible(true)]
    public enum RecoveryItemType
    {
    }

    [ComVisible(true)]
    public enum RecoverResult
    {
    }

    /// <summary>
    /// The events that COM clients of <see cref="OnlineRecoveryApi"/> receive.
    /// </summary>
    [Guid("571705f1-0509-11e0-b88e-001d60af2322")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    public interface IOnlineRecoveryEvents
    {
        void RecoveryError(RecoveryErrorType errorType, string errorMessage);

        /// <summary>
        /// The itemProcessed and itemTotal arguments give the item's position in the run, so a
        /// client can show progress without counting the calls itself.
        /// </summary>
        void RecoveryItemStart(string key, string fileName, int version, long size, string designationFolder, int itemProcessed, int itemTotal);

        void RecoveryItemSuccess(string key, string fileName, int version, long size, string designationFolder, int itemProcessed, int itemTotal);

        /// <summary>
        /// The byte counts are long, so files larger than the int range still report correctly,
        /// while step counts stay int.
        /// </summary>
        void RecoveryProgress(RecoveryProgressStep step, RecoveryItemType itemType, long byteProcessed, long byteTotal, int stepProcessed, int stepTotal);

        void Finish(RecoverResult result);
    }

    [Guid("571705f2-0509-11e0-b88e-001d60af2322")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface IOnlineRecoveryApi
    {
        ResultCode Login(string username, string password);

        ResultCode Logout();

        ResultCode SetProxySettings(bool enableProxy, string address, int port, string username, string password);

        /// <summary>
        /// This returns, through out parameters, the same values that SetProxySettings takes, in
        /// the same order.
        /// </summary>
        ResultCode GetProxySettings(out bool enableProxy, out string address, out int port, out string username, out string password);

        ResultCode CancelRefreshRecoveryCache();
    }

    [Guid("571705f4-0509-11e0-b88e-001d60af2322")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface IOnlineRecoveryProperties
    {
        string Condition { get; set; }

        int SizeKB { get; set; }

        string Extension { get; set; }

        string FileNameTemplate { get; set; }

        DateTime BackupDate { get; set; }
    }

    [Guid("571705f6-0509-11e0-b88e-001d60af2322")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface IRecoveryFileInfo
    {
        int FileVersionID { get; set; }

        string SystemName { get; set; }

        string FilePath { get; set; }
    }
}
