using System.ServiceModel;

namespace DorbeVex.Client.Library.Exceptions
{
    /// <summary>
    /// The server could not be reached. It is an <see cref="EndpointNotFoundException"/>, so the
    /// callers that catch that for an unreachable server catch this too.
    /// </summary>
    public class ConnectionException : EndpointNotFoundException
    {
        public ConnectionException(string message)
            : base(message)
        {
        }
    }
}
