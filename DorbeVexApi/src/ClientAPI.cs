/*
 * Wraps the client library for one caller and keeps the authenticated Account in this instance.
 * Authenticate sets it, Logout clears it, and SetScanSettings, CreateScheduleTask and
 * RunOnlineBackup return UserNotAuthenticated while it is null. Proxy values go through the
 * process-wide InternetSettings singleton, which is applied before network use and saved to disk.
 * Errors are logged and mapped to a ResultCode or a false return. Scheduling checks a daily time
 * or an hourly period with two private parsers, then replaces the backup task for the current
 * login.
 */
using System;
using System.Net;

using DorbeVex.Client.Library.Core.SmartScanner;
using DorbeVex.Client.Library.Core.TaskSheduler;
using DorbeVex.Client.Library.Repositories;
using DorbeVex.Client.Library;
using DorbeVex.Client.Library.Core.User;

using DorbeVex.Client.Library.Exceptions;
using DorbeVex.Common;
using DorbeVex.Common.DB;
using DorbeVex.Common.Logging;

using DorbeVex.Integration.Scheduler;

using DorbeVex.Client.Library.AppServices;
using DorbeVex.Client.Library.TaskSheduler;

namespace DorbeVex.Api
{
    public class ClientAPI
    {
        #region Logger

        /// <summary>
        /// Static logger shared by all instances, named after the declaring type found by
        /// reflection.
        /// </summary>
        private static readonly ILog log = LogManager.GetLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Private fields & properties

        /// <summary>
        /// Account for authenticated user
        /// </summary>
        private Account account;
        /// <summary>
        /// Only Authenticate sets the account and Logout clears it; the other methods read it
        /// through Authenticated.
        /// </summary>
        public Account Account
        {
            get { return account; }
        }

