using System;
using System.Collections.Generic;
using System.Linq;
using DorbeVex.Client.Library.Core;
using DorbeVex.Client.Library.Core.Backup;
using DorbeVex.Client.Library.Repositories.Infrastructure;
using DorbeVex.Client.Library.Tools;
using DorbeVex.Common;
using DorbeVex.Common.DB;

namespace DorbeVex.Client.Library.Repositories.Infrastructure
{
    /// <summary>
    /// The account's protect database with the backup set (backupset) and the protected files'
    /// times (data_unit); a data_unit row points at the backup set entry that holds its file.
    /// </summary>
    public static class ProtectTables
    {
        public static IDatabase Open(string login)
        {
            return Ensure(new SqliteDatabaseFactory(ApplicationSettings.CommonApplicationDataFolder, login).NewProtectDatabase());
        }

        public static IDatabase Ensure(IDatabase database)
        {
            database.ExecuteNonQuery(
                "CREATE TABLE IF NOT EXISTS backupset (id_backupset INTEGER PRIMARY KEY AUTOINCREMENT, str_path TEXT UNIQUE, int_folder INTEGER, int_option INTEGER);" +
                "CREATE TABLE IF NOT EXISTS data_unit (id_data_unit INTEGER PRIMARY KEY AUTOINCREMENT, ptr_backupset INTEGER, str_abs_path TEXT, str_weak_path TEXT UNIQUE, dat_time DATETIME);");
            return database;
        }
    }
}

namespace DorbeVex.Client.Library.Repositories
{
    public interface IBackupsetRepository
    {
        List<DataUnit> LoadUnits(string login, BackupOption option);
    }

    public class BackupsetRepository : IBackupsetRepository
    {
        /// <summary>
        /// The files and folders of the backup set saved with any of the option's flags.
        /// </summary>
        public List<DataUnit> LoadUnits(string login, BackupOption option)
        {
            return ProtectTables.Open(login)
                .ExecuteQuery("SELECT str_path, int_folder, int_option FROM backupset WHERE (int_option & ?) <> 0 ORDER BY id_backupset", (long)option)
                .Select(row =>
                {
                    string path = row.As<string>("str_path");
                    DataUnit unit = row.As<long>("int_folder") != 0 ? (DataUnit)new BackupsetFolder(path) : new BackupsetFile(path);
                    unit.BackupOption = (BackupOption)row.As<long>("int_option");
                    return unit;
                })
                .ToList();
        }

        /// <summary>
        /// The bytes in the files of the backup set saved with any of the option's flags.
        /// </summary>
        public static long BackupsetSize(string login, BackupOption option)
        {
            return new BackupsetRepository().LoadUnits(login, option).SelectMany(unit => unit.WalkOnTerminals()).Sum(file => file.Size);
        }
    }

    public static class OnlineBackupRepository
    {
        /// <summary>
        /// Adds the files and folders to the account's online backup set (kept once each).
        /// </summary>
        public static void Save(string login, List<string> files, List<string> folders)
        {
            IDatabase database = ProtectTables.Open(login);
            foreach (string path in files.Concat(folders))
                database.ExecuteNonQuery("INSERT OR IGNORE INTO backupset (str_path, int_folder, int_option) VALUES (?, ?, ?)",
                    path, folders.Contains(path) ? 1 : 0, (long)BackupOption.AllDrive);
        }
    }

    public static class ProtectHistoryRepository
    {
        /// <summary>
        /// Records the time that the file had when it was protected, in the signed-in account's protect database.
        /// </summary>
        public static void Insert(string weakPath, DateTime time)
        {
            ProtectTables.Ensure(DB.Protect()).ExecuteNonQuery(
                "INSERT OR REPLACE INTO data_unit (str_weak_path, str_abs_path, dat_time, ptr_backupset) VALUES (?, ?, ?, " +
                "(SELECT id_backupset FROM backupset WHERE substr(?, 1, length(str_path)) = str_path ORDER BY length(str_path) DESC LIMIT 1))",
                weakPath, weakPath, time, weakPath);
        }
    }

    /// <summary>
    /// The image-stream files of the accounts, in the config database.
    /// </summary>
    public static class ImageStreamRepository
    {
        public static IEnumerable<string> Load(string login)
        {
            IDatabase database = DB.Config();
            database.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS ImageStreams (Login TEXT COLLATE NOCASE, Path TEXT)");
            return database.ExecuteQuery("SELECT Path FROM ImageStreams WHERE Login = ?", login).Select(row => row.As<string>("Path")).ToList();
        }
    }

    /// <summary>
    /// The network shares of the accounts with their credentials, in the config database.
    /// </summary>
    public class NetworkConnectionRepository
    {
        private readonly IDatabase database = DB.Config();

        public NetworkConnectionRepository()
        {
            database.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS NetworkConnections (Login TEXT COLLATE NOCASE, NetworkName TEXT, User TEXT, Password TEXT)");
        }

        public List<NetworkConnection> Load(string login)
        {
            return database.ExecuteQuery("SELECT NetworkName, User, Password FROM NetworkConnections WHERE Login = ?", login)
                .Select(row => new NetworkConnection(row.As<string>("NetworkName"), row.As<string>("User"), row.As<string>("Password")))
                .ToList();
        }

        /// <summary>
        /// Whether credentials of the network location are saved for the account.
        /// </summary>
        public bool Contains(string networkName, string login)
        {
            return database.ExecuteScalar<long>("SELECT COUNT(*) FROM NetworkConnections WHERE Login = ? AND NetworkName = ? COLLATE NOCASE", login, networkName) > 0;
        }

        public void Save(NetworkConnection connection, string login)
        {
            database.ExecuteNonQuery("DELETE FROM NetworkConnections WHERE Login = ? AND NetworkName = ? COLLATE NOCASE", login, connection.NetworkName);
            database.ExecuteNonQuery("INSERT INTO NetworkConnections (Login, NetworkName, User, Password) VALUES (?, ?, ?, ?)", login, connection.NetworkName, connection.User, connection.Password);
        }
    }
}
