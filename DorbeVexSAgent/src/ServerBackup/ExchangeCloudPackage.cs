/*
 * Cloud package for Exchange backups that wraps each backupset file in an ExchangeCloudFile bound
 * to the package's account. It needs a non-null backup manager and a parent that is an
 * ExchangeCloud, and it always reports that it does not hold more than one file.
 */
using System.Collections.Generic;
using DorbeVex.Client.Library.Core.Backup;
using DorbeVex.Client.Library.Core.ServerBackup;
using DorbeVex.Common;

namespace DorbeVex.SAgent.ServerBackup
{
  public class ExchangeCloudPackage : CloudPackage
  {
    protected readonly ServerBackupManager backupManager;
    private readonly ExchangeCloud exchangeCloud;

    public ExchangeCloudPackage(Cloud parent, List<BackupsetFile> backupsetFiles, ServerBackupManager backupManager)
      : base(parent, backupsetFiles)
    {
      Guard.AgainstNull(backupManager, "backupManager");

      // The as-cast gives null for any other Cloud type, so the guard on the next line rejects
      // such parents.
      exchangeCloud = parent as ExchangeCloud;
      Guard.AgainstNull(exchangeCloud, "parentOfExchange");

      this.backupManager = backupManager;
    }

    protected internal override bool HasMoreThanOneFile
    {
      get { return false; }
    }

    protected override CloudFile GetNewCloudFile(BackupsetFile file)
    {
      return new ExchangeCloudFile(this, account, file);
    }
  }
}
