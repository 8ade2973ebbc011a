/*
 * Exercises the online backup and recovery API objects: each test builds a fresh OnlineBackupApi
 * or OnlineRecoveryApi, usually inside an AgentFixture scope that supplies a login, a working
 * folder and files of chosen sizes, and checks the ResultCode each call returns. Login gates most
 * calls, so most tests sign in with password "pw" first. They then inspect side effects through
 * repositories, the task scheduler, a hosted Agent, or process-wide proxy and environment
 * settings. Some tests change process-wide state such as environment variables,
 * WebRequest.DefaultWebProxy and Config.Instance.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using DorbeVex.Api;
using DorbeVex.Api.Online.Backup;
using DorbeVex.Api.Online.Recover;
using DorbeVex.Client.Library.Core;
using DorbeVex.Client.Library.Core.SmartScanner;
using DorbeVex.Client.Library.Core.User;
using DorbeVex.Client.Library.Repositories;
using DorbeVex.Client.Library.TaskSheduler;
using DorbeVex.Common;
using DorbeVex.Common.DB;
using DorbeVex.Integration.Scheduler;
using DorbeVex.SAgent;
using DorbeVex.Tests.Backup;
using Xunit;

namespace DorbeVex.Tests.Api
{
    public class OnlineBackupApiTests
    {
        [Fact]
        public void EveryCallBeforeLoginIsRefused()
        {
            // No Login has been made on this instance. The empty arrays would give
            // NothingToProtect once signed in, as the null call in a later test shows, so getting
            // UserNotAuthenticated here shows the login check comes first.
            var api = new OnlineBackupApi();
            string[] errorFiles, errorFolders;
            Assert.Equal(ResultCode.UserNotAuthenticated, api.ProtectFilesOrFolders(new string[0], new string[0], out errorFiles, out errorFolders));
            Assert.Equal(ResultCode.UserNotAuthenticated, api.SetScanSettings(0));
            Assert.Equal(ResultCode.UserNotAuthenticated, api.CreateScheduleTask("10:00", null, null, null, false));
            Assert.Equal(ResultCode.UserNotAuthenticated, api.RunOnlineBackup());
            Assert.Equal(ResultCode.UserNotAuthenticated, api.SetOnlineBackupProperties(new OnlineBackupProperties()));
        }

        [Fact]
        public void LoginAnswersEachCase()
        {
            // An unknown login on a fresh instance, with no fixture, gives WrongLoginOrPassword.
            // The fixture's login with a wrong password below gives AccountExpired instead, so the
            // two codes tell these cases apart.
            Assert.Equal(ResultCode.WrongLoginOrPassword, new OnlineBackupApi().Login("alice@example.com", "secret"));
            using (var fixture = new AgentFixture())
            {
                var api = new OnlineBackupApi();
                Assert.Equal(ResultCode.AccountExpired, api.Login(fixture.Login, "wrong"));
                Assert.Equal(ResultCode.Success, api.Login(fixture.Login, "pw"));
                // A successful login is written into Config.Instance.LastLogin, which is shared by
                // the whole process.
                Assert.Equal(fixture.Login, Config.Instance.LastLogin);
                // A second Login on an instance that is already signed in is refused rather than
                // repeated.
                Assert.Equal(ResultCode.AlreadyAuthenticated, api.Login(fixture.Login, "pw"));
                Assert.Equal(ResultCode.Success, api.SetOnlineBackupProperties(new OnlineBackupProperties()));
                // After Logout the instance is unauthenticated again, so guarded calls are refused
                // once more.
                Assert.Equal(ResultCode.Success, api.Logout());
                Assert.Equal(ResultCode.UserNotAuthenticated, api.SetScanSettings(0));
            }
        }

        [Fact]
        public void ProtectsExistingItemsAndTemplatesAndReportsMissingOnes()
        {
            using (var fixture = new AgentFixture())
            {
                var api = new OnlineBackupApi();
                api.Login(fixture.Login, "pw");
                // Sizes 100, 200 and 300 are chosen so the saved total shows which items were
                // counted. The nested names create the subfolders that are then used as folders.
                string file = fixture.File("one.txt", 100), folder = Path.GetDirectoryName(fixture.File("docs/two.txt", 200));
                string other = Path.GetDirectoryName(fixture.File("profiles/someone/docs/three.txt", 300));
                string missingFile = Path.Combine(fixture.Folder, "none.txt"), missingFolder = Path.Combine(fixture.Folder, "nodir");
                string[] errorFiles, errorFolders;

                // One missing file and one missing folder make the whole call fail, and each
                // missing path is returned in the out array for its kind.
                Assert.Equal(ResultCode.FileOrFolderDoesNotExistOrAccessDenied, api.ProtectFilesOrFolders(new[] { file, missingFile }, new[] { folder, missingFolder }, out errorFiles, out errorFolders));
                Assert.Equal(new[] { missingFile }, errorFiles);
                Assert.Equal(new[] { missingFolder }, errorFolders);
                // Null for both lists counts as an empty selection.
                Assert.Equal(ResultCode.NothingToProtect, api.ProtectFilesOrFolders(null, null, out errorFiles, out errorFolders));

                // The profile is profiles\me and the user is me, so the template %someone%\docs is
                // expected to reach profiles\someone\docs, where three.txt was written.
                Environment.SetEnvironmentVariable("USERPROFILE", Path.Combine(fixture.Folder, "profiles", "me"));
                Environment.SetEnvironmentVariable("USERNAME", "me");
                Assert.Equal(ResultCode.Success, api.ProtectFilesOrFolders(new[] { file }, new[] { folder, @"%someone%\docs" }, out errorFiles, out errorFolders));
                Assert.Null(errorFiles);
                // 600 = 100 (one.txt) + 200 (docs folder) + 300 (three.txt through the template).
                Assert.Equal(600, BackupsetRepository.BackupsetSize(fixture.Login, BackupOption.Everything));
                // Protecting the template's folder leaves it on disk.
                Assert.True(Directory.Exists(other));
            }
        }

        [Fact]
        public void TemplatesTakeTheProfileFolderOrAreReported()
        {
            using (var fixture = new AgentFixture())
            {
                var api = new OnlineBackupApi();
                api.Login(fixture.Login, "pw");
                string file = fixture.File("one.txt", 100);
                fixture.File("me/someone/docs/two.txt", 200);
                string[] errorFiles, errorFolders;
                // The original values are kept so the finally block can put them back for later
                // tests in the same process.
                string profile = Environment.GetEnvironmentVariable("USERPROFILE"), user = Environment.GetEnvironmentVariable("USERNAME");
                // The parent of me\Me is me, so %someone%/docs should become me\someone\docs,
                // where two.txt (200 bytes) lives. This matches the sibling-of-profile result in
                // the previous test.
                Environment.SetEnvironmentVariable("USERPROFILE", Path.Combine(fixture.Folder, "me", "Me"));
                Environment.SetEnvironmentVariable("USERNAME", "me");
                try
                {
                    // Without the closing % the entry is not taken as a template, and the path
                    // does not exist, so it comes back unchanged in errorFolders.
                    Assert.Equal(ResultCode.FileOrFolderDoesNotExistOrAccessDenied, api.ProtectFilesOrFolders(new[] { file }, new[] { "%someone/docs" }, out errorFiles, out errorFolders));
                    Assert.Equal(new[] { "%someone/docs" }, errorFolders);
                    Assert.Equal(ResultCode.Success, api.ProtectFilesOrFolders(new[] { file }, new[] { "%someone%/docs" }, out errorFiles, out errorFolders));
                    // 300 = 100 (one.txt) + 200 (two.txt found through the template).
                    Assert.Equal(300, BackupsetRepository.BackupsetSize(fixture.Login, BackupOption.Everything));
                }
                finally
                {
                    Environment.SetEnvironmentVariable("USERPROFILE", profile);
                    Environment.SetEnvironmentVariable("USERNAME", user);
                }
            }
        }

        [Fact]
        public void SavesTheScanSettings()
        {
            using (var fixture = new AgentFixture())
            {
                var api = new OnlineBackupApi();
                api.Login(fixture.Login, "pw");
                // The repository is built over the signed-in account's record, so Load reads what
                // the API stored for this login.
                var repository = new ScanSettingsRepository(new AccountRepository(DB.Config()).Load(fixture.Login), DB.Config());
                // Codes 0, 1 and 2 select DoNotScan, ScanJustPersonal and ScanAll. 3 and -1 are
                // rejected.
                Assert.Equal(ResultCode.Success, api.SetScanSettings(0));
                Assert.True(repository.Load().DoNotScan);
                Assert.Equal(ResultCode.Success, api.SetScanSettings(1));
                Assert.True(repository.Load().ScanJustPersonal);
                Assert.Equal(ResultCode.Success, api.SetScanSettings(2));
                SmartScannerSettings all = repository.Load();
                // Selecting one mode clears the other two.
                Assert.True(all.ScanAll && !all.DoNotScan && !all.ScanJustPersonal);
                Assert.Equal(ResultCode.InvalidInputParameters, api.SetScanSettings(3));
                Assert.Equal(ResultCode.InvalidInputParameters, api.SetScanSettings(-1));
            }
        }

        [Fact]
        public void CreatesTheScheduledBackupTask()
        {
            using (var fixture = new AgentFixture())
            {
                var api = new OnlineBackupApi();
                api.Login(fixture.Login, "pw");
                // The task name is derived from the login, so this name finds the task the API
                // creates.
                string name = TaskService.GetOnlineBackupTaskName(fixture.Login);
                // Opens a fresh Scheduler on each call. Single throws unless the task has exactly
                // one trigger, so each create must replace the trigger rather than add another.
                Func<Trigger> trigger = () =>
                {
                    using (var scheduler = new Scheduler())
                        return scheduler.OpenTask(name).Triggers.Single();
                };

                // A time with no interval gives a daily trigger at that time of day, and the third
                // argument becomes the task's Creator.
                Assert.Equal(ResultCode.Success, api.CreateScheduleTask("14:30", null, "backup", "pw", true));
                Assert.Equal(TriggerKind.Daily, trigger().Kind);
                Assert.Equal(new TimeSpan(14, 30, 0), trigger().Start.TimeOfDay);
                using (var scheduler = new Scheduler())
                    Assert.Equal("backup", scheduler.OpenTask(name).Creator);

                // An interval with no time gives an hourly trigger repeating every 6 hours.
                Assert.Equal(ResultCode.Success, api.CreateScheduleTask(null, "6", null, null, false));
                Assert.Equal(TriggerKind.Hourly, trigger().Kind);
                Assert.Equal(6, trigger().Interval);

                // Refused inputs: both a time and an interval, hour 25, text that is not a time,
                // interval 24, and a non-numeric interval.
                foreach (string[] bad in new[] { new[] { "14:30", "6" }, new[] { "25:00", null }, new[] { "noon", null }, new[] { null, "24" }, new[] { null, "x" } })
                    Assert.Equal(ResultCode.InvalidInputParameters, api.CreateScheduleTask(bad[0], bad[1], null, null, false));
                // Rejected calls leave the earlier 6-hour trigger unchanged.
                Assert.Equal(6, trigger().Interval);
                TaskService.DeleteTask(name);
            }
        }

        [Fact]
        public void RunOnlineBackupHandsTheBackupToTheAgent()
        {
            using (var fixture = new AgentFixture())
            using (ServiceHost host = Program.Host(new Agent()))
            {
                var api = new OnlineBackupApi();
                api.Login(fixture.Login, "pw");
                string[] errorFiles, errorFolders;
                api.ProtectFilesOrFolders(new[] { fixture.File("one.txt", 100), fixture.File("two.txt", 200) }, null, out errorFiles, out errorFolders);
                // Success only means the backup was handed to the hosted Agent. The test then
                // waits until the fixture reports two versions, one for each protected file.
                Assert.Equal(ResultCode.Success, api.RunOnlineBackup());
                Monitor.Until(() => fixture.Versions().Count == 2);
            }
        }

        [Fact]
        public void ProxySettingsAreSavedAndApplied()
        {
            var api = new OnlineBackupApi();
            try
            {
                // Needs no login. The proxy is applied process-wide to WebRequest.DefaultWebProxy
                // and stored in the Settings table, where the port is kept as the text "3128".
                Assert.Equal(ResultCode.Success, api.SetProxySettings(true, "127.0.0.1", 3128, "user", "pw"));
                Assert.Equal(new Uri("http://127.0.0.1:3128/"), ((WebProxy)WebRequest.DefaultWebProxy).Address);
                Assert.Equal("3128", DB.Config().ExecuteScalar<string>("SELECT Value FROM Settings WHERE Key = ?", "Proxy.Port"));
                bool enabled;
                string address, user, password;
                int port;
                // A separate OnlineRecoveryApi reads back the same five values, so both APIs use
                // the same stored settings.
                Assert.Equal(ResultCode.Success, new OnlineRecoveryApi().GetProxySettings(out enabled, out address, out port, out user, out password));
                Assert.True(enabled && address == "127.0.0.1" && port == 3128 && user == "user" && password == "pw");
            }
            finally
            {
                // Disabling in finally restores a direct connection even if an assertion failed,
                // after which DefaultWebProxy is null.
                api.SetProxySettings(false, null, 0, null, null);
            }
            Assert.Null(WebRequest.DefaultWebProxy);
        }

        [Fact]
        public void CancelRefreshRecoveryCacheHasNothingToStop()
        {
            using (var fixture = new AgentFixture())
            {
                var api = new OnlineRecoveryApi();
                // This call also requires a login. Once signed in, with no refresh running, it
                // answers NothingToStop.
                Assert.Equal(ResultCode.UserNotAuthenticated, api.CancelRefreshRecoveryCache());
                api.Login(fixture.Login, "pw");
                Assert.Equal(ResultCode.NothingToStop, api.CancelRefreshRecoveryCache());
            }
        }
    }
}
