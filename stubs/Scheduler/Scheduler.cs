// Stand-in for the Windows Task Scheduler, which these machines lack: tasks are kept as files
// (name, program, parameters, creator, run-as account, triggers) in a folder of the machine's
// common data folder. It stores and reads tasks; it does not run them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace DorbeVex.Integration.Scheduler
{
    public class SchedulerException : Exception
    {
        public SchedulerException(string message)
            : base(message)
        {
        }
    }

    public enum TriggerKind
    {
        Daily,
        Hourly,
        Weekly,
        MonthlyDow
    }

    /// <summary>
    /// When a task runs: from Start, every Interval days (Daily, Weekly) or hours (Hourly), on
    /// DayOfWeek (Weekly, MonthlyDow).
    /// </summary>
    public class Trigger
    {
        public TriggerKind Kind { get; set; }
        public DateTime Start { get; set; }
        public int Interval { get; set; }
        public DayOfWeek DayOfWeek { get; set; }

        internal string Write()
        {
            return string.Join(";", Kind, Start.ToString("o", CultureInfo.InvariantCulture), Interval, DayOfWeek);
        }

        internal static Trigger Read(string text)
        {
            string[] f = text.Split(';');
            return new Trigger
            {
                Kind = (TriggerKind)Enum.Parse(typeof(TriggerKind), f[0]),
                Start = DateTime.Parse(f[1], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
                Interval = int.Parse(f[2], CultureInfo.InvariantCulture),
                DayOfWeek = (DayOfWeek)Enum.Parse(typeof(DayOfWeek), f[3])
            };
        }
    }

    public class TriggerList : List<Trigger>
    {
    }

    public class Task
    {
        private readonly string path;

        internal Task(string folder, string name)
        {
            Name = name;
            path = Path.Combine(folder, name + ".task");
            Triggers = new TriggerList();
            ApplicationName = Parameters = Creator = RunAs = string.Empty;
        }

        public string Name { get; private set; }
        public string ApplicationName { get; set; }
        public string Parameters { get; set; }
        public string Creator { get; set; }
        public string RunAs { get; set; }
        public TriggerList Triggers { get; private set; }

        public void Save()
        {
            var lines = new List<string> { "Name=" + Name, "ApplicationName=" + ApplicationName, "Parameters=" + Parameters, "Creator=" + Creator, "RunAs=" + RunAs };
            lines.AddRange(Triggers.Select(t => "Trigger=" + t.Write()));
            File.WriteAllLines(path, lines);
        }

        internal static Task Load(string folder, string name)
        {
            var task = new Task(folder, name);
            foreach (string line in File.ReadAllLines(task.path))
            {
                string[] pair = line.Split(new[] { '=' }, 2);
                switch (pair[0])
                {
                    case "ApplicationName": task.ApplicationName = pair[1]; break;
                    case "Parameters": task.Parameters = pair[1]; break;
                    case "Creator": task.Creator = pair[1]; break;
                    case "RunAs": task.RunAs = pair[1]; break;
                    case "Trigger": task.Triggers.Add(Trigger.Read(pair[1])); break;
                }
            }
            return task;
        }
    }

    public class Scheduler : IDisposable
    {
        /// <summary>
        /// The folder of the tasks: "Tasks" in the machine's common data folder.
        /// </summary>
        public static readonly string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Tasks");

        public Scheduler()
        {
            Directory.CreateDirectory(Folder);
        }

        public Task NewTask(string name)
        {
            return new Task(Folder, name);
        }

        /// <summary>
        /// The task of that name, or null when there is none.
        /// </summary>
        public Task OpenTask(string name)
        {
            return File.Exists(Path.Combine(Folder, name + ".task")) ? Task.Load(Folder, name) : null;
        }

        public void DeleteTask(string name)
        {
            File.Delete(Path.Combine(Folder, name + ".task"));
        }

        public void Dispose()
        {
        }
    }
}
