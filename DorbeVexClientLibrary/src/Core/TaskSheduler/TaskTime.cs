using System;
using DorbeVex.Common;
using DorbeVex.Integration.Scheduler;

namespace DorbeVex.Client.Library.Core.TaskSheduler
{
    /// <summary>
    /// When a scheduled backup runs: the scheduler's trigger, and the end time that the backup's
    /// program gets in its parameters.
    /// </summary>
    public abstract class TaskTimeBase
    {
        protected TaskTimeBase(DateTime startTime, DateTime endTime)
        {
            StartTime = startTime;
            EndTime = endTime;
        }

        public DateTime StartTime { get; private set; }

        public DateTime EndTime { get; private set; }

        internal abstract Trigger CreateTrigger();

        internal string Parameters
        {
            get
            {
                return EndTime == default(DateTime) ? string.Empty
                    : string.Format("/{0}={1}", ApplicationSettings.EndTimeParameter, EndTime.ToString(ApplicationSettings.EndTimeFormat));
            }
        }
    }

    public class TaskTimeDaily : TaskTimeBase
    {
        public TaskTimeDaily(DateTime startTime, string timeFormat, DateTime endTime)
            : base(startTime, endTime)
        {
        }

        internal override Trigger CreateTrigger()
        {
            return new Trigger { Kind = TriggerKind.Daily, Start = StartTime, Interval = 1 };
        }
    }

    public class TaskTimeHourly : TaskTimeBase
    {
        private readonly int hours;

        public TaskTimeHourly(int hours)
            : base(DateTime.Now, default(DateTime))
        {
            this.hours = hours;
        }

        internal override Trigger CreateTrigger()
        {
            return new Trigger { Kind = TriggerKind.Hourly, Start = StartTime, Interval = hours };
        }
    }
}
