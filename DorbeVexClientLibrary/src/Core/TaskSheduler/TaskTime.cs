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

        /// <summary>
        /// The task time of a scheduler trigger, with the end time from the task's parameters;
        /// null for a kind of trigger that no task time makes. A monthly time starts today at the
        /// trigger's time of day, as the end time is read, so that a run can be matched to it.
        /// </summary>
        public static TaskTimeBase CreateTaskTime(Trigger trigger, string parameters)
        {
            DateTime endTime = ApplicationSettings.GetEndTimeFromString(parameters);
            switch (trigger.Kind)
            {
                case TriggerKind.Daily:
                    return new TaskTimeDaily(trigger.Start, ApplicationSettings.TimeFormat, endTime);
                case TriggerKind.Hourly:
                    return new TaskTimeHourly(trigger.Interval);
                case TriggerKind.MonthlyDow:
                    return new TaskTimeMonthlyDow(DateTime.Today + trigger.Start.TimeOfDay, trigger.DayOfWeek, endTime);
                default:
                    return null;
            }
        }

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

    /// <summary>
    /// Once a month, on the first given day of the week at the start time.
    /// </summary>
    public class TaskTimeMonthlyDow : TaskTimeBase
    {
        public TaskTimeMonthlyDow(DateTime startTime, DayOfWeek dayOfWeek, DateTime endTime)
            : base(startTime, endTime)
        {
            DayOfWeek = dayOfWeek;
        }

        public DayOfWeek DayOfWeek { get; private set; }

        internal override Trigger CreateTrigger()
        {
            return new Trigger { Kind = TriggerKind.MonthlyDow, Start = StartTime, Interval = 1, DayOfWeek = DayOfWeek };
        }
    }

    public static class TaskTimeWeekly
    {
        /// <summary>
        /// The day's number counted from Sunday as 1 to Saturday as 7.
        /// </summary>
        public static int GetOneDayNumber(DayOfWeek day)
        {
            return (int)day + 1;
        }
    }
}
