using DorbeVex.Client.Library.Core.Backup;
using DorbeVex.Client.Library.Core.ServerBackup;
using DorbeVex.Client.Library.Core.User;

namespace DorbeVex.SAgent.ServerBackup
{
    /// <summary>
    /// A file of an Exchange database in an <see cref="ExchangeCloudPackage"/>.
    /// </summary>
    public class ExchangeCloudFile : CloudFile
    {
        public ExchangeCloudFile(CloudPackage parentPackage, Account account, BackupsetFile target)
            : base(parentPackage, account, target)
        {
        }

        /// <summary>
        /// The file is kept on the server in its logical folder, not in the one it is read from.
        /// </summary>
        protected override string GetActualFilePath()
        {
            return ((ExchangeBackupsetFile)target).LogicalPath;
        }
    }
}
