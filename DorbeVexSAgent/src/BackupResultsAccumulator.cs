/*
 * Collects the results of one backup run while it happens. AddToResult adds to a running total per
 * BackupResultType, and AddError groups failed file paths under their error message. The adders,
 * Get and ErrorFilesCount take a lock on results, so they can run from several threads. The
 * properties turn the totals into counts, sizes and summary sentences, and a type never added
 * reads as 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorbeVex.Client.Library.Core.User;
using DorbeVex.Common;

namespace DorbeVex.SAgent
{
    /// <summary>
    /// The counts and sizes of one backup run, and its failed files by error message.
    /// </summary>
    public class BackupResultsAccumulator
    {
        private readonly Dictionary<BackupResultType, long> results = new Dictionary<BackupResultType, long>();
        private readonly Dictionary<string, List<string>> filesErrors = new Dictionary<string, List<string>>();

        public BackupResultsAccumulator(Account account)
        {
            Account = account;
        }

        public Account Account { get; private set; }

        public Exception Exception { get; set; }

        public bool Canceled { get; set; }

        public void AddToResult(BackupResultType type, long value)
        {
            // Get takes the same lock again inside; Monitor locks are reentrant, so this does not
            // block, and the read and write form one step. For example, two calls adding 1 to
            // FileUploaded give 2.
            lock (results)
                results[type] = Get(type) + value;
        }

        public void AddError(string path, string message)
        {
            lock (results)
            {
                List<string> paths;
                // The first error with a given message creates its list; the same path reported
                // twice is kept twice and counted twice in ErrorFilesCount.
                if (!filesErrors.TryGetValue(message, out paths))
                    filesErrors[message] = paths = new List<string>();
                paths.Add(path);
            }
        }

        public Dictionary<string, List<string>> FilesErrors
        {
            // This returns the live dictionary that AddError fills, not a copy.
            get { return filesErrors; }
        }

        public bool HasErrors
        {
            get { return filesErrors.Count > 0; }
        }

        public long UploadedFilesCount
        {
            get { return Get(BackupResultType.FileUploaded); }
        }

        public long UnchangedFilesCount
        {
            get { return Get(BackupResultType.FileUnchanged); }
        }

        public long ErrorFilesCount
        {
            // Counts the stored paths under every message, so it is the number of AddError calls,
            // not the number of distinct files.
            get { lock (results) return filesErrors.Values.Sum(paths => paths.Count); }
        }

        public long TotalFilesProcessedCount
        {
            get { return Get(BackupResultType.FileProcessed); }
        }

        public long TotalFilesCount
        {
            // This is the same value as TotalFilesProcessedCount.
            get { return TotalFilesProcessedCount; }
        }

        public long OriginalUploadedFilesSize
        {
            get { return Get(BackupResultType.OriginalUploadedFileSize); }
        }

        public long ActualUploadedFilesSize
        {
            get { return Get(BackupResultType.ActualUploadedFileSize); }
        }

        public long ErrorFilesSize
        {
            get { return Get(BackupResultType.ErrorFileSize); }
        }

        public long UnchangedFilesSize
        {
            get { return Get(BackupResultType.UnchangedFileSize); }
        }

        public long TotalFilesSize
        {
            // ActualUploadedFilesSize is not part of the total; the sum uses the original uploaded
            // sizes.
            get { return OriginalUploadedFilesSize + UnchangedFilesSize + ErrorFilesSize; }
        }

        public string UnchangedFilesString
        {
            // Sizes go through ToSizeString with 4 significant digits, so 1536 bytes gives "1.5
            // KB".
            get { return string.Format("{0} file(s) unchanged ({1}).", UnchangedFilesCount, UnchangedFilesSize.ToSizeString(4)); }
        }

        public string UploadedFilesString
        {
            get { return string.Format("{0} file(s) uploaded ({1}).", UploadedFilesCount, OriginalUploadedFilesSize.ToSizeString(4)); }
        }

        public string ErrorFilesString
        {
            get { return string.Format("{0} file(s) failed ({1}).", ErrorFilesCount, ErrorFilesSize.ToSizeString(4)); }
        }

        private long Get(BackupResultType type)
        {
            long value;
            lock (results)
                return results.TryGetValue(type, out value) ? value : 0;
        }
    }
}
