using System.Net;

namespace DorbeVex.Client.Library.Core.User
{
    /// <summary>
    /// The proxy through which the program reaches the servers.
    /// </summary>
    public class InternetSettings
    {
        private static readonly InternetSettings instance = new InternetSettings();

        public static InternetSettings Instance
        {
            get { return instance; }
        }

        public bool ProxyEnable { get; set; }

        public string Address { get; set; }

        public int Port { get; set; }

        public string User { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// The proxy when one is enabled, else null (requests go direct).
        /// </summary>
        public IWebProxy WebProxy()
        {
            if (!ProxyEnable)
                return null;
            var proxy = new WebProxy(Address, Port);
            if (!string.IsNullOrEmpty(User))
                proxy.Credentials = new NetworkCredential(User, Password);
            return proxy;
        }
    }
}
