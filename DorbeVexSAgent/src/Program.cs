using System;
using System.ServiceModel;
using System.Threading;
using DorbeVex.Common;
using DorbeVex.SAgent.Contracts;

namespace DorbeVex.SAgent
{
    public static class Program
    {
        /// <summary>
        /// Serves the agent to its monitors until the process is stopped.
        /// </summary>
        public static void Main()
        {
            using (Host(new Agent()))
            {
                Console.WriteLine("Backup agent at {0}; Ctrl+C stops it.", ApplicationSettings.UrlAgent);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <summary>
        /// Opens a host of the agent at the address of the settings file.
        /// </summary>
        public static ServiceHost Host(Agent agent)
        {
            var host = new ServiceHost(agent, new Uri(ApplicationSettings.UrlAgent));
            host.AddServiceEndpoint(typeof(IAgent), new NetTcpBinding(SecurityMode.None), string.Empty);
            host.Open();
            return host;
        }
    }
}
