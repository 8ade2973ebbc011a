// Stand-in for the product's servers (user accounts and what the client asks of them): a console
// program that hosts the VALSAFEN.Contracts services on BasicHttpBinding at the addresses that
// Rebranding.xml gives (127.0.0.1) and keeps its state in a data folder. It is not the product's server.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using DorbeVex.Client.Library;
using VALSAFEN.Contracts.BackupServer.FMS.BackupDataService;
using VALSAFEN.Contracts.BackupServer.FMS.ProtectService;
using VALSAFEN.Contracts.BackupServer.FMS.RecoveryDataService;
using VALSAFEN.Contracts.BackupServer.RDSS;
using VALSAFEN.Contracts.CentralManagement.ServiceContracts;
using VALSAFEN.Contracts.Infiniscale.UserAccount;
using VALSAFEN.Contracts.Infiniscale.WebAPI.ClientService;

namespace DorbeVex.Stubs
{
    public sealed class BackupServer : IDisposable
    {
        private readonly List<ServiceHost> hosts = new List<ServiceHost>();
        private UploadService upload;

        public BackupServer(string folder)
        {
            Store = new Store(folder);
        }

        public Store Store { get; private set; }

        /// <summary>
        /// Opens and closes the hosts on a thread of their own: Mono's WCF leaves a transaction
        /// scope on the thread that opens a host, which the SQLite provider refuses once it is complete.
        /// </summary>
        public void Start()
        {
            // Mono's WCF keeps pool threads waiting in every host, and once all its threads are
            // busy Mono's pool adds one only every second or so. A higher minimum, that the pool
            // takes up when short work items finish while threads are still free, saves the
            // process those waits.
            ThreadPool.SetMinThreads(64, 64);
            for (int round = 0; round < 20; round++)
                Task.WaitAll(Enumerable.Range(0, 50).Select(i => Task.Run(() => Thread.Sleep(1))).ToArray());
            OnOwnThread(() =>
            {
                Host<IUserAccountService>(new UserAccountService(Store));
                Host<VALSAFEN.Contracts.Infiniscale.ClientMessaging.IClientMessagingService>(new MessagingService(Store));
                Host<IParamlist>(new ParamlistService(Store));
                Host<IProtectService>(new ProtectService(Store));
                Host<IBulkWebMethods>(new BulkWebMethods(Store));
                Host<IProtectSvc>(new ProtectSvc(Store));
                Host<IBackupDataService>(new BackupDataService(Store));
                Host<IRecoveryDataService>(new RecoveryDataService(Store));
                Host<ICentralManagementService>(new CentralManagementService(Store));
                Host<IEmailUtilities>(new EmailUtilities(Store));
                Host<IClientService>(new ClientService(Store));
                upload = new UploadService(Store, WS.UploadUrl);
            });
        }

