using System;
using System.Runtime.Serialization;

namespace DorbeVex.SAgent.Contracts
{
    /// <summary>
    /// Values are single bits so they can be combined, like Online|Scheduled (17).
    /// </summary>
    [Flags]
    [DataContract]
    public enum BackupType
    {
        /// <summary>
        /// Zero must stay None; Has treats it as contained in every value.
        /// </summary>
        [EnumMember]
        None = 0,			//Not doing anything right now
        [EnumMember]
        Online = 1,			//Backing up the file system
        [EnumMember]
        Exchange = 2,		//Backing up the EDS
        [EnumMember]
        ImageStream = 4,	//Indicates that a VM is being backed up using ImageStream
        [EnumMember]
        LiveProtect = 8,	//Indicates that a VM is being backed up using LiveProtect
        [EnumMember]
        Scheduled = 16,		//Indicates that this backup is being initiated by ManagedAgentWPF, which in turn indicates that it was initiated by a scheduled backup job
        [EnumMember]
        AllDisk = 32,		//Backs up the backup set on all drives
        [EnumMember]
        SystemState = 64,	//Backs up the system state instead of the backup set
        [EnumMember]
        Smart = 128,		//The smart scanner's files are part of this backup
        [EnumMember]
        VSS = 256,			//Reported as a VSS backup
        [EnumMember]
        CloudBckp = 512		//Reported as a cloud backup
    }
}
