using System.ServiceModel;
using DorbeVex.Common;
using DorbeVex.Common.Logging;
using DorbeVex.SAgent.Contracts;

namespace DorbeVex.Client.Library.TaskSheduler
{
    public static class TaskService
    {
        /// <summary>
        /// Hands an online backup of the remembered account to the backup agent.
        /// </summary>
        public static void StartOnlineBackup(string login)
        {
            var credentials = new Credentials { Name = login, Pwd = Global.AccountRepository.GetAccountPassword(login) };
            var factory = new DuplexChannelFactory<IAgent>(new InstanceContext(new AgentMonitor()), new NetTcpBinding(), new EndpointAddress(ApplicationSettings.UrlAgent));
            try
            {
                IAgent agent = factory.CreateChannel();
                agent.EnqueueBackupRequest(credentials, BackupType.Online);
                ((ICommunicationObject)agent).Close();
                factory.Close();
            }
            catch
            {
                factory.Abort();
                throw;
            }
        }

        /// <summary>
        /// The callback that the agent's duplex contract needs; what the agent reports is logged.
        /// </summary>
        private sealed class AgentMonitor : IAgentMonitor
        {
            private static readonly ILog Log = LogManager.GetLog(typeof(TaskService));

            public void Progress(string file, long current, long total, string status) { Log.Debug("{0}: {1}/{2} {3}", file, current, total, status); }
            public void Notify(MessageType messageType, string message) { Log.Info("{0}: {1}", messageType, message); }
            public void StatusChanged(AgentStatus status) { Log.Info("Agent: {0}", status); }
            public void Ping() { }
        }
    }
}
