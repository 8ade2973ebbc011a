// Server contracts written from the client's callers.
using System;
using System.Runtime.Serialization;

namespace VALSAFEN.Contracts.CentralManagement.DataContracts
{
    /// <summary>
    /// EnumMember values travel by member name, so renaming a member changes the message, while its
    /// number matters only inside code; the numbers here run from 0 to 7.
    /// </summary>
    [DataContract]
    public enum EventType
    {
        [EnumMember] StartBackup = 0,
        [EnumMember] Ping = 1,
        [EnumMember] FinishBackup = 2,
        [EnumMember] FailedBackup = 3,
        [EnumMember] CanceledBackup = 4,
        [EnumMember] Started = 5,
        [EnumMember] Completed = 6,
        [EnumMember] Cancelled = 7
    }

    /// <summary>
    /// Written by member name like EventType, so both sides read a value the same way only while
    /// their names match.
    /// </summary>
    [DataContract]
    public enum EventBackupType
    {
        [EnumMember] FileBackup = 0,
        [EnumMember] VssBackup = 1,
        [EnumMember] CloudBackup = 2,
        [EnumMember] ServerBackup = 3
    }

    /// <summary>
    /// What GetSettings answers for a system and an account.
    /// </summary>
    [DataContract]
    public class Settings
    {
        [DataMember] public int PingInterval { get; set; }
        [DataMember] public bool DoSendEvents { get; set; }
    }

    /// <summary>
    /// Sent with a token through LogEvent; counts and sizes are long, so totals above the int range
    /// fit.
    /// </summary>
    [DataContract]
    public class Event
    {
        [DataMember] public string AccountName { get; set; }
        [DataMember] public DateTime ClientDate { get; set; }
        [DataMember] public string SystemName { get; set; }
        /// <summary>
        /// Every event carries its kind here, and the kind of backup in EventBackupType below.
        /// </summary>
        [DataMember] public EventType EventType { get; set; }
        [DataMember] public bool IsScheduled { get; set; }
        [DataMember] public string ClientVersion { get; set; }
        [DataMember] public EventBackupType EventBackupType { get; set; }
        [DataMember] public string BackupId { get; set; }
        [DataMember] public long BackupDuration { get; set; }
        [DataMember] public long UploadedFilesCount { get; set; }
        [DataMember] public long UploadedFilesSize { get; set; }
        [DataMember] public long ErrorFilesCount { get; set; }
        [DataMember] public long ErrorFilesSize { get; set; }
        [DataMember] public long UnchangedFilesCount { get; set; }
        [DataMember] public long UnchangedFilesSize { get; set; }
        [DataMember] public long TotalFilesCount { get; set; }
        [DataMember] public long TotalFilesSize { get; set; }
    }
}
