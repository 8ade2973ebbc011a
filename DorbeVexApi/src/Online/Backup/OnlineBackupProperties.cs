/*
 * Carries backup options for COM clients as auto-implemented properties with no validation: a
 * connection speed, email report settings, and a file type filter made of a state value and an
 * extension string.
 */
using System;

using System.Runtime.InteropServices;

namespace DorbeVex.Api.Online.Backup
{
    [Guid("571705F0-0509-11E0-B88E-001D60AF2322")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class OnlineBackupProperties : IOnlineBackupProperties
    {
        #region Properties

        public int ConnectionSpeed { get; set; }

        public string ReportsEmailAddress { get; set; }

        public bool SendEmailReport { get; set; }

        public FileTypeFilterState FileTypeFilterState { get; set; }

        public string FileTypeFilterExtensions { get; set; }

        #endregion
    }
}
