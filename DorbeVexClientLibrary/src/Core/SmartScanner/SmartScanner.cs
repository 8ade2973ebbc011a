// The smart scanner and remote backup policies are not part of this build yet: these types hold
// what the agent calls, and each call says so.
using System;
using System.Collections.Generic;
using DorbeVex.Client.Library.Core.SmartScanner;
using DorbeVex.Client.Library.Core.User;
using DorbeVex.Common.DB;
using VALSAFEN.Contracts.Infiniscale.BackupPolicy;

namespace DorbeVex.Client.Library.Core.SmartScanner
{
    public class SmartScannerSettings
    {
        internal const string NotAvailable = "The smart scanner is not available yet.";

        public bool DoNotScan { get; private set; }

        public long SmartScannerFilesCount
        {
            get { throw new NotSupportedException(NotAvailable); }
        }

        public IEnumerable<DataUnit> ScannedFiles
        {
            get { throw new NotSupportedException(NotAvailable); }
        }

        public void RefreshFromPolicy(AccountBackupPolicyInfo policy)
        {
            throw new NotSupportedException(NotAvailable);
        }

        public void ExcludeFromResults(string path)
        {
            throw new NotSupportedException(NotAvailable);
        }
    }

    public class SmartScanner
    {
        public SmartScanner(SmartScannerSettings settings)
        {
            SmartScannerSettings = settings;
        }

        public SmartScannerSettings SmartScannerSettings { get; private set; }

        public bool IsScanning
        {
            get { throw new NotSupportedException(SmartScannerSettings.NotAvailable); }
        }

        public void ScanStart()
        {
            throw new NotSupportedException(SmartScannerSettings.NotAvailable);
        }
    }
}

namespace DorbeVex.Client.Library.Repositories
{
    public class ScanSettingsRepository
    {
        public ScanSettingsRepository(Account account, IDatabase database)
        {
        }

        public SmartScannerSettings New()
        {
            throw new NotSupportedException(SmartScannerSettings.NotAvailable);
        }

        public SmartScannerSettings Load()
        {
            throw new NotSupportedException(SmartScannerSettings.NotAvailable);
        }

        public void Save(SmartScannerSettings settings)
        {
            throw new NotSupportedException(SmartScannerSettings.NotAvailable);
        }
    }
}

namespace DorbeVex.Client.Library.MVP.Presenters
{
    public class EmailReportsPresenter
    {
        private const string NotAvailable = "Remote backup policies are not applied yet.";

        public EmailReportsPresenter(Account account, bool silent)
        {
        }

        public bool SendEmailReports
        {
            set { throw new NotSupportedException(NotAvailable); }
        }

        public string EmailAddress
        {
            set { throw new NotSupportedException(NotAvailable); }
        }

        public bool IsValid
        {
            get { throw new NotSupportedException(NotAvailable); }
        }

        public void Save()
        {
            throw new NotSupportedException(NotAvailable);
        }
    }

    public static class WindowsCredentialsPresenter
    {
        public static bool ValidateWindowsCredentials(string domain, string login, string password, out string error)
        {
            throw new NotSupportedException("Remote backup policies are not applied yet.");
        }
    }
}
