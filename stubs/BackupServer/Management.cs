// Stand-in for the product's management services: central management (settings and the events it
// records in events.txt), e-mail (mails written to the outbox folder) and the accounts' backup
// policies (policies/<login>.xml). It is not the product's server.
using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Xml;
using VALSAFEN.Contracts.BackupServer.RDSS;
using VALSAFEN.Contracts.CentralManagement.DataContracts;
using VALSAFEN.Contracts.CentralManagement.Faults;
using VALSAFEN.Contracts.CentralManagement.ServiceContracts;
using VALSAFEN.Contracts.Infiniscale.BackupPolicy;
using VALSAFEN.Contracts.Infiniscale.WebAPI.ClientService;

namespace DorbeVex.Stubs
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class CentralManagementService : ICentralManagementService
    {
        private readonly Store store;

        public CentralManagementService(Store store)
        {
            this.store = store;
        }

        /// <summary>
        /// How often clients ping, in seconds: the server's own setting.
        /// </summary>
        private const int PingInterval = 60;

        public Settings GetSettings(string systemName, string accountName, string authenticationToken)
        {
            CheckToken(accountName, authenticationToken);
            return new Settings { PingInterval = PingInterval, DoSendEvents = true };
        }

        /// <summary>
        /// Appends the event to events.txt: backup id|account|system|type|scheduled|backup type|duration,
        /// then the uploaded, error, unchanged and total files' counts and sizes.
        /// </summary>
        public void LogEvent(Event ev, string authenticationToken)
        {
            CheckToken(ev.AccountName, authenticationToken);
            lock (store)
            {
                File.AppendAllText(Path.Combine(store.Folder, "events.txt"), string.Join("|", ev.BackupId, ev.AccountName, ev.SystemName, ev.EventType,
                    ev.IsScheduled, ev.EventBackupType, ev.BackupDuration, ev.UploadedFilesCount, ev.UploadedFilesSize, ev.ErrorFilesCount, ev.ErrorFilesSize,
                    ev.UnchangedFilesCount, ev.UnchangedFilesSize, ev.TotalFilesCount, ev.TotalFilesSize) + Environment.NewLine);
            }
        }

        private void CheckToken(string login, string token)
        {
            if (!store.HasToken(login, token))
                throw new FaultException<InvalidAuthenticationTokenFault>(new InvalidAuthenticationTokenFault { AuthenticationCode = token }, "Invalid authentication token.");
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class EmailUtilities : IEmailUtilities
    {
        private readonly Store store;

        public EmailUtilities(Store store)
        {
            this.store = store;
        }

        /// <summary>
        /// Writes the mail to a file of the outbox folder; an address without '@' is refused.
        /// </summary>
        public sendEmail2Result sendEmail2(string to, string from, string subject, string body, bool isHtml)
        {
            if (string.IsNullOrEmpty(to) || !to.Contains("@"))
                return new sendEmail2Result { argStrErrorMessage = "Invalid address: " + to };
            string outbox = Path.Combine(store.Folder, "outbox");
            Directory.CreateDirectory(outbox);
            File.WriteAllText(Path.Combine(outbox, DateTime.Now.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture) + "-" + Guid.NewGuid().ToString("N") + ".eml"),
                string.Format("To: {0}\r\nFrom: {1}\r\nSubject: {2}\r\nContent-Type: text/{3}\r\n\r\n{4}", to, from, subject, isHtml ? "html" : "plain", body));
            return new sendEmail2Result { argStrErrorMessage = string.Empty };
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class ClientService : IClientService
    {
        private readonly Store store;

        public ClientService(Store store)
        {
            this.store = store;
        }

        /// <summary>
        /// The account's policy from policies/&lt;login&gt;.xml (an AccountBackupPolicyInfo data contract); NoPolicy when there is no file.
        /// </summary>
        public GetBackupPolicyResponse GetBackupPolicyForAccount(string login, string password, string systemName)
        {
            string error;
            if (store.Check(login, password, out error) == null)
                return new GetBackupPolicyResponse { ResultCode = GetBackupPolicyResult.AuthenticationFailed };
            string path = Path.Combine(store.Folder, "policies", login + ".xml");
            if (!File.Exists(path))
                return new GetBackupPolicyResponse { ResultCode = GetBackupPolicyResult.NoPolicy };
            using (XmlReader reader = XmlReader.Create(path))
                return new GetBackupPolicyResponse
                {
                    ResultCode = GetBackupPolicyResult.Ok,
                    AccountBackupPolicyInfo = (AccountBackupPolicyInfo)new DataContractSerializer(typeof(AccountBackupPolicyInfo)).ReadObject(reader)
                };
        }
    }
}
