/*
 * Checks how the agent backs up Exchange databases. With no database selected it only warns. The
 * first run of a selected database uploads its .edb file and logs in full into one folder, later
 * runs upload only the new logs, and a canceled run leaves nothing recorded. The other two tests
 * pin down when a full backup is due, using an Agent subclass whose clock, full-backup task and
 * cancel point the test sets, and whose IsFull reaches the protected IsFullExchangeBackup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DorbeVex.Client.Library.Core;
using DorbeVex.Client.Library.Core.ServerBackup;
using DorbeVex.Client.Library.Core.TaskSheduler;
using DorbeVex.Client.Library.Core.User;
using DorbeVex.Client.Library.TaskSheduler;
using DorbeVex.Common;
using DorbeVex.Integration.Scheduler;
using DorbeVex.SAgent;
using DorbeVex.SAgent.Contracts;
using DorbeVex.Stubs;
using DorbeVex.Stubs.Exchange;
using Xunit;

namespace DorbeVex.Tests.Backup
{
    public class ExchangeBackupTests
    {
        /// <summary>
        /// The first Tuesday of a month, five minutes after two o'clock, so a full-backup task at
        /// two on Tuesdays is five minutes into its window.
        /// </summary>
        private static readonly DateTime Tuesday = new DateTime(2024, 1, 2, 2, 5, 0);

        [Fact]
        public void BacksUpTheSelectedDatabaseFullThenWhatExchangeLoggedSince()
        {
            using (var fixture = new AgentFixture())
            {
                // A random eight-character suffix keeps this database folder apart from those of
                // other runs.
                string name = "db-" + Guid.NewGuid().ToString("N").Substring(0, 8);
                string folder = Path.Combine(MailboxDatabase.Folder, name);
                string taskName = TaskService.GetExchangeTaskName(fixture.Login);
                try
                {
                    var agent = new ExchangeAgent();
                    var monitor = new Monitor();
                    agent.Connect(monitor);
                    agent.EnqueueBackupRequest(fixture.Credentials, BackupType.Exchange);
                    // No database is named for the login yet, so the run only warns.
                    Assert.True(monitor.Said("Warning: There are no Exchange Databases selected to backup at the moment."));

                    Directory.CreateDirectory(folder);
                    foreach (string file in new[] { name + ".edb", "E01.log", "E02.log" })
                        File.WriteAllText(Path.Combine(folder, file), file);
                    // Names the database in the login's selection file, which the next run picks
                    // up as the database to back up.
                    File.WriteAllText(Path.Combine(ApplicationSettings.CommonApplicationDataFolder, fixture.Login + "_Exchange"), name + Environment.NewLine);
                    using (var scheduler = new Scheduler())
                    {
                        Task task = scheduler.NewTask(taskName);
                        // The trigger's weekday is tomorrow's, so under the window tested below
                        // the task is not due today and the later runs stay incremental.
                        task.Triggers.Add(new Trigger { Kind = TriggerKind.MonthlyDow, Start = DateTime.Now, DayOfWeek = DateTime.Now.AddDays(1).DayOfWeek });
                        task.Save();
                    }
                    agent.EnqueueBackupRequest(fixture.Credentials, BackupType.Exchange);
                    Assert.True(monitor.Said("Info: Full backup of the database " + name));
                    Assert.Equal(new[] { name + ".edb", "E01.log", "E02.log" }, fixture.Versions().Select(v => v.Name));
                    // The full run puts the database file and both logs, in that order, into one
                    // shared folder under Exchange and the database name.
                    string full = fixture.Versions()[0].Folder;
                    Assert.All(fixture.Versions(), v => Assert.Equal(full, v.Folder));
                    Assert.StartsWith(Path.Combine("Exchange", name), full);
                    Assert.Equal(new[] { "FinishBackup", "StartBackup", "FinishBackup" }, fixture.Events(3).Select(e => e[3]));

                    File.WriteAllText(Path.Combine(folder, "E03.log"), "3");
                    File.WriteAllText(Path.Combine(folder, "E04.log"), "4");
                    // The overridden AssemblePackageAndUpload cancels the run when a package's
                    // first file is E04.log.
                    agent.CancelAt = "E04.log";
                    agent.EnqueueBackupRequest(fixture.Credentials, BackupType.Exchange);
                    Assert.True(monitor.Said("Info: Incremental backup of the database " + name));
                    // Taken after the canceled run, so the check below sees only what the next run
                    // adds.
                    int before = fixture.Versions().Count;

                    // The canceled run recorded nothing, so the next one backs up the same logs.
                    agent.CancelAt = null;
                    agent.EnqueueBackupRequest(fixture.Credentials, BackupType.Exchange);
                    // Both new logs appear again, so the canceled run kept no record of having
                    // sent them.
                    Assert.Equal(new[] { "E03.log", "E04.log" }, fixture.Versions().Skip(before).Select(v => v.Name));
                    // Incremental logs land in a folder other than the full backup's.
                    Assert.NotEqual(full, fixture.Versions().Last().Folder);
                    // The canceled and the finished run both announce an incremental backup, so
                    // the cancel did not turn the next run into a full one.
                    Assert.Equal(2, monitor.Messages.Count(m => m.Contains("Incremental backup of the database")));
                }
                finally
                {
                    // Removes the database folder and the scheduled task even when an assertion
                    // fails.
                    if (Directory.Exists(folder))
                        Directory.Delete(folder, true);
                    TaskService.DeleteTask(taskName);
                }
            }
        }

        [Fact]
        public void TheFullBackupTaskIsDueOnItsWeekdayOfTheFirstWeekForTenMinutes()
        {
            // Five and nine minutes past two both fall inside the ten minutes that start with the
            // task at two.
            foreach (DateTime now in new[] { Tuesday, Tuesday.AddMinutes(4) })
                Assert.True(IsFull(now, DayOfWeek.Tuesday, Recent(now)));
            // Ten minutes past two, one minute before two, and the same time a week later on the
            // second Tuesday all fall outside the window.
            foreach (DateTime now in new[] { Tuesday.AddMinutes(5), Tuesday.AddMinutes(-6), Tuesday.AddDays(7) })
                Assert.False(IsFull(now, DayOfWeek.Tuesday, Recent(now)));
            // A task set for Monday is not due on a Tuesday.
            Assert.False(IsFull(Tuesday, DayOfWeek.Monday, Recent(Tuesday)));
        }

        [Fact]
        public void AFullBackupIsDueWithoutATaskAfter31DaysOrWhenExchangeBackedUpLater()
        {
            // A Wednesday lies outside any Tuesday window, so only the missing task or the
            // database times can make these runs full.
            DateTime now = Tuesday.AddDays(1);
            // Without a full-backup task the run is full even though the last full backup is only
            // thirty days old.
            Assert.True(IsFull(now, null, Recent(now)));
            // Full times of 32 days ago pass the 31-day limit.
            Assert.True(IsFull(now, DayOfWeek.Tuesday, new ExchangeDatabase("db", now.AddDays(-32), now.AddDays(-32), now.AddDays(-1), now.AddDays(-1))));
            // The two full times differ: the second, two days ago, is later than the first, thirty
            // days ago, and that also forces a full run.
            Assert.True(IsFull(now, DayOfWeek.Tuesday, new ExchangeDatabase("db", now.AddDays(-30), now.AddDays(-2), now.AddDays(-1), now.AddDays(-1))));
            // The same holds for the incremental times: the second, an hour ago, is later than the
            // first, a day ago.
            Assert.True(IsFull(now, DayOfWeek.Tuesday, new ExchangeDatabase("db", now.AddDays(-30), now.AddDays(-30), now.AddDays(-1), now.AddHours(-1))));
        }

        /// <summary>
        /// A database whose last backups, full 30 days and incremental a day before now, Exchange
        /// and the client both know.
        /// </summary>
        private static ExchangeDatabase Recent(DateTime now)
        {
            return new ExchangeDatabase("db", now.AddDays(-30), now.AddDays(-30), now.AddDays(-1), now.AddDays(-1));
        }

        /// <summary>
        /// Whether the agent backs the database up in full at that time, with a full-backup task on
        /// that weekday at two o'clock (none when null).
        /// </summary>
        private static bool IsFull(DateTime now, DayOfWeek? fullBackupDay, ExchangeDatabase database)
        {
            // Now replaces the agent's clock. TaskHooked makes GetFullBackupTaskTime return
            // FullBackupTime, which stays null when no weekday is given.
            var agent = new ExchangeAgent { Now = now };
            if (fullBackupDay.HasValue)
                agent.FullBackupTime = new TaskTimeMonthlyDow(now.Date.AddHours(2), fullBackupDay.Value, default(DateTime));
            agent.TaskHooked = true;
            return agent.IsFull(database);
        }

        /// <summary>
        /// The agent at a given time with a given full-backup task, that cancels its run before
        /// uploading the named file.
        /// </summary>
        private sealed class ExchangeAgent : Agent
        {
            public DateTime? Now;
            public bool TaskHooked;
            public TaskTimeMonthlyDow FullBackupTime;
            public string CancelAt;

            protected override DateTime CurrentDate
            {
                // Falls back to the real clock when Now is unset, as in the backup test.
                get { return Now ?? base.CurrentDate; }
            }

            protected override TaskTimeMonthlyDow GetFullBackupTaskTime(Account acc)
            {
                return TaskHooked ? FullBackupTime : base.GetFullBackupTaskTime(acc);
            }

            protected override bool AssemblePackageAndUpload(IList<DataUnit> backupsetFiles)
            {
                // Only a package whose first file carries the CancelAt name is canceled; the base
                // upload still runs afterwards.
                if (backupsetFiles[0].Name == CancelAt)
                    CancelBackup();
                return base.AssemblePackageAndUpload(backupsetFiles);
            }

            public bool IsFull(ExchangeDatabase database)
            {
                // Passes no account; with TaskHooked set, the overridden GetFullBackupTaskTime
                // ignores its account.
                return IsFullExchangeBackup(null, database);
            }
        }
    }
}
