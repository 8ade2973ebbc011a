// Exchange backup is not part of this build yet: these types hold what the agent calls, and each
// call says so.
using System;
using System.Collections.Generic;
using DorbeVex.Client.Library.Core.Backup;
using DorbeVex.Client.Library.Core.User;

namespace DorbeVex.Client.Library.Core.ServerBackup
{
    public class ExchangeDatabase
    {
        public string Name { get; private set; }

        public DateTime FullBackupDateKnown { get; private set; }

        public DateTime FullBackupDateActual { get; private set; }

        public DateTime IncrementalBackupDateKnown { get; private set; }

        public DateTime IncrementalBackupDateActual { get; private set; }
    }

    public class ExchangeBackupsetFile : BackupsetFile
    {
        public ExchangeBackupsetFile(string path)
            : base(path)
        {
        }

        public string LogicalPath { get; private set; }
    }

    public class ServerManager : IDisposable
    {
        public ServerManager(Account account)
        {
        }

        public IEnumerable<ExchangeDatabase> LoadDatabasesForBackup()
        {
            throw new NotSupportedException(ServerBackupManager.NotAvailable);
        }

        public void Dispose()
        {
        }
    }

    public class ServerBackupManager : IDisposable
    {
        internal const string NotAvailable = "Exchange backup is not available yet.";

        public ServerBackupManager(Account account, ExchangeDatabase database, bool isFullBackup)
        {
            IsFullBackup = isFullBackup;
        }

        public bool IsFullBackup { get; private set; }

        public List<DataUnit> GetExchangeBackupset()
        {
            throw new NotSupportedException(NotAvailable);
        }

        public void SetBackupSucceeded()
        {
            throw new NotSupportedException(NotAvailable);
        }

        public void Dispose()
        {
        }
    }
}
