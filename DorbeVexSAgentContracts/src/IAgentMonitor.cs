using System;
using System.Linq;

namespace DorbeVex.SAgent.Contracts
{
    /// <summary>
    /// The callback that Manager uses
    /// </summary>
    [System.ServiceModel.ServiceContract]
    public interface IAgentMonitor
    {

        /// <summary>
        /// Tells the manager the progress of the backup, not the progress of a single file.
        /// </summary>
        /// <param name="file">Supposedly the file being uploaded.</param>
        /// <param name="current">The current progress value</param>
        /// <param name="total">The total progress value</param>
        /// <param name="status">The status text</param>
        [System.ServiceModel.OperationContract(IsOneWay = true)]
        void Progress(String file, long current, long total, String status);

        /// <summary>
        /// Tells the manager about an informational message.
        /// </summary>
        /// <param name="messageType">the type of message</param>
        /// <param name="message">the message</param>
        [System.ServiceModel.OperationContract(IsOneWay = true)]
        void Notify(MessageType messageType, String message);

        /// <summary>
        /// Tells the manager that the status changed
        /// </summary>
        /// <param name="status">the new status</param>
        [System.ServiceModel.OperationContract(IsOneWay = true)]
        void StatusChanged(AgentStatus status);

        /// <summary>
        /// A 'ping' sent to clients, letting them know that the service is alive. The service waits for a callback from clients, and will remove the client upon timeout.
        /// </summary>
        [System.ServiceModel.OperationContract(IsOneWay = true)]
        void Ping();
    }
}
