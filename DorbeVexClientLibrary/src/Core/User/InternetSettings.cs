using System.Globalization;
using System.Net;
using DorbeVex.Common.DB;

namespace DorbeVex.Client.Library.Core.User
{
    /// <summary>
    /// The proxy through which the program reaches the servers.
    /// </summary>
    public class InternetSettings
    {
        private static InternetSettings instance;

        /// <summary>
        /// The settings saved in the config database.
        /// </summary>
        public static InternetSettings Instance
        {
            get { return instance ?? (instance = Load()); }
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

        /// <summary>
        /// Makes the proxy the process's default one, or no proxy at all when it is not enabled.
        /// </summary>
        public void ApplyProxy()
        {
            WebRequest.DefaultWebProxy = WebProxy();
        }

        public void Save()
        {
            IDatabase db = DB.Config();
            foreach (var setting in new[] { new[] { "Proxy.Enable", ProxyEnable.ToString() }, new[] { "Proxy.Address", Address }, new[] { "Proxy.Port", Port.ToString(CultureInfo.InvariantCulture) }, new[] { "Proxy.User", User }, new[] { "Proxy.Password", Password } })
                db.ExecuteNonQuery("INSERT OR REPLACE INTO Settings (Key, Value) VALUES (?, ?)", setting[0], setting[1]);
        }

        private static InternetSettings Load()
        {
            IDatabase db = DB.Config();
            System.Func<string, string> get = key => db.ExecuteScalar<string>("SELECT Value FROM Settings WHERE Key = ?", "Proxy." + key);
            bool enable;
            int port;
            bool.TryParse(get("Enable"), out enable);
            int.TryParse(get("Port"), NumberStyles.Integer, CultureInfo.InvariantCulture, out port);
            return new InternetSettings { ProxyEnable = enable, Address = get("Address"), Port = port, User = get("User"), Password = get("Password") };
        }
    }
}
