/*
 * Tests the rules a backup run keeps: the account's quota, how files are cut into packages, and
 * pause, resume and cancel. They also cover how upload faults end. The fault tests bypass the
 * agent and call UploadBackupsetFiles on a Cloud subclass directly. ShortCloud and FaultyCloud
 * override the hooks Cloud uses to make packages, and the package hooks that build requests,
 * commit and make file objects. This lets one chosen fault hit a real upload to the server, and
 * results are read from the BackupResultsAccumulator and AgentFixture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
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
            // Quota of 10000 bytes: a.txt and b.txt take 7000, so adding c.bin's 6000 would make
            // 13000, and c.bin fails.
            using (var fixture = new AgentFixture(10000))
            {
                fixture.File("set/a.txt", 3000);
                fixture.File("set/b.txt", 4000);
                string over = fixture.File("set/c.bin", 6000);
                OnlineBackupRepository.Save(fixture.Login, new List<string>(), new List<string> { Path.Combine(fixture.Folder, "set") });
                var agent = new Agent();
                var monitor = new Monitor();
                agent.Connect(monitor);

                // A wrong password only warns; no run happens, so no report is mailed.
                agent.EnqueueBackupRequest(new Credentials { Name = fixture.Login, Pwd = "wrong" }, AgentFixture.OnlineBackup);
                Assert.True(monitor.Said("Warning: Wrong login or password."));
                Assert.Empty(fixture.Mails());

                agent.EnqueueBackupRequest(fixture.Credentials, AgentFixture.OnlineBackup);
                // 6000 bytes / 1024 = 5.859375, shown to three decimals as 5.859 KB.
                Assert.True(monitor.Said("Warning: 1 file(s) failed (5.859 KB)."));
                Assert.Equal(new[] { "a.txt", "b.txt" }, fixture.Versions().Select(v => v.Name));
                // The report's row holds the failed path and the reason, with its apostrophe
                // HTML-encoded as &#39;.
                Assert.Contains("<td valign=\"top\">" + over + "</td>    <td valign=\"top\">The file does not fit in the account&#39;s space.</td>", fixture.Mails().Single());
                string[] finish = fixture.Events(2)[1];
                // FinishBackup fields: 2 backed up, 1 failed, 6000 failed bytes, 3 in all.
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
                // 150 files of 10 bytes, and one of 1200 KiB = 1,228,800 bytes.
                fixture.File("many/large.bin", 1200 * 1024);
                OnlineBackupRepository.Save(fixture.Login, new List<string>(), new List<string> { Path.Combine(fixture.Folder, "many") });
                var agent = new PackageRecorder();

                agent.EnqueueBackupRequest(fixture.Credentials, AgentFixture.OnlineBackup);
                // A package is cut at 100 files; the remaining 50 small files close a package of
                // their own before the large file, which goes alone.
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
                // Authenticates against the server directly, since these tests drive Cloud without
                // an Agent.
                Account account = new AccountService().Authenticate(new UserCredentials(fixture.Login, "pw"));
                var results = new BackupResultsAccumulator(account);

                // The upload throws CloudException but first records the file under an error
                // starting with "Size mismatch", and no version is stored.
                Assert.Throws<CloudException>(() => new ShortCloud(account, results).UploadBackupsetFiles(new List<DataUnit> { new BackupsetFile(path) }, new Subscriber()));
                Assert.StartsWith("Size mismatch", results.FilesErrors.Keys.Single());
                Assert.Equal(new[] { path }, results.FilesErrors.Values.Single());
                Assert.Empty(fixture.Versions());
            }
        }

        [Fact]
        public void AChecksumMismatchNamesThePathAndTheChunkSize()
        {
            // Arguments: the local and cloud checksums, the file size, the storage path and the
            // chunk size; the size is shown for both sides.
            string message = CloudException.CheckSumMismatch("1A2B", "3C4D", 2000, "/storage/pkg", 1024).Message;
            Assert.Contains("Local file (2000 bytes, 1A2B) and Cloud version (2000 bytes, 3C4D) for /storage/pkg (Chunk size of 1024 bytes", message);
        }

        [Fact]
        public void ATailStoredWhoseAnswerIsLostIsNotSentAgain()
        {
            using (var fixture = new AgentFixture())
            {
                // The first packet goes through a relay that drops the server's answer; the upload
                // must still end without errors and with exactly one version, not a duplicate.
                BackupResultsAccumulator results = Upload(fixture, "answer");
                Assert.Empty(results.FilesErrors);
                Assert.Single(fixture.Versions());
            }
        }

        [Theory]
        [InlineData("password")]
        [InlineData("path")]
        public void AFileWhoseCommitFailsIsReportedFailed(string fault)
        {
            using (var fixture = new AgentFixture())
            {
                BackupResultsAccumulator results = Upload(fixture, fault);
                // Whichever fault the theory picks fails the commit, so the file is listed under a
                // single error and nothing is stored.
                Assert.Equal(new[] { Path.Combine(fixture.Folder, "one.txt") }, results.FilesErrors.Values.Single());
                Assert.Empty(fixture.Versions());
            }
        }

        private static BackupResultsAccumulator Upload(AgentFixture fixture, string fault)
        {
            string path = fixture.File("one.txt", 2000);
            OnlineBackupRepository.Save(fixture.Login, new List<string> { path }, new List<string>());
            Account account = new AccountService().Authenticate(new UserCredentials(fixture.Login, "pw"));
            var results = new BackupResultsAccumulator(account);
            // UploadBackupsetFiles must return normally here; an exception fails the calling test
            // instead of showing up in the results.
            new FaultyCloud(account, results, fixture, fault).UploadBackupsetFiles(new List<DataUnit> { new BackupsetFile(path) }, new Subscriber());
            return results;
        }

        [Fact]
        public void ARunPausesResumesAndIsCanceled()
        {
            using (var fixture = new AgentFixture())
            {
                // 24 << 20 = 25,165,824 bytes, enough for the run to last through pause, resume
                // and cancel.
                fixture.File("large/file.bin", 24 << 20);
                OnlineBackupRepository.Save(fixture.Login, new List<string>(), new List<string> { Path.Combine(fixture.Folder, "large") });
                var agent = new Agent();
                var monitor = new Monitor();
                agent.Connect(monitor);

                Task run = Task.Run(() => agent.EnqueueBackupRequest(fixture.Credentials, AgentFixture.OnlineBackup));
                Monitor.Until(() => monitor.ProgressCount > 0);
                agent.PauseBackup();
                // The first sleep lets progress callbacks already under way arrive; after that the
                // count must stand still for another half second.
                Thread.Sleep(500);
                int paused = monitor.ProgressCount;
                Thread.Sleep(500);
                Assert.Equal(paused, monitor.ProgressCount);
                agent.ResumeBackup();
                // Progress after resuming shows the run went on; canceling it must then end the
                // run within 60 seconds.
                Monitor.Until(() => monitor.ProgressCount > paused);
                agent.CancelBackup();
                Assert.True(run.Wait(TimeSpan.FromSeconds(60)));

                // Paused and Cancel each replace Running, and the run still ends Idle.
                Assert.Equal(new[] { AgentStatus.Running, AgentStatus.Paused, AgentStatus.Running, AgentStatus.Cancel, AgentStatus.Idle }, monitor.Statuses);
                Assert.True(monitor.Said("Warning: The backup was canceled."));
                Assert.Equal("CanceledBackup", fixture.Events(2)[1][3]);
                // Nothing is stored for the canceled run, but its report is still mailed.
                Assert.Empty(fixture.Versions());
                Assert.Contains("Backup was canceled", fixture.Mails().Single());
            }
        }

        /// <summary>
        /// Records the files of each package that the agent uploads.
        /// </summary>
        private sealed class PackageRecorder : Agent
        {
            /// <summary>
            /// Files per call to AssemblePackageAndUpload, in call order.
            /// </summary>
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
                    // Declares length - 1 in the upload header while the body still holds length
                    // bytes.
                    request.Headers[UploadServiceHeader.ContentLength] = (length - 1).ToString();
                    return request;
                }
            }
        }

        /// <summary>
        /// Its packages lose the answer to their first packet ("answer"), or their files' commits fail
        /// as the account's password changes ("password") or as their folder is too long ("path").
        /// </summary>
        private sealed class FaultyCloud : Cloud
        {
            private readonly AgentFixture fixture;
            private readonly string fault;

            public FaultyCloud(Account account, BackupResultsAccumulator accumulator, AgentFixture fixture, string fault)
                : base(account, accumulator)
            {
                this.fixture = fixture;
                this.fault = fault;
            }

            protected override CloudPackage GetNewCloudPackage(List<BackupsetFile> backupsetFilesToProcess)
            {
                return new FaultyPackage(this, backupsetFilesToProcess);
            }

            private sealed class FaultyPackage : CloudPackage
            {
                private readonly FaultyCloud cloud;
                /// <summary>
                /// answerLost records that the relayed request has been made; relay is true only
                /// while the first BuildUploadRequest of an "answer" package runs.
                /// </summary>
                private bool answerLost, relay;

                public FaultyPackage(FaultyCloud cloud, List<BackupsetFile> files)
                    : base(cloud, files)
                {
                    this.cloud = cloud;
                }

                protected override HttpWebRequest BuildUploadRequest(int length, long offset)
                {
                    // relay is set only around base.BuildUploadRequest, so CreateWebRequest relays
                    // only a request made from within that call, and only once per package.
                    relay = cloud.fault == "answer" && !answerLost;
                    answerLost = true;
                    HttpWebRequest request = base.BuildUploadRequest(length, offset);
                    relay = false;
                    return request;
                }

                protected override HttpWebRequest CreateWebRequest()
                {
                    HttpWebRequest request = base.CreateWebRequest();
                    // The relayed request is a new one to the relay's URI, which matches the
                    // server's except for the port.
                    return relay ? (HttpWebRequest)WebRequest.Create(AnswerDropper(request.RequestUri)) : request;
                }

                protected override void CommitAll(List<CloudFile> cloudFiles, IProgressSubscriber progress)
                {
                    string accounts = System.IO.Path.Combine(cloud.fixture.Server.Folder, "accounts.txt");
                    // Changing the account's password in accounts.txt just before the commits
                    // makes them fail under the credentials the upload began with.
                    if (cloud.fault == "password")
                        File.WriteAllText(accounts, File.ReadAllText(accounts).Replace("|pw|", "|changed|"));
                    base.CommitAll(cloudFiles, progress);
                }

                protected override CloudFile GetNewCloudFile(BackupsetFile file)
                {
                    // LongPathFile throws PathTooLongException when its actual path is asked for,
                    // failing its commit.
                    return cloud.fault == "path" ? new LongPathFile(this, account, file) : base.GetNewCloudFile(file);
                }

                /// <summary>
                /// A relay that hands one request on to the server and closes the connection without its answer.
                /// </summary>
                private static Uri AnswerDropper(Uri server)
                {
                    // Port 0 lets the system pick a free loopback port.
                    var listener = new TcpListener(IPAddress.Loopback, 0);
                    listener.Start();
                    // The same URI as the server's but with the relay's port, so the client sends
                    // to the relay.
                    var relayed = new UriBuilder(server) { Port = ((IPEndPoint)listener.LocalEndpoint).Port }.Uri;
                    Task.Run(() =>
                    {
                        using (TcpClient client = listener.AcceptTcpClient())
                        using (var target = new TcpClient(server.Host, server.Port))
                        {
                            NetworkStream from = client.GetStream(), to = target.GetStream();
                            var request = new List<byte>();
                            // Reads the head byte by byte until the blank line that ends HTTP
                            // headers.
                            while (!Encoding.ASCII.GetString(request.ToArray()).Contains("\r\n\r\n"))
                                request.Add((byte)from.ReadByte());
                            string head = Encoding.ASCII.GetString(request.ToArray());
                            // The body's length comes from Content-Length, matched
                            // case-insensitively.
                            int length = int.Parse(Regex.Match(head, @"Content-Length: (\d+)", RegexOptions.IgnoreCase).Groups[1].Value);
                            // The Host header names the relay, so it is rewritten to the server's
                            // authority before the head is forwarded.
                            request = new List<byte>(Encoding.ASCII.GetBytes(head.Replace(relayed.Authority, server.Authority)));
                            for (int i = 0; i < length; i++)
                                request.Add((byte)from.ReadByte());
                            to.Write(request.ToArray(), 0, request.Count);
                            // The server's answer is read and discarded, and the client's
                            // connection closes without any of it.
                            to.CopyTo(Stream.Null);
                        }
                        // Only one connection is served before the listener stops.
                        listener.Stop();
                    });
                    return relayed;
                }
            }

            private sealed class LongPathFile : CloudFile
            {
                public LongPathFile(CloudPackage package, Account account, BackupsetFile file)
                    : base(package, account, file)
                {
                }

                protected override string GetActualFilePath()
                {
                    throw new PathTooLongException();
                }
            }
        }

        /// <summary>
        /// Always enabled, and its other callbacks ignore what they are told.
        /// </summary>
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
