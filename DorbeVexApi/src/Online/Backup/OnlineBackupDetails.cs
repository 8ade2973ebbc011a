/*
 * Holds the progress of an online backup run for COM clients: file counters, the current file and
 * processing step, and details of the package being transferred. Every property is a plain get and
 * set over a private field, so values are kept exactly as assigned, and nothing ties the counters
 * to each other.
 */
using System;

using System.Runtime.InteropServices;

namespace DorbeVex.Api.Online.Backup
{
    /// <summary>
    /// ClassInterfaceType.None means COM clients see the class only through IOnlineBackupDetails,
    /// under this fixed class id.
    /// </summary>
    [Guid("571705EE-0509-11E0-B88E-001D60AF2322")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class OnlineBackupDetails : IOnlineBackupDetails
    {
        #region Members

        int filesProcessed;
        
        int filesTotal;

        int filesInBackup;

        int filesConfirmed;

        string currentFileProcessed;

        string processingStep;

        string currentPackageTransferred;

        /// <summary>
        /// The package size and the transferred amount are long, so they can hold values beyond the
        /// int range used by the file counters.
        /// </summary>
        long sizeOfCurrentPackage;

        long kBytesOfCurrentPackageTransferred;
        
        #endregion

        #region Properties

        public int FilesProcessed
        {
            get { return filesProcessed; }
            set { filesProcessed = value; }
        }

        public int FilesTotal
        {
            get { return filesTotal; }
            set { filesTotal = value; }
        }

        public int FilesInBackup
        {
            get { return filesInBackup; }
            set { filesInBackup = value; }
        }

        public int FilesConfirmed
        {
            get { return filesConfirmed; }
            set { filesConfirmed = value; }
        }

        public string CurrentFileProcessed
        {
            get { return currentFileProcessed; }
            set { currentFileProcessed = value; }
        }

        public string ProcessingStep
        {
            get { return processingStep; }
            set { processingStep = value; }
        }

        public string CurrentPackageTransferred
        {
            get { return currentPackageTransferred; }
            set { currentPackageTransferred = value; }
        }

        public long SizeOfCurrentPackage
        {
            get { return sizeOfCurrentPackage; }
            set { sizeOfCurrentPackage = value; }
        }

        public long KBytesOfCurrentPackageTrasferred
        {
            get { return kBytesOfCurrentPackageTransferred; }
            set { kBytesOfCurrentPackageTransferred = value; }
        }
        
        #endregion
    }
}
