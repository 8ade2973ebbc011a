// Server contracts written from the client's callers.
using System.ServiceModel;
using VALSAFEN.Contracts.CentralManagement.DataContracts;
using VALSAFEN.Contracts.CentralManagement.Faults;

namespace VALSAFEN.Contracts.CentralManagement.ServiceContracts
{
    /// <summary>
    /// Both operations take an authentication token and declare InvalidAuthenticationTokenFault, so
    /// a client can catch FaultException&lt;InvalidAuthenticationTokenFault&gt; and read its
    /// AuthenticationCode.
    /// </summary>
    [ServiceContract]
    public interface ICentralManagementService
    {
        [OperationContract]
        [FaultContract(typeof(InvalidAuthenticationTokenFault))]
        Settings GetSettings(string systemName, string accountName, string authenticationToken);

        /// <summary>
        /// Returns nothing, so problems reach the caller only as faults or exceptions.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(InvalidAuthenticationTokenFault))]
        void LogEvent(Event ev, string authenticationToken);
    }
}
