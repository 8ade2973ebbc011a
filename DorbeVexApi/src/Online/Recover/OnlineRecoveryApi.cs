/*
 * Exposes a COM-visible recovery facade that wraps one ClientAPI instance. Login authenticates
 * through it, Account and Authentificated read its state, and the proxy and cache-cancel calls
 * delegate to it or to the RecoveryService of the current account. Error, per-item start and
 * success, progress and finish notifications are .NET events that COM clients can also sink
 * through the declared source interface. Most methods report outcomes as ResultCode values instead
 * of throwing, but Logout and the proxy methods have no catch, so exceptions from ClientAPI reach
 * the caller. Login has to succeed before CancelRefreshRecoveryCache; otherwise that call returns
 * UserNotAuthenticated.
 */
using System;
using System.Runtime.InteropServices;
using DorbeVex.Common;
using DorbeVex.Common.Logging;
using DorbeVex.Client.Library.Backup;
using DorbeVex.Client.Library.Core;
using DorbeVex.Client.Library.Core.Recovery;
using DorbeVex.Client.Library.Core.User;
using DorbeVex.Client.Library.Recovery;
using DorbeVex.Client.Library.Repositories;
using DorbeVex.Client.Library.Repositories.Infrastructure;
using DorbeVex.Client.Library.Tools;
using FileVersion = DorbeVex.Api.Online.FileVersion;

namespace DorbeVex.Api.Online.Recover
{
    [ComSourceInterfaces(typeof(IOnlineRecoveryEvents))]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [Guid("571705f3-0509-11e0-b88e-001d60af2322")]
    public partial class OnlineRecoveryApi : IOnlineRecoveryApi
    {
        /// <summary>
        /// Logger keyed to this class; the field initializer runs inside the constructor, so
        /// DeclaringType resolves to OnlineRecoveryApi.
        /// </summary>
        private readonly DorbeVex.Common.Logging.ILog log =
            LogManager.GetLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region Event definitions

        public delegate void RecoveryErrorHandler(RecoveryErrorType errorType, string errorMessage);

        public event RecoveryErrorHandler RecoveryError;

        /// <summary>
        /// Each On... raiser invokes its event only when at least one handler is attached, so
        /// raising with no subscribers does nothing instead of dereferencing null.
        /// </summary>
        protected void OnRecoveryError(RecoveryErrorType errorType, string errorMessage)
        {
            if (RecoveryError != null)
            {
                RecoveryError(errorType, errorMessage);
            }
        }

        public delegate void RecoveryItemStartHandler(string key, string fileName, int version, long size,
            string designationFolder, int itemProcessed, int itemTotal);

        public event RecoveryItemStartHandler RecoveryItemStart;

        protected void OnRecoveryItemStart(string key, string fileName, int version, long size, string designationFolder,
            int itemProcessed, int itemTotal)
        {
            if (RecoveryItemStart != null)
            {
                RecoveryItemStart(key, fileName, version, size, designationFolder, itemProcessed, itemTotal);
            }
        }

        public delegate void RecoveryItemSuccessHandler(string key, string fileName, int version, long size,
            string designationFolder, int itemProcessed, int itemTotal);

        public event RecoveryItemSuccessHandler RecoveryItemSuccess;

        protected void OnRecoveryItemSuccess(string key, string fileName, int version, long size, string designationFolder,
            int itemProcessed, int itemTotal)
        {
            if (RecoveryItemSuccess != null)
            {
                RecoveryItemSuccess(key, fileName, version, size, designationFolder, itemProcessed, itemTotal);
            }
        }

        public delegate void RecoveryProgressHandler(RecoveryProgressStep step, RecoveryItemType itemType, long byteProcessed,
            long byteTotal, int stepProcessed, int stepTotal);

        public event RecoveryProgressHandler RecoveryProgress;

        protected void OnRecoveryProgress(RecoveryProgressStep step, RecoveryItemType itemType, long byteProcessed, long byteTotal,
            int stepProcessed, int stepTotal)
        {
            if (RecoveryProgress != null)
            {
                RecoveryProgress(step, itemType, byteProcessed, byteTotal, stepProcessed, stepTotal);
            }
        }

