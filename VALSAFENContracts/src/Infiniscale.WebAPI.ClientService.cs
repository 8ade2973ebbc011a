// Server contracts written from the client's callers.
using System.ServiceModel;
using VALSAFEN.Contracts.Infiniscale.BackupPolicy;

namespace VALSAFEN.Contracts.Infiniscale.WebAPI.ClientService
{
    [ServiceContract]
    public interface IClientService
    {
        /// <summary>
        /// Takes a login, a password and a system name, and answers with a result code plus the
        /// account's policy info.
        /// </summary>
        [OperationContract]
        GetBackupPolicyResponse GetBackupPolicyForAccount(string login, string password, string systemName);
    }
}
