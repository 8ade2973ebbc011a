/*
 * Re-establishes mapped network drives by querying WMI for Win32_MappedLogicalDisk entries and
 * connecting each one through NetworkDriveInformation. A single try wraps the whole loop, so an
 * exception from any drive stops the remaining ones and is only logged.
 */
using System;
using System.IO;
using System.Management;
using System.Reflection;
using DorbeVex.Common.Logging;
using DorbeVex.Client.Library.Backup;
using DorbeVex.Client.Library.Core.Backup;

namespace DorbeVex.SAgent
{
    public class Net
    {
        private static readonly ILog log = LogManager.GetLog( MethodInfo.GetCurrentMethod().DeclaringType );

        public Net()
        {
        }

        public void ReConnectNetworkDrives()
        {
            try
            {
                log.Info("Connectring network drives...");
                var searcher = new ManagementObjectSearcher("root\\CIMV2",
                    "SELECT * FROM Win32_MappedLogicalDisk");

                try
                {
                    // Get runs the WMI query. The searcher is disposed in the finally block
                    // whether or not enumeration throws.
                    var queryCollection = searcher.Get();
                    foreach (ManagementObject mo in queryCollection)
                    {
                        var root = mo["ProviderName"];
                        var name = mo["Name"];
                        // An entry missing its ProviderName or its Name, as null or as empty text,
                        // is skipped.
                        if (root != null && name != null)
                        {
                            var rootStr = root.ToString();
                            var nameStr = name.ToString();
                            if (!string.IsNullOrEmpty(rootStr) && !string.IsNullOrEmpty(nameStr))
                            {
                                // A provider path without a trailing separator gets one appended
                                // before connecting.
                                if (!rootStr.EndsWith(Path.DirectorySeparatorChar.ToString()))
                                    rootStr += Path.DirectorySeparatorChar;

                                new NetworkDriveInformation(rootStr, nameStr, DriveType.Network, true).Connect(CONNECT.NOCONNECTERROR);
                                log.Info("Successfully connectred : {0}->{1}", rootStr, nameStr);
                            }
                        }
                    }
                }
                finally
                {
                    searcher.Dispose();
                }
            }
            catch (Exception e)
            {
                log.Error(e);
            }
        }
    }
}
