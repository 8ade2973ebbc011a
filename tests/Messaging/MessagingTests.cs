/*
 * Drives the messaging program's private static state through reflection: it swaps in a
 * repository, a logger and a timer, then invokes CheckForMessages as its timer would. Each check
 * returns only the log text that it appended. Tests share one message window and its UI thread
 * through Program._window, so a window made by one test is reused by later ones. A StandIn server
 * provides the account and its messages.txt.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Threading.Timer;
using DorbeVex.Client.Library.AppServices;
using DorbeVex.Client.Library.Core.User;
using DorbeVex.Client.Library.Repositories;
using DorbeVex.Common;
using DorbeVex.Common.DB;
using DorbeVex.Common.Logging;
using DorbeVex.Stubs;
using VALSAFEN.Contracts.Infiniscale.ClientMessaging;
using Xunit;

namespace DorbeVex.Tests.Messaging
{
    /// <summary>
    /// The messaging program's check as its timer runs it, with Program's state set as Main sets it.
    /// </summary>
    public class MessagingTests
    {
        /// <summary>
        /// Lets one lookup find private or public members, whether static or instance.
        /// </summary>
        private const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance;
        /// <summary>
        /// Looked up by name in the global namespace of the MessageForm assembly.
        /// </summary>
        private static readonly Type Program = typeof(MessageForm).Assembly.GetType("Program");

        private static object Field(Type type, string name, object value = null, object target = null)
        {
            FieldInfo field = type.GetField(name, Any);
            // A null value means read only, so this helper cannot set a field to null; target
            // stays null for static fields.
            if (value != null)
                field.SetValue(target, value);
            return field.GetValue(target);
        }

        /// <summary>
        /// Runs one check and gives what it logged.
        /// </summary>
        private static string Check()
        {
            string log = Path.Combine(ApplicationSettings.LogsFolder, "Messaging");
            // Example: if the log holds 1200 bytes before the check and 1450 after, only the last
            // 250 bytes are decoded and returned.
            long start = File.Exists(log) ? new FileInfo(log).Length : 0;
            Field(typeof(MessageForm), "_Showing", false);
            // The callback does nothing, so CheckForMessages has a timer to work with but no
            // second check runs on its own.
            Field(Program, "_timer", new Timer(state => { }));
            // The single null argument takes the place of the timer callback's state.
            Program.GetMethod("CheckForMessages").Invoke(null, new object[] { null });
            byte[] text = File.ReadAllBytes(log);
            // Counting in bytes rather than characters keeps the offset right even when the log
            // holds multi-byte UTF-8 text.
            return System.Text.Encoding.UTF8.GetString(text, (int)start, text.Length - (int)start);
        }

        /// <summary>
        /// Signs the stand-in's account in, with one unread message for it ("page" stands for its login and
        /// page address), and gives the message window.
        /// </summary>
        private static MessageForm SignIn(StandIn standIn, string message)
        {
            // For example, "welcome|page|300|200|6" becomes "welcome|" + Login + "|" + PagesUrl +
            // "welcome.html|300|200|6".
            File.WriteAllText(Path.Combine(standIn.Folder, "messages.txt"), message.Replace("|page|", "|" + StandIn.Login + "|" + MessagingService.PagesUrl + "welcome.html|"));
            new AccountService().Authenticate(new UserCredentials(StandIn.Login, StandIn.Password));
            Config.Instance.LastLogin = StandIn.Login;
            // A fresh repository over DB.Config() lets Program see the account that Authenticate
            // just saved.
            Field(Program, "_repository", new AccountRepository(DB.Config()));
            ((IDictionary)Field(Program, "receivedMessages")).Clear();
            return Window();
        }

        /// <summary>
        /// The message window as Main makes it: on a thread of its own that runs its message loop.
        /// </summary>
        private static MessageForm Window()
        {
            var form = (MessageForm)Field(Program, "_window");
            if (form == null)
            {
                var made = new ManualResetEvent(false);
                // Reading Handle creates the window handle on this thread, and Application.Run
                // then pumps its messages; because the thread is a background thread, it does not
                // keep the test process alive.
                var ui = new Thread(() => { form = new MessageForm(); GC.KeepAlive(form.Handle); made.Set(); Application.Run(); }) { IsBackground = true };
                ui.SetApartmentState(ApartmentState.STA);
                ui.Start();
                // Blocks until the new thread has made the form.
                made.WaitOne();
            }
            // Stores the window back, which is a no-op when it already existed.
            return (MessageForm)Field(Program, "_window", form);
        }

        /// <summary>
        /// The program's log, noting the thread that navigates the browser.
        /// </summary>
        private class ThreadLog : FileLogger
        {
            public Thread Navigating;

            /// <summary>
            /// Writes to the same Messaging log that Check reads.
            /// </summary>
            public ThreadLog() : base(ApplicationSettings.LogsFolder, "Messaging", LogLevel.Debug) { }

            protected override void Write(LogLevel level, Exception exception, string message, object[] args)
            {
                // Records whichever thread logs the navigation, so a test can compare it with the
                // window's UI thread.
                if (message != null && message.StartsWith("Navigate to"))
                    Navigating = Thread.CurrentThread;
                base.Write(level, exception, message, args);
            }
        }

        [Fact]
        public void CheckSendsTheAccountAndTakesTheAnswerUntilTheMessageIsRead()
        {
            using (var standIn = new StandIn())
            {
                object form = SignIn(standIn, "welcome|page|300|200|6");

                Check();
                GetMessageRequest request = MessagingService.LastRequest;
                Assert.Equal(StandIn.Login, request.UserName);
                Assert.Equal(new CryptoService(null).EncryptString(StandIn.Password), request.EncryptPassword);
                Assert.Equal(Environment.MachineName, request.SystemName);
                // LastMessages is empty because SignIn cleared receivedMessages.
                Assert.Null(request.LastBackupDate);
                Assert.Equal(Config.Instance.ScannedFilesCount, request.ScannedFilesCount);
                Assert.Empty(request.LastMessages);
                // The last message field, 6 hours, becomes 6 × 3600 × 1000 = 21,600,000 ms.
                Assert.Equal(6L * 60 * 60 * 1000, Field(Program, "_intervalTime"));
                Assert.True(MessageForm.IsShown());

                Program.GetMethod("MarkMessageRead").Invoke(null, new[] { Field(typeof(MessageForm), "_message", null, form) });
                Assert.Contains(" welcome", File.ReadAllText(Path.Combine(ApplicationSettings.CommonApplicationDataFolder, "ReceivedMessages.txt")));
                // Once marked read, the message is neither shown again nor missing from the
                // request: its id travels in LastMessages.
                Assert.Contains("No message of account " + StandIn.Login, Check());
                Assert.True(MessagingService.LastRequest.LastMessages.ContainsKey("welcome"));
            }
        }

        [Fact]
        public void CheckHandsTheMessageToTheWindowsThread()
        {
            using (var standIn = new StandIn())
            {
                MessageForm form = SignIn(standIn, "thread|page|300|200|6");
                var log = new ThreadLog();
                Field(Program, "_logger", log);
                Check();
                // Invoke runs the lambda on the form's UI thread and returns that thread, which
                // must be the one that logged "Navigate to".
                Assert.Same(form.Invoke(new Func<Thread>(() => Thread.CurrentThread)), log.Navigating);
                Assert.True(MessageForm.IsShown());
            }
        }

        [Fact]
        public void MonthlyCheckFrequencyRearmsTheTimer()
        {
            using (var standIn = new StandIn())
            {
                SignIn(standIn, "monthly|page|300|200|720");
                Check();
                // 720 hours is 2,592,000,000 ms, beyond int range, so the interval is compared as
                // a long.
                Assert.Equal(720L * 60 * 60 * 1000, Field(Program, "_intervalTime"));
            }
        }

        [Fact]
        public void ShowTimeHoursAheadLeavesTheWindowFree()
        {
            MessageForm form = Window();
            Field(typeof(MessageForm), "_message", new GetMessageResult { MessageId = "later", ShowTime = DateTime.Now.AddHours(3) }, form);
            // Marks the page loaded, as a browser engine would.
            object browser = Field(typeof(MessageForm), "wb", null, form);
            typeof(WebBrowserBase).GetField("documentReady", Any).SetValue(browser, true);
            MethodInfo completed = typeof(MessageForm).GetMethod("Browser_DocumentCompleted", Any);
            try
            {
                IAsyncResult call = form.BeginInvoke(new Action(() => completed.Invoke(form, new[] { browser, new WebBrowserDocumentCompletedEventArgs(null) })));
                // The handler must return within five seconds, rather than keep the UI thread
                // waiting the three hours until ShowTime.
                Assert.True(call.AsyncWaitHandle.WaitOne(5000));
            }
            finally
            {
                // Ends the wait, as the program's exit does.
                ((EventWaitHandle)Field(Program, "exitEvent")).Set();
            }
        }

        [Fact]
        public void NoAccountSendsNothing()
        {
            StringCollection logins = Config.Instance.Logins;
            // Restored in finally, so later tests still find their accounts.
            Config.Instance.Logins = new StringCollection();
            try
            {
                string log = Check();
                Assert.Contains("Not any account exist", log);
                // With no account, the check stops before choosing a backup account.
                Assert.DoesNotContain("Current backup account", log);
            }
            finally
            {
                Config.Instance.Logins = logins;
            }
        }
    }
}
