using System;
using System.Net;
using System.Threading;

namespace DorbeVex.Client.Library.Tools.Internet
{
    /// <summary>
    /// Something that can be asked whether its server answers.
    /// </summary>
    public interface IPing
    {
        WebRequest PingRequest();
    }

    public abstract class InternetConnection
    {
        /// <summary>
        /// How long Establish waits between two tries.
        /// </summary>
        protected static readonly TimeSpan RetryInterval = TimeSpan.FromSeconds(2);

        public abstract bool IsEstablished();

        /// <summary>
        /// Returns once the connection is there again.
        /// </summary>
        public void Establish()
        {
            while (!IsEstablished())
                Thread.Sleep(RetryInterval);
        }
    }

    /// <summary>
    /// The connection is established when the server answers a request, whatever its answer.
    /// </summary>
    public class PingConnection : InternetConnection
    {
        private readonly Func<WebRequest> request;

        public PingConnection(string url)
        {
            request = () => WebRequest.Create(url);
        }

        public PingConnection(IPing ping)
        {
            request = ping.PingRequest;
        }

        public override bool IsEstablished()
        {
            try
            {
                WebRequest ping = request();
                ping.Timeout = (int)TimeSpan.FromSeconds(30).TotalMilliseconds;
                using (ping.GetResponse())
                    return true;
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                    ex.Response.Close();
                return ex.Response != null;
            }
        }
    }

    /// <summary>
    /// The header names of the upload address.
    /// </summary>
    public static class UploadServiceHeader
    {
        public const string RequestType = "X-VALSAFEN-Request-Type";
        public const string FileName64 = "X-VALSAFEN-File-Name";
        public const string Login64 = "X-VALSAFEN-Login";
        public const string ParentPath64 = "X-VALSAFEN-Parent-Path";
        public const string ContentLength = "X-VALSAFEN-Content-Length";
        public const string Offset = "X-VALSAFEN-Offset";
        public const string PreviousFileExists = "X-VALSAFEN-File-Exists";
        public const string Length = "X-VALSAFEN-Length";
        public const string Crc32 = "X-VALSAFEN-Crc32";
    }
}
