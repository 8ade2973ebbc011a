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
        Scheduled = 16		//Indicates that this backup is being initiated by ManagedAgentWPF, which in turn indicates that it was initiated by a scheduled backup job
    }
}
