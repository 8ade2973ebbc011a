/*
 * Sets up and tears down what the agent tests share. AgentFixture starts a StandIn server with one
 * account under a fresh login, writes random local files and reads back what the server recorded:
 * stored versions, events and mailed reports. Dispose removes the server, the files and the
 * per-login traces the agent leaves behind. Monitor receives the agent's callbacks and keeps
 * statuses and messages under locks. Its static Until is the polling wait both classes use for
 * asynchronous results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using DorbeVex.Common;
using DorbeVex.SAgent;
using DorbeVex.SAgent.Contracts;
using DorbeVex.Stubs;

namespace DorbeVex.Tests.Backup
{
    /// <summary>
    /// An account of its own on a stand-in server started for the test, and a folder of local files.
    /// </summary>
    public sealed class AgentFixture : IDisposable
    {
        /// <summary>
        /// Backup type of a full request; the agent prints it as "Online, AllDisk, Smart", the flag
        /// names joined by commas.
        /// </summary>
        public const BackupType OnlineBackup = BackupType.Online | BackupType.AllDisk | BackupType.Smart;
        /// <summary>
        /// A fresh login per fixture keeps tests from sharing an account, and Dispose removes the
        /// files, config entry and database row named after it.
        /// </summary>
        public readonly string Login = "agent-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
        /// <summary>
        /// A fixed seed, so a fixture writes the same bytes on every run while each file still
        /// differs from the next.
        /// </summary>
        private readonly Random random = new Random(5);

        public AgentFixture(long space = 1L << 30)
        {
            // One '|'-separated account line: the login, the password "pw" that Credentials sends
            // (the password fault rewrites this "|pw|"), and space as the fourth field, the quota
            // in bytes (1L << 30 = 1,073,741,824 by default).
            Server = new StandIn(Login + "|pw|2099-12-31|" + space + "|" + Login + "|yes");
            Folder = Path.Combine(Path.GetTempPath(), "files-" + Guid.NewGuid().ToString("N"));
            // The e-mail report reads its template from the agent's folder, as the README's start command sets it.
            Environment.CurrentDirectory = Path.GetDirectoryName(typeof(Agent).Assembly.Location);
        }

        public StandIn Server { get; private set; }

        public string Folder { get; private set; }

        public Credentials Credentials
        {
            get { return new Credentials { Name = Login, Pwd = "pw" }; }
        }

        /// <summary>
        /// Writes size random bytes at name, a path relative to Folder whose subfolders are made
        /// first, e.g. "a/one.txt" creates Folder/a; returns the full path that stored versions are
        /// compared with.
        /// </summary>
        public string File(string name, int size)
        {
            string path = Path.Combine(Folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var data = new byte[size];
            random.NextBytes(data);
            System.IO.File.WriteAllBytes(path, data);
            return path;
        }

        public List<StoredVersion> Versions()
        {
            return Server.Server.Store.Versions().ToList();
        }

        /// <summary>
        /// The events recorded for the account, each split into its fields, once there are at least count of them.
        /// </summary>
        public List<string[]> Events(int count)
        {
            string path = Path.Combine(Server.Folder, "events.txt");
            List<string[]> events = null;
            // The lambda assigns events on each poll, so the list from the last poll is returned
            // and may hold more than count; a missing file counts as no events.
            Monitor.Until(() => (events = System.IO.File.Exists(path) ? System.IO.File.ReadAllLines(path).Select(l => l.Split('|')).ToList() : new List<string[]>()).Count >= count);
            return events;
        }

        public string[] Mails()
        {
            string outbox = Path.Combine(Server.Folder, "outbox");
            // Each mailed report is a file in the outbox, read in name order; no outbox means no
            // mail rather than an error.
            return Directory.Exists(outbox) ? Directory.GetFiles(outbox).OrderBy(f => f).Select(System.IO.File.ReadAllText).ToArray() : new string[0];
        }

        public void Dispose()
        {
            // The server goes first, then the local files and what the agent kept for the login:
            // two .db files and two marker files in the common data folder, the saved config
            // entry, the Accounts row and the cache folder.
            Server.Dispose();
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
            foreach (string file in new[] { "S" + Login + ".db", "R" + Login + ".db", Login + "_Last_Self_Healing", Login + "_Exchange" })
                System.IO.File.Delete(Path.Combine(ApplicationSettings.CommonApplicationDataFolder, file));
            Config.Instance.Logins.Remove(Login);
            Config.Instance.Save();
            DorbeVex.Common.DB.DB.Config().ExecuteNonQuery("DELETE FROM Accounts WHERE Login = ?", Login);
            string cache = Path.Combine(ApplicationSettings.CacheFolderDefault, Login);
            if (Directory.Exists(cache))
                Directory.Delete(cache, true);
        }
    }

    /// <summary>
    /// A monitor of the agent that keeps what it is told.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public sealed class Monitor : IAgentMonitor
    {
        /// <summary>
        /// Callbacks may arrive on several threads at once (ConcurrencyMode.Multiple), so each list
        /// is used under its own lock and ProgressCount through Interlocked.
        /// </summary>
        public readonly List<AgentStatus> Statuses = new List<AgentStatus>();
        public readonly List<string> Messages = new List<string>();
        public int ProgressCount;

        public void Progress(string file, long current, long total, string status)
        {
            Interlocked.Increment(ref ProgressCount);
        }

        public void Notify(MessageType messageType, string message)
        {
            // Stored as "Type: message", e.g. "Info: 5 file(s) uploaded", which Said matches by
            // substring.
            lock (Messages)
                Messages.Add(messageType + ": " + message);
        }

        public void StatusChanged(AgentStatus status)
        {
            lock (Statuses)
                Statuses.Add(status);
        }

        public void Ping()
        {
        }

        public bool Said(string text)
        {
            lock (Messages)
                return Messages.Any(m => m.Contains(text));
        }

        /// <summary>
        /// Waits until the agent has gone back to Idle as often as given.
        /// </summary>
        public void UntilIdle(int runs)
        {
            Until(() => { lock (Statuses) return Statuses.Count(s => s == AgentStatus.Idle) >= runs; });
        }

        public static void Until(Func<bool> condition)
        {
            // Polls every 50 ms for up to 90 seconds, then throws TimeoutException; the condition
            // is checked before the clock, so one that turns true at the deadline still passes.
            DateTime end = DateTime.Now.AddSeconds(90);
            while (!condition())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException();
                Thread.Sleep(50);
            }
        }
    }
}
