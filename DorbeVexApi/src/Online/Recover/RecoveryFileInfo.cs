/*
 * Identifies one file to recover for COM clients by its file version id, system name and file
 * path. The properties only store and return their fields, without checks, so unset values read as
 * 0 or null.
 */
using System;

using System.Runtime.InteropServices;

namespace DorbeVex.Api.Online.Recover
{
    [Guid("571705F7-0509-11E0-B88E-001D60AF2322")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class RecoveryFileInfo : IRecoveryFileInfo
    {
        #region Members

        Int32 fileVersionID;

        string systemName;

        string filePath;
        
        #endregion

        #region Properties

        public int FileVersionID
        {
            get { return fileVersionID; }
            set { fileVersionID = value; }
        }

        public string SystemName
        {
            get { return systemName; }
            set { systemName = value; }
        }

        public string FilePath
        {
            get { return filePath; }
            set { filePath = value; }
        }
        
        #endregion
    }
}
