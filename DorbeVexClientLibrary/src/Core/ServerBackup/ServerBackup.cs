// The Exchange backup of an account: the Exchange databases that the account selected, and the
// files of each one's full or incremental backup. Microsoft Exchange is read through its
// stand-in (stubs/Exchange).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DorbeVex.Client.Library.Core.Backup;
using DorbeVex.Client.Library.Core.User;
using DorbeVex.Common;
using DorbeVex.Stubs.Exchange;

namespace DorbeVex.Client.Library.Core.ServerBackup
{
    /// <summary>
    /// A database selected for backup, with the dates of its last full and incremental backup:
    /// known to the client (its own successful backups) and actual (recorded by Exchange).
    /// </summary>
    public class ExchangeDatabase
    {
        public ExchangeDatabase(string name, DateTime fullBackupDateKnown, DateTime fullBackupDateActual, DateTime incrementalBackupDateKnown, DateTime incrementalBackupDateActual)
        {
            Name = name;
            FullBackupDateKnown = fullBackupDateKnown;
            FullBackupDateActual = fullBackupDateActual;
            IncrementalBackupDateKnown = incrementalBackupDateKnown;
            IncrementalBackupDateActual = incrementalBackupDateActual;
        }

        public string Name { get; private set; }

        public DateTime FullBackupDateKnown { get; private set; }

        public DateTime FullBackupDateActual { get; private set; }

        public DateTime IncrementalBackupDateKnown { get; private set; }

        public DateTime IncrementalBackupDateActual { get; private set; }
    }

    public class ExchangeBackupsetFile : BackupsetFile
    {
        public ExchangeBackupsetFile(string path, string logicalPath)
            : base(path)
        {
            LogicalPath = logicalPath;
        }

        /// <summary>
        /// The folder that keeps the file on the server: one for each backup of a database.
        /// </summary>
        public string LogicalPath { get; private set; }
    }

    /// <summary>
    /// The account's selection of Exchange databases: "login_Exchange" in the data folder, a line
    /// for each database, "name|date of the last full backup|date of the last incremental backup"
    /// (round-trip format; the dates are left empty until the client has made such a backup).
    /// </summary>
    public class ServerManager : IDisposable
    {
        private readonly Account account;

        public ServerManager(Account account)
        {
            this.account = account;
        }

        internal static string SelectionFile(string login)
        {
            return Path.Combine(ApplicationSettings.CommonApplicationDataFolder, login + "_Exchange");
        }

        internal static List<string[]> Selection(string login)
        {
            string file = SelectionFile(login);
            return System.IO.File.Exists(file) ? System.IO.File.ReadAllLines(file).Where(l => l.Trim().Length > 0).Select(l => (l + "||").Split('|')).ToList() : new List<string[]>();
        }

        internal static DateTime ParseDate(string date)
        {
            return date.Length == 0 ? default(DateTime) : DateTime.Parse(date, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        /// <summary>
        /// The selected databases that Exchange holds.
        /// </summary>
        public IEnumerable<ExchangeDatabase> LoadDatabasesForBackup()
        {
            List<string[]> selection = Selection(account.Login);
            return MailboxDatabase.All()
                .Select(db => new { db, known = selection.FirstOrDefault(s => s[0] == db.Name) })
                .Where(x => x.known != null)
                .Select(x => new ExchangeDatabase(x.db.Name, ParseDate(x.known[1]), x.db.LastFullBackup, ParseDate(x.known[2]), x.db.LastIncrementalBackup))
                .ToList();
        }

        public void Dispose()
        {
            // Nothing is held open: the selection and Exchange's folders are read at each call.
        }
    }

    public class ServerBackupManager : IDisposable
    {
        private readonly Account account;
        private readonly ExchangeDatabase database;
        private DateTime started;

        public ServerBackupManager(Account account, ExchangeDatabase database, bool isFullBackup)
        {
            this.account = account;
            this.database = database;
            IsFullBackup = isFullBackup;
        }

        public bool IsFullBackup { get; private set; }

        /// <summary>
        /// The database file and its logs for a full backup; for an incremental one the logs
        /// written since the client's last backup of the database.
        /// </summary>
        public List<DataUnit> GetExchangeBackupset()
        {
            started = DateTime.Now;
            var exchange = new MailboxDatabase(database.Name);
            DateTime since = IsFullBackup ? DateTime.MinValue
                : new[] { database.FullBackupDateKnown, database.IncrementalBackupDateKnown }.Max();
            IEnumerable<string> files = exchange.Logs.Where(log => System.IO.File.GetLastWriteTime(log) > since);
            if (IsFullBackup)
                files = new[] { exchange.DatabaseFile }.Concat(files);
            string logicalPath = Path.Combine("Exchange", database.Name, started.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture));
            return files.Select(file => (DataUnit)new ExchangeBackupsetFile(file, logicalPath)).ToList();
        }

        /// <summary>
        /// Records the backup's start as the date of the database's last full or incremental
        /// backup, in Exchange and in the account's selection.
        /// </summary>
        public void SetBackupSucceeded()
        {
            new MailboxDatabase(database.Name).BackupCompleted(IsFullBackup, started);
            string date = started.ToString("o", CultureInfo.InvariantCulture);
            System.IO.File.WriteAllLines(ServerManager.SelectionFile(account.Login), ServerManager.Selection(account.Login).Select(s => s[0] != database.Name ? string.Join("|", s.Take(3))
                : string.Join("|", s[0], IsFullBackup ? date : s[1], IsFullBackup ? s[2] : date)));
        }

        public void Dispose()
        {
            // Nothing is held open: the database's files are read as they are uploaded.
        }
    }
}
