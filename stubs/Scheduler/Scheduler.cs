// Stand-in for the Windows Task Scheduler, which these machines lack. It is not part of this build
// yet: it holds what the agent calls, and each call says so.
using System;

namespace DorbeVex.Integration.Scheduler
{
    public class Trigger
    {
    }

    public class TriggerList
    {
        public Trigger this[int index]
        {
            get { throw new NotSupportedException(Scheduler.NotAvailable); }
        }
    }

    public class Task
    {
        public TriggerList Triggers { get; private set; }

        public string Parameters { get; private set; }
    }

    public class Scheduler : IDisposable
    {
        internal const string NotAvailable = "The task scheduler is not available yet.";

        public Task OpenTask(string name)
        {
            throw new NotSupportedException(NotAvailable);
        }

        public void Dispose()
        {
        }
    }
}
