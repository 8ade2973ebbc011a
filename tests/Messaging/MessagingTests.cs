using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Threading;
using DorbeVex.Client.Library.AppServices;
using DorbeVex.Client.Library.Core.User;
using DorbeVex.Client.Library.Repositories;
using DorbeVex.Common;
using DorbeVex.Common.DB;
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
        private const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance;
        private static readonly Type Program = typeof(MessageForm).Assembly.GetType("Program");

        private static object Field(Type type, string name, object value = null, object target = null)
        {
            FieldInfo field = type.GetField(name, Any);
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
            long start = File.Exists(log) ? new FileInfo(log).Length : 0;
            Field(typeof(MessageForm), "_Showing", false);
            Field(Program, "_timer", new Timer(state => { }));
            Program.GetMethod("CheckForMessages").Invoke(null, new object[] { null });
            byte[] text = File.ReadAllBytes(log);
            return System.Text.Encoding.UTF8.GetString(text, (int)start, text.Length - (int)start);
        }

        [Fact]
        public void CheckSendsTheAccountAndTakesTheAnswerUntilTheMessageIsRead()
        {
            using (var standIn = new StandIn())
            {
                File.WriteAllText(Path.Combine(standIn.Folder, "messages.txt"), "welcome|" + StandIn.Login + "|" + MessagingService.PagesUrl + "welcome.html|300|200|6");
                new AccountService().Authenticate(new UserCredentials(StandIn.Login, StandIn.Password));
                Config.Instance.LastLogin = StandIn.Login;
                Field(Program, "_repository", new AccountRepository(DB.Config()));
                object form = Field(Program, "_Listener") ?? Field(Program, "_Listener", new MessageForm());
                ((IDictionary)Field(Program, "receivedMessages")).Clear();

                Check();
                GetMessageRequest request = MessagingService.LastRequest;
                Assert.Equal(StandIn.Login, request.UserName);
                Assert.Equal(new CryptoService(null).EncryptString(StandIn.Password), request.EncryptPassword);
                Assert.Equal(Environment.MachineName, request.SystemName);
                Assert.Null(request.LastBackupDate);
                Assert.Equal(Config.Instance.ScannedFilesCount, request.ScannedFilesCount);
                Assert.Empty(request.LastMessages);
                Assert.Equal(6L * 60 * 60 * 1000, Field(Program, "_intervalTime"));
                Assert.True(MessageForm.IsShown());

                Program.GetMethod("MarkMessageRead").Invoke(null, new[] { Field(typeof(MessageForm), "_message", null, form) });
                Assert.Contains(" welcome", File.ReadAllText(Path.Combine(ApplicationSettings.CommonApplicationDataFolder, "ReceivedMessages.txt")));
                Assert.Contains("No message of account " + StandIn.Login, Check());
                Assert.True(MessagingService.LastRequest.LastMessages.ContainsKey("welcome"));
            }
        }

        [Fact]
        public void NoAccountSendsNothing()
        {
            StringCollection logins = Config.Instance.Logins;
            Config.Instance.Logins = new StringCollection();
            try
            {
                string log = Check();
                Assert.Contains("Not any account exist", log);
                Assert.DoesNotContain("Current backup account", log);
            }
            finally
            {
                Config.Instance.Logins = logins;
            }
        }
    }
}
