/*
 * Cloud backup variant for Exchange that hands each batch of backupset files to an
 * ExchangeCloudPackage built with the injected ServerBackupManager. GetStatus returns null for
 * every file, and ShouldCache answers false for every file.
 */
using DorbeVex.Client.Library.Core.Backup;
using DorbeVex.Client.Library.Core.ServerBackup;
using DorbeVex.Client.Library.Core.User;
using DorbeVex.Common;
using System;
using System.Collections.Generic;

namespace DorbeVex.SAgent.ServerBackup
{
    public class ExchangeCloud : Cloud
    {
        protected readonly ServerBackupManager backupManager;
        public ExchangeCloud(Account account, BackupResultsAccumulator accumulator, ServerBackupManager backupManager)
            : base(account, accumulator, false)
        {
            // The manager is required, and this one instance is shared by every package the class
            // creates.
            Guard.AgainstNull(backupManager, "backupManager");
            this.backupManager = backupManager;
        }

        protected override CloudPackage GetNewCloudPackage(List<BackupsetFile> backupsetFilesToProcess)
        {
            return new ExchangeCloudPackage(this, backupsetFilesToProcess, backupManager);
        }

        protected override string GetStatus(BackupsetFile file, DateTime modifyTimeInDb)
        {
            return null;
        }

        protected override bool ShouldCache(BackupsetFile backupsetFile)
        {
            return false;
        }
    }
}
