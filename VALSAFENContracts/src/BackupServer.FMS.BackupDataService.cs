// Server contracts written from the client's callers.
using System.Runtime.Serialization;
using System.ServiceModel;

namespace VALSAFEN.Contracts.BackupServer.FMS.BackupDataService
{
    /// <summary>
    /// One operation whose arguments, credentials included, all travel in a single request object.
    /// </summary>
    [ServiceContract]
    public interface IBackupDataService
    {
        [OperationContract]
        GetReuploadFilesResult GetReuploadFiles(GetReuploadFilesRequest request);
    }

    [DataContract]
    public class GetReuploadFilesRequest
    {
        [DataMember] public long FileId { get; set; }
        [DataMember] public int FilesCount { get; set; }
        [DataMember] public string UserName { get; set; }
        /// <summary>
        /// The password is sent as a field of every request, next to the user name.
        /// </summary>
        [DataMember] public string Password { get; set; }
        [DataMember] public string SystemName { get; set; }
    }

    /// <summary>
    /// Result, either Ok or AuthenticationFailed, comes with the Files array of id and name pairs.
    /// </summary>
    [DataContract]
    public class GetReuploadFilesResult
    {
        [DataMember] public GetReuploadFilesResultEnum Result { get; set; }
        [DataMember] public ReuploadFileInfo[] Files { get; set; }
    }

    [DataContract]
    public class ReuploadFileInfo
    {
        [DataMember] public long Id { get; set; }
        [DataMember] public string FileName { get; set; }
    }

    /// <summary>
    /// Members go by name on the wire; an unset Result deserializes as Ok, the zero value.
    /// </summary>
    [DataContract]
    public enum GetReuploadFilesResultEnum
    {
        [EnumMember] Ok = 0,
        [EnumMember] AuthenticationFailed = 1
    }
}
