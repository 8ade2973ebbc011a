// The smart scanner (the user's files of the settings' document, image, music and video types),
// its saved settings, and what a remote backup policy sets: the e-mail reports and the Windows
// account of the scheduled backup.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using DorbeVex.Client.Library.AppServices;
using DorbeVex.Client.Library.Core.Backup;
using DorbeVex.Client.Library.Core.SmartScanner;
using DorbeVex.Client.Library.Core.User;
using DorbeVex.Common;
using DorbeVex.Common.DB;
using DorbeVex.Common.Logging;
using VALSAFEN.Contracts.Infiniscale.BackupPolicy;
using VALSAFEN.Contracts.Infiniscale.UserAccount;

namespace DorbeVex.Client.Library.Core.SmartScanner
{
    /// <summary>
    /// What the smart scanner looks through (nothing, the user's folders, or with ScanAll every
    /// drive) and, after a scan, the files it found.
    /// </summary>
    public class SmartScannerSettings
    {
        internal List<BackupsetFile> found = new List<BackupsetFile>();

        public bool DoNotScan { get; set; }

        public bool ScanJustPersonal { get; set; }

        public bool ScanAll { get; set; }

        public long SmartScannerFilesCount
        {
            get { return found.Count; }
        }

        public IEnumerable<DataUnit> ScannedFiles
        {
            get { return found; }
        }

        public void RefreshFromPolicy(AccountBackupPolicyInfo policy)
        {
            DoNotScan = policy.SmartScanMode == SmartScanMode.DoNotScan;
            ScanJustPersonal = policy.SmartScanMode == SmartScanMode.ScanJustPersonal;
            ScanAll = policy.SmartScanMode == SmartScanMode.ScanAll;
        }

