/*
 * Tests two synchronizers that work on an account's online backups. Self-healing leaves a
 * per-login marker file when it runs. Purging of old versions keeps each file's newest version but
 * spares the versions of files in a folder where a file changed. Most tests back up small files
 * through the fixture, change or delete them, then read the stored versions back. The last test
 * checks that neither does anything without a backup set, or for a version stored under another
 * machine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DorbeVex.Client.Library.AppServices;
using DorbeVex.Client.Library.Core;
using DorbeVex.Client.Library.Core.Backup;
using DorbeVex.Client.Library.Core.Recovery;
using DorbeVex.Client.Library.Core.User;
using DorbeVex.Client.Library.Repositories;
using DorbeVex.Client.Library.Repositories.Infrastructure;
using DorbeVex.Common;
using DorbeVex.Common.DB;
using DorbeVex.SAgent;
using DorbeVex.SAgent.Synchronizers;
using DorbeVex.Stubs;
using Xunit;

namespace DorbeVex.Tests.Backup
{
    public class SynchronizerTests
    {
        [Fact]
        public void SelfHealingTakesTheServersTimeForFilesWhoseBackupSetIsGone()
        {
            using (var fixture = new AgentFixture())
            {
                fixture.File("h/kept.txt", 300);
                string gone = fixture.File("h/gone.txt", 300);
                var folders = new List<string> { Path.Combine(fixture.Folder, "h") };
                OnlineBackupRepository.Save(fixture.Login, new List<string>(), folders);
                var agent = new Agent();
                var monitor = new Monitor();
                agent.Connect(monitor);
                // The first backup heals, which leaves the per-login marker file checked below.
                agent.EnqueueBackupRequest(fixture.Credentials, AgentFixture.OnlineBackup);
                string marker = Path.Combine(ApplicationSettings.CommonApplicationDataFolder, fixture.Login + "_Last_Self_Healing");
                Assert.True(File.Exists(marker));

                // Saved anew, the backup set leaves the files' rows pointing at one that is gone, with stale times.
                IDatabase protect = ProtectTables.Open(fixture.Login);
                protect.ExecuteNonQuery("DELETE FROM backupset");
                OnlineBackupRepository.Save(fixture.Login, new List<string>(), folders);
                // An old time in every row would make the files look changed unless healing
                // replaces it.
                protect.ExecuteNonQuery("UPDATE data_unit SET dat_time = ?", new DateTime(2001, 1, 1));
                File.Delete(gone);
                // With the marker gone, the next run heals again.
                File.Delete(marker);
                agent.EnqueueBackupRequest(fixture.Credentials, AgentFixture.OnlineBackup);
                // kept.txt counts as unchanged, so nothing new is uploaded and the count stays at
                // the two versions from the first run.
                Assert.True(monitor.Said("Info: 1 file(s) unchanged"));
                Assert.Equal(2, fixture.Versions().Count);
                // gone.txt no longer exists locally, and its row keeps the old time.
                Assert.Equal(new DateTime(2001, 1, 1), protect.ExecuteScalar<DateTime>("SELECT dat_time FROM data_unit WHERE str_abs_path = ?", gone));
                Assert.True(File.Exists(marker));
            }
        }

        [Fact]
        public void PurgingKeepsTheNewestVersionsAndLeavesAChangedFilesFolderAlone()
        {
            using (var fixture = new AgentFixture())
            {
                // Files under 1 KB are not cached for deltas: each of their versions is whole.
                string one = fixture.File("p/one.txt", 300), two = fixture.File("p/two.txt", 300);
                string three = fixture.File("q/three.txt", 300), four = fixture.File("q/four.txt", 300);
                OnlineBackupRepository.Save(fixture.Login, new List<string>(), new List<string> { Path.Combine(fixture.Folder, "p"), Path.Combine(fixture.Folder, "q") });
                // Turns on purging, together with AllDrive, for every backup set row.
                ProtectTables.Open(fixture.Login).ExecuteNonQuery("UPDATE backupset SET int_option = ?", (long)(BackupOption.AllDrive | BackupOption.PurgeOldVersions));
                var agent = new Agent();
                agent.EnqueueBackupRequest(fixture.Credentials, AgentFixture.OnlineBackup);
                // The later write time marks one.txt changed, and two.txt is removed.
                File.SetLastWriteTime(one, DateTime.Now.AddMinutes(1));
                File.Delete(two);
                agent.EnqueueBackupRequest(fixture.Credentials, AgentFixture.OnlineBackup);
                List<StoredVersion> versions = fixture.Versions();
                Assert.Equal(new[] { "four.txt", "one.txt", "three.txt" }, versions.Select(v => v.Name).OrderBy(n => n));
                // The new upload of one.txt is version 5, after the first run's four, and both its
                // older version and that of two.txt were purged.
                Assert.Equal(5, versions.Single(v => v.Name == "one.txt").Id);

                // A file gone from a folder with a changed file keeps its versions.
                File.SetLastWriteTime(three, DateTime.Now.AddMinutes(2));
                File.Delete(four);
                Account account = new AccountService().Authenticate(new UserCredentials(fixture.Login, "pw"));
                // The purge over the AllDrive set's units succeeds, yet the count stays at three.
                Assert.True(new PurgeOldVersions(account).For(new BackupsetRepository().LoadUnits(fixture.Login, BackupOption.AllDrive)));
                Assert.Equal(3, fixture.Versions().Count);
            }
        }

        [Fact]
        public void AFileListedBesideItsFolderWithAChangedFileKeepsItsOldVersions()
        {
            using (var fixture = new AgentFixture())
            {
                string folder = Path.Combine(fixture.Folder, "q");
                string three = fixture.File("q/three.txt", 300), four = fixture.File("q/four.txt", 300);
                // Only the folder is in the backup set.
                OnlineBackupRepository.Save(fixture.Login, new List<string>(), new List<string> { folder });
                var agent = new Agent();
                agent.EnqueueBackupRequest(fixture.Credentials, AgentFixture.OnlineBackup);
                // A later write time gives four.txt a second version, three versions in all.
                File.SetLastWriteTime(four, DateTime.Now.AddMinutes(1));
                agent.EnqueueBackupRequest(fixture.Credentials, AgentFixture.OnlineBackup);
                Assert.Equal(3, fixture.Versions().Count);

                // three.txt changes too, so the folder now holds a changed file.
                File.SetLastWriteTime(three, DateTime.Now.AddMinutes(2));
                Account account = new AccountService().Authenticate(new UserCredentials(fixture.Login, "pw"));
                // The units list the folder and four.txt beside it; four.txt keeps its older
                // version, so the count stays at three.
                Assert.True(new PurgeOldVersions(account).For(new List<DataUnit> { new BackupsetFolder(folder), new BackupsetFile(four) }));
                Assert.Equal(3, fixture.Versions().Count);
            }
        }

        [Fact]
        public void NothingIsHealedOrPurgedWithoutABackupSetOrForAMachineTheServerDoesNotKnow()
        {
            using (var fixture = new AgentFixture())
            {
                Account account = new AccountService().Authenticate(new UserCredentials(fixture.Login, "pw"));
                // A new login has no backup set: healing still reports itself done, and purging an
                // empty list returns false.
                var healing = new SelfHealing(account);
                healing.Heal();
                Assert.True(healing.IsHealed);
                Assert.False(new PurgeOldVersions(account).For(new List<DataUnit>()));

                string file = fixture.File("x/a.txt", 10);
                // A version stored under another system name, for a file that exists here.
                var version = new StoredVersion { Id = 1, Login = fixture.Login, System = "other-machine", Folder = Path.GetDirectoryName(file), Name = "a.txt", StoredPath = "none", Time = DateTime.Now };
                // Overwrites the server's version list with that single line.
                File.WriteAllText(Path.Combine(fixture.Server.Folder, "versions.txt"), version + Environment.NewLine);
                // Purging returns false and deletes nothing, so the version stays.
                Assert.False(new PurgeOldVersions(account).For(new List<DataUnit> { new BackupsetFile(file) }));
                Assert.Single(fixture.Versions());
                // Stopping the recovery refresh returns false here as well.
                Assert.False(RecoveryService.Get(account).StopRefresh());
            }
        }
    }
}
