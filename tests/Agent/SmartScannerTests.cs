/*
 * Tests the smart scanner, which searches the user profile for files of listed types within size
 * limits. One test runs all-drive backups with USERPROFILE pointed at the fixture folder. It turns
 * scanning off and then on for personal files, and checks that only found files outside the backup
 * set and image streams get uploaded. The other test scans a temporary profile directly, checks
 * which files the size limits keep, and checks how excluding a folder or a file shrinks the
 * results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DorbeVex.Client.Library.Core.SmartScanner;
using DorbeVex.Client.Library.Core.User;
using DorbeVex.Client.Library.Repositories;
using DorbeVex.Common.DB;
using DorbeVex.SAgent;
using DorbeVex.SAgent.Contracts;
using Xunit;

namespace DorbeVex.Tests.Backup
{
    public class SmartScannerTests
    {
        [Fact]
        public void AnAllDriveBackupUploadsWhatTheScannerFoundBesideTheBackupSetAndImageStreams()
        {
            using (var fixture = new AgentFixture())
            {
                string inSet = fixture.File("set/in-set.doc", 2000);
                string found = fixture.File("docs/found.doc", 2000);
                fixture.File("docs/other.bin", 2000);
                fixture.File("images/stream.jpg", 20000);
                // The backup set holds only the set folder, so found.doc can be uploaded only
                // through the scanner.
                OnlineBackupRepository.Save(fixture.Login, new List<string>(), new List<string> { Path.Combine(fixture.Folder, "set") });
                IDatabase config = DB.Config();
                ImageStreamRepository.Load(fixture.Login); // makes its table
                // Registers the images folder as an image stream, which keeps stream.jpg out of
                // what the scanner reports.
                config.ExecuteNonQuery("INSERT INTO ImageStreams (Login, Path) VALUES (?, ?)", fixture.Login, Path.Combine(fixture.Folder, "images"));
                var repository = new ScanSettingsRepository(new Account(fixture.Login, "pw", null), config);
                // The scanner searches the profile folder, so pointing it at the fixture folder
                // keeps the search small and known.
                Environment.SetEnvironmentVariable("USERPROFILE", fixture.Folder);
                try
                {
                    var agent = new Agent();
                    var monitor = new Monitor();
                    agent.Connect(monitor);
                    agent.EnqueueBackupRequest(fixture.Credentials, BackupType.Online | BackupType.AllDisk);
                    repository.Save(new SmartScannerSettings { DoNotScan = true });
                    // With DoNotScan saved, the run uploads the backup set alone.
                    agent.EnqueueBackupRequest(fixture.Credentials, BackupType.Online | BackupType.AllDisk);
                    Assert.False(monitor.Said("Scanning for files"));
                    Assert.Equal(new[] { inSet }, fixture.Versions().Select(v => Path.Combine(v.Folder, v.Name)));

                    repository.Save(new SmartScannerSettings { ScanJustPersonal = true });
                    agent.EnqueueBackupRequest(fixture.Credentials, BackupType.Online | BackupType.AllDisk);
                    // One file is found, found.doc: other.bin is not a listed type, in-set.doc is
                    // already in the set and stream.jpg lies in an image stream.
                    Assert.True(monitor.Said("Info: The smart scanner found 1 file(s)."));
                    Assert.Equal(new[] { inSet, found }, fixture.Versions().Select(v => Path.Combine(v.Folder, v.Name)));
                }
                finally
                {
                    // Restores the environment variable and removes the rows this test added, even
                    // when an assertion fails.
                    Environment.SetEnvironmentVariable("USERPROFILE", null);
                    config.ExecuteNonQuery("DELETE FROM ImageStreams WHERE Login = ?", fixture.Login);
                    config.ExecuteNonQuery("DELETE FROM ScanSettings WHERE Login = ?", fixture.Login);
                }
            }
        }

        [Fact]
        public void TheScannerKeepsTheListedTypesWithinTheirLimitsLessWhatIsExcluded()
        {
            string profile = Path.Combine(Path.GetTempPath(), "profile-" + Guid.NewGuid().ToString("N"));
            // Creates an empty file of the given size, with its folders, and returns its full
            // path.
            Func<string, long, string> file = (name, size) =>
            {
                string path = Path.Combine(profile, name);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (var stream = File.Create(path))
                    stream.SetLength(size);
                return path;
            };
            // Kept: a 2000-byte document, a PDF of exactly 100 MiB with an uppercase extension, a
            // 1024-byte text file, a 20 KiB picture and a 200 KiB song.
            string[] kept = { file("docs/a.doc", 2000), file("docs/B.PDF", 100 << 20), file("docs2/c.txt", 1024), file("pics/p.jpg", 20 << 10), file("music/s.mp3", 200 << 10) };
            // Dropped: a 1000-byte text file, a PDF one byte over 100 MiB, a 5 KiB picture, a
            // video and an unlisted type. The first three show that 1024 bytes and 100 MiB both
            // lie within the limits.
            file("docs/tiny.txt", 1000);
            file("docs/huge.pdf", (100 << 20) + 1);
            file("pics/thumb.png", 5 << 10);
            file("video/clip.mp4", 2000);
            file("other/x.bin", 2000);
            Environment.SetEnvironmentVariable("USERPROFILE", profile);
            try
            {
                var scanner = new SmartScanner(new SmartScannerSettings { ScanJustPersonal = true });
                scanner.ScanStart();
                // Scanning runs in the background; this waits until it stops.
                Monitor.Until(() => !scanner.IsScanning);
                SmartScannerSettings settings = scanner.SmartScannerSettings;
                Assert.Equal(kept.OrderBy(f => f), settings.ScannedFiles.Select(f => f.Path).OrderBy(f => f));

                // Excluding the docs folder drops a.doc and B.PDF but not docs2/c.txt, whose
                // folder only shares the prefix. Excluding kept[3] then drops the picture, leaving
                // two files.
                settings.ExcludeFromResults(Path.Combine(profile, "docs"));
                settings.ExcludeFromResults(kept[3]);
                Assert.Equal(2, settings.SmartScannerFilesCount);
                Assert.Equal(new[] { kept[2], kept[4] }, settings.ScannedFiles.Select(f => f.Path).OrderBy(f => f));
            }
            finally
            {
                Environment.SetEnvironmentVariable("USERPROFILE", null);
                Directory.Delete(profile, true);
            }
        }
    }
}
