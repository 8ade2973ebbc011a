using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using DorbeVex.Client.Library.AppServices;
using DorbeVex.Client.Library.Core;
using DorbeVex.Client.Library.Core.Backup;
using DorbeVex.Client.Library.Core.User;
using DorbeVex.Client.Library.Repositories;
using DorbeVex.Client.Library.Tools.Internet;
using DorbeVex.SAgent;
using DorbeVex.SAgent.Contracts;
using Xunit;

namespace DorbeVex.Tests.Backup
{
    public class BackupRuleTests
    {
        [Fact]
        public void FilesOverTheQuotaFailAndTheReportListsThem()
        {
            using (var fixture = new AgentFixture(10000))
            {
                fixture.File("set/a.txt", 3000);
                fixture.File("set/b.txt", 4000);
                string over = fixture.File("set/c.bin", 6000);
                OnlineBackupRepository.Save(fixture.Login, new List<string>(), new List<string> { Path.Combine(fixture.Folder, "set") });
                var agent = new Agent();
                var monitor = new Monitor();
                agent.Connect(monitor);

                agent.EnqueueBackupRequest(new Credentials { Name = fixture.Login, Pwd = "wrong" }, AgentFixture.OnlineBackup);
                Assert.True(monitor.Said("Warning: Wrong login or password."));
                Assert.Empty(fixture.Mails());

                agent.EnqueueBackupRequest(fixture.Credentials, AgentFixture.OnlineBackup);
                Assert.True(monitor.Said("Warning: 1 file(s) failed (5.859 KB)."));
                Assert.Equal(new[] { "a.txt", "b.txt" }, fixture.Versions().Select(v => v.Name));
                Assert.Contains("<td valign=\"top\">" + over + "</td>    <td valign=\"top\">The file does not fit in the account's space.</td>", fixture.Mails().Single());
                string[] finish = fixture.Events(2)[1];
                Assert.Equal(new[] { "FinishBackup", "2", "1", "6000", "3" }, new[] { finish[3], finish[7], finish[9], finish[10], finish[13] });
            }
        }

        [Fact]
        public void PackagesAreCutByFileCountAndBeforeALargeFile()
        {
            using (var fixture = new AgentFixture())
            {
                for (int i = 0; i < 150; i++)
                    fixture.File("many/" + i + ".txt", 10);
                fixture.File("many/large.bin", 1200 * 1024);
                OnlineBackupRepository.Save(fixture.Login, new List<string>(), new List<string> { Path.Combine(fixture.Folder, "many") });
                var agent = new PackageRecorder();

                agent.EnqueueBackupRequest(fixture.Credentials, AgentFixture.OnlineBackup);
                Assert.Equal(new[] { 100, 50, 1 }, agent.Packages);
                Assert.Equal(151, fixture.Versions().Count);
            }
        }

        [Fact]
        public void APacketStoredShortFailsItsFileWithASizeMismatch()
        {
            using (var fixture = new AgentFixture())
            {
                string path = fixture.File("short.txt", 2000);
                OnlineBackupRepository.Save(fixture.Login, new List<string> { path }, new List<string>());
                Account account = new AccountService().Authenticate(new UserCredentials(fixture.Login, "pw"));
                var results = new BackupResultsAccumulator(account);

                Assert.Throws<CloudException>(() => new ShortCloud(account, results).UploadBackupsetFiles(new List<DataUnit> { new BackupsetFile(path) }, new Subscriber()));
                Assert.StartsWith("Size mismatch", results.FilesErrors.Keys.Single());
                Assert.Equal(new[] { path }, results.FilesErrors.Values.Single());
                Assert.Empty(fixture.Versions());
            }
        }

        [Fact]
        public void ARunPausesResumesAndIsCanceled()
        {
            using (var fixture = new AgentFixture())
            {
                fixture.File("large/file.bin", 24 << 20);
                OnlineBackupRepository.Save(fixture.Login, new List<string>(), new List<string> { Path.Combine(fixture.Folder, "large") });
                var agent = new Agent();
                var monitor = new Monitor();
                agent.Connect(monitor);

                Task run = Task.Run(() => agent.EnqueueBackupRequest(fixture.Credentials, AgentFixture.OnlineBackup));
                Monitor.Until(() => monitor.ProgressCount > 0);
                agent.PauseBackup();
                Thread.Sleep(500);
                int paused = monitor.ProgressCount;
                Thread.Sleep(500);
                Assert.Equal(paused, monitor.ProgressCount);
                agent.ResumeBackup();
                Monitor.Until(() => monitor.ProgressCount > paused);
                agent.CancelBackup();
                Assert.True(run.Wait(TimeSpan.FromSeconds(60)));

                Assert.Equal(new[] { AgentStatus.Running, AgentStatus.Paused, AgentStatus.Running, AgentStatus.Cancel, AgentStatus.Idle }, monitor.Statuses);
                Assert.True(monitor.Said("Warning: The backup was canceled."));
                Assert.Equal("CanceledBackup", fixture.Events(2)[1][3]);
                Assert.Empty(fixture.Versions());
                Assert.Contains("Backup was canceled", fixture.Mails().Single());
            }
        }

        /// <summary>
        /// Records the files of each package that the agent uploads.
        /// </summary>
        private sealed class PackageRecorder : Agent
        {
            public readonly List<int> Packages = new List<int>();

            protected override bool AssemblePackageAndUpload(IList<DataUnit> backupsetFiles)
            {
                Packages.Add(backupsetFiles.Count);
                return base.AssemblePackageAndUpload(backupsetFiles);
            }
        }

        /// <summary>
        /// Declares one byte less than each packet holds, so that the server keeps one byte less.
        /// </summary>
        private sealed class ShortCloud : Cloud
        {
            public ShortCloud(Account account, BackupResultsAccumulator accumulator)
                : base(account, accumulator)
            {
            }

            protected override CloudPackage GetNewCloudPackage(List<BackupsetFile> backupsetFilesToProcess)
            {
                return new ShortPackage(this, backupsetFilesToProcess);
            }

            private sealed class ShortPackage : CloudPackage
            {
                public ShortPackage(Cloud cloud, List<BackupsetFile> files)
                    : base(cloud, files)
                {
                }

                protected override HttpWebRequest BuildUploadRequest(int length, long offset)
                {
                    HttpWebRequest request = base.BuildUploadRequest(length, offset);
                    request.Headers[UploadServiceHeader.ContentLength] = (length - 1).ToString();
                    return request;
                }
            }
        }

        private sealed class Subscriber : IProgressSubscriber
        {
            public bool IsEnabled()
            {
                return true;
            }

            public void Enable(bool isEnabled)
            {
            }

            public void Progress(DataUnit unit, string action, long progress, long total)
            {
            }

            public void Notify(string message, MessageType type)
            {
            }
        }
    }
}
