// Server contracts written from the client's callers.
using System.ServiceModel;

namespace VALSAFEN.Contracts.BackupServer.FMS.ClientBackupService
{
    // Agent.cs imports this namespace but uses nothing from it; the interface only makes the namespace exist.
    [ServiceContract]
    public interface IClientBackupService
    {
    }
}