        public delegate void FinishHandler(RecoverResult result);

        public event FinishHandler Finish;

        protected void OnFinish(RecoverResult result)
        {
            if (Finish != null)
            {
                Finish(result);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Single ClientAPI that every member reads through; only Login replaces it, so Account and
        /// Authentificated describe the instance from the latest Login attempt, or the one built at
        /// construction if Login was never called.
        /// </summary>
        private ClientAPI clientApi = new ClientAPI();

        public Account Account
        {
            get { return clientApi.Account; }
        }

        public bool Authentificated
        {
            get { return clientApi.Authenticated; }
        }

        #endregion


        /// <summary>
        /// Applies the stored proxy configuration once per instance; the clientApi field
        /// initializer has already run at this point, so the first ClientAPI exists before the
        /// proxy is applied.
        /// </summary>
        public OnlineRecoveryApi()
        {
            InternetSettings.Instance.ApplyProxy();
        }


        public ResultCode Login(string username, string password)
        {
            try
            {
                // A second Login while authenticated is refused and the current session kept; the
                // new username and password are not used.
                if (Authentificated)
                {
                    log.Info(ResultCode.AlreadyAuthenticated.ToString());
                    return ResultCode.AlreadyAuthenticated;
                }

                // A fresh ClientAPI is built for each attempt, so nothing from an earlier attempt
                // carries into this one, and the code from Authenticate is returned unchanged.
                clientApi = new ClientAPI();
                ResultCode result = clientApi.Authenticate(username, password);

                log.Info(result.ToString());
                return result;
            }
            catch (Exception ex)
            {
                // Any exception is logged and mapped to UnexpectedError, so Login never throws to
                // its caller.
                log.Error(ex, "Login(string username, string password) = ResultCode.GeneralError");
                return ResultCode.UnexpectedError;
            }
        }


        public ResultCode Logout()
        {
            // Delegates to the current ClientAPI and reports Success whenever Logout returns; an
            // exception from it propagates.
            clientApi.Logout();
            return ResultCode.Success;
        }


        public ResultCode SetProxySettings(bool enableProxy, string address, int port, string username, string password)
        {
            // ClientAPI signals failure by returning false, and that is the only case mapped to
            // UnexpectedError; the arguments are not checked here.
            if (!clientApi.SetProxySettings(enableProxy, address, port, username, password))
            {
                log.Error("SetupProxySettings method, result = ResultCode.UnexpectedError");
                return ResultCode.UnexpectedError;
            }
            return ResultCode.Success;
        }


        public ResultCode GetProxySettings(out bool enableProxy, out string address, out int port, out string username,
            out string password)
        {
            // The out values are whatever ClientAPI assigned, even when it returns false, because
            // a C# method has to assign its out parameters before it returns normally.
            if (!clientApi.GetProxySettings(out enableProxy, out address, out port, out username, out password))
            {
                log.Error("GetProxySettings method, result = ResultCode.UnexpectedError");
                return ResultCode.UnexpectedError;
            }
            return ResultCode.Success;
        }


        public ResultCode CancelRefreshRecoveryCache()
        {
            // Checked first so that RecoveryService.Get is only asked for the Account after
            // authentication.
            if (!Authentificated)
            {
                log.Info("CancelRefreshRecoveryCache() = ResultCode.UserNotAuthenticated");
                return ResultCode.UserNotAuthenticated;
            }

            try
            {
                RecoveryService service = RecoveryService.Get(Account);

                // A false result from StopRefresh is reported as NothingToStop instead of an
                // error.
                if (!service.StopRefresh())
                {
                    return ResultCode.NothingToStop;
                }

                return ResultCode.Success;
            }
            catch (Exception ex)
            {
                this.log.Error(ex, "CancelRefreshRecoveryCache() = ResultCode.GeneralError");
                return ResultCode.UnexpectedError;
            }
        }


    }
}
