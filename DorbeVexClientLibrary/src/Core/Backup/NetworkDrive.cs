/*
 * Maps a network share to a local name through WNetAddConnection2 in mpr.dll. A nonzero return
 * becomes a Win32Exception that carries the error code. NetResource is marshalled sequentially
 * with Unicode strings, matching the layout of the native structure the function reads.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace DorbeVex.Client.Library.Core.Backup
{
    /// <summary>
    /// The CONNECT_* flags of WNetAddConnection2.
    /// </summary>
    [Flags]
    public enum CONNECT
    {
        NOCONNECTERROR = 0x4000
    }

    /// <summary>
    /// A mapped network drive. Connecting calls Windows networking (mpr.dll); where there is none,
    /// it throws.
    /// </summary>
    public class NetworkDriveInformation
    {
        private readonly string root;
        private readonly string name;

        /// <summary>
        /// Only root and name are kept; driveType and isReady are not used.
        /// </summary>
        public NetworkDriveInformation(string root, string name, DriveType driveType, bool isReady)
        {
            this.root = root;
            this.name = name;
        }

        public void Connect(CONNECT flags)
        {
            // Root is the remote name, with its trailing backslashes trimmed, so "\\host\share\"
            // is passed as "\\host\share". With a null user and password, the connection uses the
            // caller's default credentials.
            AddConnection(root.TrimEnd('\\'), name, null, null, flags);
        }

        internal static void AddConnection(string remoteName, string localName, string user, string password, CONNECT flags)
        {
            var resource = new NetResource { Type = 1, LocalName = localName, RemoteName = remoteName };
            // Password comes before username, matching the order of the native function's
            // parameters.
            int result = WNetAddConnection2(resource, password, user, (int)flags);
            if (result != 0)
                throw new Win32Exception(result);
        }

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetAddConnection2(NetResource netResource, string password, string username, int flags);

        /// <summary>
        /// NetResource is a class rather than a struct, so it is passed by reference as the pointer
        /// the native function expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class NetResource
        {
            public int Scope;
            public int Type;
            public int DisplayType;
            public int Usage;
            public string LocalName;
            public string RemoteName;
            public string Comment;
            public string Provider;
        }
    }
}
