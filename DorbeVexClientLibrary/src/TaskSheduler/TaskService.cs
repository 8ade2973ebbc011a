// The task scheduler is not part of this build yet: these types hold what the agent calls, and
// each call says so.
using System;
using DorbeVex.Integration.Scheduler;
using VALSAFEN.Contracts.Infiniscale.BackupPolicy;

namespace DorbeVex.Client.Library.TaskSheduler
{
    public class WindowsCredentials
    {
        public WindowsCredentials(string user, string password)
        {
        }
    }

    public static class TaskService
    {
        private const string NotAvailable = "The task scheduler is not available yet.";

        public static string GetExchangeTaskName(string login)
        {
            throw new NotSupportedException(NotAvailable);
        }

        public static void RefreshOnlineBackupTask(string login, AccountBackupPolicyInfo policy, WindowsCredentials credentials)
        {
            throw new NotSupportedException(NotAvailable);
        }
    }
}

namespace DorbeVex.Client.Library.Core.TaskSheduler
{
    public abstract class TaskTimeBase
    {
        public static TaskTimeBase CreateTaskTime(Trigger trigger, string parameters)
        {
            throw new NotSupportedException("The task scheduler is not available yet.");
        }
    }

    public class TaskTimeWeekly : TaskTimeBase
    {
        /// <summary>
        /// The day's number counted from Sunday as 1 to Saturday as 7.
        /// </summary>
        public static int GetOneDayNumber(DayOfWeek day)
        {
            return (int)day + 1;
        }
    }

    public class TaskTimeMonthlyDow : TaskTimeBase
    {
        public DateTime StartTime { get; private set; }

        public DayOfWeek DayOfWeek { get; private set; }
    }
}
