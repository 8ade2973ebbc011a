using System;
using System.IO;
using System.ServiceModel;
using DorbeVex.Client.Library.Core.TaskSheduler;
using DorbeVex.Common;
using DorbeVex.Common.Logging;
using DorbeVex.Integration.Scheduler;
using DorbeVex.SAgent.Contracts;
using VALSAFEN.Contracts.Infiniscale.BackupPolicy;

namespace DorbeVex.Client.Library.TaskSheduler
{
    public static class TaskService
    {
        public static string GetOnlineBackupTaskName(string login)
        {
            return string.Format("{0} online backup of {1}", ApplicationSettings.ApplicationName, login);
        }

        public static void DeleteTask(string taskName)
        {
            using (var scheduler = new Scheduler())
                scheduler.DeleteTask(taskName);
        }

        /// <summary>
        /// Saves the account's scheduled online backup: the client program at the given time, run as
        /// the given Windows account when there is one.
        /// </summary>
        public static Task SaveOnlineBackupTask(string login, TaskTimeBase time, WindowsCredentials credentials)
        {
            using (var scheduler = new Scheduler())
            {
                Task task = scheduler.NewTask(GetOnlineBackupTaskName(login));
                task.ApplicationName = Path.Combine(ApplicationSettings.ApplicationFolder, "DorbeVex.Client.exe");
                if (time != null)
                {
                    task.Parameters = time.Parameters;
                    task.Triggers.Add(time.CreateTrigger());
                }
                if (credentials != null)
                    task.RunAs = credentials.User;
                task.Save();
                return task;
            }
        }

        /// <summary>
        /// The name of the account's scheduled full Exchange backup.
        /// </summary>
        public static string GetExchangeTaskName(string login)
        {
            return string.Format("{0} Exchange full backup of {1}", ApplicationSettings.ApplicationName, login);
        }

        /// <summary>
        /// Makes the account's scheduled online backup what the policy says: none, or one every so
        /// many hours or daily. A backup that is to run while no one is logged on is left as it is
        /// when the policy gave no valid Windows account for it.
        /// </summary>
        public static void RefreshOnlineBackupTask(string login, AccountBackupPolicyInfo policy, WindowsCredentials credentials)
        {
            if (!policy.RunScheduledBackup)
                DeleteTask(GetOnlineBackupTaskName(login));
            else if (!policy.RunWhenNotLoggedOn || credentials != null)
                SaveOnlineBackupTask(login, policy.BackupEveryHours > 0 ? (TaskTimeBase)new TaskTimeHourly(policy.BackupEveryHours)
                    : new TaskTimeDaily(policy.DailyBackupTime, ApplicationSettings.TimeFormat, default(DateTime)), credentials);
        }

        /// <summary>
        /// Hands an online backup of the remembered account to the backup agent.
        /// </summary>
        public static void StartOnlineBackup(string login)
        {
            var credentials = new Credentials { Name = login, Pwd = Global.AccountRepository.GetAccountPassword(login) };
            var factory = new DuplexChannelFactory<IAgent>(new InstanceContext(new AgentMonitor()), new NetTcpBinding(SecurityMode.None), new EndpointAddress(ApplicationSettings.UrlAgent));
            try
            {
                factory.CreateChannel().EnqueueBackupRequest(credentials, BackupType.Online | BackupType.AllDisk);
            }
            finally
            {
                // The request is sent; the agent's session stays busy with the backup, so a close
                // would wait for the whole run.
                factory.Abort();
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
