using System.IO;
using DorbeVex.Client.Library.Core.Backup;

namespace DorbeVex.Client.Library.Tools
{
    /// <summary>
    /// A network share with the credentials it is opened with.
    /// </summary>
    public class NetworkConnection
    {
        public NetworkConnection(string networkName, string user, string password)
        {
            NetworkName = networkName;
            User = user;
            Password = password;
        }

        public string NetworkName { get; private set; }

        public string User { get; private set; }

        public string Password { get; private set; }

        public bool IsConnected
        {
            get { return Directory.Exists(NetworkName); }
        }

        public void Open()
        {
            NetworkDriveInformation.AddConnection(NetworkName, null, User, Password, 0);
        }
    }

    /// <summary>
    /// Tells the Windows errors of a lost network drive from other I/O errors.
    /// </summary>
    public static class IOExceptionExtensions
    {
        public static bool NetworkDriveNotAvailable(this IOException exception)
        {
            int code = exception.HResult & 0xFFFF;
            // ERROR_DEV_NOT_EXIST, ERROR_UNEXP_NET_ERR, ERROR_NETNAME_DELETED
            return code == 55 || code == 59 || code == 64;
        }

        public static bool NetworkPathNotFound(this IOException exception)
        {
            int code = exception.HResult & 0xFFFF;
            // ERROR_BAD_NETPATH, ERROR_BAD_NET_NAME
            return code == 53 || code == 67;
        }
    }
}
