using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using DorbeVex.Client.Library.Core.Recovery;
using DorbeVex.Client.Library.Core.User;
using DorbeVex.Common;
using DorbeVex.Common.DB;
using DorbeVex.Common.Logging;
using VALSAFEN.Contracts.BackupServer.FMS.RecoveryDataService;

namespace DorbeVex.Client.Library.Core.Recovery
{
    /// <summary>
    /// The account's recovery cache in its recover database: a data_unit row for each file that the
    /// server holds, with its system, folder, name, count of versions and its newest version's time and size.
    /// </summary>
    internal static class RecoveryTables
    {
        public static IDatabase Open(Account account)
        {
            IDatabase database = new SqliteDatabaseFactory(ApplicationSettings.CommonApplicationDataFolder, account.Login).NewRecoverDatabase();
            database.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS data_unit (id_data_unit INTEGER PRIMARY KEY AUTOINCREMENT, str_system TEXT, str_path TEXT, str_name TEXT, dat_time DATETIME, lng_size INTEGER, int_versions INTEGER)");
            return database;
        }
    }

    /// <summary>
    /// Refreshes an account's recovery cache from the server, one refresh at a time.
    /// </summary>
    public class RecoveryService
    {
        private static readonly ILog Log = LogManager.GetLog(typeof(RecoveryService));
        private static readonly Dictionary<string, RecoveryService> services = new Dictionary<string, RecoveryService>(StringComparer.OrdinalIgnoreCase);
        private Account account;
        private Task refresh = Task.CompletedTask;
        private volatile bool stopping;

        public static RecoveryService Get(Account account)
        {
            lock (services)
            {
                RecoveryService service;
                if (!services.TryGetValue(account.Login, out service))
                    services.Add(account.Login, service = new RecoveryService());
                service.account = account;
                return service;
            }
        }

        /// <summary>
        /// Refills the account's recovery cache and waits for it up to the timeout; a longer refresh goes on
        /// alone. A refresh already running is waited for, or with force stopped and started again.
        /// </summary>
        public static void Refresh(Account account, TimeSpan timeout, bool force)
        {
            RecoveryTables.Open(account);
            Task running = Get(account).Start(force);
            try
            {
                if (!running.Wait(timeout))
                    Log.Warn("The recovery cache of {0} is still being refreshed", account.Login);
            }
            catch (AggregateException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }

        /// <summary>
        /// Stops a running refresh, which leaves the cache as it was; false when none was running.
        /// </summary>
        public bool StopRefresh()
        {
            lock (this)
            {
                if (refresh.IsCompleted)
                    return false;
                stopping = true;
                Task.WaitAny(refresh);
                return true;
            }
        }

        private Task Start(bool force)
        {
            lock (this)
            {
                if (!refresh.IsCompleted && !force)
                    return refresh;
                StopRefresh();
                stopping = false;
                return refresh = Task.Run(() => Fill(account));
            }
        }

        /// <summary>
        /// Asks the server for its files system by system; the cache is replaced at once, unless stopped.
        /// </summary>
        private void Fill(Account account)
        {
            var files = new List<KeyValuePair<string, ServerFileInfo>>();
            using (var service = WS.Init<IRecoveryDataService>())
            {
                foreach (string system in service.Channel.GetSystems(account.Login, account.Password))
                {
                    if (stopping)
                        return;
                    files.AddRange(service.Channel.GetFiles(account.Login, account.Password, system).Select(file => new KeyValuePair<string, ServerFileInfo>(system, file)));
                }
            }
            if (stopping)
                return;
            IDatabase database = RecoveryTables.Open(account);
            using (IDbConnection connection = database.GetNewConnection())
            using (database.ExecuteInBulk(connection))
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = "DELETE FROM data_unit";
                command.ExecuteNonQuery();
                command.CommandText = "INSERT INTO data_unit (str_system, str_path, str_name, dat_time, lng_size, int_versions) VALUES (?, ?, ?, ?, ?, ?)";
                foreach (KeyValuePair<string, ServerFileInfo> file in files)
                    database.ExecuteNonQuery(command, file.Key, file.Value.Folder, file.Value.Name, file.Value.Time, file.Value.Size, file.Value.Versions);
            }
        }
    }

    /// <summary>
    /// The recovery cache as data units: a folder for each system, with the folders and files below it.
    /// </summary>
    public class RecoveryStore
    {
        private readonly Account account;

        /// <summary>
        /// The store of the signed-in account when none is given.
        /// </summary>
        public RecoveryStore(Account account)
        {
            this.account = account ?? Global.Account;
        }

