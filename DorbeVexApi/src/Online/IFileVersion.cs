/*
 * A COM-visible dual interface for one stored version of a file: its ID, date and size.
 */
using System;
using System.Runtime.InteropServices;

namespace DorbeVex.Api.Online
{
    [Guid("571705f8-0509-11e0-b88e-001d60af2322")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface IFileVersion
    {
        int FileVersionID { get; set; }

        DateTime VersionDate { get; set; }

        long Size { get; set; }
    }
}
