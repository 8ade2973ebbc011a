/*
 * Runs a WCF service, as a single shared instance, that queues backup requests and processes them
 * one at a time. The work runs on the thread of whichever caller found the agent idle, while
 * connected monitor clients receive status, message and progress callbacks. Each request is
 * authenticated and then drives either an Exchange database backup or a file backup: the reupload
 * queue, the selected units, a purge of old versions and an optional smart scan. Uploads are
 * grouped into packages and sent through the current Cloud object. Pause, resume and cancel share
 * _syncRoot, _agentStatus and the manual-reset _stopEvent, which the upload paths wait on. After
 * each request the results are saved, reported to central management and optionally emailed.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Linq;
using DorbeVex.SAgent.Contracts;
using System.Threading;
using DorbeVex.SAgent.CM;
using DorbeVex.SAgent.Synchronizers;
using DorbeVex.SAgent.ServerBackup;
using DorbeVex.Client.Library;
using DorbeVex.Common;
using DorbeVex.Client.Library.AppServices;
using DorbeVex.Client.Library.Core;
using DorbeVex.Client.Library.Core.Backup;
using DorbeVex.Client.Library.Core.Delete;
using DorbeVex.Client.Library.Core.Recovery;
using DorbeVex.Client.Library.Core.ServerBackup;
using DorbeVex.Client.Library.Core.SmartScanner;
using DorbeVex.Client.Library.Core.User;
using DorbeVex.Client.Library.Repositories;
using DorbeVex.Client.Library.Repositories.Infrastructure;
using DorbeVex.Client.Library.Tools;
using DorbeVex.Client.Library.Tools.Internet;
using DorbeVex.Common.Logging;
using DorbeVex.Common.Shared.Filters;
using VALSAFEN.Contracts.BackupServer.FMS.BackupDataService;
using VALSAFEN.Contracts.BackupServer.FMS.ClientBackupService;
using VALSAFEN.Contracts.CentralManagement.DataContracts;
using VALSAFEN.Contracts.Infiniscale.BackupPolicy;
using VALSAFEN.Contracts.Infiniscale.WebAPI.ClientService;
using VALSAFEN.Contracts.Shared;
using DorbeVex.Client.Library.TaskSheduler;
using DorbeVex.Client.Library.Core.Schedule;
using DorbeVex.Client.Library.Core.TaskSheduler;
using DorbeVex.Client.Library.MVP.Presenters;
using DorbeVex.Integration.Scheduler;
using Task = DorbeVex.Integration.Scheduler.Task;

namespace DorbeVex.SAgent
{
    /// <summary>
    /// One Agent instance serves every client session, and calls may run at the same time on
    /// different threads. For that reason the request queue, the monitor list and status changes
    /// are guarded by _syncRoot.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class Agent: IAgent
    {
        private static readonly ILog Log = LogManager.GetLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Pending requests. Only the processing loop in EnqueueBackupRequest removes items, and
        /// the request being processed stays at the head until it is finished.
        /// </summary>
        private readonly Queue<BackupRequest> _backupRequests = new Queue<BackupRequest>();
        /// <summary>
        /// One controller is shared by every file-backup Cloud this agent creates. Its Failed flag
        /// stops the upload loops in UploadBackupsetFiles and makes SaveResults report the backup
        /// as failed.
        /// </summary>
        private readonly BatcherController _batcherController = new BatcherController(256 * 1024, 8 * 1024 * 1024, 512 * 1024);
        private readonly AgentProgressSubscriber _progressSubscriber;
        private readonly object _syncRoot = new object();
        private readonly MonitorList _syncedMonitors = new MonitorList();
        /// <summary>
        /// Created signalled, so WaitOne passes straight through until PauseBackup resets it.
        /// ResumeBackup, CancelBackup and the end of the processing loop set it again.
        /// </summary>
        private readonly ManualResetEvent _stopEvent = new ManualResetEvent(true);
        private IAccountService _accountService;
        private AgentStatus _agentStatus;
        private IBackupsetRepository _backupsetRepository;
        /// <summary>
        /// The Cloud currently uploading. It is cleared when each request starts and replaced for
        /// each reupload page, the main file backup and each Exchange database. Pause, resume and
        /// cancel forward to it only when it is not null.
        /// </summary>
        protected Cloud cloud;
        /// <summary>
        /// One-shot timer for the current request's end time. It is disposed and replaced when the
        /// next request starts.
        /// </summary>
        private Timer timerEndTime;
        private BackupOption backupOption;
        private Timer timerMonitorsPinging;
        /// <summary>
        /// Highest reupload file id received so far. It is sent as FileId to ask the server for the
        /// next page of reupload files.
        /// </summary>
        private long _reuploadFileId;
        /// <summary>
        /// Set by the end-time timer thread and read in AssemblePackageAndUpload, which then
        /// cancels the backup before the next package.
        /// </summary>
        private bool _passBackupRequest;

        /// <summary>
        /// Any exception during construction is logged as fatal and swallowed. In that case, fields
        /// assigned after the failing step keep their default values.
        /// </summary>
        public Agent()
        {
            try
            {
                this._accountService = new AccountService();

                _progressSubscriber = new AgentProgressSubscriber(this);

                _backupsetRepository = new BackupsetRepository();

                // Every two minutes, connected monitors whose channel is no longer Opened are
                // dropped, and the rest are pinged; one whose Ping fails because its channel is gone
                // is dropped too, and any other Ping failure is logged.
                timerMonitorsPinging = new Timer(o =>
                                                    {
                                                        // The ping pass holds the same lock as Connect,
                                                        // Disconnect and NotifyMonitors, so the list cannot
                                                        // change under the index-based loop. Each Ping call
                                                        // runs while the lock is held.
                                                        lock (_syncRoot)
                                                        {
                                                            for (Int32 i = 0; i < _syncedMonitors.Count; i++)
                                                            {
                                                                IAgentMonitor monitor = _syncedMonitors[i];
                                                                ICommunicationObject commObj = monitor as ICommunicationObject;
                                                                if (commObj != null && commObj.State != CommunicationState.Opened)
                                                                {
                                                                    // Removing at index i shifts the next monitor into
                                                                    // slot i, so i is stepped back to ping it on this tick.
                                                                    _syncedMonitors.Remove(monitor);
                                                                    i--;
                                                                    continue;
                                                                }
                                                                try
                                                                {
                                                                    monitor.Ping();
                                                                }
                                                                catch (Exception ex) when (MonitorList.Gone(ex))
                                                                {
                                                                    _syncedMonitors.Remove(monitor);
                                                                    i--;
                                                                    Log.Info("A monitor whose channel is gone has been removed: {Reason}", ex.Message);
                                                                    continue;
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    Log.Error(ex);
                                                                    continue;
                                                                }
                                                                // Reached only after a successful Ping. The logged
                                                                // index is the monitor's current position after any
                                                                // removals earlier in this pass.
                                                                Log.Debug("Ping monitor #{MonitorIndex}", i);
                                                            }
                                                        }
                                                    },
                                                    null,
                                                    (Int32)TimeSpan.FromMinutes(2).TotalMilliseconds,
                                                    (Int32)TimeSpan.FromMinutes(2).TotalMilliseconds);
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "Creating agent");
            }
        }

        /// <summary>
        /// Replaceable so a different repository can be supplied. A null value is rejected, which
        /// keeps RunBackupset's LoadUnits call from hitting a null repository.
        /// </summary>
        public IBackupsetRepository BackupsetRepository
        {
            get { return _backupsetRepository; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                _backupsetRepository = value;
            }
        }

        public IAccountService AccountService
        {
            get { return _accountService; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                _accountService = value;
            }
        }

        /// <summary>
        /// Counted under the lock so the count matches the list as the ping timer or NotifyMonitors
        /// leave it.
        /// </summary>
        public Int32 MonitorsCount
        {
            get { lock (_syncRoot) { return _syncedMonitors.Count; } }
        }

        /// <summary>
        /// Current date. For testing purposes.
        /// </summary>
        protected virtual DateTime CurrentDate
        {
            get { return DateTime.Now; }
        }


        #region IAgent Members

        /// <summary>
        /// Registers the calling session's callback channel. The Closing and Faulted handlers are
        /// attached only when the monitor was newly added. Those handlers only log; the monitor is
        /// actually dropped later, by the ping timer or NotifyMonitors, once its channel is no
        /// longer Opened.
        /// </summary>
        public Boolean Connect()
        {
            var result = Connect(OperationContext.Current.GetCallbackChannel<IAgentMonitor>());
            if (result)
            {
                OperationContext.Current.Channel.Closing += new EventHandler(OnCallbackChannelClosing);
                OperationContext.Current.Channel.Faulted +=
                    (o, e) =>
                    {
                        IContextChannel channel = (IContextChannel)o;
                        if (Log.IsWarnEnabled)
                        {
                            Log.Warn("Callback channel [{LocalAddress}] is faulted. State = {ChannelState}", channel.LocalAddress.Uri,
                                    channel.State);
                        }
                    };
            }
            return result;
        }

        /// <summary>
        /// Event handler for closing the callback channel.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnCallbackChannelClosing(object sender, EventArgs e)
        {
            IContextChannel channel = (IContextChannel)sender;
            if (Log.IsWarnEnabled)
            {
                Log.Warn("Callback channel [{LocalAddress}] is closing. State = {ChannelState}", channel.LocalAddress.Uri, channel.State);
            }
        }

        /// <summary>
        /// Removes the calling session's callback channel. Returns false when that channel was not
        /// registered.
        /// </summary>
        public Boolean Disconnect()
        {
            return Disconnect(OperationContext.Current.GetCallbackChannel<IAgentMonitor>());
        }

        /// <summary>
        /// Returns the value last stored by SetAgentStatus: Idle, Running, Paused or Cancel.
        /// </summary>
        public AgentStatus GetStatus()
        {
            return _agentStatus;
        }

        /// <summary>
        /// The default endTime, new DateTime(), means the request has no end time. The caller that
        /// finds the agent Idle does not return until the queue is empty or a cancel is seen. For
        /// example, with calls A, B and C, A starts processing, B and C enqueue and return, and A
        /// then works through A, B and C.
        /// </summary>
        public void EnqueueBackupRequest(Credentials credentials, BackupType backupType, DateTime endTime = new DateTime())
        {
            BackupRequest backupRequest = new BackupRequest(credentials, backupType, endTime);

            lock (_syncRoot)
            {
                _backupRequests.Enqueue(backupRequest);
                // SendMessage reaches NotifyMonitors, which takes _syncRoot again. This works
                // because a .NET monitor lock can be re-entered by the thread that already holds
                // it.
                SendMessage(String.Format(Resources.BackupRequestCreated, backupRequest.BackupType, backupRequest.Credentials.Name));
                // Only the first caller while the agent is idle becomes the processing thread.
                // Later callers, also while it is paused or canceling, just enqueue and return at
                // once.
                if (_agentStatus != AgentStatus.Idle)
                {
                    //previous backup is running
                    return;
                }
                SetAgentStatus(AgentStatus.Running);
            }

            try
            {
                // The loop is the only consumer of the queue. The request is peeked under the lock
                // and dequeued only after it has been processed, so a concurrent enqueue sees a
                // non-empty queue and a Running status and leaves the work to this thread.
                do
                {
                    BackupRequest request;
                    lock (_syncRoot)
                    {
                        // A cancel stops the loop with requests still queued. Those requests stay
                        // in the queue for the next call that finds the agent Idle.
                        if (_backupRequests.Count == 0 || _agentStatus == AgentStatus.Cancel)
                        {
                            return;
                        }
                        request = _backupRequests.Peek();
                        // Cleared so pause, resume and cancel cannot reach the previous request's
                        // Cloud. It also lets SaveResults skip cleanup when this request never
                        // creates one.
                        cloud = null;
                    }

                    // A request whose end time passed while it waited in the queue is skipped but
                    // still dequeued below. Example: created at 09:00 with end 10:00, it waits
                    // behind another backup until 10:05, so IsStarting is false.
                    if (request.IsStarting())
                    {
                        // The end-time timer starts before authentication, so time spent waiting
                        // for login or a connection counts toward the end time.
                        StartBackupTimer(request);

                        // A null account means authentication was canceled, or failed while the
                        // internet connection was up. In both cases no backup runs and the request
                        // is simply dequeued.
                        Account account = AuthenticateUser(request.Credentials);
                        if (account != null)
                        {
                            // Blocks here if the backup was paused while authentication was in
                            // progress.
                            _stopEvent.WaitOne();

                            var accumulator = new BackupResultsAccumulator(account);
                            // Each request gets its own communicator bound to its accumulator.
                            // Start is called before any work, and Stop is called in the finally
                            // block only after SaveResults has sent the final event.
                            ICentralManagementCommunicator cm = CreateNewCentralManagementCommunicator(accumulator, request.BackupType);
                            try
                            {
                                SendMessage(String.Format(Resources.BackupAccountStart, request.BackupType,
                                                                request.Credentials.Name));

                                cm.Start();

                                //Uploading password for EncKey
                                Log.Debug("Uploading user password to CM.");
                                account.EncKey();

                                new Net().ReConnectNetworkDrives(); //reestablish net connections before backup

                                // The Exchange flag takes precedence; when it is set, none of the
                                // file-backup options in the request are used.
                                if (request.BackupType.Has(BackupType.Exchange))
                                {
                                    RunExchangeBackupset(account, accumulator, cm);
                                }
                                else
                                {
                                    RunBackupset(account, request.BackupType, accumulator, cm);
                                }
                                SendMessage(String.Format(Resources.BackupAccountCompleted, request.BackupType,
                                                                request.Credentials.Name));
                            }
                            catch (Exception ex)
                            {
                                // The exception is stored so that SaveResults can report the
                                // backup as failed when a Cloud was created, and so the email
                                // report receives it. An endpoint that cannot be reached is logged
                                // as an error rather than fatal, and monitors get the resource
                                // text instead of the exception message.
                                accumulator.Exception = ex;
                                if (ex is EndpointNotFoundException)
                                {
                                    Log.Error(ex, "Backup account");
                                }
                                else
                                {
                                    Log.Fatal(ex, "Backup account");
                                }
                                SendMessage(ex is EndpointNotFoundException ? Resources.EndPointNotFound : ex.Message, MessageType.Error);
                            }
                            finally
                            {
                                // Runs after success, failure or cancel alike, so the account's
                                // last backup time, the finish or cancel event and the summaries
                                // are always produced for an authenticated request.
                                SaveResults(account, accumulator, cm, request.BackupType);
                                cm.Stop();
                            }
                        }
                    }
                    lock (_syncRoot)
                    {
                        // Dequeued after processing, whether the request ran, was skipped as
                        // expired or failed authentication.
                        _backupRequests.Dequeue();
                    }
                } while (true);

            }
            finally
            {
                // The status is reset to Idle and a pause is lifted whichever way the loop exits,
                // including on an exception, so the next enqueue starts processing again.
                _stopEvent.Set();
                SetAgentStatus(AgentStatus.Idle);
            }
        }

        /// <summary>
        /// Also called from AssemblePackageAndUpload when the end-time timer has fired. It has no
        /// effect while the agent is Idle or already canceling.
        /// </summary>
        public void CancelBackup()
        {
            lock (_syncRoot)
            {
                // A cancel is allowed from Running or Paused. Setting the stop event releases any
                // thread blocked on a pause so that it can see the Cancel status and stop.
                if (_agentStatus == AgentStatus.Running || _agentStatus == AgentStatus.Paused)
                {
                    SetAgentStatus(AgentStatus.Cancel);
                    _stopEvent.Set();

                    if (cloud != null)
                    {
                        cloud.Cancel();
                    }
                }
            }
        }

        /// <summary>
        /// Only a Paused agent can resume. Setting the event releases every thread blocked in
        /// WaitOne.
        /// </summary>
        public void ResumeBackup()
        {
            lock (_syncRoot)
            {
                if (_agentStatus == AgentStatus.Paused)
                {
                    SetAgentStatus(AgentStatus.Running);
                    _stopEvent.Set();

                    if (cloud != null)
                    {
                        cloud.Resume();
                    }
                }
            }
        }

        public void PauseBackup()
        {
            lock (_syncRoot)
            {
                // Pausing is only valid from Running. Resetting the event makes the upload loops
                // block at their next WaitOne.
                if (_agentStatus == AgentStatus.Running)
                {
                    SetAgentStatus(AgentStatus.Paused);
                    _stopEvent.Reset();

                    if (cloud != null)
                    {
                        cloud.Pause();
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Disposes the previous request's timer and clears the end-time flag before anything else,
        /// so a timer from an earlier request cannot cancel this one. Example: with an end time of
        /// 18:00 and a current time of 17:30, the timer fires once, 30 minutes later, because its
        /// period is zero.
        /// </summary>
        private void StartBackupTimer(BackupRequest request)
        {
            if (timerEndTime != null)
            {
                timerEndTime.Dispose();
            }
            _passBackupRequest = false;

            if (request.EndTime != new DateTime())
            {
                Credentials credentials = request.Credentials;
                BackupType backupType = request.BackupType;
                timerEndTime = new Timer(o =>
                    {
                        OnBackupRequestTimeIsCome(credentials, backupType);
                    }, null, request.EndTime - DateTime.Now, TimeSpan.Zero);
            }
        }

        /// <summary>
        /// Only announces the event and raises the flag. The cancel itself happens when the next
        /// package is about to be uploaded.
        /// </summary>
        private void OnBackupRequestTimeIsCome(Credentials credentials, BackupType backupType)
        {
            SendMessage(String.Format("Backup timer event for {0}[{1}].", credentials.Name, backupType), MessageType.Info);
            SendMessage(String.Format("Backup request time [{0}, {1}] was come.", backupType, credentials.Name), MessageType.Info);
            _passBackupRequest = true;
        }

        /// <summary>
        /// Monitors are notified only when the value actually changes. The lock is re-entrant, so
        /// callers that already hold _syncRoot can call this method.
        /// </summary>
        private void SetAgentStatus(AgentStatus status)
        {
            if (_agentStatus != status)
            {
                lock (_syncRoot)
                {
                    _agentStatus = status;
                }
                NotifyMonitors(o => o.StatusChanged(status));
            }
        }

        /// <summary>
        /// The last backup time is stamped and the account saved even after a cancel or failure.
        /// The temporary-resource cleanup and the canceled or failed message need a Cloud; the
        /// central management event and the file summaries are always sent.
        /// </summary>
        private void SaveResults(Account account, BackupResultsAccumulator results, ICentralManagementCommunicator cm, BackupType backupType)
        {
            account.LastBackupTime = DateTime.Now;
            Global.AccountRepository.Save(account);

            if (cloud != null)
            {
                _progressSubscriber.Notify("Cleaning TempCabDir");
                cloud.ResourceProvider.Cleanup();
                if (_agentStatus == AgentStatus.Cancel)
                {
                    SendMessage(Resources.BackupCanceled, MessageType.Warning);
                    results.Canceled = true;
                }
                else if (_batcherController.Failed || results.Exception != null)
                {
                    SendMessage(Resources.BackupFailed, MessageType.Error);
                }
            }
            // A CanceledBackup event is sent only for the Cancel status. A failed run is still
            // reported as FinishBackup.
            cm.SendEvent(_agentStatus == AgentStatus.Cancel ? EventType.CanceledBackup : EventType.FinishBackup);

            Log.Info(results.UnchangedFilesString);
            SendMessage(results.UnchangedFilesString, MessageType.Info);
            Log.Info(results.UploadedFilesString);
            SendMessage(results.UploadedFilesString, MessageType.Info);

            if (results.ErrorFilesCount > 0)
            {
                Log.Warn(results.ErrorFilesString);
                SendMessage(results.ErrorFilesString, MessageType.Warning);
            }

            // An email report is attempted only when the account both wants reports and has an
            // address. The monitors are told whether sending worked.
            if (account.SendEmailReport && account.HasEmailAddress)
            {
                if (EmailReportSender.Send(results, backupType))
                {
                    SendMessage(String.Format(Resources.MessageReportSent, account.EmailAddressToSendReportsTo), MessageType.Info);
                }
                else
                {
                    SendMessage(String.Format(Resources.ErrorReportSent, account.EmailAddressToSendReportsTo), MessageType.Warning);
                }
            }
        }

        /// <summary>
        /// Keeps trying until authentication succeeds, the agent is canceled, or an attempt fails
        /// while the connection is up. Example: the first attempt throws and the ping fails, so the
        /// method waits in Establish and loops; the second attempt succeeds and the ping passes, so
        /// the account is returned.
        /// </summary>
        private Account AuthenticateUser(Credentials credentials)
        {
            Account account = null;
            while (account == null)
            {
                if (_agentStatus == AgentStatus.Cancel)
                {
                    return null;
                }
                try
                {
                    SendMessage(String.Format(Resources.AuthenticateUser, credentials.Name), MessageType.Info);
                    account = _accountService.Authenticate(new UserCredentials(credentials.Name, credentials.Pwd));
                }
                catch (AuthException ex)
                {
                    Log.Warn(ex.Message);
                    SendMessage(ex.Message, MessageType.Warning);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    SendMessage(ex is EndpointNotFoundException ? Resources.EndPointNotFound : ex.Message, MessageType.Error);
                }

                if (_agentStatus == AgentStatus.Cancel)
                {
                    return null;
                }

                // The ping targets the client web service URL. Only when it cannot be reached does
                // the method call Establish and then retry authentication.
                PingConnection internetConnection = new PingConnection(WS.UrlFor<IClientService>());
                if (internetConnection.IsEstablished())
                {
                    return account;
                }
                SendMessage(Resources.WaitingForInternetConnection, MessageType.Status);
                internetConnection.Establish();
            }
            return account;
        }

        /// <summary>
        /// Returns false for a null monitor, for one already in the list, or when the list
        /// operation throws (the exception is logged).
        /// </summary>
        public Boolean Connect(IAgentMonitor monitor)
        {
            if (monitor != null)
            {
                try
                {
                    lock (_syncRoot)
                    {
                        if (!_syncedMonitors.Contains(monitor))
                        {
                            _syncedMonitors.Add(monitor);
                            return true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the monitor was found and removed.
        /// </summary>
        public Boolean Disconnect(IAgentMonitor monitor)
        {
            try
            {
                lock (_syncRoot)
                {
                    if (_syncedMonitors.Contains(monitor))
                    {
                        _syncedMonitors.Remove(monitor);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            return false;
        }

        /// <summary>
        /// Virtual so that another communicator can be supplied for a request.
        /// </summary>
        protected virtual ICentralManagementCommunicator CreateNewCentralManagementCommunicator(BackupResultsAccumulator accumulator, BackupType backupType)
        {
            return new CentralManagementCommunicator(accumulator, backupType);
        }

        /// <summary>
        /// Each database gets its own backup manager, whose full or incremental mode is set in
        /// GetServerBackupManager, and a new ExchangeCloud. Every file is sent as a package of its
        /// own. The database is marked successful only when every upload succeeds and no cancel was
        /// seen. Otherwise the uploaded folder under the first file's logical path is deleted.
        /// </summary>
        private void RunExchangeBackupset(Account acc, BackupResultsAccumulator accumulator, ICentralManagementCommunicator centralManagementCommunicator)
        {
            IEnumerable<ExchangeDatabase> exchangeDatabases = GetDatabasesForBackup(acc);
            Boolean databaseFound = false;

            // databaseFound records whether any database was enumerated, not whether its backup
            // succeeded.
            foreach (ExchangeDatabase db in exchangeDatabases)
            {
                databaseFound = true;
                ServerBackupManager serverBackupManager = GetServerBackupManager(acc, db);
                try
                {
                    // The cloud is assigned before the cancel check, so CancelBackup can reach it.
                    // A break still disposes the manager through the finally block.
                    cloud = new ExchangeCloud(acc, accumulator, serverBackupManager);
                    // cancel the process if user is canceling the backup
                    if (_agentStatus == AgentStatus.Cancel)
                    {
                        break;
                    }
                    string msg = String.Format(Resources.MessageBackupDatabase, serverBackupManager.IsFullBackup ? Resources.BackupModeFull : Resources.BackupModeIncremental, db.Name);
                    SendMessage(msg, MessageType.Info);
                    centralManagementCommunicator.SendEvent(EventType.StartBackup);
                    if (Log.IsInfoEnabled)
                    {
                        Log.Info(msg);
                    }

                    List<DataUnit> emailFiles = serverBackupManager.GetExchangeBackupset();

                    if (Log.IsInfoEnabled)
                    {
                        Log.Info("Found {FilesCount} exchange files for backup.", emailFiles.Count);
                    }

                    // All stops at the first failed upload. Example: with three files and a
                    // failure on the second, the third is never uploaded and the else branch runs.
                    if (emailFiles.All(backupsetFile => AssemblePackageAndUpload(new List<DataUnit> {backupsetFile})) && _agentStatus != AgentStatus.Cancel)
                    {
                        //Save DB date
                        serverBackupManager.SetBackupSucceeded();
                    }
                    else
                    {
                        // All returns true for an empty list, so an empty list reaches this branch
                        // only after a cancel. The break then skips the remaining databases.
                        if (emailFiles.Count == 0)
                        {
                            //Nothing to backup
                            break;
                        }
                        try
                        {
                            DeleteProcessor.DeleteFolder(acc, Environment.MachineName, ((ExchangeBackupsetFile)emailFiles[0]).LogicalPath);
                        }
                        catch (DeleteException ex)
                        {
                            Log.Error(ex, "Error in remove folder");
                        }
                    }
                }
                finally
                {
                    if (serverBackupManager != null)
                    {
                        serverBackupManager.Dispose();
                    }
                }
            }

            if (!databaseFound)
            {
                Log.Warn("There are no Exchange Databases selected to backup at the moment. So, nothing will be backed up.");
                SendMessage("There are no Exchange Databases selected to backup at the moment. So, nothing will be backed up.", MessageType.Warning);
            }
        }

        /// <summary>
        /// Determines whether the exchange backup is full one or incremental.
        /// </summary>
        /// <param name="acc">The account</param>
        /// <param name="database">The database.</param>
        /// <returns>True if IS backup is full one; false if IS bakcup is incremental</returns>
        protected Boolean IsFullExchangeBackup(Account acc, ExchangeDatabase database)
        {
            Boolean fullBackup = false;
            TaskTimeMonthlyDow timeFullBackup = GetFullBackupTaskTime(acc);
            if (timeFullBackup == null)
            {
                return true;
            }

            DateTime nowDate = CurrentDate;
            // Adding 1 maps DayOfWeek's Sunday=0 to Saturday=6 onto 1 to 7, the range compared
            // with GetOneDayNumber.
            Int32 nowDow = (Int32)nowDate.DayOfWeek + 1;

            // if the full backup is expected to be on this weekday and the month day is within the first week (lte 7 days) and also if the scheduled time is strictly now (+ at most 10 minutes wait) then it means this is time for the full backup: this backup-database-info will have full date flag:
            Double offsetMinutes = (nowDate - timeFullBackup.StartTime).TotalMinutes;
            // Example: on the second Monday of a month, the day is 8 or more, so this test fails
            // even when the weekday and start time match.
            if (TaskTimeWeekly.GetOneDayNumber(timeFullBackup.DayOfWeek) == nowDow && nowDate.Day <= 7 && offsetMinutes >= 0 && offsetMinutes < 10)
            {
                fullBackup = true;
            }
                // or if the last backup date known to the client is 31 or more days away, new full backup is needed
            else if ((nowDate - database.FullBackupDateKnown).TotalDays > 31)
            {
                fullBackup = true;
            }
                //or if the last full backup actually happened after the last full backup known by the client:
            else if (database.FullBackupDateActual > database.FullBackupDateKnown)
            {
                fullBackup = true;
            }
                //or if the last incremental backup actually happend after the last incremental known by the client  
            else if (database.IncrementalBackupDateActual > database.IncrementalBackupDateKnown)
            {
                fullBackup = true;
            }
            return fullBackup;
        }

        /// <summary>
        /// Gets the full backup task's trigger time.
        /// </summary>
        /// <param name="acc">The account.</param>
        protected virtual TaskTimeMonthlyDow GetFullBackupTaskTime(Account acc)
        {
            String exchangeTaskName = TaskService.GetExchangeTaskName(acc.Login);
            if (String.IsNullOrEmpty(exchangeTaskName))
            {
                return null;
            }
            Task exchangeTask;
            using (Scheduler scheduler = new Scheduler())
            {
                exchangeTask = scheduler.OpenTask(exchangeTaskName);
            }

            if (exchangeTask == null)
            {
                return null; // Full backup task does not exist
            }
            return TaskTimeBase.CreateTaskTime(exchangeTask.Triggers[0], exchangeTask.Parameters) as TaskTimeMonthlyDow;
        }

        /// <summary>
        /// Gets the IS backup manager for the specified account and database.
        /// </summary>
        /// <param name="acc">The account.</param>
        /// <param name="database">The database.</param>
        /// <returns>Instance of IS backup manager</returns>
        protected virtual ServerBackupManager GetServerBackupManager(Account acc, ExchangeDatabase database)
        {
            // The full or incremental choice is made once here, when the manager is created, and
            // is then fixed for that database's run.
            return new ServerBackupManager(acc, database, IsFullExchangeBackup(acc, database));
        }

        protected virtual IEnumerable<ExchangeDatabase> GetDatabasesForBackup(Account acc)
        {
            using (ServerManager serverManager = new ServerManager(acc))
            {
                return serverManager.LoadDatabasesForBackup();
            }
        }

        /// <summary>
        /// The steps run in this order: derive the option, drain the reupload queue, self-heal,
        /// create the main Cloud, send StartBackup, apply the remote policy, upload the units,
        /// purge old versions, and optionally run a smart scan. SystemState assigns rather than
        /// adds its flag, so AllDisk|SystemState|Smart gives StateOfSystem|SmartScanner and drops
        /// AllDrive.
        /// </summary>
        private void RunBackupset(Account acc, BackupType backupType, BackupResultsAccumulator accumulator, ICentralManagementCommunicator cm)
        {
            backupOption = BackupOption.None;
            if (backupType.Has(BackupType.AllDisk))
            {
                backupOption = BackupOption.AllDrive;
            }
            if (backupType.Has(BackupType.SystemState))
            {
                backupOption = BackupOption.StateOfSystem;
            }
            if (backupType.Has(BackupType.Smart))
            {
                backupOption |= BackupOption.SmartScanner;
            }
            Log.Info("Backup option: {Option}.", backupOption);

            if (backupOption == BackupOption.None)
            {
                Log.Info("No BackupType specified. Nothing will be backup!");
                return;
            }

            SendMessage(Resources.MessageReuploading, MessageType.Info);
            // Per-file progress and subscriber notifications are turned off while reupload files
            // are sent, and turned back on once the queue is drained.
            _progressSubscriber.Enable(false);
            // Reupload pages are requested from id 0. The loop ends when a page comes back empty,
            // which is also what an error produces. Each page uploads through its own Cloud with a
            // separate accumulator, so these files do not count in this request's results.
            _reuploadFileId = 0;

            // Reup all the files from Reuploadqueue, unless some unknown exception is caught
            for (List<DataUnit> reUploadList = LoadReUploadsFile(acc.Login, acc.Password); reUploadList.Count > 0;
                 reUploadList = LoadReUploadsFile(acc.Login, acc.Password))
            {
                Log.Info("Found {FilesCount} file(s) for reupload.", reUploadList.Count);
                lock (_syncRoot)
                {
                    // The cloud is created and the status checked under the lock, so a concurrent
                    // CancelBackup either sees this Cloud or has already set Cancel, which returns
                    // here.
                    cloud = new Cloud(acc, new BackupResultsAccumulator(acc), true);
                    cloud.BatcherController = _batcherController;
                    if (_agentStatus == AgentStatus.Cancel)
                    {
                        return;
                    }
                }

                _stopEvent.WaitOne();

                UploadBackupsetFiles(new ReuploadFilter(), reUploadList);
            }

            _progressSubscriber.Enable(true);

            SendMessage(Resources.MessageBackup, MessageType.Info);
            SelfHealing selfHealing = new SelfHealing(acc);
            if (!selfHealing.IsHealed)
            {
                selfHealing.Heal();
            }

            lock (_syncRoot)
            {
                // The main Cloud uses the request's accumulator, so its uploads feed the results
                // saved in SaveResults.
                cloud = new Cloud(acc, accumulator, false);
                cloud.BatcherController = _batcherController;
                if (_agentStatus == AgentStatus.Cancel)
                {
                    return;
                }
            }

            _stopEvent.WaitOne();

            cm.SendEvent(EventType.StartBackup); // Added cause of Time Needed field

            ApplyRemotePolicyIfRequired(acc);

            // Network shares are opened after the units are loaded and before uploading, so files
            // on UNC paths can be read.
            List<DataUnit> dataunitslist = _backupsetRepository.LoadUnits(acc.Login, backupOption);
            AddShareToConRepositoryBasedOnUNCpaths(acc.Login, dataunitslist);

            // A system-state backup filters with the system-state rules. Every other option uses
            // the smart-scanner filter for the account.
            if (backupOption.Has(BackupOption.StateOfSystem))
            {
                UploadBackupsetFiles(new SystemStateFilter(), dataunitslist);
            }
            else
            {
                UploadBackupsetFiles(new SmartScannerFilter(acc.Login), dataunitslist);
            }


            Int32 filesWithException = 0;

            try
            {
                // Only units flagged PurgeOldVersions that exist and can be accessed are purged.
                // The count is stored before the purge so the error message can report it; it
                // stays 0 if selecting the units throws.
                List<DataUnit> filesMarkedToPurge = dataunitslist.Where(du => du.BackupOption.Has(BackupOption.PurgeOldVersions) && du.Exists() && du.CanAccess()).ToList();
                if (filesMarkedToPurge.Count > 0)
                {
                    SendMessage(Resources.MessageStartPurgingOldVersions, MessageType.Info);

                    filesWithException = filesMarkedToPurge.Count;

                    new PurgeOldVersions(acc).For(filesMarkedToPurge);
                }
            }
            catch (Exception ex)
            {
                String msg = String.Format("Error in purging old versions (files affected {0}). {1}", filesWithException, ex.Message);
                Log.Error(ex, msg);
                SendMessage(msg, MessageType.Warning);
            }


            // The smart scan runs only for an all-drive backup that was not already a smart
            // backup. Because SystemState replaces AllDrive, a system-state request never reaches
            // it.
            if (backupOption.Has(BackupOption.AllDrive) && !backupOption.Has(BackupOption.SmartScanner))
            {
                _stopEvent.WaitOne();
                PerformSmartScannerBackup(acc, dataunitslist);
            }
        }

        /// <summary>
        /// Fetches the account's policy and applies the smart-scanner settings, the scheduled task
        /// and the email settings, in that order. Scanner settings are created when none are
        /// stored. Any exception is logged and swallowed, so the backup continues with whatever had
        /// been applied before the failure.
        /// </summary>
        protected void ApplyRemotePolicyIfRequired(Account account)
        {
            try
            {
                GetBackupPolicyResponse response = GetBackupPolicyResponse(account);
                if (response.ResultCode != GetBackupPolicyResult.Ok)
                {
                    Log.Error("Failed to get backup policy for {Account}. Result: {AccountPolicyResult}", account.Login, response.ResultCode);
                    return;
                }

                AccountBackupPolicyInfo policy = response.AccountBackupPolicyInfo;
                if(policy != null)
                {
                    //Applying SmartScanner settings
                    ScanSettingsRepository repository = new ScanSettingsRepository(account, Common.DB.DB.Config());
                    SmartScannerSettings smartScannerSettings = repository.Load() ?? repository.New();
                    smartScannerSettings.RefreshFromPolicy(policy);
                    repository.Save(smartScannerSettings);

                    //Applying Scheduler settings
                    WindowsCredentials credentials = GetWindowsCredentials(policy);
                    TaskService.RefreshOnlineBackupTask(account.Login, policy, credentials);

                    //Applying Email Settings
                    var email = new EmailReportsPresenter(account, true);
                    email.SendEmailReports = policy.SendEmailReportAfterBackup;
                    email.EmailAddress = policy.EmailAddressToSendReportsTo;
                    // The email settings are saved only when valid. The scanner and task changes
                    // above are already saved by this point.
                    if (email.IsValid)
                    {
                        email.Save();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to apply remote policy.");
            }
        }

        private static WindowsCredentials GetWindowsCredentials(AccountBackupPolicyInfo policy)
        {
            if ((!policy.RunScheduledBackup) || (!policy.RunWhenNotLoggedOn))
            {
                return null; // Recompiled User Mode task does not need creds
            }

            string domainAndLogin = policy.RunAsDomainAndLogin;
            String password = policy.RunAsPassword;
            if (domainAndLogin.IsNullOrWhiteSpace() || password.IsNullOrWhiteSpace())
            {
                Log.Error("Policy has empty credentials to install Recompiled Backup scheduled task with. Will not modify the task.");
                return null;
            }

            string[] domainAndLoginTokens = domainAndLogin.Split('\\');
            if (domainAndLoginTokens.Length != 2)
            {
                Log.Error("Policy contains domain and login for Recompiled Backup scheduled task that does not contain two tokens [only one \\ was expected].");
                return null;
            }

            string errorStr;
            if (!WindowsCredentialsPresenter.ValidateWindowsCredentials(domainAndLoginTokens[0], domainAndLoginTokens[1], password, out errorStr))
            {
                Log.Error("Policy contains credentials for Recompiled Backup scheduled task that are invalid. Error: {WindowsCredentialsValidationError}", errorStr);
                return null;
            }
            // The original DOMAIN\login string is stored, not the split tokens.
            return new WindowsCredentials(domainAndLogin, password);
        }

        /// <summary>
        /// Virtual so the policy source can be replaced. The service wrapper is disposed once the
        /// response is returned.
        /// </summary>
        protected virtual GetBackupPolicyResponse GetBackupPolicyResponse(Account account)
        {
            using (WebService<IClientService> clientService = WS.Init<IClientService>())
            {
                return clientService.Channel.GetBackupPolicyForAccount(account.Login, account.Password, Environment.MachineName);
            }
        }

        /// <summary>
        /// Does nothing when no scanner settings are stored or scanning is turned off. While the
        /// scan runs, cancel is checked every 500 ms and returns without waiting for the scan to
        /// end. Paths already in the unit list, and those loaded from ImageStreamRepository, are
        /// removed from the results before the count is read.
        /// </summary>
        private void PerformSmartScannerBackup(Account acc, IEnumerable<DataUnit> dataunitslist)
        {
            SmartScanner scanner = GetNewSmartScanner(acc);

            if (scanner == null || scanner.SmartScannerSettings.DoNotScan)
            {
                return;
            }

            SendMessage(Resources.MessageScanning, MessageType.Info);
            if (_agentStatus == AgentStatus.Cancel)
            {
                return;
            }

            scanner.ScanStart();

            do
            {
                if (_agentStatus == AgentStatus.Cancel)
                {
                    return;
                }
                Thread.Sleep(500);
            } while (scanner.IsScanning);

            foreach (DataUnit unit in dataunitslist)
            {
                scanner.SmartScannerSettings.ExcludeFromResults(unit.WeakPath);
            }

            foreach (String path in ImageStreamRepository.Load(acc.Login))
            {
                scanner.SmartScannerSettings.ExcludeFromResults(path);
            }

            long filesCount = scanner.SmartScannerSettings.SmartScannerFilesCount;
            SendMessage(String.Format(Resources.MessageGatheredFilesCountForSmarScannerBackup, filesCount), MessageType.Info);
            if (filesCount > 0)
            {
                String msg = String.Format(Resources.MessageStartingSmarScannerBackup, filesCount);
                Log.Info(msg);
                SendMessage(msg, MessageType.Info);
                _stopEvent.WaitOne();
                
                UploadBackupsetFiles(new SmartScannerFilter(acc.Login), scanner.SmartScannerSettings.ScannedFiles);
            }
        }

        /// <summary>
        /// For each UNC path, the first saved connection whose NetworkName prefixes the path is
        /// opened, and only if it is not already connected. Example: \\srv\share\a.txt matches a
        /// connection named \\srv\share. A failure to open is logged and the remaining files are
        /// still checked.
        /// </summary>
        private void AddShareToConRepositoryBasedOnUNCpaths(String login, IEnumerable<DataUnit> files)
        {
            List<NetworkConnection> networkConnections = new NetworkConnectionRepository().Load(login);
            foreach (DataUnit file in files)
            {
                String filePath = file.WeakPath;
                if (!filePath.IsUnc())
                {
                    continue;
                }
                NetworkConnection networkConnection = networkConnections.Find(nc => filePath.StartsWith(nc.NetworkName));
                if (networkConnection == null || networkConnection.IsConnected)
                {
                    continue;
                }
                try
                {
                    networkConnection.Open();
                }
                catch (Exception ex)
                {
                    Log.Error("Adding/reconnecting to {NetworkName} for {FileName} has failed. Error: {Error}.", networkConnection.NetworkName, filePath, ex.Message);
                }
            }
        }

        /// <summary>
        /// Requests up to 5000 files after _reuploadFileId and advances it to the largest id
        /// returned. Example: a page with ids 1 to 5000 makes the next call ask from 5000. A result
        /// other than Ok gives an empty list; an exception returns whatever was added before it.
        /// </summary>
        private List<DataUnit> LoadReUploadsFile(String userName, String password)
        {
            List<DataUnit> duList = new List<DataUnit>();

            try
            {
                using (WebService<IBackupDataService> client = WS.Init<IBackupDataService>())
                {
                    GetReuploadFilesRequest request = new GetReuploadFilesRequest
                                                                      {
                                                                          FileId = _reuploadFileId,
                                                                          FilesCount = 5000,
                                                                          UserName = userName,
                                                                          Password = password,
                                                                          SystemName = Environment.MachineName
                                                                      };

                    Log.Debug("Obtaining reupload file(s) list. FileId = {StartFileId}, FilesCount = {MaxReuploadFilesCount}.", request.FileId, request.FilesCount);
                    
                    GetReuploadFilesResult response = client.Channel.GetReuploadFiles(request);

                    if (response.Result != GetReuploadFilesResultEnum.Ok)
                    {
                        Log.Error("An error has occured. Error code {BackupServiceErrorCode}. Script will not be backed up.", response.Result);
                        return new List<DataUnit>();
                    }

                    foreach (ReuploadFileInfo fileInfo in response.Files)
                    {
                        if (fileInfo.Id > _reuploadFileId)
                        {
                            _reuploadFileId = fileInfo.Id;
                        }

                        // Each file is wrapped as a backup set file marked ReuploadQueueJob, so it
                        // uploads with that option.
                        duList.Add(new BackupsetFile(fileInfo.FileName) { BackupOption = BackupOption.ReuploadQueueJob });
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Loading reupload files");
            }
            return duList;
        }

        /// <summary>
        /// Gets the smart scanner for specified account.
        /// </summary>
        /// <param name="account">The account.</param>
        /// <returns>The smart scanner for specified account if smart scan settings set; otherwise, null.</returns>
        protected virtual SmartScanner GetNewSmartScanner(Account account)
        {
            ScanSettingsRepository repository = new ScanSettingsRepository(account, Common.DB.DB.Config());
            SmartScannerSettings smartScannerSettings = repository.Load();

            return smartScannerSettings != null ? new SmartScanner(smartScannerSettings) : null;
        }

        /// <summary>
        /// Packages are filled across units. Example: with a 100 MB limit, the per-file cutoff is
        /// 10 MB. A 95 MB package plus a 6 MB file reaches 101 MB, so the 95 MB package is sent and
        /// the 6 MB file starts the next one. An oversized file always joins an empty package. Any
        /// leftover package is sent after each outer batch.
        /// </summary>
        private void UploadBackupsetFiles(ISelectionPredicate backupsetFilter, IEnumerable<DataUnit> dataunits)
        {
            Int64 maxUncompressedBatchSize = ((Int64)ApplicationSettings.UA_MaxPackageSizeInMB).MB();
            Int64 maxFileSizeInBatch = maxUncompressedBatchSize / 10;
            Int32 maxFilesPerBatch = ApplicationSettings.UA_MaxFilesInPackage;

            BatchSizeOrderedEnumerable batcher = new BatchSizeOrderedEnumerable(dataunits, 5000);

            do
            {
                List<DataUnit> filesToUpload = new List<DataUnit>();
                Int64 estimatedPackageSize = 0;

                // Get the list of batches and back them up individually
                foreach (DataUnit unit in batcher.GetNext())
                {
                    ContainerDataUnit container = unit as ContainerDataUnit;

                    if (!backupsetFilter.IsSelected(container))
                    {
                        continue;
                    }

                    // Counts failed packages sent while walking this unit. The final leftover
                    // package sent after the batch is not counted here.
                    Int32 errorCount = 0;

                    // Quick enumeration on terminal size which should be fast
                    BatchSizeOrderedEnumerable terminalBatcher = new BatchSizeOrderedEnumerable(unit.WalkOnTerminals(), 5000);

                    // A pause takes effect before each unit is walked, as well as before each
                    // package.
                    _stopEvent.WaitOne();
                    do
                    {
                        if (_batcherController.Failed || _agentStatus == AgentStatus.Cancel)
                        {
                            break;
                        }
                        foreach (BackupsetFile file in terminalBatcher.GetNext())
                        {
                            // Missing files and files whose extension the filter does not support
                            // are skipped without any message.
                            if (file.Exists() && backupsetFilter.IsSupportedFileForBackup(file.DotExtension))
                            {
                                // This break leaves only the inner foreach. The check at the top
                                // of the do loop then ends the walk of this unit.
                                if (_batcherController.Failed || _agentStatus == AgentStatus.Cancel)
                                {
                                    break;
                                }

                                // Only do this test if filesToUpload.Count > 0
                                Boolean packageIsBig = filesToUpload.Count > 0 &&
                                                       (file.Size > maxFileSizeInBatch ||
                                                        estimatedPackageSize + file.Size >= maxUncompressedBatchSize ||
                                                        !(filesToUpload.Count < maxFilesPerBatch));

                                if (packageIsBig) // Upload it
                                {
                                    // A failed package is counted and dropped; accumulation goes
                                    // on with a fresh package, so later files are still attempted.
                                    if (!AssemblePackageAndUpload(filesToUpload))
                                    {
                                        errorCount++;
                                    }

                                    filesToUpload = new List<DataUnit>();
                                    estimatedPackageSize = 0;
                                }

                                filesToUpload.Add(file);
                                estimatedPackageSize += file.Size;
                            }
                        }
                    } while (terminalBatcher.HasMoreItems);
                    
                    if (errorCount > 0)
                    {
                        Log.Error("{ErrorCount} errors occurred backing up {Unit}.", errorCount, unit.WeakPath);
                    }

                    if (_batcherController.Failed || _agentStatus == AgentStatus.Cancel)
                    {
                        break;
                    }
                }

                // On a batcher failure the leftover package is not sent. On a cancel the method
                // returns at once.
                if (_batcherController.Failed)
                {
                    break;
                }
                if (_agentStatus == AgentStatus.Cancel)
                {
                    return;
                }

                if (filesToUpload.Count > 0)
                {
                    AssemblePackageAndUpload(filesToUpload);
                }

            } while (batcher.HasMoreItems);
        }

        /// <summary>
        /// Virtual so another upload routine can be supplied. Both the file and Exchange paths use
        /// it. It returns true on success; on any exception it logs, tells the monitors and returns
        /// false, leaving the decision to the caller.
        /// </summary>
        protected virtual Boolean AssemblePackageAndUpload(IList<DataUnit> backupsetFiles)
        {
            _stopEvent.WaitOne();

            // A due end-time timer cancels the running backup at the next package boundary, so an
            // upload that has already started is never interrupted. The flag is cleared when the
            // next request starts.
            if (_passBackupRequest)
            {
                CancelBackup();
            }
            try
            {
                cloud.ResetPath();
                cloud.UploadBackupsetFiles(backupsetFiles, _progressSubscriber);

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Uploading backup set files");
                SendMessage(ex is EndpointNotFoundException ? Resources.EndPointNotFound : ex.Message, MessageType.Error);
                return false;
            }
        }

        /// <summary>
        /// Messages default to Info and go to every monitor through NotifyMonitors.
        /// </summary>
        private void SendMessage(String message, MessageType type = MessageType.Info)
        {
            NotifyMonitors(agentMonitor => agentMonitor.Notify(type, message));
        }

        private void SendProgress(String filename, Int64 progress, Int64 total, String action)
        {
            NotifyMonitors(o => o.Progress(filename, progress, total, action));
        }

        /// <summary>
        /// The lock is held while every monitor callback runs, so a slow monitor delays the other
        /// callers of this method. A monitor whose channel is no longer Opened, or whose call
        /// fails because its channel is gone, is dropped. Other exceptions thrown by a monitor are
        /// logged and swallowed.
        /// </summary>
        private void NotifyMonitors(Action<IAgentMonitor> act)
        {
            lock (_syncRoot)
            {
                // A copy of the list is iterated, so monitors can be removed from the live list
                // inside the loop.
                foreach (IAgentMonitor monitor in _syncedMonitors.ToArray())
                {
                    ICommunicationObject commObj = monitor as ICommunicationObject;
                    if (commObj != null && commObj.State != CommunicationState.Opened)
                    {
                        _syncedMonitors.Remove(monitor);
                        Log.Info("One of the AgentMonitors has been expired so we removed it. Please restart the Recompiled Backup service to remove completely the expired monitors.");
                        continue;
                    }
                    try
                    {
                        act(monitor);
                    }
                    catch (Exception ex) when (MonitorList.Gone(ex))
                    {
                        _syncedMonitors.Remove(monitor);
                        Log.Info("A monitor whose channel is gone has been removed: {Reason}", ex.Message);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }
                }
            }
        }

        #region Nested type: AgentProgressSubscriber

        /// <summary>
        /// Passed to each Cloud upload as its progress sink. It forwards progress and messages to
        /// the agent's monitors only while enabled, and progress for a null unit is ignored.
        /// </summary>
        private sealed class AgentProgressSubscriber : IProgressSubscriber
        {
            private readonly Agent _agent;
            private Boolean enabled;

            public AgentProgressSubscriber(Agent agent)
            {
                _agent = agent;
                Enable(true);
            }

            #region IProgressSubscriber Members

            public Boolean IsEnabled()
            {
                return enabled;
            }

            public void Enable(Boolean isEnabled)
            {
                enabled = isEnabled;
            }

            public void Progress(DataUnit unit, String action, Int64 progress, Int64 total)
            {
                if (unit != null && IsEnabled())
                {
                    _agent.SendProgress(unit.Path, progress, total, action);
                }
            }

            public void Notify(String message, MessageType type = MessageType.Info)
            {
                if (IsEnabled())
                {
                    _agent.SendMessage(message, type: type);
                }
            }

            #endregion
        }

        #endregion

        /// <summary>
        /// Holds one queued backup. The constructor moves an end time that has already passed
        /// forward by one day. Equality compares the backup type and the credentials name, ignoring
        /// case, and leaves out the end time.
        /// </summary>
        private sealed class BackupRequest
        {
            private readonly BackupType _backupType;
            private readonly Credentials _credentials;
            private readonly DateTime _endTime;

            public BackupRequest(Credentials credentials, BackupType backupType, DateTime endTime)
            {
                if (credentials == null)
                {
                    throw new ArgumentNullException("credentials");
                }
                _credentials = credentials;
                _backupType = backupType;
                _endTime = endTime;

                if (!IsStarting())
                {
                    // Example: created at 09:00 with an end of 08:00 today, the end becomes 08:00
                    // tomorrow. The default DateTime is never shifted, because IsStarting is true
                    // for it.
                    _endTime = _endTime.AddDays(1);
                }

            }
            public Credentials Credentials
            {
                get { return _credentials; }
            }

            public BackupType BackupType
            {
                get { return _backupType; }
            }

            public DateTime EndTime
            {
                get { return _endTime; }
            }

            // Null if never ends, in the past if it has expired, or in the future if it will end after a period of time has elapsed
            /// <summary>
            /// Gets a value indicating whether this instance is starting.
            /// </summary>
            /// <value>
            /// <c>true</c> if this instance is starting; otherwise, <c>false</c>.
            /// </value>
            public Boolean IsStarting()
            {
                // True for the default DateTime or any end time still ahead of now. Example: an
                // end of 10:00 read at 10:05 gives false.
                return ((EndTime == new DateTime()) || (EndTime > DateTime.Now));
            }

            private Boolean Equals(BackupRequest other)
            {
                return _backupType.Equals(other._backupType) && _credentials.Name.Equals(other._credentials.Name, StringComparison.OrdinalIgnoreCase);
            }

            public override Boolean Equals(Object obj)
            {
                if (ReferenceEquals(null, obj))
                {
                    return false;
                }
                if (ReferenceEquals(this, obj))
                {
                    return true;
                }
                if (obj.GetType() != GetType())
                {
                    return false;
                }
                return Equals((BackupRequest)obj);
            }

            public override Int32 GetHashCode()
            {
                unchecked
                {
                    // Uses the usual multiply-by-397-and-XOR mix of the two compared fields.
                    // unchecked lets the multiplication wrap around instead of throwing.
                    return (_backupType.GetHashCode() * 397) ^ _credentials.Name.GetHashCode();
                }
            }
        }
    }
}
