// Server contracts written from the client's callers.
using System;
using System.Runtime.Serialization;

namespace VALSAFEN.Contracts.Infiniscale.BackupPolicy
{
    [DataContract]
    public enum GetBackupPolicyResult
    {
        [EnumMember] Ok = 0,
        [EnumMember] AuthenticationFailed = 1,
        [EnumMember] NoPolicy = 2
    }

    /// <summary>
    /// What the smart scanner looks through: nothing, the user's folders, or every drive.
    /// </summary>
    [DataContract]
    public enum SmartScanMode
    {
        [EnumMember] DoNotScan = 0,
        [EnumMember] ScanJustPersonal = 1,
        [EnumMember] ScanAll = 2
    }

    [DataContract]
    public class GetBackupPolicyResponse
    {
        [DataMember] public GetBackupPolicyResult ResultCode { get; set; }
        [DataMember] public AccountBackupPolicyInfo AccountBackupPolicyInfo { get; set; }
    }

    [DataContract]
    public class AccountBackupPolicyInfo
    {
        [DataMember] public bool SendEmailReportAfterBackup { get; set; }
        [DataMember] public string EmailAddressToSendReportsTo { get; set; }
        [DataMember] public bool RunScheduledBackup { get; set; }
        [DataMember] public bool RunWhenNotLoggedOn { get; set; }
        [DataMember] public string RunAsDomainAndLogin { get; set; }
        [DataMember] public string RunAsPassword { get; set; }
        [DataMember] public SmartScanMode SmartScanMode { get; set; }
        /// <summary>
        /// The scheduled backup runs every so many hours; at 0 it runs daily at DailyBackupTime.
        /// </summary>
        [DataMember] public int BackupEveryHours { get; set; }
        [DataMember] public DateTime DailyBackupTime { get; set; }
    }
}
