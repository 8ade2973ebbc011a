/*
 * Exposes online backup operations to COM callers through IOnlineBackupApi and hands login, proxy,
 * scan and schedule work to a private ClientAPI. Authentication state therefore belongs to each
 * instance, and logging in on one object does not authenticate another. ProtectFilesOrFolders does
 * its own work: it splits the requested folders into plain paths and %name% templates, and expands
 * each template into the profile path of the user named in it. It then checks that files exist and
 * folders can be listed, returns the failing items through out arrays, and saves the lists for the
 * current login only when the checks pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

using DorbeVex.Client.Library.Repositories;

using DorbeVex.Client.Library.Core.User;

using DorbeVex.Common;
using DorbeVex.Common.Logging;
using System.Reflection;

namespace DorbeVex.Api.Online.Backup
{
    /// <summary>
    /// The fixed Guid gives the COM class a stable identity, and ClassInterfaceType.None leaves the
    /// implemented interface as the only COM-visible contract.
    /// </summary>
    [Guid("571705EC-0509-11E0-B88E-001D60AF2322")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class OnlineBackupApi : IOnlineBackupApi
    {
        #region Logger

        private readonly ILog log = LogManager.GetLog(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Private fields

        /// <summary>
        /// Each instance owns its ClientAPI; the private Account and Authenticated properties read
        /// through it.
        /// </summary>
        private ClientAPI clientApi = new ClientAPI();
        
        #endregion

        #region Constructors
        
        public OnlineBackupApi()
        {
            // Applies the saved proxy settings as soon as a COM client creates the object, before
            // any login.
            InternetSettings.Instance.ApplyProxy();
        }
        
        #endregion

        #region Authentication and registration

        public ResultCode Login(string username, string password)
        {
            // The result code from ClientAPI is passed through unchanged and logged at info level.
            ResultCode result = clientApi.Authenticate(username, password);
            log.Info("Login - [{0}]", result);

            return result;
        }

        public ResultCode Logout()
        {
            ResultCode result = clientApi.Logout();
            log.Info("Logout - [{0}]", result);

            return result;
        }

        #endregion

        #region Settings

        public ResultCode SetProxySettings(
            bool enableProxy,
            string address,
            int port,
            string username,
            string password)
        {
            // The bool from ClientAPI is turned into UnexpectedError on failure; the exception detail
            // is only in the log.
            ResultCode res = clientApi.SetProxySettings(enableProxy, address, port, username, password) ? ResultCode.Success : ResultCode.UnexpectedError;
            log.Info("SetProxySettings - [{0}]", res);
            return res;
        }

        public ResultCode ProtectFilesOrFolders(string[] filesList, string[] folderList, out string[] errorFiles, out string[] errorFolders)
        {
            // Both out arrays start null and are filled only on the error path, and only for lists
            // that have entries. Callers must therefore handle null even when the call fails.
            errorFiles = null;
            errorFolders = null;

            if (!Authenticated)
            {
                log.Info("ProtectFileOrFolder(string[] filesList, string[] folderList) = ResultCode.UserNotAuthenticated");
                return ResultCode.UserNotAuthenticated;
            }

            try
            {
                // Only both lists being null counts as nothing to protect. Two empty arrays pass
                // every check and save empty lists with Success.
                if (filesList == null && folderList == null)
                    return ResultCode.NothingToProtect;

                List<string> filesToProtect = new List<string>();
                if (filesList != null)
                    filesToProtect.AddRange(filesList);

                List<string> foldersToProtect = new List<string>();
                List<string> userPathErrorFolders = new List<string>();
                List<string> userPathFolders = new List<string>();
                if (folderList != null)
                {   
                    foreach (string path in folderList)
                    {
                        // A folder starting with % is treated as a template such as
                        // "%other%\Documents", and a failed expansion puts the original string in
                        // the error list. A null entry throws here and ends as UnexpectedError.
                        if (path.StartsWith("%"))
                        {
                            string expandedUserPath = GetPathFromEnvVariable(path);
                            if (!string.IsNullOrEmpty(expandedUserPath))
                                userPathFolders.Add(expandedUserPath); 
                            else
                                userPathErrorFolders.Add(path); 
                        }
                        else
                        {
                            foldersToProtect.Add(path);
                        }
                    }
                }

                List<string> filesErrors;
                List<string> foldersErrors;

                // ItemsExistAndAccessible assigns both error lists before any check, so they can
                // be read here even when only template expansion failed.
                if (!ItemsExistAndAccessible(filesToProtect, foldersToProtect, userPathFolders, out filesErrors, out foldersErrors) || userPathErrorFolders.Count != 0)
                {
                    if (filesErrors.Count != 0)
                    {
                        errorFiles = new string[filesErrors.Count]; 
                        filesErrors.CopyTo(errorFiles, 0);
                    }
                    // Templates that could not be expanded are reported with the folders that failed
                    // the check.
                    foldersErrors.AddRange(userPathErrorFolders);
                    if (foldersErrors.Count != 0)
                    {
                        errorFolders = new string[foldersErrors.Count]; 
                        foldersErrors.CopyTo(errorFolders, 0);
                    }
                    
                    return ResultCode.FileOrFolderDoesNotExistOrAccessDenied;
                }

                
                // Expanded template folders join the plain ones only after the checks, so the
                // repository receives concrete paths and no templates.
                foldersToProtect.AddRange(userPathFolders);

                OnlineBackupRepository.Save(Account.Login, filesToProtect, foldersToProtect);

                return ResultCode.Success;
            }
            catch (Exception exception)
            {
                log.Error(exception, "ProtectFileOrFolder(string[] filesList, string[] folderList) = ResultCode.UnexpectedError");
                return ResultCode.UnexpectedError;
            }
        }

        /// <summary>
        /// Example: "%other%\Documents" with USERPROFILE C:\Users\me and USERNAME me gives the name
        /// "other", the profile C:\Users\other and the result C:\Users\other\Documents. If there is
        /// only one %, or the profile path does not contain the current user name, a Substring call
        /// throws and the empty string is returned after logging.
        /// </summary>
        private string GetPathFromEnvVariable(string templateUserPath)
        {
            string ret = string.Empty;
            try
            {
                int firstPercent = templateUserPath.IndexOf('%');
                int secondPercent = templateUserPath.IndexOf('%', firstPercent + 1);
                string templateUsername = templateUserPath.Substring(firstPercent + 1, secondPercent - firstPercent - 1);

                string usersPath = System.Environment.GetEnvironmentVariable("USERPROFILE");
                string currentUsername = System.Environment.GetEnvironmentVariable("USERNAME");
                // Replaces the last occurrence of the current user name, the one in the profile
                // folder, ignoring case as Windows names do.
                int userAt = usersPath.LastIndexOf(currentUsername, StringComparison.OrdinalIgnoreCase);
                usersPath = usersPath.Substring(0, userAt) + templateUsername + usersPath.Substring(userAt + currentUsername.Length);

                ret = templateUserPath.Replace("%"+templateUsername+"%", usersPath);
            }
            catch (Exception exception)
            {
                SysLog.Error(exception, "Could not extract path from env variable path: {0}", templateUserPath);
            }
            return ret;
        }

        public ResultCode RunOnlineBackup()
        {
            ResultCode res = clientApi.RunOnlineBackup();
            // Logs the code returned by ClientAPI and passes it on.
            log.Info(res);
            return res;
        }

        public ResultCode SetOnlineBackupProperties(OnlineBackupProperties properties)
        {
            if (!Authenticated)
                return ResultCode.UserNotAuthenticated;

            try
            {
                return ResultCode.Success;
            }
            catch (InvalidCastException exception)
            {
                log.Error(exception);
                return ResultCode.InvalidInputParameters;
            }
            catch (Exception exception)
            {
                log.Error(exception);
                return ResultCode.UnexpectedError;
            }
        }

        public ResultCode SetScanSettings(int scanSettings)
        {
            // The authentication and range checks for this call and the next one happen inside
            // ClientAPI.
            return clientApi.SetScanSettings(scanSettings);
        }

        public ResultCode CreateScheduleTask(string daily, string hourly, string user, string password, bool isInteractive)
        {
            return clientApi.CreateScheduleTask( daily,  hourly,  user,  password,  isInteractive);
        }

        #endregion
       
        #region Private methods

        /// <summary>
        /// A file passes if File.Exists is true, and a folder passes if Directory.GetFiles can list
        /// it. Access denied on a folder that came from a template is ignored, but a missing folder
        /// always fails. Any other exception, such as one for an invalid path, leaves the loops
        /// early and returns false with only the errors gathered so far.
        /// </summary>
        private bool ItemsExistAndAccessible(List<string> files, List<string> folders, List<string> userFolders, out List<string> errorFiles, out List<string> errorFolders)
        {
            errorFiles = new List<string>();
            errorFolders = new List<string>();

            bool result = true;
            try
            {
                foreach (string file in files)
                { 
                    if (!File.Exists(file))
                    {
                        result = false;
                        errorFiles.Add(file);
                    }
                }
                List<string> allFolders = new List<string>();
                allFolders.AddRange(folders);
                allFolders.AddRange(userFolders);
                foreach (string folder in allFolders)
                {
                    try
                    {
                        Directory.GetFiles(folder);
                    }
                    catch (UnauthorizedAccessException uaEx)
                    {
                        if (!userFolders.Contains(folder))
                        {
                            errorFolders.Add(folder);
                            log.Error(uaEx, "Directory cannot be accessed");
                            result = false;
                        }
                    }
                    catch (DirectoryNotFoundException dnfEx)
                    {
                        errorFolders.Add(folder);
                        log.Error(dnfEx, "Folder not found");
                        result = false;
                    }
 
                }
            }
            catch (Exception e)
            {
                log.Error(e, "General exception occured while checking files and folders for protection");
                return false;
            }

            return result;
        }

        

        #endregion

        #region Private properties

        /// <summary>
        /// Read-only forwards to the owned ClientAPI, so this state changes only through Login and
        /// Logout.
        /// </summary>
        private Account Account
        {
            get { return clientApi.Account; }
        }

        private bool Authenticated
        {
            get { return clientApi.Authenticated; }
        }

        #endregion
    }
}
