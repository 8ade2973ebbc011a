using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using DorbeVex.SAgent.Contracts;

namespace DorbeVex.SAgent
{
    /// <summary>
    /// The connected monitors. A monitor is found by reference or, for a callback channel, by its
    /// session: Mono's WCF gives a new callback channel object on every call of a session, and
    /// its channel objects do not even equal themselves.
    /// </summary>
    internal sealed class MonitorList : List<IAgentMonitor>
    {
        public new bool Contains(IAgentMonitor monitor)
        {
            return Exists(m => Same(m, monitor));
        }

        public new bool Remove(IAgentMonitor monitor)
        {
            return RemoveAll(m => Same(m, monitor)) > 0;
        }

        /// <summary>
        /// Whether a call to a monitor failed because its channel is gone. Under Mono the callback
        /// channel of a monitor whose process has ended still reports Opened, so only the call tells.
        /// </summary>
        public static bool Gone(Exception ex)
        {
            return (ex is CommunicationException && !(ex is FaultException)) || ex is ObjectDisposedException || ex is TimeoutException
                || ex is IOException;
        }

        private static bool Same(IAgentMonitor a, IAgentMonitor b)
        {
            var x = a as IContextChannel;
            var y = b as IContextChannel;
            return ReferenceEquals(a, b) || (x != null && y != null && x.SessionId != null && x.SessionId == y.SessionId);
        }
    }
}
