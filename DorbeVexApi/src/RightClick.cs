/*
 * Runs the right-click protect flow for a chosen set of files and folders. It picks a stored
 * account, prompting when several exist, and checks that the new data plus what is already backed
 * up fits that account's allowance. It then asks for credentials for any network share not yet
 * saved for that user, drops paths on shares the user declined, and records the remaining paths in
 * the online backup repository. The file-system size calculator, the network-connection repository
 * and the logger are static fields shared by every call. The caller's lists are edited in place,
 * and a false result means the paths were not recorded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DorbeVex.Client.Library.Backup;
using DorbeVex.Client.Library.Core;
using DorbeVex.Client.Library.Core.User;
using DorbeVex.Client.Library.Repositories;
using DorbeVex.Client.Library.Tools;
using DorbeVex.Client.Library.UI;
using DorbeVex.Common;
using DorbeVex.Common.DB;
using DorbeVex.Common.Logging;

namespace DorbeVex.Api
{
    public static class RightClick
    {
        private static readonly FSCacheProcess fsCacheProcess = new FSCacheProcess();
        private static readonly NetworkConnectionRepository netRepository = new NetworkConnectionRepository();
        private static readonly ILog log = LogManager.GetLog(MethodBase.GetCurrentMethod().DeclaringType);


        public static bool Protect(List<string> folderList, List<string> filesList)
        {
            // GetAccount may show dialogs itself; null means no stored account or a cancelled
            // choice, and the request ends here.
            Account account = GetAccount();
            if (account == null) return false;

            string username = account.Login;

            // get the data size          
            long backupsetSize = fsCacheProcess.Calc(folderList, filesList);
            // Used space counts everything already backed up for this login, so the quota test
            // uses the total: 3 GB selected plus 5 GB stored checks 8 GB.
            long usedSpace = BackupsetRepository.BackupsetSize(username, BackupOption.Everything);

            bool isAllowedSize = account.IsAllowedToBackup(backupsetSize + usedSpace);

            // When the total exceeds the allowance, a modal dialog shows both sizes and nothing is
            // recorded; the using block disposes the form after it closes.
            if (isAllowedSize == false)
            {
                using (
                    FrmTooMuchDataToBackUp fPrompt = new FrmTooMuchDataToBackUp(account, backupsetSize,
                        usedSpace))
                {
                    fPrompt.Icon = ImageResource.ApplicationIcon;
                    fPrompt.ShowDialog();
                }
                return false;
            }

            // get lost network connections
            var uncPaths = new List<string>();
            // Share roots from files are collected first, then folder roots not already present,
            // so each share is prompted once per call unless two roots differ only in case, since
            // Except compares strings case-sensitively.
            uncPaths.AddRange(GetNetworkLocationsFrom(filesList));
            uncPaths.AddRange(GetNetworkLocationsFrom(folderList).Except(uncPaths));

            var failedRestoreNetConnections = new List<string>();

            foreach (string uncPath in uncPaths)
            {
                // Only shares with no saved connection for this user are prompted. A confirmed
                // prompt is saved so later calls skip that share, while a cancelled prompt marks
                // the share as failed.
                if (!netRepository.Contains(uncPath, username))
                {
                    NetworkConnection networkConnection = PromptForNetworkConnection(uncPath);
                    if (networkConnection != null)
                    {
                        netRepository.Save(networkConnection, username);
                    }
                    else
                    {
                        failedRestoreNetConnections.Add(uncPath);
                    }
                }
            }

            // Paths on declined shares are removed from both lists before the emptiness check, so
            // a selection made only of such paths ends with false.
            if (failedRestoreNetConnections.Count > 0)
            {
                ExcludeNetFilesAndFolders(failedRestoreNetConnections, filesList);
                ExcludeNetFilesAndFolders(failedRestoreNetConnections, folderList);
            }

            if (filesList.Count == 0 && folderList.Count == 0)
            {
                return false;
            }


            // perform the backup
            OnlineBackupRepository.Save(username, filesList, folderList);
            return true;
        }

        /// <summary>
        /// Removes from paths every UNC entry whose root matches a failed share root. It walks a
        /// ToArray copy because removing from a List while enumerating that same List throws.
        /// </summary>
        private static void ExcludeNetFilesAndFolders(List<string> failedNetConnections, List<string> paths)
        {
            foreach (string path in paths.ToArray())
            {
                if (path.IsUnc())
                {
                    // path is under net
                    foreach (string failedNetConnection in failedNetConnections)
                    {
                        // The path's share root, found as the prompt found it, is compared without
                        // case, since UNC server and share names are case-insensitive.
                        if (string.Equals(Path.GetPathRoot(path), failedNetConnection, StringComparison.OrdinalIgnoreCase))
                        {
                            // exclude
                            paths.Remove(path);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Shows the credential dialog for one share root. The NetworkConnection is read before the
        /// using block disposes the form, and any result other than OK yields null.
        /// </summary>
        private static NetworkConnection PromptForNetworkConnection(string networkLocation)
        {
            using (var frmNetworkConnection = new FrmNetworkConnection(networkLocation))
            {
                frmNetworkConnection.Icon = ImageResource.ApplicationIcon;
                return frmNetworkConnection.ShowDialog() == DialogResult.OK
                           ? frmNetworkConnection.NetworkConnection
                           : null;
            }
        }


        /// <summary>
        /// Returns the distinct roots of the UNC paths in first-seen order and skips paths that are
        /// not UNC; for \\server\share\dir\file.txt, Path.GetPathRoot gives \\server\share.
        /// </summary>
        private static IEnumerable<string> GetNetworkLocationsFrom(IEnumerable<string> paths)
        {
            var list = new List<string>();
            foreach (string path in paths)
            {
                if (path.IsUnc())
                {
                    string root = Path.GetPathRoot(path);
                    if (!list.Contains(root))
                    {
                        list.Add(root);
                    }
                }
            }
            return list;
        }


        /// <summary>
        /// Chooses the account to protect under. With no stored logins it warns and returns null,
        /// with exactly one it uses that login directly, and with several it asks the user to pick
        /// one, returning null unless the picker closes with OK. The chosen login is then loaded
        /// from the configuration database.
        /// </summary>
        private static Account GetAccount()
        {
            var accountRepository = new AccountRepository(DB.Config());
            IList<string> logins = accountRepository.GetAllLogins();
            if (logins.Count == 0)
            {
                VALSAFENMessageBox.Show(null,
                                   string.Format(Resources.MB_RightClickProtect_NoAuthenticated_Content,
                                                 ApplicationSettings.ApplicationCaption),
                                   Resources.MB_RightClickProtect_NoAuthenticated_Title, MessageBoxButtons.OK,
                                   MessageBoxIcon.Warning, null);
                log.Info("RightClick Protect: No user accounts have been authenticated.");
                return null;
            }

            string login;
            if (logins.Count == 1)
            {
                login = logins[0];
                log.Info("RightClick Protect: User [{0}] authenticated.", login);
            }
            else
            {
                using (var frmUsers = new FrmAuthentication())
                {
                    frmUsers.Icon = ImageResource.ApplicationIcon;
                    frmUsers.Text = ApplicationSettings.ApplicationCaption;
                    frmUsers.Users = logins;
                    if (frmUsers.ShowDialog() != DialogResult.OK)
                    {
                        return null;
                    }
                    login = frmUsers.SelectedUser;
                }
            }

            return accountRepository.Load(login);
        }
    }
}
