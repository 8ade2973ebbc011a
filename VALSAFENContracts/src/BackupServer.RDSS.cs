// Server contracts written from the client's callers.
using System.Runtime.Serialization;
using System.ServiceModel;
using VALSAFEN.Contracts.Shared;

namespace VALSAFEN.Contracts.BackupServer.RDSS
{
    /// <summary>
    /// Both arguments, the timestamp included, go as strings, so the caller chooses their text
    /// format.
    /// </summary>
    [ServiceContract]
    public interface IParamlist
    {
        [OperationContract]
        string GetPhyPath(string login, string timestamp);
    }

    [ServiceContract]
    public interface IBulkWebMethods
    {
        /// <summary>
        /// The outcome comes back only in the out parameter answer, since the operation returns
        /// void.
        /// </summary>
        [OperationContract]
        void deletePackageFile(string login, string password, string path, out string answer);
    }

    [ServiceContract]
    public interface IEmailUtilities
    {
        [OperationContract]
        sendEmail2Result sendEmail2(string to, string from, string subject, string body, bool isHtml);
    }

    [DataContract]
    public class sendEmail2Result
    {
        [DataMember] public string argStrErrorMessage { get; set; }
    }

    [ServiceContract]
    public interface IProtectSvc
    {
        /// <summary>
        /// Request and response each wrap their fields in a Body object: callers build a
        /// protect2RequestBody, pass it to the protect2Request constructor, and read the answer
        /// from the reply's Body.
        /// </summary>
        [OperationContract]
        protect2Response protect2(protect2Request request);
    }

    [DataContract]
    public class protect2Request
    {
        /// <summary>
        /// The only constructor takes the body; the serializer fills Body directly when it reads a
        /// message.
        /// </summary>
        public protect2Request(protect2RequestBody body)
        {
            Body = body;
        }

        [DataMember] public protect2RequestBody Body { get; set; }
    }

    [DataContract]
    public class protect2RequestBody
    {
        /// <summary>
        /// Takes the sixteen fields in the same order as their Order values, 0 to 15;
        /// DataContractSerializer does not run constructors, so deserialized bodies get their
        /// values only from the message.
        /// </summary>
        public protect2RequestBody(string argStrLogin, string argStrPassword, string argStrFileName, string argStrFilePath,
            int argIntBlockSize, string argStrTempFileName, int argIntPackSize, string argStrClientPath,
            string argStrLastModified, int argIntIsDelta, string argStrSystemName, int argIntOriginalBlockSize,
            string argStrVersionId, int argIntVersion, long argLngFileSize, long argLngPkRef)
        {
            this.argStrLogin = argStrLogin;
            this.argStrPassword = argStrPassword;
            this.argStrFileName = argStrFileName;
            this.argStrFilePath = argStrFilePath;
            this.argIntBlockSize = argIntBlockSize;
            this.argStrTempFileName = argStrTempFileName;
            this.argIntPackSize = argIntPackSize;
            this.argStrClientPath = argStrClientPath;
            this.argStrLastModified = argStrLastModified;
            this.argIntIsDelta = argIntIsDelta;
            this.argStrSystemName = argStrSystemName;
            this.argIntOriginalBlockSize = argIntOriginalBlockSize;
            this.argStrVersionId = argStrVersionId;
            this.argIntVersion = argIntVersion;
            this.argLngFileSize = argLngFileSize;
            this.argLngPkRef = argLngPkRef;
        }

        /// <summary>
        /// Each member has its own Order, so the elements are written in this sequence rather than
        /// in the serializer's default alphabetical one; renumbering changes the message layout.
        /// </summary>
        [DataMember(Order = 0)] public string argStrLogin { get; set; }
        [DataMember(Order = 1)] public string argStrPassword { get; set; }
        [DataMember(Order = 2)] public string argStrFileName { get; set; }
        [DataMember(Order = 3)] public string argStrFilePath { get; set; }
        [DataMember(Order = 4)] public int argIntBlockSize { get; set; }
        [DataMember(Order = 5)] public string argStrTempFileName { get; set; }
        [DataMember(Order = 6)] public int argIntPackSize { get; set; }
        [DataMember(Order = 7)] public string argStrClientPath { get; set; }
        [DataMember(Order = 8)] public string argStrLastModified { get; set; }
        [DataMember(Order = 9)] public int argIntIsDelta { get; set; }
        [DataMember(Order = 10)] public string argStrSystemName { get; set; }
        [DataMember(Order = 11)] public int argIntOriginalBlockSize { get; set; }
        [DataMember(Order = 12)] public string argStrVersionId { get; set; }
        [DataMember(Order = 13)] public int argIntVersion { get; set; }
        [DataMember(Order = 14)] public long argLngFileSize { get; set; }
        [DataMember(Order = 15)] public long argLngPkRef { get; set; }
    }

    [DataContract]
    public class protect2Response
    {
        [DataMember] public protect2ResponseBody Body { get; set; }
    }

    /// <summary>
    /// With no Order given, the members go on the wire alphabetically: argLngBaselinePkInserted,
    /// argStrOutErrorDesc, then protect2Result.
    /// </summary>
    [DataContract]
    public class protect2ResponseBody
    {
        /// <summary>
        /// A reply without this element leaves the default, Success, because that member has the
        /// value 0.
        /// </summary>
        [DataMember] public ReturnCode protect2Result { get; set; }
        [DataMember] public string argStrOutErrorDesc { get; set; }
        [DataMember] public long argLngBaselinePkInserted { get; set; }
    }
}
