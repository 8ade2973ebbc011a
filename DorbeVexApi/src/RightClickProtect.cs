/*
 * COM-visible entry point for the protect command. It splits the incoming paths into folders and
 * files, passes them to RightClick.Protect, and shows a success message only when that call
 * reports that the paths were recorded. Any exception is logged and turned into an error message
 * box, so nothing is thrown back to the COM caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DorbeVex.Client.Library.UI;
using DorbeVex.Common;
using DorbeVex.Api;

namespace DorbeVex.Api
{
    [Guid("571705b3-0509-11e0-b88e-001d60af2322")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class RightClickProtect : IRightClickProtect
    {
        public void Protect(string[] pathList)
        {
            try
            {
                List<string> fileList;
                List<string> folderList;
                SeparateFilesFolders(pathList, out fileList, out folderList);
                if (RightClick.Protect(folderList, fileList))
                {
                    VALSAFENMessageBox.Show(null, Resources.MB_SuccessfullyProtected, ProtectMenuName, MessageBoxButtons.OK,
                                       MessageBoxIcon.Information, null);
                }
            }
            catch (Exception ex)
            {
                SysLog.Error(ex, "RightClickProtect.Protect");
                VALSAFENMessageBox.Show(null, Resources.MB_ErrorProtected, ProtectMenuName, MessageBoxButtons.OK,
                                    MessageBoxIcon.Error, null);
            }
        }


        private static void SeparateFilesFolders(IEnumerable<string> pathList, out List<string> fileList, out List<string> folderList)
        {
            fileList = new List<string>();
            folderList = new List<string>();

            foreach (string path in pathList)
            {
                // Any path that is not an existing directory is treated as a file, including a
                // path that does not exist at all.
                var dir = new DirectoryInfo(path);
                if (dir.Exists)
                {
                    folderList.Add(path);
                }
                else
                {
                    fileList.Add(path);
                }
            }
        }


        /// <summary>
        /// Caption for the message boxes, made by inserting the application caption into the
        /// localized menu-name format.
        /// </summary>
        private string ProtectMenuName
        {
            get { return string.Format(Resources.RightClickProtectMenuName, ApplicationSettings.ApplicationCaption); }
        }
    }
}
