/*
 * Tests the agent's request queue and its monitors. Some tests call an Agent object directly, and
 * others go through Program.Host over net.tcp channels built by Connect. In both cases a Monitor
 * takes the callbacks, and results are read from it and from what AgentFixture finds on the
 * server. HeldAgent blocks each package until the test sets Release, so the queue tests can act
 * while a run is under way. Decrypt undoes the storage format so stored content can be compared
 * with the local files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DorbeVex.Client.Library.Core;
using DorbeVex.Client.Library.Core.User;
using DorbeVex.Client.Library.Repositories;
using DorbeVex.Common;
using DorbeVex.SAgent;
using DorbeVex.SAgent.Contracts;
using DorbeVex.Stubs;
using Ionic.Zip;
using Xunit;

namespace DorbeVex.Tests.Backup
{
    public class AgentTests
    {
        [Fact]
        public void BacksUpTheBackupSetAndThenWhatChanged()
        {
            using (var fixture = new AgentFixture())
            {
                // Five files of 3000, 500, 2 << 20 = 2,097,152, 4000 and 1500 bytes, 2,106,152 in
                // all, which BackupsetSize must report.
                string[] files = { fixture.File("a/one.txt", 3000), fixture.File("a/two.txt", 500), fixture.File("a/big.bin", 2 << 20), fixture.File("b/three.doc", 4000), fixture.File("single.txt", 1500) };
                // single.txt enters the set as a single file; a and b enter as folders whose
                // contents all count.
                OnlineBackupRepository.Save(fixture.Login, new List<string> { files[4] }, new List<string> { Path.Combine(fixture.Folder, "a"), Path.Combine(fixture.Folder, "b") });
                Assert.Equal(files.Sum(f => new FileInfo(f).Length), BackupsetRepository.BackupsetSize(fixture.Login, BackupOption.Everything));
                var agent = new Agent();
                var monitor = new Monitor();
                Assert.True(agent.Connect(monitor));

                // The assertions that follow rely on this direct call returning only after the run
                // is over and the agent is Idle again.
                agent.EnqueueBackupRequest(fixture.Credentials, AgentFixture.OnlineBackup);
                Assert.Equal(new[] { AgentStatus.Running, AgentStatus.Idle }, monitor.Statuses);
                Assert.True(monitor.ProgressCount > 0);
                Assert.True(monitor.Said("Info: 5 file(s) uploaded"));
                List<StoredVersion> versions = fixture.Versions();
                Assert.Equal(files.OrderBy(f => f), versions.Select(v => Path.Combine(v.Folder, v.Name)).OrderBy(f => f));
                foreach (StoredVersion version in versions)
                    Assert.Equal(File.ReadAllBytes(Path.Combine(version.Folder, version.Name)), Decrypt(version.StoredPath, fixture.Login));
                // Files matching *.pkg.* under storage must be gone once the run ends.
                Assert.Empty(Directory.GetFiles(Path.Combine(fixture.Server.Folder, "storage"), "*.pkg.*", SearchOption.AllDirectories));
                List<string[]> events = fixture.Events(2);
                Assert.Equal(new[] { "StartBackup", "FinishBackup" }, events.Select(e => e[3]));
                // FinishBackup fields 7, 11 and 13: 5 backed up, 0 unchanged, 5 in all; the second
                // run's field 11 becomes 5, and the quota test reads 2 backed up of 3.
                Assert.Equal(new[] { "5", "0", "5" }, new[] { events[1][7], events[1][11], events[1][13] });
                Assert.Contains("Backed UP: 5", fixture.Mails().Single());

                string reupload = Path.Combine(fixture.Server.Folder, "reupload.txt");
                // One line naming files[1] for this login. After the next run the file is emptied
                // and files[1] has a second version, though the run still reports all 5 unchanged.
                File.WriteAllText(reupload, fixture.Login + "|7|" + files[1] + Environment.NewLine);
                agent.EnqueueBackupRequest(fixture.Credentials, AgentFixture.OnlineBackup);
                Assert.True(monitor.Said("Info: 5 file(s) unchanged"));
                Assert.Equal(new[] { 1, 1, 1, 1, 2 }, fixture.Versions().GroupBy(v => v.Name).Select(g => g.Count()).OrderBy(n => n));
                Assert.Empty(File.ReadAllLines(reupload));
                Assert.Equal("5", fixture.Events(4)[3][11]);

                File.AppendAllText(files[0], "changed");
                // Appending changes the size and the content, and moving the write time a minute
                // on makes it differ from the time recorded at the last run.
                File.SetLastWriteTime(files[0], DateTime.Now.AddMinutes(1));
                agent.EnqueueBackupRequest(fixture.Credentials, AgentFixture.OnlineBackup);
                Assert.True(monitor.Said("Info: 4 file(s) unchanged"));
                // The last version is the changed one.txt, and its BaselineId points at the only
                // earlier version with the same name.
                StoredVersion delta = fixture.Versions().Last();
                Assert.Equal(files[0], Path.Combine(delta.Folder, delta.Name));
                Assert.Equal(fixture.Versions().Single(v => v.Id < delta.Id && v.Name == delta.Name).Id, delta.BaselineId);
            }
        }

        [Fact]
        public void ServesItsMonitorsOverNetTcp()
        {
            using (ServiceHost host = Program.Host(new Agent()))
            {
                var monitor = new Monitor();
                var other = new Monitor();
                // Two clients, each with its own Monitor. Connect asserts that the first Connect
                // of each succeeds; a second Connect on the same channel must return false.
                IAgent agent = Connect(monitor);
                IAgent otherAgent = Connect(other);
                Assert.False(otherAgent.Connect());
                var expired = new Credentials { Name = "expired@example.com", Pwd = "pw" };

                // The end time is moved one day on; still past, the request is dropped unrun.
                agent.EnqueueBackupRequest(expired, AgentFixture.OnlineBackup, DateTime.Now.AddDays(-2));
                monitor.UntilIdle(1);
                // The other client's monitor also hears of the request.
                Monitor.Until(() => other.Said("Info: Online, AllDisk, Smart backup of expired@example.com requested."));
                Assert.Equal(AgentStatus.Idle, agent.GetStatus());
                // No sign-in was tried, since the request was dropped before running.
                Assert.False(monitor.Said("Signing in"));

                Assert.True(otherAgent.Disconnect());
                // Disconnect succeeds once per connection; the second call finds nothing to
                // remove.
                Assert.False(otherAgent.Disconnect());
                agent.EnqueueBackupRequest(expired, BackupType.Online, DateTime.Now.AddDays(-2));
                monitor.UntilIdle(2);
                // Only the first client hears both requests; the other was disconnected before the
                // second one.
                Monitor.Until(() => monitor.Messages.Count == 2);
                Assert.Single(other.Messages);
            }
        }

        [Fact]
        public void DropsAMonitorWhoseChannelIsGone()
        {
            var served = new Agent();
            using (ServiceHost host = Program.Host(served))
            {
                var monitor = new Monitor();
                IAgent gone = Connect(new Monitor());
                IAgent agent = Connect(monitor);
                ((ICommunicationObject)gone).Abort();
                var expired = new Credentials { Name = "expired@example.com", Pwd = "pw" };

                agent.EnqueueBackupRequest(expired, AgentFixture.OnlineBackup, DateTime.Now.AddDays(-2));
                monitor.UntilIdle(1);
                // After the first run only one monitor remains: the aborted one was dropped, and
                // the second request must still complete.
                Assert.Equal(1, served.MonitorsCount);
                agent.EnqueueBackupRequest(expired, AgentFixture.OnlineBackup, DateTime.Now.AddDays(-2));
                monitor.UntilIdle(2);
            }
        }

        [Fact]
        public void ALaterRequestTakesNothingOverFromAnEarlierOne()
        {
            using (var fixture = new AgentFixture())
            {
                string file = fixture.File("one.txt", 100);
                OnlineBackupRepository.Save(fixture.Login, new List<string> { file }, new List<string>());
                var agent = new Agent();
                var monitor = new Monitor();
                agent.Connect(monitor);
                agent.EnqueueBackupRequest(fixture.Credentials, AgentFixture.OnlineBackup);
                File.AppendAllText(file, "changed");
                File.SetLastWriteTime(file, DateTime.Now.AddMinutes(1));

                // A request of no backup type backs up nothing, and its end time passes after it.
                agent.EnqueueBackupRequest(fixture.Credentials, BackupType.Online, DateTime.Now.AddSeconds(2));
                // Only the first run's version exists; the second request stored nothing for the
                // changed file.
                Assert.Single(fixture.Versions());
                Monitor.Until(() => monitor.Said("was come"));

                agent.EnqueueBackupRequest(fixture.Credentials, AgentFixture.OnlineBackup);
                // The third request must run in full rather than be canceled by the second one's
                // end time, storing the changed file as a second version.
                Assert.DoesNotContain(AgentStatus.Cancel, monitor.Statuses);
                Assert.Equal(2, fixture.Versions().Count);
            }
        }

        [Fact]
        public void ARequestWhilePausedOrCancelingWaitsInTheQueue()
        {
            using (var fixture = new AgentFixture())
            {
                OnlineBackupRepository.Save(fixture.Login, new List<string> { fixture.File("one.txt", 100) }, new List<string>());
                var agent = new HeldAgent();
                var monitor = new Monitor();
                agent.Connect(monitor);
                Task first = Task.Run(() => agent.EnqueueBackupRequest(fixture.Credentials, AgentFixture.OnlineBackup));
                // Held is set once the first run reaches its first package, which then waits for
                // Release.
                Assert.True(agent.Held.Wait(60000));

                agent.PauseBackup();
                // Run on a task with a bound, since a request that blocked while paused would hang
                // the test; the agent must stay Paused.
                Assert.True(Task.Run(() => agent.EnqueueBackupRequest(fixture.Credentials, AgentFixture.OnlineBackup)).Wait(10000));
                Assert.Equal(AgentStatus.Paused, agent.GetStatus());
                agent.CancelBackup();
                agent.EnqueueBackupRequest(fixture.Credentials, AgentFixture.OnlineBackup);
                // With the package still held, queuing another request leaves Cancel as the
                // status.
                Assert.Equal(AgentStatus.Cancel, agent.GetStatus());

                agent.Release.Set();
                Assert.True(first.Wait(60000));
                // Once released, the first run ends, and its four statuses are the only ones
                // recorded by then.
                Assert.Equal(new[] { AgentStatus.Running, AgentStatus.Paused, AgentStatus.Cancel, AgentStatus.Idle }, monitor.Statuses);
            }
        }

        [Fact]
        public void APauseAtTheEndOfARunDoesNotHoldTheNext()
        {
            using (var fixture = new AgentFixture())
            {
                OnlineBackupRepository.Save(fixture.Login, new List<string> { fixture.File("one.txt", 100) }, new List<string>());
                var agent = new HeldAgent { PauseAfterUpload = true };
                var monitor = new Monitor();
                agent.Connect(monitor);
                // Release is set up front, so HeldAgent never blocks here and only pauses itself
                // after the package.
                agent.Release.Set();
                agent.EnqueueBackupRequest(fixture.Credentials, AgentFixture.OnlineBackup);
                // Cleared after the first run so that the second one does not pause itself.
                agent.PauseAfterUpload = false;

                Assert.True(Task.Run(() => agent.EnqueueBackupRequest(fixture.Credentials, AgentFixture.OnlineBackup)).Wait(60000));
                // The first run goes from Paused to Idle; the second, not held by that pause, runs
                // to Idle.
                Assert.Equal(new[] { AgentStatus.Running, AgentStatus.Paused, AgentStatus.Idle, AgentStatus.Running, AgentStatus.Idle }, monitor.Statuses);
            }
        }

        [Fact]
        public void KeepsPingingWhenAMonitorsPingFails()
        {
            var agent = new Agent();
            var next = new PingMonitor();
            agent.Connect(new PingMonitor { Fails = true });
            agent.Connect(next);
            // The pinging timer is private; reflection reaches it, and Change(0, Timeout.Infinite)
            // fires it once, right away, instead of waiting for its period.
            var timer = (Timer)typeof(Agent).GetField("timerMonitorsPinging", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(agent);
            timer.Change(0, Timeout.Infinite);
            Monitor.Until(() => next.Pings > 0);
            // The failing ping neither kept the next monitor from being pinged nor, by this point,
            // removed either monitor.
            Assert.Equal(2, agent.MonitorsCount);
        }

        /// <summary>
        /// An agent that holds its first package until released, and can pause itself after each.
        /// </summary>
        private sealed class HeldAgent : Agent
        {
            /// <summary>
            /// A ManualResetEventSlim stays set, so once Release is set every later package passes
            /// straight through.
            /// </summary>
            public readonly ManualResetEventSlim Held = new ManualResetEventSlim(), Release = new ManualResetEventSlim();
            public bool PauseAfterUpload;

            protected override bool AssemblePackageAndUpload(IList<DataUnit> backupsetFiles)
            {
                Held.Set();
                Release.Wait();
                bool uploaded = base.AssemblePackageAndUpload(backupsetFiles);
                if (PauseAfterUpload)
                    PauseBackup();
                return uploaded;
            }
        }

        private sealed class PingMonitor : IAgentMonitor
        {
            public bool Fails;
            public int Pings;

            public void Progress(string file, long current, long total, string status) { }

            public void Notify(MessageType messageType, string message) { }

            public void StatusChanged(AgentStatus status) { }

            public void Ping()
            {
                if (Fails)
                    throw new FaultException("The monitor failed.");
                Pings++;
            }
        }

        private static IAgent Connect(Monitor monitor)
        {
            // The InstanceContext carries the monitor that takes the agent's callbacks over the
            // duplex channel, on an unsecured net.tcp binding to the agent's URL.
            var factory = new DuplexChannelFactory<IAgent>(new InstanceContext(monitor), new NetTcpBinding(SecurityMode.None), new EndpointAddress(ApplicationSettings.UrlAgent));
            IAgent agent = factory.CreateChannel();
            Assert.True(agent.Connect());
            return agent;
        }

        /// <summary>
        /// The file that a stored version holds: AES with the account's key, then a zip of one entry.
        /// </summary>
        private static byte[] Decrypt(string path, string login)
        {
            byte[] key = Encoding.UTF8.GetBytes(new Account(login, "pw", null).EncKey());
            var zip = new MemoryStream();
            // Key and IV come from the account's EncKey: SHA-256 of its UTF-8 bytes gives a
            // 32-byte key, and MD5 gives the 16-byte IV that AES's block size needs.
            using (var crypto = new CryptoStream(File.OpenRead(path), new RijndaelManaged().CreateDecryptor(SHA256.Create().ComputeHash(key), MD5.Create().ComputeHash(key)), CryptoStreamMode.Read))
                crypto.CopyTo(zip);
            zip.Position = 0;
            var file = new MemoryStream();
            using (ZipFile archive = ZipFile.Read(zip))
                archive.Entries.Single().Extract(file);
            return file.ToArray();
        }
    }
}
