// Server contracts written from the client's callers.
using System.ServiceModel;
using VALSAFEN.Contracts.Shared;

namespace VALSAFEN.Contracts.BackupServer.FMS.ProtectService
{
    [ServiceContract]
    public interface IProtectService
    {
        /// <summary>
        /// Answers with Shared's ResultCode, which IsSuccess and Description in
        /// ResultCodeExtensions turn into a check or readable text.
        /// </summary>
        [OperationContract]
        ResultCode PreparePackagedFilesForProtection(string login, string password, string path, long length);
    }
}
