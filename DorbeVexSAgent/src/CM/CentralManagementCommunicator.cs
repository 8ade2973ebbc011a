/*
 * Reports backup lifecycle events to a central management web service. Start loads settings from
 * the service; when event sending is on, it starts a periodic ping timer and a background sender
 * thread. SendEvent builds an event with account, machine and running totals and enqueues it. The
 * sender thread takes events off the queue under sendEventSyncRoot and calls the service outside
 * the lock. Stop disposes the timer and enqueues a null sentinel, which ends the thread once the
 * events queued before it are sent. SendEvent has no effect until Start has completed
 * successfully.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using VALSAFEN.Contracts.CentralManagement.DataContracts;
using DorbeVex.Common;
using DorbeVex.Common.Logging;
using DorbeVex.SAgent.Contracts;
using CMS = VALSAFEN.Contracts.CentralManagement.ServiceContracts;
using CMF = VALSAFEN.Contracts.CentralManagement.Faults;
using DorbeVex.Client.Library;

namespace DorbeVex.SAgent.CM
{
    using CM = VALSAFEN.Contracts.CentralManagement.DataContracts;

    public class CentralManagementCommunicator : ICentralManagementCommunicator
    {
        private static readonly ILog log = LogManager.GetLog(typeof(CentralManagementCommunicator));
        /// <summary>
        /// Guards eventsQueue and the settings load in Start, and serves as the monitor for the
        /// Wait/Pulse handoff between producers and the sender thread.
        /// </summary>
        private readonly object sendEventSyncRoot = new object();
        private readonly BackupResultsAccumulator backupResults;
        private readonly bool isScheduledBackup;
        /// <summary>
        /// FIFO of pending events. A null entry is the stop signal, not an event.
        /// </summary>
        private readonly Queue<CM.Event> eventsQueue;
        private CM.Settings settings;
        /// <summary>
        /// MinValue means no StartBackup has been recorded, and events then carry no duration.
        /// </summary>
        private DateTime backupStarted = DateTime.MinValue;
        /// <summary>
        /// Volatile because the timer thread, the sender thread and callers all read it. Start sets
        /// it true at its end, and the sender thread clears it on the sentinel.
        /// </summary>
        private volatile bool isActive;
        private Timer timerPing;
        /// <summary>
        /// One GUID per instance, stamped on every event as BackupId so all events from this
        /// instance share it.
        /// </summary>
        private readonly string backupIdentifier;
        private readonly CM.EventBackupType eventBackupType;

        /// <summary>
        /// Exchange is checked first, then VSS, CloudBckp and Online. For example, VSS|CloudBckp
        /// maps to VssBackup. A value with none of these flags is logged and falls back to
        /// FileBackup.
        /// </summary>
        static CM.EventBackupType GetEventBackupType(BackupType backupType)
        {
            if (backupType.Has(BackupType.Exchange))
                return CM.EventBackupType.ServerBackup;

            if (backupType.Has(BackupType.VSS))
                return CM.EventBackupType.VssBackup;
            else if (backupType.Has(BackupType.CloudBckp))
                return CM.EventBackupType.CloudBackup;
            else if (backupType.Has(BackupType.Online))
                return CM.EventBackupType.FileBackup;

            log.Error("Uknown backup type: {0}", backupType);
            return CM.EventBackupType.FileBackup;
        }

        public CentralManagementCommunicator(BackupResultsAccumulator accumulator, BackupType backupType)
        {
            Guard.AgainstNull(accumulator, "accumulator");

            backupResults = accumulator;
            // The Scheduled flag only ends up as IsScheduled on each event.
            isScheduledBackup = backupType.Has(BackupType.Scheduled);
            eventBackupType = GetEventBackupType(backupType);
            eventsQueue = new Queue<CM.Event>();
            backupIdentifier = Guid.NewGuid().ToString();
        }

        public void Start()
        {
            lock (sendEventSyncRoot)
            {
                // GetSettings returns null on any failure. Start then returns with isActive still
                // false, so SendEvent and Stop both do nothing.
                settings = GetSettings();
                if (settings == null)
                    return;

                var interval = settings.PingInterval;

                if (log.IsInfoEnabled)
                    log.Info("Central management settings: DoSendEvents = {0}, Ping interval = {1}",
                             settings.DoSendEvents, interval);

                if (settings.DoSendEvents)
                {
                    // A non-positive interval also returns early with isActive false, so no timer
                    // or thread is started.
                    if (interval <= 0)
                    {
                        log.Warn("Invalid ping interval. Ping won't start.");
                        return;
                    }

                    // PingInterval is in seconds. For example, 60 gives a first ping after 60000
                    // ms and one every 60000 ms after that, run on a thread-pool thread.
                    timerPing = new Timer(PingTimerCallback, null, interval*1000, interval*1000);

                    var senderThread = new Thread(() =>
                    {
                        while (true)
                        {
                            CM.Event ev;
                            lock (sendEventSyncRoot)
                            {
                                // Re-checks the count after each wake-up. Wait releases the lock
                                // so EnqueueEvent can add an item and pulse.
                                while (eventsQueue.Count == 0)
                                    Monitor.Wait(sendEventSyncRoot);

                                ev = eventsQueue.Dequeue();
                            }

                            if (ev == null) //Signal to finish thread work
                            {
                                // Clearing isActive makes later SendEvent calls and timer pings
                                // return early, and SendEventToService then refuses to send.
                                isActive = false;
                                return;
                            }

                            // The service call runs outside the lock, so producers are not blocked
                            // by network time.
                            try
                            {
                                SendEventToService(ev);
                            }
                            catch (FaultException<CMF.InvalidAuthenticationTokenFault> e)
                            {
                                if (log.IsWarnEnabled)
                                    log.Warn("Error occured using authentication token: {0}. Attempting to resolve...",
                                             e.Detail.AuthenticationCode);
                                try
                                {
                                    // On an invalid-token fault the account information is
                                    // refreshed and the same event is retried once. A second
                                    // failure is only logged, and the event is dropped.
                                    backupResults.Account.RefreshInformation();
                                    SendEventToService(ev);
                                }
                                catch (Exception err)
                                {
                                    log.Error("Unable to log event: {0}. Error: {1}", ev.EventType,
                                              err.Message);
                                }
                            }
                            catch (Exception e)
                            {
                                log.Error("Unable to log event: {0}. Error: {1}", ev.EventType, e.Message);
                            }
                        }
                    });

                    // A background thread does not keep the process alive if Stop is never called.
                    senderThread.IsBackground = true;

                    senderThread.Start();
                }

                // Set even when DoSendEvents is false, so SendEvent still has to check
                // DoSendEvents separately.
                isActive = true;
            }
        }

        private CM.Settings GetSettings()
        {
            CM.Settings returnObject = null;

            try
            {
                returnObject = GetSettingsFromService();
            }
            catch (FaultException<CMF.InvalidAuthenticationTokenFault> e)
            {
                if (log.IsWarnEnabled)
                    log.Warn("Error occured using authentication token: {0}. Attempting to resolve...",
                             e.Detail.AuthenticationCode);
                try
                {
                    backupResults.Account.RefreshInformation();

                    returnObject = GetSettingsFromService();
                }
                catch (Exception ex)
                {
                    log.Error("Unable to get settings from management service: {0}", ex.Message);
                }
            }
            catch (Exception e)
            {
                log.Error("Unable to get settings from management service: {0}", e.Message);
            }
            // Null here means the settings could not be obtained, even after one token refresh and
            // retry.
            return returnObject;
        }

        protected virtual CM.Settings GetSettingsFromService()
        {
            // A new channel is opened for each call and disposed when the call returns or throws.
            using (var ws = WS.Init<CMS.ICentralManagementService>())
            {
                return ws.Channel.GetSettings(Environment.MachineName, backupResults.Account.Login,
                                                      backupResults.Account.AuthenticationToken);
            }
        }

        public void Stop()
        {
            if (!isActive)
                return;

            if (timerPing != null)
                timerPing.Dispose();

            // The sentinel goes behind any events already queued, so those are sent before the
            // thread exits.
            EnqueueEvent(null);
        }

        public void SendEvent(EventType type)
        {
            if (settings == null || !settings.DoSendEvents || !isActive)
                return;

            // ClientDate is local time with its Kind set to Unspecified.
            var dataContractEvent = new CM.Event
                {
                    AccountName = backupResults.Account.Login,
                    ClientDate = DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Unspecified),
                    SystemName = Environment.MachineName,
                    EventType = type,
                    IsScheduled = isScheduledBackup,

                    ClientVersion = ApplicationSettings.VersionString,
                    EventBackupType = eventBackupType,
                    BackupId = backupIdentifier
                };

            if (backupStarted != DateTime.MinValue)
            {
                // The duration is whole seconds, truncated. For example, a start at 10:00:00 and a
                // ClientDate of 10:02:30.7 give 150.
                dataContractEvent.BackupDuration = (long)(dataContractEvent.ClientDate - backupStarted).TotalSeconds;
                // A sub-second gap truncates to 0 and is reported as 1, so a measured duration is
                // never 0.
                if (dataContractEvent.BackupDuration == 0)
                    dataContractEvent.BackupDuration = 1;
            }

            switch (type)
            {
                case EventType.StartBackup:
                    // The start time is recorded after the duration step, so the first StartBackup
                    // event carries no duration. Later events are measured from this time.
                    backupStarted = DateTime.Now;
                    break;
                
                case EventType.Ping:
                case EventType.FinishBackup:
                case EventType.FailedBackup:
                case EventType.CanceledBackup:
                    // Copies the accumulator's totals as they stand at send time. Pings therefore
                    // report progress so far.
                    dataContractEvent.UploadedFilesCount = backupResults.UploadedFilesCount;
                    dataContractEvent.UploadedFilesSize = backupResults.OriginalUploadedFilesSize;
                    dataContractEvent.ErrorFilesCount = backupResults.ErrorFilesCount;
                    dataContractEvent.ErrorFilesSize = backupResults.ErrorFilesSize;
                    dataContractEvent.UnchangedFilesCount = backupResults.UnchangedFilesCount;
                    dataContractEvent.UnchangedFilesSize = backupResults.UnchangedFilesSize;
                    dataContractEvent.TotalFilesCount = backupResults.TotalFilesCount;
                    dataContractEvent.TotalFilesSize = backupResults.TotalFilesSize;
                    break;
                // Any other type is logged and never enqueued.
                default:
                    log.Warn("SendEvent called with wrong EventType: {0}", type);
                    return;

            }

            EnqueueEvent(dataContractEvent);
        }

        protected virtual void SendEventToService(Event ev)
        {
            // Once the sentinel has been processed, nothing more is sent.
            if (!isActive)
                return;

            using (var ws = WS.Init<CMS.ICentralManagementService>())
            {
                ws.Channel.LogEvent(ev, backupResults.Account.AuthenticationToken);
            }
        }

        private void EnqueueEvent(CM.Event ev)
        {
            lock (sendEventSyncRoot)
            {
                eventsQueue.Enqueue(ev);
                // Pulse wakes the sender thread if it is blocked in Monitor.Wait on this lock.
                Monitor.Pulse(sendEventSyncRoot);
            }
        }

        private void PingTimerCallback(object state)
        {
            // Runs on the timer thread and takes the same path as other events, so pings also stop
            // once isActive is false.
            SendEvent(EventType.Ping);
        }
    }
}