        private static void OnOwnThread(Action action)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try { action(); }
                catch (Exception ex) { error = ex; }
            });
            thread.Start();
            thread.Join();
            if (error != null)
                throw error;
        }

        /// <summary>
        /// One host per contract: Mono's WCF answers only the first endpoint of a host.
        /// </summary>
        private void Host<T>(object service) where T : class
        {
            var host = new ServiceHost(service, new Uri(WS.UrlFor<T>()));
            host.AddServiceEndpoint(typeof(T), new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue }, string.Empty);
            host.Open();
            hosts.Add(host);
        }

        public void Dispose()
        {
            OnOwnThread(() => hosts.ForEach(host => host.Close()));
            hosts.Clear();
            upload.Dispose();
        }

        public static void Main(string[] args)
        {
            string folder = Path.GetFullPath(args.Length > 0 ? args[0] : "server-data");
            using (var server = new BackupServer(folder))
            {
                server.Start();
                Console.WriteLine("Backup server stand-in: data in {0}; Ctrl+C stops it.", folder);
                var stopped = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stopped.Set(); };
                stopped.WaitOne();
            }
        }
    }

    /// <summary>
    /// An account of accounts.txt: login|password|expiry (yyyy-MM-dd)|space in bytes|e-mail addresses (comma-separated)|reports (yes/no).
    /// </summary>
    public sealed class StoredAccount
    {
        public string Login;
        public string Password;
        public DateTime Expires;
        public long SpaceInBytes;
        public string[] Emails;
        public bool SendEmailReports;
    }

    /// <summary>
    /// The server's state, kept in its folder; files are read on every call, so edits apply at once.
    /// </summary>
    public sealed class Store
    {
        private readonly Dictionary<string, string> tokens = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public Store(string folder)
        {
            Folder = folder;
            Directory.CreateDirectory(folder);
        }

        public string Folder { get; private set; }

        public IEnumerable<StoredAccount> Accounts()
        {
            string path = Path.Combine(Folder, "accounts.txt");
            if (!File.Exists(path))
                yield break;
            foreach (string line in File.ReadAllLines(path))
            {
                string[] f = line.Split('|');
                if (f.Length < 6 || line.StartsWith("#"))
                    continue;
                yield return new StoredAccount
                {
                    Login = f[0].Trim(),
                    Password = f[1],
                    Expires = DateTime.ParseExact(f[2].Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture),
                    SpaceInBytes = long.Parse(f[3].Trim(), CultureInfo.InvariantCulture),
                    Emails = f[4].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(e => e.Trim()).ToArray(),
                    SendEmailReports = f[5].Trim().Equals("yes", StringComparison.OrdinalIgnoreCase)
                };
            }
        }

        /// <summary>
        /// The account when the login and password fit and it has not expired; else null and the reason.
        /// </summary>
        public StoredAccount Check(string login, string password, out string error)
        {
            StoredAccount account = Accounts().FirstOrDefault(a => a.Login.Equals(login, StringComparison.OrdinalIgnoreCase));
            error = null;
            if (account == null || account.Password != password)
                error = "Wrong login or password.";
            else if (account.Expires < DateTime.Today)
                error = string.Format(CultureInfo.InvariantCulture, "The account expired on {0:yyyy-MM-dd}.", account.Expires);
            return error == null ? account : null;
        }

        public bool HasToken(string login, string token)
        {
            lock (tokens)
            {
                string known;
                return login != null && tokens.TryGetValue(login, out known) && known == token;
            }
        }

        public string TokenFor(string login)
        {
            lock (tokens)
            {
                string token;
                if (!tokens.TryGetValue(login, out token))
                    tokens[login] = token = Guid.NewGuid().ToString("N");
                return token;
            }
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class UserAccountService : IUserAccountService
    {
        private readonly Store store;

        public UserAccountService(Store store)
        {
            this.store = store;
        }

        public UserAccountInfo Authenticate(string login, string password)
        {
            string error;
            StoredAccount account = store.Check(login, password, out error);
            if (account == null)
                return new UserAccountInfo { Error = error };
            return new UserAccountInfo
            {
                ExpirationDate = account.Expires,
                SpaceInBytes = account.SpaceInBytes,
                AuthenticationToken = store.TokenFor(account.Login),
                Emails = account.Emails,
                SendEmailReports = account.SendEmailReports
            };
        }

        /// <summary>
        /// No product licence is ever granted: the answer is always empty.
        /// </summary>
        public List<ProductLicense> GetLicenses(string login, string password)
        {
            return new List<ProductLicense>();
        }

        /// <summary>
        /// Rewrites the account's e-mail addresses and report choice in its line of accounts.txt.
        /// </summary>
        public bool SaveEmailReportSettings(string login, string password, bool sendEmailReports, string[] emails)
        {
            string error;
            if (store.Check(login, password, out error) == null)
                return false;
            lock (store)
            {
                string path = Path.Combine(store.Folder, "accounts.txt");
                File.WriteAllLines(path, File.ReadAllLines(path).Select(line =>
                {
                    string[] f = line.Split('|');
                    if (f.Length < 6 || !f[0].Trim().Equals(login, StringComparison.OrdinalIgnoreCase))
                        return line;
                    f[4] = string.Join(",", emails ?? new string[0]);
                    f[5] = sendEmailReports ? "yes" : "no";
                    return string.Join("|", f);
                }).ToArray());
            }
            return true;
        }
    }
}
