// Stand-in for Microsoft Exchange, which these machines lack. Its databases are the subfolders of
// "Exchange" in the machine's common data folder, each named as its database and holding the
// database file (<name>.edb), its transaction logs (*.log) and backup.txt: the dates of the last
// full and the last incremental backup that Exchange records, a line each (round-trip format).
// A completed backup records its date there; the stand-in truncates no logs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace DorbeVex.Stubs.Exchange
{
    public class MailboxDatabase
    {
        public static readonly string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Exchange");

        private readonly string folder;

        public MailboxDatabase(string name)
        {
            Name = name;
            folder = Path.Combine(Folder, name);
            string[] dates = File.Exists(DatesFile) ? File.ReadAllLines(DatesFile) : new[] { string.Empty, string.Empty };
            LastFullBackup = Parse(dates[0]);
            LastIncrementalBackup = Parse(dates[1]);
        }

        /// <summary>
        /// The databases of the server.
        /// </summary>
        public static IEnumerable<MailboxDatabase> All()
        {
            return Directory.Exists(Folder) ? Directory.GetDirectories(Folder).Select(d => new MailboxDatabase(Path.GetFileName(d))).ToList() : new List<MailboxDatabase>();
        }

        public string Name { get; private set; }

        public DateTime LastFullBackup { get; private set; }

        public DateTime LastIncrementalBackup { get; private set; }

        public string DatabaseFile
        {
            get { return Path.Combine(folder, Name + ".edb"); }
        }

        /// <summary>
        /// The transaction logs, oldest name first.
        /// </summary>
        public IEnumerable<string> Logs
        {
            get { return Directory.GetFiles(folder, "*.log").OrderBy(f => f, StringComparer.Ordinal); }
        }

        private string DatesFile
        {
            get { return Path.Combine(folder, "backup.txt"); }
        }

        public void BackupCompleted(bool full, DateTime date)
        {
            if (full)
                LastFullBackup = date;
            else
                LastIncrementalBackup = date;
            File.WriteAllLines(DatesFile, new[] { LastFullBackup.ToString("o", CultureInfo.InvariantCulture), LastIncrementalBackup.ToString("o", CultureInfo.InvariantCulture) });
        }

        private static DateTime Parse(string date)
        {
            return date.Length == 0 ? default(DateTime) : DateTime.Parse(date, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }
    }
}
