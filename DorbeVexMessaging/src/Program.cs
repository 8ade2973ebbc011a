/*
 * Runs a single-instance background application that periodically asks a messaging web service for
 * a message for the last logged-in account and hands any result to MessageForm. A
 * System.Threading.Timer runs CheckForMessages on a pool thread. Each check stops the timer, sends
 * the encrypted password, backup statistics and the ids of messages already shown, then rearms the
 * timer with an interval the server may change. The window's message loop keeps the process alive,
 * and exitEvent, set at exit, ends a pending show-time wait early.
 */
using DorbeVex.Common;
using DorbeVex.Common.Logging;
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

static class Program
{
    static MessageForm _window;
    static bool _Debug;
    static bool _suppressed;
    static ILog _logger;
    static System.Threading.Timer _timer;
    static Mutex _mutex;
    static DorbeVex.Client.Library.Repositories.AccountRepository _repository;
    /// <summary>
    /// Milliseconds between checks: 2*60*60*1000 = 7,200,000 (two hours), until a reply with a
    /// positive CheckFrequencyInHours replaces it.
    /// </summary>
    static long _intervalTime = 2 * 60 * 60 * 1000;

    /// <summary>
    /// Manual reset, so once set at exit it stays set and every later wait on it returns at once.
    /// </summary>
    public static readonly ManualResetEvent exitEvent = new ManualResetEvent(false);
    public static readonly VALSAFEN.Messaging.ReceivedMessages receivedMessages = VALSAFEN.Messaging.ReceivedMessages.Instance;

    public static bool IsSuppressed()
    {
        return _suppressed;
    }

    public static void SetSuppressed(bool value)
    {
        _suppressed = value;
    }

    /// <summary>
    /// 应用程序的主入口点。
    /// </summary>
    [STAThread]
    static void Main(string[] args)
    {
        // Any argument equal to "debug", ignoring case, enables the log window and the
        // already-running message box.
        _Debug = args.Count(arg => arg.Equals("debug", StringComparison.InvariantCultureIgnoreCase)) > 0;

        if (IsAppRunning())
        {
            if (_Debug)
            {
                MessageBox.Show("The application is running.");
            }

            return;
        }

        Application.ThreadException += Application_ThreadException;
        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        Application.ApplicationExit += Application_ApplicationExit;

        _repository = new DorbeVex.Client.Library.Repositories.AccountRepository(DorbeVex.Common.DB.DB.Config());
        var twoHours = 2 * 60 * 60 * 1000;//2 hour
        // With "testing" the first check waits two hours; otherwise it runs at once, then every
        // _intervalTime milliseconds. The timer starts when the window has loaded, so a check
        // never finds _timer or _window unset, nor the window without its handle.
        var dueTime = args.Count(arg => arg.Equals("testing", StringComparison.InvariantCultureIgnoreCase)) > 0 ? twoHours : 0;
        // Created without a due time, so it does not fire until Load calls Change.
        _timer = new System.Threading.Timer(CheckForMessages);

        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        _window = new MessageForm();
        _window.Load += _window_Load;
        _window.Load += (sender, e) => _timer.Change(dueTime, _intervalTime);

        Application.Run(_window);
    }

    private static void _window_Load(object sender, EventArgs e)
    {
        if (_Debug)
        {
            // The log form runs its own message loop on a separate thread, apart from the message
            // window's.
            var thread = new Thread(ShowLogForm);

            thread.Start();
        }
    }

    static void ShowLogForm()
    {
        // The interval still has its initial value here, so the caption ends in "2时".
        var logForm = new LogForm("xxxxxxx" + TimeSpan.FromMilliseconds(_intervalTime).ToReadableString());

        Application.Run(logForm);
    }

    static void Application_ApplicationExit(object sender, EventArgs e)
    {
        // The unhandled-exception handlers also reach this through Application.Exit.
        exitEvent.Set();
    }

    public static void CheckForMessages(object state)
    {
        // Mono reports every process as not interactive; there the program's forms need a display anyway.
        if (!Environment.UserInteractive && Type.GetType("Mono.Runtime") == null)
        {
            return;
        }
        // Stopping the timer keeps a second callback from starting while this check, which can
        // block on the network and on Invoke, still runs. Every return below still rearms the
        // timer in finally, but the early return above leaves the schedule unchanged.
        _timer.Change(-1, -1);
        try
        {
            if (Config.Instance.Logins.Count == 0)
            {
                GetLogger().Debug("Not any account exist");

                return;
            }

            // While a message is pending or shown, the server is not asked, so a new message
            // cannot replace it.
            if (!MessageForm.IsShown())
            {
                var account = Config.Instance.LastLogin;

                LogForm.SetStatus(account);

                GetLogger().Debug(string.Format("Current backup account {0}", account));

                CompareMessageContent(account, _repository.GetAccountPassword(account));
            }
            else
            {
                GetLogger().Debug("window is showing. Pass current time");
            }
        }
        finally
        {
            // Reads _intervalTime after CompareMessageContent may have changed it, so a new server
            // frequency applies to the very next wait.
            _timer.Change(_intervalTime, _intervalTime);
            GetLogger().Debug(string.Format("Wait {0}", TimeSpan.FromMilliseconds(_intervalTime).ToReadableString()));
        }
    }

