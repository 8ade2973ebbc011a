// Server contracts for the recovery side (the recovery cache and deletions), invented: no first-commit caller names them.
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace VALSAFEN.Contracts.BackupServer.FMS.RecoveryDataService
{
    [ServiceContract]
    public interface IRecoveryDataService
    {
        /// <summary>
        /// The names of the systems that the account's files were protected from.
        /// </summary>
        [OperationContract]
        string[] GetSystems(string login, string password);

        /// <summary>
        /// The files protected from the system, each with its newest version.
        /// </summary>
        [OperationContract]
        ServerFileInfo[] GetFiles(string login, string password, string systemName);

        /// <summary>
        /// Deletes the files' versions, all or all but the newest; answers "OK" or why not.
        /// </summary>
        [OperationContract]
        string DeleteVersions(string login, string password, string systemName, ServerFileInfo[] files, bool oldVersionsOnly);
    }

    [DataContract]
    public class ServerFileInfo
    {
        [DataMember] public string Folder { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public DateTime Time { get; set; }
        [DataMember] public long Size { get; set; }
        [DataMember] public int Versions { get; set; }
    }
}
