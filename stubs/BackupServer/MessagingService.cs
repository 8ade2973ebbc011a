// Stand-in for the product's client messaging server: answers IClientMessagingService from messages.txt in
// the server's folder and serves the messages' pages, the files of its pages folder, at PagesUrl.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Text;
using System.Threading;
using DorbeVex.Client.Library.AppServices;
using VALSAFEN.Contracts.Infiniscale.ClientMessaging;

namespace DorbeVex.Stubs
{
    /// <summary>
    /// A message is a line of messages.txt: id|login|page address|window width|window height|check frequency in hours.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class MessagingService : IClientMessagingService
    {
        public const string PagesUrl = "http://127.0.0.1:8731/Pages/";
        private static HttpListener pages;
        private static string pagesFolder;
        private readonly Store store;

        public MessagingService(Store store)
        {
            this.store = store;
            ServePages(Path.Combine(store.Folder, "pages"));
        }

        public static GetMessageRequest LastRequest { get; private set; }

        /// <summary>
        /// The first message for the account that it has not read, or null; the password comes encrypted
        /// with the product's key, so it is checked against the stored one encrypted the same way.
        /// </summary>
        public GetMessageResult GetMessage(GetMessageRequest request)
        {
            LastRequest = request;
            if (!store.Accounts().Any(a => a.Login.Equals(request.UserName, StringComparison.OrdinalIgnoreCase)
                && new CryptoService(null).EncryptString(a.Password) == request.EncryptPassword))
                throw new FaultException("Wrong login or password.");
            string path = Path.Combine(store.Folder, "messages.txt");
            IDictionary<string, DateTime> read = request.LastMessages ?? new Dictionary<string, DateTime>();
            string[] f = (File.Exists(path) ? File.ReadAllLines(path) : new string[0]).Select(line => line.Split('|'))
                .FirstOrDefault(m => m.Length >= 6 && !m[0].StartsWith("#") && m[1].Trim().Equals(request.UserName, StringComparison.OrdinalIgnoreCase) && !read.ContainsKey(m[0].Trim()));
            Console.WriteLine("GetMessage of {0} on {1}, {2} read: {3}", request.UserName, request.SystemName, read.Count, f == null ? "none" : f[0]);
            if (f == null)
                return null;
            return new GetMessageResult
            {
                MessageId = f[0].Trim(),
                MessageUrl = f[2].Trim(),
                RequestParameters = Encoding.UTF8.GetBytes("login=" + Uri.EscapeDataString(request.UserName)),
                WindowWidth = int.Parse(f[3]),
                WindowHeight = int.Parse(f[4]),
                CheckFrequencyInHours = int.Parse(f[5])
            };
        }

        /// <summary>
        /// One page listener for the process, serving from the folder of the latest server started.
        /// </summary>
        private static void ServePages(string folder)
        {
            pagesFolder = folder;
            if (pages != null)
                return;
            pages = new HttpListener();
            // On every address, as Mono's WCF listens on the port: a listener on 127.0.0.1 alone could not share it.
            pages.Prefixes.Add(PagesUrl.Replace("127.0.0.1", "*"));
            pages.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context = pages.GetContext();
                    string file = Path.Combine(pagesFolder, Path.GetFileName(context.Request.Url.AbsolutePath));
                    byte[] page = File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
                    context.Response.StatusCode = File.Exists(file) ? 200 : 404;
                    context.Response.OutputStream.Write(page, 0, page.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }
    }
}
