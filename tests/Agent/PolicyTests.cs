/*
 * Tests how the agent applies a backup policy read from the server. Each test writes the policy as
 * a data-contract XML file in the server folder and has the agent apply it. It then reads back the
 * account's scan settings, its scheduled online-backup task and its report settings. A policy with
 * a schedule sets the task's trigger and one without deletes the task, while a missing or
 * malformed policy, or an invalid run-as login, leaves the earlier state. Policies holds the file
 * path, the authenticated account and the agent, and on disposal deletes the task and scan
 * settings a policy created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using DorbeVex.Client.Library.AppServices;
using DorbeVex.Client.Library.Core.User;
using DorbeVex.Client.Library.Repositories;
using DorbeVex.Client.Library.TaskSheduler;
using DorbeVex.Common.DB;
using DorbeVex.Integration.Scheduler;
using DorbeVex.SAgent;
using VALSAFEN.Contracts.Infiniscale.BackupPolicy;
using Xunit;

namespace DorbeVex.Tests.Backup
{
    public class PolicyTests
    {
        [Fact]
        public void APolicyFromTheServerReplacesTheScanScheduleAndReportSettings()
        {
            using (var fixture = new AgentFixture())
            using (var policies = new Policies(fixture))
            {
                // Asks for a daily run at half past two and a report to two addresses separated by
                // a semicolon and a space.
                policies.Write(new AccountBackupPolicyInfo { SmartScanMode = SmartScanMode.ScanAll, RunScheduledBackup = true, DailyBackupTime = DateTime.Today.AddHours(2.5),
                    SendEmailReportAfterBackup = true, EmailAddressToSendReportsTo = "reports@example.com; boss@example.com" });

                OnlineBackupRepository.Save(fixture.Login, new List<string> { fixture.File("a.txt", 100) }, new List<string>());
                // An ordinary online backup applies the policy by itself, without a direct call to
                // Apply.
                new Agent().EnqueueBackupRequest(fixture.Credentials, AgentFixture.OnlineBackup);
                Assert.True(policies.ScanSettings().ScanAll);
                Trigger trigger = policies.Task().Triggers.Single();
                // The task runs daily at 2:30 with an empty run-as user.
                Assert.Equal(new object[] { TriggerKind.Daily, DateTime.Today.AddHours(2.5), "" }, new object[] { trigger.Kind, trigger.Start, policies.Task().RunAs });
                // Each mail's first line is its To header; sorting them in descending order gives
                // a fixed order, so exactly one report went to each address.
                Assert.Equal(new[] { "To: reports@example.com", "To: boss@example.com" }, fixture.Mails().Select(m => m.Split('\r')[0]).OrderByDescending(m => m));
            }
        }

        [Fact]
        public void ANonOkAnswerOrAnErrorLeavesEverythingAndAnInvalidAddressIsNotSaved()
        {
            using (var fixture = new AgentFixture())
            using (var policies = new Policies(fixture))
            {
                // No policy file exists yet, so no scan settings are saved.
                policies.Agent.Apply(policies.Account);
                Assert.Null(policies.ScanSettings());
                // An unparsable policy file changes nothing either, neither scan settings nor the
                // task.
                File.WriteAllText(policies.Path, "<not a policy");
                policies.Agent.Apply(policies.Account);
                Assert.Null(policies.ScanSettings());
                Assert.Null(policies.Task());

                policies.Write(new AccountBackupPolicyInfo { SmartScanMode = SmartScanMode.ScanJustPersonal, RunScheduledBackup = true, BackupEveryHours = 6,
                    SendEmailReportAfterBackup = false, EmailAddressToSendReportsTo = "not an address" });
                policies.Agent.Apply(policies.Account);
                // The scan and schedule parts of this policy are applied even though its address
                // is invalid.
                Assert.True(policies.ScanSettings().ScanJustPersonal);
                Assert.Equal(new object[] { TriggerKind.Hourly, 6 }, new object[] { policies.Task().Triggers.Single().Kind, policies.Task().Triggers.Single().Interval });
                // Reporting is on and goes to the login, not off and to the policy's invalid
                // address.
                Assert.Equal(new object[] { true, fixture.Login }, new object[] { policies.Account.SendEmailReport, policies.Account.EmailAddressToSendReportsTo });
                // The server's account list records the login followed by yes.
                Assert.Contains(fixture.Login + "|yes", File.ReadAllText(Path.Combine(fixture.Server.Folder, "accounts.txt")));
            }
        }

        [Fact]
        public void ALoggedOffScheduleNeedsValidWindowsCredentialsAndNoScheduleDeletesTheTask()
        {
            using (var fixture = new AgentFixture())
            using (var policies = new Policies(fixture))
            {
                policies.Write(new AccountBackupPolicyInfo { RunScheduledBackup = true, BackupEveryHours = 3 });
                // An hourly task every three hours is the baseline that the failing policies below
                // must leave alone.
                policies.Agent.Apply(policies.Account);
                // An empty login, one without a domain, one with two backslashes and one naming an
                // unknown domain, each with a wrong password.
                foreach (string login in new[] { "", "nobody", @"a\b\c", @"nodomain\nobody" })
                {
                    policies.Write(new AccountBackupPolicyInfo { RunScheduledBackup = true, RunWhenNotLoggedOn = true, BackupEveryHours = 5, RunAsDomainAndLogin = login, RunAsPassword = "wrong" });
                    policies.Agent.Apply(policies.Account);
                    // The interval stays three, not five, so a logged-off schedule without valid
                    // Windows credentials is not applied.
                    Assert.Equal(3, policies.Task().Triggers.Single().Interval);
                }

                policies.Write(new AccountBackupPolicyInfo { RunScheduledBackup = false, RunWhenNotLoggedOn = true });
                // A policy without a scheduled backup deletes the task outright.
                policies.Agent.Apply(policies.Account);
                Assert.Null(policies.Task());
            }
        }

        /// <summary>
        /// The account's policy file on the stand-in, and what a policy sets, removed after.
        /// </summary>
        private sealed class Policies : IDisposable
        {
            private readonly AgentFixture fixture;

            public Policies(AgentFixture fixture)
            {
                this.fixture = fixture;
                // The policy file sits in a policies folder under the server folder, named after
                // the login with an .xml extension.
                Path = System.IO.Path.Combine(fixture.Server.Folder, "policies", fixture.Login + ".xml");
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path));
                // Authenticated with the password pw; Apply and ScanSettings both work on this
                // account.
                Account = new AccountService().Authenticate(new UserCredentials(fixture.Login, "pw"));
                Agent = new PolicyAgent();
            }

            public string Path { get; private set; }

            public Account Account { get; private set; }

            public PolicyAgent Agent { get; private set; }

            public void Write(AccountBackupPolicyInfo policy)
            {
                // Overwrites any earlier policy, so each Write replaces what the next Apply reads.
                using (XmlWriter writer = XmlWriter.Create(Path))
                    new DataContractSerializer(typeof(AccountBackupPolicyInfo)).WriteObject(writer, policy);
            }

            public DorbeVex.Client.Library.Core.SmartScanner.SmartScannerSettings ScanSettings()
            {
                // Returns null while no scan settings exist for the account, as the checks before
                // any policy show.
                return new ScanSettingsRepository(Account, DB.Config()).Load();
            }

            public Task Task()
            {
                using (var scheduler = new Scheduler())
                    return scheduler.OpenTask(TaskService.GetOnlineBackupTaskName(fixture.Login));
            }

            public void Dispose()
            {
                // Removes what an applied policy creates: the online-backup task and the account's
                // ScanSettings rows.
                TaskService.DeleteTask(TaskService.GetOnlineBackupTaskName(fixture.Login));
                DB.Config().ExecuteNonQuery("DELETE FROM ScanSettings WHERE Login = ?", fixture.Login);
            }
        }

        private sealed class PolicyAgent : Agent
        {
            public void Apply(Account account)
            {
                // Makes the protected policy step callable on its own, without running a backup.
                ApplyRemotePolicyIfRequired(account);
            }
        }
    }
}