        /// <summary>
        /// Drops the found file at the path, or the found files below the folder at the path.
        /// </summary>
        public void ExcludeFromResults(string path)
        {
            string folder = path.TrimEnd('\\', '/') + System.IO.Path.DirectorySeparatorChar;
            found.RemoveAll(file => file.Path.Equals(path, StringComparison.OrdinalIgnoreCase) || file.Path.StartsWith(folder, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class SmartScanner
    {
        private static readonly ILog Log = LogManager.GetLog(typeof(SmartScanner));
        private volatile bool isScanning;

        public SmartScanner(SmartScannerSettings settings)
        {
            SmartScannerSettings = settings;
        }

        public SmartScannerSettings SmartScannerSettings { get; private set; }

        public bool IsScanning
        {
            get { return isScanning; }
        }

        /// <summary>
        /// Scans on a thread of its own: the user's profile folder (USERPROFILE, as Windows sets it),
        /// or every fixed drive for ScanAll. A file is found when its extension is in one of the
        /// settings file's type lists and its size within that type's limits.
        /// </summary>
        public void ScanStart()
        {
            isScanning = true;
            new Thread(() =>
            {
                try
                {
                    IEnumerable<string> roots = SmartScannerSettings.ScanAll
                        ? DriveInfo.GetDrives().Where(drive => drive.DriveType == DriveType.Fixed && drive.IsReady).Select(drive => drive.RootDirectory.FullName)
                        : new[] { Environment.GetEnvironmentVariable("USERPROFILE") ?? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) };
                    var types = new[]
                    {
                        Tuple.Create(ApplicationSettings.DocumentExtensions, ApplicationSettings.DocumentsSizeLimits),
                        Tuple.Create(ApplicationSettings.ImageExtensions, ApplicationSettings.ImagesSizeLimits),
                        Tuple.Create(ApplicationSettings.MusicExtensions, ApplicationSettings.MusicSizeLimits),
                        Tuple.Create(ApplicationSettings.VideoExtensions, ApplicationSettings.VideoSizeLimits)
                    };
                    SmartScannerSettings.found = roots.SelectMany(Files)
                        .Where(file => file.Exists && types.Any(type => type.Item1.Contains(file.Extension, StringComparer.OrdinalIgnoreCase)
                            && file.Length >= type.Item2[0].Bytes && file.Length <= type.Item2[1].Bytes))
                        .Select(file => new BackupsetFile(file.FullName) { BackupOption = BackupOption.SmartScanner })
                        .ToList();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Smart scan");
                }
                finally
                {
                    isScanning = false;
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The files below the folder; folders that cannot be read, and links, are passed over.
        /// </summary>
        private static IEnumerable<FileInfo> Files(string root)
        {
            var folders = new Stack<DirectoryInfo>();
            folders.Push(new DirectoryInfo(root));
            while (folders.Count > 0)
            {
                FileSystemInfo[] entries;
                try
                {
                    entries = folders.Pop().GetFileSystemInfos();
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    continue;
                }
                foreach (FileSystemInfo entry in entries)
                {
                    if (entry is FileInfo)
                        yield return (FileInfo)entry;
                    else if ((entry.Attributes & FileAttributes.ReparsePoint) == 0)
                        folders.Push((DirectoryInfo)entry);
                }
            }
        }
    }
}

namespace DorbeVex.Client.Library.Repositories
{
    /// <summary>
    /// The accounts' smart-scanner settings, in the config database.
    /// </summary>
    public class ScanSettingsRepository
    {
        private readonly Account account;
        private readonly IDatabase database;

        public ScanSettingsRepository(Account account, IDatabase database)
        {
            this.account = account;
            this.database = database;
            database.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS ScanSettings (Login TEXT COLLATE NOCASE PRIMARY KEY, DoNotScan INTEGER, ScanJustPersonal INTEGER, ScanAll INTEGER)");
        }

        public SmartScannerSettings New()
        {
            return new SmartScannerSettings();
        }

        /// <summary>
        /// The account's saved settings; null when none were saved.
        /// </summary>
        public SmartScannerSettings Load()
        {
            DatabaseRow row = database.ExecuteQueryOne("SELECT DoNotScan, ScanJustPersonal, ScanAll FROM ScanSettings WHERE Login = ?", account.Login);
            return row == null ? null
                : new SmartScannerSettings { DoNotScan = row.As<bool>("DoNotScan"), ScanJustPersonal = row.As<bool>("ScanJustPersonal"), ScanAll = row.As<bool>("ScanAll") };
        }

        public void Save(SmartScannerSettings settings)
        {
            database.ExecuteNonQuery("INSERT OR REPLACE INTO ScanSettings (Login, DoNotScan, ScanJustPersonal, ScanAll) VALUES (?, ?, ?, ?)",
                account.Login, settings.DoNotScan ? 1 : 0, settings.ScanJustPersonal ? 1 : 0, settings.ScanAll ? 1 : 0);
        }
    }
}

namespace DorbeVex.Client.Library.MVP.Presenters
{
    /// <summary>
    /// The account's e-mail report settings. They are kept with the account on the server, whose
    /// sign-in hands them to the agent's report; silent is a presenter without a window (the agent's).
    /// </summary>
    public class EmailReportsPresenter
    {
        private static readonly Regex Address = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        private readonly Account account;

        public EmailReportsPresenter(Account account, bool silent)
        {
            this.account = account;
        }

        public bool SendEmailReports { get; set; }

        /// <summary>
        /// One address, or several separated by commas or semicolons.
        /// </summary>
        public string EmailAddress { get; set; }

        private string[] Addresses
        {
            get { return (EmailAddress ?? string.Empty).Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(a => a.Trim()).ToArray(); }
        }

        /// <summary>
        /// Every address given is an e-mail address, and reports have at least one.
        /// </summary>
        public bool IsValid
        {
            get { return Addresses.All(Address.IsMatch) && (!SendEmailReports || Addresses.Length > 0); }
        }

        /// <summary>
        /// Saves the settings on the server and signs in again, so the account carries them.
        /// </summary>
        public void Save()
        {
            using (var service = WS.Init<IUserAccountService>())
            {
                if (!service.Channel.SaveEmailReportSettings(account.Login, account.Password, SendEmailReports, Addresses))
                    throw new AuthException("The server refused the e-mail report settings.");
            }
            account.RefreshInformation();
        }
    }

    public static class WindowsCredentialsPresenter
    {
        private const int LogonBatch = 4;
        private const int LogonProviderDefault = 0;

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool LogonUser(string user, string domain, string password, int logonType, int logonProvider, out IntPtr token);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Logs the Windows account on as a scheduled task would be; error is the reason when that
        /// fails, as on a system without Windows logons.
        /// </summary>
        public static bool ValidateWindowsCredentials(string domain, string login, string password, out string error)
        {
            try
            {
                IntPtr token;
                if (!LogonUser(login, domain, password, LogonBatch, LogonProviderDefault, out token))
                {
                    error = new Win32Exception(Marshal.GetLastWin32Error()).Message;
                    return false;
                }
                CloseHandle(token);
                error = null;
                return true;
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                error = ex.Message;
                return false;
            }
        }
    }
}
