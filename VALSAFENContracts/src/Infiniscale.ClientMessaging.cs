// Server contracts written from the client's callers.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace VALSAFEN.Contracts.Infiniscale.ClientMessaging
{
    [ServiceContract]
    public interface IClientMessagingService
    {
        /// <summary>
        /// Takes everything in one GetMessageRequest and answers with one GetMessageResult.
        /// </summary>
        [OperationContract]
        GetMessageResult GetMessage(GetMessageRequest request);
    }

    [DataContract]
    public class GetMessageRequest
    {
        [DataMember] public DateTime ClientTime { get; set; }
        // An interface type, so a Dictionary subclass (the client's ReceivedMessages) serializes as a plain dictionary.
        [DataMember] public IDictionary<string, DateTime> LastMessages { get; set; }
        [DataMember] public string SystemName { get; set; }
        [DataMember] public string UserName { get; set; }
        [DataMember] public string EncryptPassword { get; set; }
        /// <summary>
        /// Nullable, so a client with no backup yet can send null instead of a made-up date.
        /// </summary>
        [DataMember] public DateTime? LastBackupDate { get; set; }
        /// <summary>
        /// Sizes and counts are long, so totals past the int range fit.
        /// </summary>
        [DataMember] public long BackupSetFilesSize { get; set; }
        [DataMember] public long BackupSetFilesCount { get; set; }
        [DataMember] public long ScannedFilesSize { get; set; }
        [DataMember] public long ScannedFilesCount { get; set; }
        [DataMember] public long ProtectedFilesSize { get; set; }
        [DataMember] public long ProtectedFilesCount { get; set; }
    }

    [DataContract]
    public class GetMessageResult
    {
        /// <summary>
        /// MessageId and MessageUrl are plain strings, and nothing here checks the URL's form.
        /// </summary>
        [DataMember] public string MessageId { get; set; }
        [DataMember] public string MessageUrl { get; set; }
        /// <summary>
        /// A byte array is written as base64 text by DataContractSerializer.
        /// </summary>
        [DataMember] public byte[] RequestParameters { get; set; }
        /// <summary>
        /// Nullable like LastBackupDate, so the server can leave the time unset.
        /// </summary>
        [DataMember] public DateTime? ShowTime { get; set; }
        [DataMember] public int WindowWidth { get; set; }
        [DataMember] public int WindowHeight { get; set; }
        /// <summary>
        /// Whole hours only, since it is an int.
        /// </summary>
        [DataMember] public int CheckFrequencyInHours { get; set; }
    }
}