        /// <summary>
        /// Is user authenticated
        /// </summary>
        public bool Authenticated
        {
            get
            {
                return (account != null);
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Writes the five values into the shared InternetSettings singleton, applies them as the
        /// active proxy and then persists them. Any exception is logged and reported as false, and
        /// some fields may already have been changed by then.
        /// </summary>
        public bool SetProxySettings(
            bool enableProxy,
            string address,
            int port,
            string username,
            string password)
        {
            try
            {
                InternetSettings settings = InternetSettings.Instance;
                settings.ProxyEnable = enableProxy;
                settings.Address = address;
                settings.Port = port;
                settings.User = username;
                settings.Password = password;

                settings.ApplyProxy();
                settings.Save();

                return true;
            }
            catch(Exception exception)
            {
                log.Error(exception, "SetProxySettings(bool enableProxy, string address, int port, string username, string password) = ResultCode.GeneralError");
                return false;
            }
        }

        /// <summary>
        /// Reads the same singleton that SetProxySettings writes. On an exception every out
        /// parameter still gets a value (false, empty strings, port 0), as C# requires before
        /// returning.
        /// </summary>
        public bool GetProxySettings(
            out bool enableProxy,
            out string address,
            out int port,
            out string username,
            out string password)
        {
            try
            {
                InternetSettings settings = InternetSettings.Instance;
                enableProxy = settings.ProxyEnable;
                address = settings.Address;
                port = settings.Port;
                username = settings.User;
                password = settings.Password;
                return true;
            }
            catch(Exception exception)
            {
                log.Error(exception);
                enableProxy = false;
                address = String.Empty;
                port = 0;
                username = String.Empty;
                password = String.Empty;
                return false;
            }
        }

        public ResultCode Authenticate(string username, string password)
        {
            // A second call while an account is held does not authenticate again; Logout must come
            // first.
            if (Authenticated) return ResultCode.AlreadyAuthenticated;

            try
            {
                // The proxy is applied before the account service is contacted, so the request
                // goes through the configured proxy.
                InternetSettings.Instance.ApplyProxy();

                account = new AccountService().Authenticate(new UserCredentials(username, password));
                // The account is also published to Global.Account, and the login is saved to
                // Config with AutoLogin on. Both happen only after the service returned an
                // account.
                Global.Account = account;

                Config.Instance.AutoLogin = true;
                Config.Instance.LastLogin = account.Login;
                Config.Instance.Save();
            }
            catch (ConnectionException exception)
            {
                // A ConnectionException from the account service is reported as a wrong login or
                // password, not as a network failure.
                log.Error(exception);
                return ResultCode.WrongLoginOrPassword;
            }
            catch (WebException exception)
            {
                // When a response exists, its status is read for the log, for example "(NotFound)
                // Not Found", and then the response is closed. Every WebException maps to
                // NoInternetConnection, with or without a response.
                HttpWebResponse response = exception.Response as HttpWebResponse;
                string statusCode = string.Empty;
                if (response != null)
                {
                    statusCode = string.Format("({0}) {1}", response.StatusCode, response.StatusDescription);
                    response.Close();
                }
            
                log.Error(exception, exception.Message + Environment.NewLine + statusCode);
                return ResultCode.NoInternetConnection;
            }
            catch (AuthException)
            {
                // AuthException is returned as AccountExpired without being logged.
                return ResultCode.AccountExpired;
            }
            catch (Exception exception)
            {
                log.Error(exception);
                // Clears account in case the exception came after it was assigned, for example
                // from Config.Save, so Authenticated reads false afterwards.
                account = null;
                return ResultCode.UnexpectedError;
            }

            return ResultCode.Success;
        }

        public ResultCode SetScanSettings(int scanSettings)
        {
            if (!Authenticated)
                return ResultCode.UserNotAuthenticated;

            // Only 0, 1 and 2 pass: 0 sets DoNotScan, 1 sets ScanJustPersonal and 2 sets ScanAll.
            // The one flag is set on a new settings object from the repository, which is then
            // saved for this account.
            if (scanSettings < 0 || scanSettings > 2)
                return ResultCode.InvalidInputParameters;

            try
            {
                ScanSettingsRepository repo = new ScanSettingsRepository(Account, DB.Config());
                SmartScannerSettings settings = repo.New();

                if (scanSettings == 0)
                {
                    settings.DoNotScan = true;
                }
                else if(scanSettings == 1)
                {
                    settings.ScanJustPersonal = true;
                }
                else
                {
                    settings.ScanAll = true;               
                }

                repo.Save(settings);
            }
            catch (Exception exception)
            {
                log.Error(exception);
                return ResultCode.UnexpectedError;
            }

            return ResultCode.Success;
        }

        public ResultCode CreateScheduleTask(string daily, string hourly, string user, string password, bool isInteractive)
        {
            if (!Authenticated)
                return ResultCode.UserNotAuthenticated;
            // Daily and hourly exclude each other, so giving both is rejected. If both are empty,
            // taskTime stays null and is handed to the scheduler as it is.
            if (!String.IsNullOrEmpty(daily) && !String.IsNullOrEmpty(hourly))
                return ResultCode.InvalidInputParameters;
            

            TaskTimeBase taskTime = null;
            if (!String.IsNullOrEmpty(daily))
            {
                // ParseDailySchedule signals failure with DateTime.MinValue. For example, "14" has
                // no minutes part and is rejected, while "14:30" becomes today at 14:30:00.
                DateTime schedule = ParseDailySchedule(daily);
                if (schedule == DateTime.MinValue)
                    return ResultCode.InvalidInputParameters;
                
                taskTime = new TaskTimeDaily(schedule, ApplicationSettings.TimeFormat, default(DateTime));
            }
            if (!String.IsNullOrEmpty(hourly))
            {
                // ParseHourlySchedule yields 0 for text that is not an integer, so "abc" fails the
                // range check just as "0" and "24" do; "6" is passed on to TaskTimeHourly.
                int schedule = ParseHourlySchedule(hourly);
                if (schedule <= 0 || schedule > 23)
                    return ResultCode.InvalidInputParameters;

                taskTime = new TaskTimeHourly(schedule);
            }


            try
            {
                string taskName = TaskService.GetOnlineBackupTaskName(Account.Login);
                // Any task already stored under this login's task name is deleted before the new
                // one is saved.
                TaskService.DeleteTask(taskName);

                WindowsCredentials wlogon = null;
                // Windows credentials are attached only to interactive tasks, and only when both
                // user and password are given; otherwise wlogon stays null.
                if (isInteractive && !String.IsNullOrEmpty(user) && !String.IsNullOrEmpty(password))
                    wlogon = new WindowsCredentials(user, password);

                Integration.Scheduler.Task task = TaskService.SaveOnlineBackupTask(Account.Login, taskTime, wlogon);
                // A null task becomes a SchedulerException, so it takes the same
                // log-and-UnexpectedError path as other failures.
                if (task == null) throw new SchedulerException(Common.Resources.MB_UnableCreateSchedule);

                // Creator is set and the task saved again whenever a user is given, even when no
                // credentials were attached.
                if (!String.IsNullOrEmpty(user))
                {
                    task.Creator = user;
                    task.Save();
                }

            }
            catch (Exception exception)
            {
                log.Error(exception, "CreateScheduleTask() = ResultCode.GeneralError");
                return ResultCode.UnexpectedError;
            }
            return ResultCode.Success;
        }

        public ResultCode RunOnlineBackup()
        {
            if (!Authenticated)
                return ResultCode.UserNotAuthenticated;


            try
            {
                // Starts the backup for the current login; any exception from the scheduler
                // becomes UnexpectedError.
                TaskService.StartOnlineBackup(account.Login);
                return ResultCode.Success;
            }
            catch (Exception exception)
            {
                log.Error(exception);
                return ResultCode.UnexpectedError;
            }

        }

        public ResultCode Logout()
        {
            // Only this instance's account is cleared. Global.Account and the Config AutoLogin and
            // LastLogin values written by Authenticate are left as they were.
            account = null;
            return ResultCode.Success;
            
        }

        #endregion

        #region Private methods


        /// <summary>
        /// Returns the parsed number, or 0 after logging when the text is not an integer; the range
        /// check is left to CreateScheduleTask.
        /// </summary>
        int ParseHourlySchedule(string hourly)
        {
            int result;
            if (!int.TryParse(hourly, out result))
            {
                log.Error("Period is incorrect: [{0}]. The correct value is 1-23", hourly);
            }
            return result;
        }


        /// <summary>
        /// Expects "H:M" with the date taken from today and seconds set to zero; extra parts such
        /// as "8:15:40" are ignored past the minutes. A missing part, a non-number or an
        /// out-of-range hour or minute throws inside the try and yields DateTime.MinValue.
        /// </summary>
        DateTime ParseDailySchedule(string time)
        {
            DateTime result = DateTime.MinValue;
            try
            {
                string[] parts = time.Split(':');
                DateTime now = DateTime.Now;
                result = new DateTime(now.Year, now.Month, now.Day, int.Parse(parts[0]), int.Parse(parts[1]), 0);
            }
            catch (Exception e)
            {
                log.Error(e, "Time is either incorrect value or format: [{0}]", time);
            }
            return result;
        }

        #endregion
    }
}
