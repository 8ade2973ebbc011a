using System;
using System.ServiceModel;
using System.Threading;
using DorbeVex.Client.Library.Core.User;
using DorbeVex.Client.Library.Repositories;
using DorbeVex.Common;
using DorbeVex.Common.DB;

namespace DorbeVex.Client.Library
{
    /// <summary>
    /// What the whole client library shares: the signed-in account and the account repository.
    /// </summary>
    public static class Global
    {
        private static AccountRepository accountRepository;

        public static Account Account { get; set; }

        public static AccountRepository AccountRepository
        {
            get { return accountRepository ?? (accountRepository = new AccountRepository(DB.Config())); }
        }
    }

    /// <summary>
    /// Channels to the web services; each contract is served at its own name under the address
    /// that the settings file gives for its server.
    /// </summary>
    public static class WS
    {
        public static WebService<T> Init<T>() where T : class
        {
            return new WebService<T>(UrlFor<T>());
        }

        public static string UrlFor<T>()
        {
            string root = typeof(T).Namespace.StartsWith("VALSAFEN.Contracts.CentralManagement")
                ? ApplicationSettings.UrlCentralManagement
                : typeof(T).Namespace.StartsWith("VALSAFEN.Contracts.BackupServer")
                ? ApplicationSettings.UrlBackupServer
                : ApplicationSettings.UrlInfiniscale;
            return root + "/" + typeof(T).Name;
        }

        /// <summary>
        /// The backup server's HTTP address that files are uploaded to.
        /// </summary>
        public static string UploadUrl
        {
            get { return ApplicationSettings.UrlUpload; }
        }
    }

    public class WebService<T> : IDisposable where T : class
    {
        private readonly ChannelFactory<T> factory;
        // Mono's HTTP client can post a call's completion to the calling thread's synchronization
        // context, and a window's thread, blocked in that call, then waits until the call times out:
        // the calls run without it until Dispose.
        private readonly SynchronizationContext context = SynchronizationContext.Current;

        public WebService(string url)
        {
            SynchronizationContext.SetSynchronizationContext(null);
            var binding = new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue };
            if (url.StartsWith("https:", StringComparison.OrdinalIgnoreCase))
                binding.Security.Mode = BasicHttpSecurityMode.Transport;
            factory = new ChannelFactory<T>(binding, new EndpointAddress(url));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }

        public void Dispose()
        {
            try
            {
                ((ICommunicationObject)Channel).Close();
                factory.Close();
            }
            catch (Exception)
            {
                ((ICommunicationObject)Channel).Abort();
                factory.Abort();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }
    }
}
