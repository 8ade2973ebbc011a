/*
 * Describes one stored version of a file for COM clients by id, date and size. The properties are
 * plain wrappers over fields, so a new instance reads 0, DateTime.MinValue and 0 until they are
 * set.
 */
using System;
using System.Runtime.InteropServices;

namespace DorbeVex.Api.Online
{
    [Guid("571705f9-0509-11e0-B88E-001D60AF2322")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class FileVersion : IFileVersion
    {
        #region Members

        int fileVersionID;

        DateTime versionDate;

        long size;
        
        #endregion

        #region Properties

        public int FileVersionID
        {
            get { return fileVersionID; }
            set { fileVersionID = value; }
        }

        public DateTime VersionDate
        {
            get { return versionDate; }
            set { versionDate = value; }
        }

        public long Size
        {
            get { return size; }
            set { size = value; }
        }

        #endregion
    }
}
