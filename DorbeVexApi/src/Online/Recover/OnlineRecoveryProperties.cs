/*
 * Holds the filter values for a recovery search passed through COM: a condition, a size in KB, an
 * extension, a file name template and a backup date. Each is a plain get and set over a field.
 */
using System;

using System.Runtime.InteropServices;

namespace DorbeVex.Api.Online.Recover
{
    [Guid("571705f5-0509-11e0-b88e-001d60af2322")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class OnlineRecoveryProperties : IOnlineRecoveryProperties
    {
        #region Members

        string condition;

        /// <summary>
        /// Extension starts as ".*" and the name template as an empty string rather than null. The
        /// condition stays null and the backup date stays DateTime.MinValue until assigned.
        /// </summary>
        string extension = ".*";
        
        string fileNameTemplate = "";
        
        int sizeKB;

        DateTime backupDate;

        #endregion

        #region Properties

        public string Condition
        {
            get { return condition; }
            set { condition = value; }
        }

        public int SizeKB
        {
            get { return sizeKB; }
            set { sizeKB = value; }
        }

         public string Extension
        {
            get { return extension; }
            set { extension = value; }
        }

        public string FileNameTemplate
        {
            get { return fileNameTemplate; }
            set { fileNameTemplate = value; }
        }

        public DateTime BackupDate
        {
            get { return backupDate; }
            set { backupDate = value; }
        }


        #endregion
    }
}
