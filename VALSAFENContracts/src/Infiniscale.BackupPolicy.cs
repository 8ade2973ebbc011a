// Server contracts written from the client's callers.
using System.Runtime.Serialization;

namespace VALSAFEN.Contracts.Infiniscale.BackupPolicy
{
    [DataContract]
    public enum GetBackupPolicyResult
    {
        [EnumMember] Ok = 0,
        [EnumMember] AuthenticationFailed = 1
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
    }
}
