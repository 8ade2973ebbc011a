/*
 * Builds block-level delta files for modified data units by running an external executable against
 * a cached baseline, and removes the temporary files afterwards. GetDelta attempts a delta only
 * when the cached baseline exists and its size is between half and double the modified unit's
 * size. It then creates a unique temp folder, copies the source first if it cannot be opened for
 * reading, runs the tool and wraps the output in a DeltaFile. On a failed run, a non-zero exit
 * code, missing output or an unparsable key, it returns null. CleanupDeltas later deletes each
 * delta together with its whole unique folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using DorbeVex.Common;
using DorbeVex.Common.Logging;
using DorbeVex.Client.Library.Core;
using DorbeVex.Client.Library.Core.User;

namespace DorbeVex.SAgent
{
    public static class DeltaHelper
    {

        private static readonly ILog log = LogManager.GetLog(MethodInfo.GetCurrentMethod().DeclaringType);

        public static DeltaFile GetDelta(DataUnit modifiedUnit, Account account, string cachedBaselinePath, string cachePK)
        {
            var cachedBaselineInfo = new FileInfo(cachedBaselinePath);
            var baselineExists = cachedBaselineInfo.Exists;
            long baselineCachedSize = 0;
            if (baselineExists)
            {
                baselineCachedSize = cachedBaselineInfo.Length;
            }

            // For example, a modified unit of 100 MB needs a cached baseline of 50 to 200 MB. A 30
            // MB or 250 MB baseline skips the delta.
            var performDelta = (baselineCachedSize >= modifiedUnit.Size / 2) && (baselineCachedSize <= 2*modifiedUnit.Size);
            if (!baselineExists || !performDelta)
                return null;

            string destParent = GetDeltasParentFolder(account);
            // The output name is a GUID without hyphens, inside a folder created fresh for this
            // call.
            var resultDelta = Path.Combine(destParent, Guid.NewGuid().ToString("N"));

            // Returns either the unit's own path or a temporary copy. It runs outside the try, so
            // an exception from it or from the folder setup propagates to the caller.
            var modifiedUnitPath = CreateCopy(modifiedUnit, destParent);

            var deltaExe = new Process();
            deltaExe.StartInfo.CreateNoWindow = true;
            // Each path is quoted so that spaces survive. The order is baseline, modified file,
            // output.
            deltaExe.StartInfo.Arguments = String.Format("\"{0}\" \"{1}\" \"{2}\"", cachedBaselinePath, modifiedUnitPath, resultDelta);
            deltaExe.StartInfo.FileName = Path.Combine(ApplicationSettings.ApplicationFolder, "cbr2delta.exe");
            deltaExe.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            
            try
            {
                var startTime = DateTime.Now;
                deltaExe.Start();
                // Blocks with no timeout until the tool exits.
                deltaExe.WaitForExit();

                if (log.IsInfoEnabled)
                    log.Info("Delta construction process takes {0} ms", (DateTime.Now - startTime).TotalMilliseconds);

                if (deltaExe.ExitCode != 0)
                {
                    log.Error("Error while generating the Block Level Delta for {0}. Delta construction process exit code {1}, NOT used", modifiedUnit.Path, deltaExe.ExitCode);
                    return null;
                }

                if (!File.Exists(resultDelta))
                {
                    log.Error("Error while generating the Block Level Delta for {0}. Delta file is missing, NOT used", modifiedUnit.Path);
                    return null;
                }

                // The DeltaFile's Baseline is the modified unit itself, and its path is the delta
                // output.
                var result = new DeltaFile(resultDelta, modifiedUnit);
                // cachePK must parse as a long. Otherwise the FormatException is caught below and
                // null is returned.
                result.ID = long.Parse(cachePK);
                return result;
            }
            catch (Exception err)
            {
                log.Error(err, "Error while generating the Block Level Delta for {0}. NOT used", modifiedUnit.Path);
            }
            finally
            {
                // The process object is disposed on every path, including the early returns.
                deltaExe.Dispose();
            }

            return null;
        }

        private static string CreateCopy(DataUnit modifiedUnit, string deltasFolder)
        {
            var pathToProcess = modifiedUnit.WeakPath;
            // The unit is copied only when its path cannot be opened for reading.
            if (IsFileLocked(pathToProcess))
            {
                try
                {
                    var tmpFilePath = Path.Combine(deltasFolder, Guid.NewGuid().ToString("N"));

                    // Reads through the unit's own stream in 1 MB chunks. If the copy fails, the
                    // original path is returned unchanged and the tool runs against it.
                    using (var fileStream = modifiedUnit.OpenStream())
                    using (var destFileStream = new FileStream(tmpFilePath, FileMode.Create, FileAccess.Write))
                    {
                        var buffer = new byte[1024*1024]; //1MB 
                        int bytesRead;
                        while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            destFileStream.Write(buffer, 0, bytesRead);
                        }
                    }

                    pathToProcess = tmpFilePath;
                }
                catch (Exception e)
                {
                    log.Error(e, "Error while copying the file for use within the Block Level Delta Processing.");
                }
            }

            return pathToProcess;
        }

        /// <summary>
        /// Only an IOException counts as locked. Any other exception from opening the file
        /// propagates.
        /// </summary>
        private static bool IsFileLocked(string path)
        {
            try
            {
                using (File.OpenRead(path))
                {
                    return false;
                }
            }
            catch (IOException)
            {
                return true;
            }
        }

        private static string GetDeltasParentFolder(Account account)
        {
            // The layout is <user FolderTemp>/<guid>/Deltas, with settings loaded by account
            // login. A new guid folder is created on each call.
            var settings = UserSettings.Load(account.Login);
            var destParent = settings.FolderTemp;
            var folder = Path.Combine(destParent, Guid.NewGuid().ToString());
            var deltasFolder = Path.Combine(folder, "Deltas");
            if (!Directory.Exists(deltasFolder))
                Directory.CreateDirectory(deltasFolder);
            return deltasFolder;
        }

        public static void CleanupDeltas(IEnumerable<DeltaFile> deltas)
        {
            foreach (var delta in deltas)
            {
                try
                {
                    // Deletes the delta, then the guid folder two levels up, recursively. That
                    // also removes any temporary copy made by CreateCopy. A failure is logged and
                    // the loop moves on to the next delta.
                    File.Delete(delta.Path);
                    var deltasFolder = Path.GetDirectoryName(delta.Path);
                    var guidFolder = Path.GetDirectoryName(deltasFolder);
                    Directory.Delete(guidFolder, true);
                }
                catch (Exception e)
                {
                    log.Warn("Error while cleaninig up tem files: {0}", e.Message);
                }
            }
        }
    }
}