    static void CompareMessageContent(string userName, string password)
    {
        string encryptPassword;

        // If encryption fails, the check ends without contacting the server.
        try
        {
            var cryptoService = new DorbeVex.Client.Library.AppServices.CryptoService(null);
            encryptPassword = cryptoService.EncryptString(password);
        }
        catch (Exception ex)
        {
            GetLogger().Error(ex, "EncryptString failed is accountName is {0}", userName);
            return;
        }

        var wsClient = DorbeVex.Client.Library.WS.Init<VALSAFEN.Contracts.Infiniscale.ClientMessaging.IClientMessagingService>();

        try
        {
            VALSAFEN.Contracts.Infiniscale.ClientMessaging.GetMessageResult result;

            try
            {
                DateTime? lastBackupDate = _repository.LastBackupTime(userName);
                // A stored DateTime.MinValue means no backup and is sent as null.
                if (lastBackupDate == DateTime.MinValue)
                {
                    lastBackupDate = null;
                }

                result = wsClient.Channel.GetMessage(new VALSAFEN.Contracts.Infiniscale.ClientMessaging.GetMessageRequest()
                {
                    ClientTime = DateTime.Now,

                    LastMessages = IsSuppressed() ? null : receivedMessages,
                    SystemName = Environment.MachineName,
                    UserName = userName,
                    EncryptPassword = encryptPassword,
                    LastBackupDate = lastBackupDate,
                    BackupSetFilesSize = Config.Instance.BackupSetFilesSize,
                    BackupSetFilesCount = Config.Instance.BackupSetFilesCount,
                    ScannedFilesSize = Config.Instance.ScannedFilesSize,
                    ScannedFilesCount = Config.Instance.ScannedFilesCount,
                    ProtectedFilesSize = Config.Instance.ProtectedFilesSize,
                    ProtectedFilesCount = Config.Instance.ProtectedFilesCount
                });
            }
            catch (Exception ex)
            {
                GetLogger().Error(ex);
                return;
            }

            if (result == null)
            {
                GetLogger().Info(string.Format("No message of account {0}", userName));

                return;
            }
            GetLogger().Info(string.Format("Compare message content of account {0}, get server message if client has not {1}: {2}", userName, result.MessageId, result.MessageUrl));

            // For example, CheckFrequencyInHours 6 gives 6*60*60*1000 = 21,600,000 ms.
            if (result.CheckFrequencyInHours > 0)
            {
                GetLogger().Debug(string.Format("Server's setting {0} hours", result.CheckFrequencyInHours));

                _intervalTime = result.CheckFrequencyInHours * 60 * 60 * 1000L;
            }
            // The check runs on the timer thread; the window and its browser are used on their UI thread.
            _window.Invoke(new Action(() => _window.ShowMessage(result)));
        }
        finally
        {
            if (wsClient != null)
            {
                wsClient.Dispose();
            }
        }
    }

    /// <summary>
    /// Called only after MessageForm shows a message, so only displayed messages are recorded.
    /// Removing then adding restamps a known id with the current time, and the saved collection
    /// becomes the next request's LastMessages unless suppressed.
    /// </summary>
    public static void MarkMessageRead(VALSAFEN.Contracts.Infiniscale.ClientMessaging.GetMessageResult message)
    {
        GetLogger().Debug(string.Format("Set server message {0}", message.MessageId));

        if (receivedMessages.ContainsKey(message.MessageId))
        {
            receivedMessages.Remove(message.MessageId);
        }
        receivedMessages.Add(message.MessageId, DateTime.Now);

        receivedMessages.Save();
    }

    /// <summary>
    /// Logs the exception as fatal, then exits; the exit sets exitEvent through
    /// Application_ApplicationExit.
    /// </summary>
    private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        try
        {
            GetLogger().Fatal((Exception)e.ExceptionObject, "Application_ThreadException");
        }
        finally
        {
            Application.Exit();
        }
    }

    /// <summary>
    /// Same as the handler above, for exceptions that reach a UI thread's message loop.
    /// </summary>
    private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
    {
        try
        {
            GetLogger().Fatal(e.Exception, "Application_ThreadException");
        }
        finally
        {
            Application.Exit();
        }
    }

    internal static ILog GetLogger()
    {
        // Created on first use, logging at Debug level into the logs folder under the name
        // Messaging.
        return _logger ?? (_logger = new FileLogger(ApplicationSettings.LogsFolder, "Messaging", LogLevel.Debug));
    }

    static bool IsAppRunning()
    {
        bool created;
        // The Local\ prefix scopes the mutex to the current session, and keeping it in a static
        // field holds the handle open while the process runs.
        _mutex = new Mutex(false, @"Local\{CA995ADA-A68A-46F2-BC57-E7229C1612EA}", out created);
        return !created;
    }
}