        public IEnumerable<DataUnit> Systems()
        {
            var systems = new Dictionary<string, RecoveryFolder>();
            foreach (DatabaseRow row in RecoveryTables.Open(account).ExecuteQuery("SELECT str_system, str_path, str_name, dat_time, lng_size FROM data_unit"))
            {
                string system = row.As<string>("str_system"), path = row.As<string>("str_path");
                RecoveryFolder folder;
                if (!systems.TryGetValue(system, out folder))
                    systems.Add(system, folder = new RecoveryFolder(system));
                foreach (string name in path.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
                    folder = folder.Folder(name);
                folder.Add(new RecoveryFile(account, system, path, row.As<string>("str_name"), row.As<DateTime>("dat_time")) { Size = row.As<long>("lng_size") });
            }
            return systems.Values;
        }
    }

    /// <summary>
    /// A system or a folder of the recovery cache.
    /// </summary>
    public class RecoveryFolder : ContainerDataUnit
    {
        public RecoveryFolder(string name)
            : base(name)
        {
        }

        internal RecoveryFolder Folder(string childName)
        {
            return Children(false).OfType<RecoveryFolder>().FirstOrDefault(child => child.Name == childName) ?? (RecoveryFolder)Add(new RecoveryFolder(childName));
        }

        public override bool Exists()
        {
            return true;
        }

        protected override DataUnit Clone(IProgressSubscriber progress)
        {
            return new RecoveryFolder(name);
        }
    }

    /// <summary>
    /// A file of the recovery cache: where the server holds it, and its newest version's time and size.
    /// </summary>
    public class RecoveryFile : TerminalDataUnit
    {
        private readonly DateTime time;

        public RecoveryFile(Account account, string systemName, string folder, string name, DateTime time)
            : base(name)
        {
            Account = account;
            SystemName = systemName;
            Folder = folder;
            this.time = time;
        }

        public Account Account { get; private set; }

        public string SystemName { get; private set; }

        /// <summary>
        /// The folder as the server holds it, e.g. "C:\a".
        /// </summary>
        public string Folder { get; private set; }

        public override DateTime Time
        {
            get { return time; }
        }

        public override bool Exists()
        {
            return true;
        }

        protected override DataUnit Clone(IProgressSubscriber progress)
        {
            return new RecoveryFile(Account, SystemName, Folder, name, time) { Size = Size };
        }
    }
}

namespace DorbeVex.Client.Library.Core.Delete
{
    /// <summary>
    /// Deletes files of the recovery cache on the server.
    /// </summary>
    public class DeleteProcessor
    {
        private readonly DataUnit[] units;

        public DeleteProcessor(DataUnit[] units)
        {
            this.units = units;
        }

        /// <summary>
        /// Deletes the versions of the units' files: all of them, or all but the newest.
        /// </summary>
        public void Delete(bool oldVersionsOnly)
        {
            foreach (var files in units.SelectMany(unit => unit.WalkOnTerminals()).OfType<RecoveryFile>().GroupBy(file => Tuple.Create(file.Account, file.SystemName)))
                Delete(files.Key.Item1, files.Key.Item2, files.Select(file => new ServerFileInfo { Folder = file.Folder, Name = file.Name }).ToArray(), oldVersionsOnly);
        }

        /// <summary>
        /// Deletes every version of the files that the server holds in the system's folder and below it.
        /// </summary>
        public static void DeleteFolder(Account account, string systemName, string logicalPath)
        {
            string folder = logicalPath.TrimEnd('\\', '/');
            ServerFileInfo[] files;
            using (var service = WS.Init<IRecoveryDataService>())
                files = service.Channel.GetFiles(account.Login, account.Password, systemName)
                    .Where(file => file.Folder.StartsWith(folder) && (file.Folder.Length == folder.Length || "\\/".IndexOf(file.Folder[folder.Length]) >= 0)).ToArray();
            Delete(account, systemName, files, false);
        }

        private static void Delete(Account account, string systemName, ServerFileInfo[] files, bool oldVersionsOnly)
        {
            using (var service = WS.Init<IRecoveryDataService>())
            {
                string answer = service.Channel.DeleteVersions(account.Login, account.Password, systemName, files, oldVersionsOnly);
                if (answer != "OK")
                    throw new DeleteException(answer);
            }
        }
    }

    public class DeleteException : Exception
    {
        public DeleteException(string message)
            : base(message)
        {
        }
    }
}
