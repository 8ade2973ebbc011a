using System.Collections.Generic;
using System.IO;

namespace DorbeVex.Client.Library.Backup
{
    /// <summary>
    /// Measures a selection of the file system.
    /// </summary>
    public class FSCacheProcess
    {
        /// <summary>
        /// The bytes of the selected files and of every file under the selected folders; what is
        /// missing or cannot be read counts nothing.
        /// </summary>
        public long Calc(List<string> folders, List<string> files)
        {
            long size = 0;
            foreach (string file in files)
            {
                if (File.Exists(file))
                    size += new FileInfo(file).Length;
            }
            foreach (string folder in folders)
                size += FolderSize(new DirectoryInfo(folder));
            return size;
        }

        private static long FolderSize(DirectoryInfo folder)
        {
            long size = 0;
            try
            {
                foreach (FileInfo file in folder.GetFiles())
                    size += file.Length;
                foreach (DirectoryInfo child in folder.GetDirectories())
                    size += FolderSize(child);
            }
            catch (IOException)
            {
            }
            catch (System.UnauthorizedAccessException)
            {
            }
            return size;
        }
    }
}
