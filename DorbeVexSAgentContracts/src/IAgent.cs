using System;
using System.Linq;
using System.ServiceModel;

namespace DorbeVex.SAgent.Contracts
{
    /// <summary>
    /// A non-secure service that talks with user-side utilities of the SAgent software.
    /// We wrote a service because it allows us to reuse our code base and makes it much easier to
    /// provide non-blocking communication with user side utility and the backup agent.
    /// </summary>
    [ServiceContract(CallbackContract=typeof(IAgentMonitor), SessionMode = SessionMode.Required, Namespace = "http://dorbevex.com/")]
    public interface IAgent
    {
        /// <summary>
        /// Used for connecting to the SAgent service
        /// </summary>
        /// <returns>true for good connection, false for bad connection</returns>
        [OperationContract] bool Connect();

        /// <summary>
        /// Only to be used with a successful connection to the service.
        /// Disconnects the running service from this instance
        /// </summary>
        /// <returns>true upon success disconnecting from the service and false on failure to disconnect</returns>
        [OperationContract] bool Disconnect();

        /// <summary>
        /// Calling this method performs a scheduled (incremental) backup, and changes status to RUNNING.
        /// </summary>
        /// <param name="credentials">the account credentials</param>
        /// <param name="backupType">the kind of backup to perform</param>
        /// <param name="endTime">the end time of the backup</param>
        [OperationContract(IsOneWay = true)] void EnqueueBackupRequest(Credentials credentials, BackupType backupType, DateTime endTime = new DateTime());

        /// <summary>
        /// Used to get the current status of the SAgent service
        /// </summary>
        /// <returns>AgentStatus value corresponding to the current status of the SAgent service</returns>
        [OperationContract] AgentStatus GetStatus();

        /// <summary>
        /// Tells the sagent that the current backup should be cancelled
        /// </summary>
        [OperationContract(IsOneWay = true)] void CancelBackup();

        /// <summary>
        /// Tells the sagent that the current backup should be resumed
        /// </summary>
        [OperationContract(IsOneWay = true)] void ResumeBackup();

        /// <summary>
        /// Tells the sagent that the current backup should be paused
        /// </summary>
        [OperationContract(IsOneWay = true)] void PauseBackup();
    }
}
