/*
 * Uploads a batch of backup-set files for one account and records the outcome in a shared results
 * accumulator. UploadBackupsetFiles checks each file's stored timestamp and the account quota
 * through GetStatus. Where a local cache copy exists it swaps the file for a delta, and it packs
 * what remains into a CloudPackage. UploadFiles then sends that package; uncommitted results get
 * their Baseline sent in a second package, and UpdateCache confirms or drops cache entries. Pause,
 * Resume and Cancel may come from another thread: they share syncObject, pauseNotifier and
 * currentPackage with the upload loop, which blocks on pauseNotifier before each file and each
 * upload.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using VALSAFEN.Contracts.BackupServer.RDSS;
using VALSAFEN.Contracts.Shared;
using DorbeVex.Client.Library;
using DorbeVex.Client.Library.Core;
using DorbeVex.Client.Library.Core.Backup;
using DorbeVex.Client.Library.Core.User;
using DorbeVex.Client.Library.Repositories.Infrastructure;
using DorbeVex.Common;
using DorbeVex.Common.DB;
using DorbeVex.Common.Logging;
using DorbeVex.SAgent.Contracts;

namespace DorbeVex.SAgent
{
    public class Cloud : ContainerDataUnit, IResumable
    {
        private static readonly ILog Log = LogManager.GetLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Receives file counts, byte totals and per-file errors; a clone made by Clone writes into
        /// the same instance.
        /// </summary>
        protected readonly BackupResultsAccumulator ResultsAccumulator;

        private readonly Account account;
        private readonly CacheRepository cacheRepository;
        /// <summary>
        /// When true, the status returned by GetStatus is disregarded, so unchanged or over-quota
        /// files are still queued for upload.
        /// </summary>
        private readonly bool ignoreUnchanged;

        /// <summary>
        /// Starts signaled so uploads run freely; Pause resets it to block the worker at its next
        /// WaitOne, and Cancel sets it so a blocked worker wakes and sees the canceled flag.
        /// </summary>
        private readonly ManualResetEvent pauseNotifier = new ManualResetEvent(true);
        /// <summary>
        /// Guards paused, canceled and the currentPackage swaps, so a control call never acts on a
        /// package that is being replaced.
        /// </summary>
        private readonly object syncObject = new object();
        private bool canceled;

        /// <summary>
        /// Running byte total over every call on this instance, fed by unchanged files in GetStatus
        /// and by queued files in UploadBackupsetFiles; it is never reset, so the quota check
        /// tightens as the batches proceed.
        /// </summary>
        private long currentSizeOfUploadedFiles;
        /// <summary>
        /// The package being uploaded at the moment; it is replaced for the baseline pass so
        /// control calls reach whichever package is active.
        /// </summary>
        private CloudPackage currentPackage;
        private bool paused;
        private BatcherController batcherController;

        public Cloud(Account account, BackupResultsAccumulator accumulator, bool ignoreUnchanged = false)
            : base(Messages.BackupClouds)
        {
            Guard.AgainstNull(account, "account");
            Guard.AgainstNull(accumulator, "accumulator");

            this.account = account;
            this.ignoreUnchanged = ignoreUnchanged;

            ResultsAccumulator = accumulator;

            cacheRepository = new CacheRepository(account);
        }

        public Account Account
        {
            get
            {
                return account;
            }
        }

        /// <summary>
        /// True only when a controller is attached and reports failure; it zeroes the uploaded
        /// sizes and makes FailAndLogFiles fail the whole package.
        /// </summary>
        private bool Failed
        {
            get
            {
                return BatcherController != null && BatcherController.Failed;
            }
        }

        /// <summary>
        /// For unit testing
        /// </summary>
        internal CacheRepository GetCacheRepository()
        {
            return cacheRepository;
        }

        /// <summary>
        /// Returns the physical path to where the Cloud is being built.
        /// </summary>
        /// <returns>The Physical Path.</returns>
        public override string Path
        {
            get
            {
                // The path is built once and cached in the field until ResetPath clears it.
                if (string.IsNullOrEmpty(path))
                {
                    BuildPath(new StringBuilder());
                }

                return path;
            }
        }

        public BatcherController BatcherController
        {
            set
            {
                batcherController = value;
            }
            get
            {
                return batcherController;
            }
        }

        #region IResumable Members

        /// <summary>
        /// Clears paused and resumes the package before setting the event, so the worker's do/while
        /// in UploadFiles sees paused as false when it wakes; throws once canceled.
        /// </summary>
        public void Resume()
        {
            lock (syncObject)
            {
                if (canceled)
                {
                    throw new InvalidOperationException("Can't call Resume if the operation is canceled.");
                }

                paused = false;

                if (currentPackage != null)
                {
                    currentPackage.Resume();
                }

                pauseNotifier.Set();
            }
        }

        /// <summary>
        /// Resetting the event makes the worker block at its next WaitOne; the current package is
        /// paused as well, so an upload already running stops too.
        /// </summary>
        public void Pause()
        {
            lock (syncObject)
            {
                if (canceled)
                {
                    throw new InvalidOperationException("Can't call Pause if the operation is canceled.");
                }

                paused = true;

                if (currentPackage != null)
                {
                    currentPackage.Pause();
                }

                pauseNotifier.Reset();
            }
        }

        /// <summary>
        /// Never throws and cannot be undone; setting rather than resetting the event lets a worker
        /// parked in WaitOne wake up and take its canceled branch.
        /// </summary>
        public void Cancel()
        {
            lock (syncObject)
            {
                canceled = true;
                paused = false;

                pauseNotifier.Set();

                if (currentPackage != null)
                {
                    currentPackage.Cancel();
                }
            }
        }

        public bool IsCanceled
        {
            get
            {
                return canceled;
            }
        }

        public bool IsPaused
        {
            get
            {
                return paused;
            }
        }

        #endregion

        /// <summary>
        /// Forces the next Path read to call BuildPath again, which asks for a path with a new
        /// timestamp.
        /// </summary>
        public void ResetPath()
        {
            path = null;
        }

        public void UploadBackupsetFiles(IList<DataUnit> backupsetFiles, IProgressSubscriber progress)
        {
            if (backupsetFiles == null)
            {
                throw new ArgumentNullException("filesList");
            }
            if (progress == null)
            {
                throw new ArgumentNullException("progress");
            }

            var deltaFiles = new List<DeltaFile>();

            var backupsetFilesToProcess = new List<BackupsetFile>();
            var cachedFilesToProcess = new List<BackupsetFile>();

            // A single connection and a single prepared timestamp query serve the whole loop, with
            // each file's WeakPath passed as the parameter.
            IDatabase database = ProtectTables.Ensure(DB.Protect());
            long skipFileCount = 0;
            long currentFileSize = 0;

            using (IDbConnection connection = database.GetNewConnection())
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = BackupsetFile.GetTimeStampQuery;

                connection.Open();
                command.Prepare();
                {
                    // Each item is cast to BackupsetFile, so any other kind of DataUnit in the
                    // list throws InvalidCastException.
                    foreach (BackupsetFile file in backupsetFiles)
                    {
                        // Blocks while paused; on cancel the deltas built so far are removed and
                        // the method returns without recording any totals.
                        pauseNotifier.WaitOne();
                        if (canceled)
                        {
                            DeltaHelper.CleanupDeltas(deltaFiles);
                            return;
                        }

                        string filePath = file.WeakPath;
                        string status = GetStatus(file, database.ExecuteScalar<DateTime>(command, filePath));

                        // An empty status means the file should upload; anything else either
                        // counts it as unchanged or logs it as an error, then skips it.
                        if (!string.IsNullOrEmpty(status) && !ignoreUnchanged)
                        {
                            if (status == Messages.BackupFileSame)
                            {
                                skipFileCount++;
                                ResultsAccumulator.AddToResult(BackupResultType.UnchangedFileSize, file.Size);
                            }
                            else
                            {
                                progress.Progress(file, status, -1, -1);
                                ResultsAccumulator.AddError(filePath, status);
                                ResultsAccumulator.AddToResult(BackupResultType.ErrorFileSize, file.Size);
                            }

                            continue;
                        }

                        DeltaFile deltaFile = null;

                        // Rehash discards the cache entry, so a cacheable file gets a new cache
                        // below and is uploaded whole instead of as a delta.
                        if (file.BackupOption.Has(BackupOption.Rehash))
                        {
                            cacheRepository.Remove(filePath);
                        }

                        if (ShouldCache(file))
                        {
                            // Cacheable files are remembered so UpdateCache later confirms caches
                            // only for files queued in this call.
                            cachedFilesToProcess.Add(file);

                            string cachePath, cloudPk;

                            bool cacheUsable = cacheRepository.TryLoadCachedPath(filePath, out cachePath, out cloudPk);

                            if (cacheUsable)
                            {
                                progress.Progress(file, Messages.DeltaStatus, -1, -1);

                                // A null delta leaves cacheUsable false, so the file falls back to
                                // a fresh cache and a full upload.
                                deltaFile = DeltaHelper.GetDelta(file, Account, cachePath, cloudPk);

                                deltaFiles.Add(deltaFile);

                                if (deltaFile == null)
                                {
                                    cacheUsable = false;
                                }
                            }

                            if (!cacheUsable)
                            {
                                cacheRepository.CreateCache(this, file);
                            }
                        }

                        // The delta, when present, is what gets packaged and counted in place of
                        // the full file.
                        BackupsetFile fileToProcess = deltaFile ?? file;

                        // Queued sizes raise the quota total that GetStatus checks for the later
                        // files in this loop.
                        currentSizeOfUploadedFiles += fileToProcess.Size;
                        backupsetFilesToProcess.Add(fileToProcess);
                        currentFileSize += fileToProcess.Size;
                    }
                }
            }

            ResultsAccumulator.AddToResult(BackupResultType.FileUnchanged, skipFileCount);
            // Counts every input file, including the unchanged and errored ones that were skipped.
            ResultsAccumulator.AddToResult(BackupResultType.FileProcessed, backupsetFiles.Count);

            if (backupsetFilesToProcess.Count > 0)
            {
                lock (syncObject)
                {
                    // Swapped under the lock so a Pause or Cancel arriving now acts on the new
                    // package.
                    currentPackage = GetNewCloudPackage(backupsetFilesToProcess);
                }
                pauseNotifier.WaitOne();
                if (canceled)
                {
                    DeltaHelper.CleanupDeltas(deltaFiles);
                    return;
                }
                if (Log.IsInfoEnabled)
                {
                    if (backupsetFilesToProcess.Count == 1)
                    {
                        Log.Info("Backing up single file {0} with size {1}", backupsetFilesToProcess[0].WeakPath, currentFileSize.ToSizeString(4));
                    }
                    else
                    {
                        Log.Info("Building cloud {0}, contains {1} files with size {2}", currentPackage.Name, backupsetFilesToProcess.Count, currentFileSize.ToSizeString(4));
                    }
                }

                long actualFileSize = 0;
                long originalFileSize = 0;

                try
                {
                    List<CloudFile> uploadedFiles = UploadFiles(progress);

                    // Uploaded files that are not committed are retried by sending their Baseline
                    // files in full as a second package.
                    List<CloudFile> deltaBaseFiles = uploadedFiles.FindAll(x => !x.IsCommitted);

                    if (deltaBaseFiles.Count > 0)
                    {
                        List<CloudFile> filesUploadedBaseline = UploadBaselineSignatures(progress, deltaBaseFiles);

                        // Only committed baseline uploads add to the actual byte total.
                        actualFileSize += filesUploadedBaseline.Where(x => x.IsCommitted).Sum(x => x.Size);

                        UpdateCache(cachedFilesToProcess, filesUploadedBaseline, progress);
                    }

                    // The original size sums the Baseline of every uploaded file, committed or
                    // not, while the actual size counts only committed files. Example: baselines
                    // of 10 and 20 bytes, with only the first committed as a 3-byte delta, give an
                    // original of 30 and an actual of 3.
                    originalFileSize += uploadedFiles.Where(x => x.Baseline != null).Sum(x => x.Baseline.Size);

                    actualFileSize += uploadedFiles.Where(x => x.IsCommitted).Sum(x => x.Size);

                    int filesUploadedCount = uploadedFiles.Count;

                    // UpdateCache deletes every CloudFile it is given, so it must run after the
                    // sizes above have been read from uploadedFiles.
                    UpdateCache(cachedFilesToProcess, uploadedFiles, progress);
                    ResultsAccumulator.AddToResult(BackupResultType.FileUploaded, filesUploadedCount);

                    // On failure both byte totals are recorded as zero, but the FileUploaded count
                    // above is still added.
                    ResultsAccumulator.AddToResult(BackupResultType.OriginalUploadedFileSize, Failed ? 0 : originalFileSize);

                    ResultsAccumulator.AddToResult(BackupResultType.ActualUploadedFileSize, Failed ? 0 : actualFileSize);

                    if (!Failed)
                    {
                        if (currentPackage.HasMoreThanOneFile)
                        {
                            Log.Info("Cloud {0} successfully built.", currentPackage.Name);
                        }
                        else
                        {
                            Log.Info("The source file has been successfully backed up.");
                        }
                    }
                }
                finally
                {
                    // Runs on every exit from the upload phase, including exceptions thrown by
                    // UploadFiles.
                    DeltaHelper.CleanupDeltas(deltaFiles);
                }
            }
        }

        /// <summary>
        /// Drops each baseline's cache entry and rebuilds it when the baseline is cacheable, then
        /// uploads the baselines as a new current package. Entries whose Baseline is not a
        /// BackupsetFile are skipped, and a cancel returns an empty list without uploading.
        /// </summary>
        private List<CloudFile> UploadBaselineSignatures(IProgressSubscriber progress, IEnumerable<CloudFile> deltaFilesToUpload)
        {
            var newFilesToUpload = new List<BackupsetFile>();

            foreach (CloudFile file in deltaFilesToUpload)
            {
                var backupsetFile = file.Baseline as BackupsetFile;
                if (backupsetFile != null)
                {
                    string path = file.Baseline.WeakPath;

                    cacheRepository.Remove(path);

                    newFilesToUpload.Add(backupsetFile);

                    Log.Info("Preparing Baseline Signature: {0}", path);

                    if (ShouldCache(backupsetFile))
                    {
                        cacheRepository.CreateCache(this, backupsetFile);
                    }
                }
            }

            lock (syncObject)
            {
                currentPackage = GetNewCloudPackage(newFilesToUpload);
            }

            pauseNotifier.WaitOne();
            if (canceled)
            {
                return new List<CloudFile>();
            }

            return UploadFiles(progress);
        }

        /// <summary>
        /// NoCache on the file overrides the account's caching policy; the method is virtual so
        /// subclasses can change the rule.
        /// </summary>
        protected virtual bool ShouldCache(BackupsetFile backupsetFile)
        {
            if (backupsetFile.BackupOption.Has(BackupOption.NoCache))
            {
                return false;
            }

            return account.ShouldCache(backupsetFile);
        }

        /// <summary>
        /// A virtual factory, so subclasses can supply a different package for both upload passes.
        /// </summary>
        protected virtual CloudPackage GetNewCloudPackage(List<BackupsetFile> backupsetFilesToProcess)
        {
            return new CloudPackage(this, backupsetFilesToProcess);
        }

        /// <summary>
        /// A committed baseline upload confirms its cache only if the file was queued as cacheable
        /// in this call and has a CachePath; otherwise its cache entry is removed. A failed
        /// confirmation is reported to progress only and not added to the accumulator. Every
        /// CloudFile passed in is deleted, committed or not.
        /// </summary>
        private void UpdateCache(List<BackupsetFile> filesProcessed, IEnumerable<CloudFile> cloudFilesUploaded, IProgressSubscriber progress)
        {
            foreach (CloudFile cloudFile in cloudFilesUploaded)
            {
                if (cloudFile.IsCommitted && cloudFile.IsBaseline)
                {
                    var backupsetFile = cloudFile.Baseline as BackupsetFile;

                    if (backupsetFile != null && filesProcessed.Contains(backupsetFile) && !string.IsNullOrEmpty(backupsetFile.CachePath))
                    {
                        if (!cacheRepository.ConfirmCache(cloudFile))
                        {
                            progress.Progress(cloudFile.Baseline, Messages.BackupFileUploadFailed, -1, -1);
                        }
                    }
                    else
                    {
                        cacheRepository.Remove(cloudFile.Baseline.WeakPath);
                    }
                }

                cloudFile.Delete();
            }
        }

        private List<CloudFile> UploadFiles(IProgressSubscriber progress)
        {
            List<CloudFile> uploadedFiles = new List<CloudFile>();

            int failCount = 0;

            try
            {
                // The package takes the controller each time, since Failed and the package both
                // read it.
                currentPackage.BatcherController = BatcherController;

                // If paused is still set when Upload returns, the loop waits on the event and
                // calls Upload again; the last call's result is the one returned.
                do
                {
                    pauseNotifier.WaitOne();
                    uploadedFiles = currentPackage.Upload(this, progress);
                }
                while (paused);
            }
            catch (CloudPackageException e)
            {
                // A CloudPackageException fails every file in the package before its inner
                // exception is rethrown, and the finally block still runs.
                failCount = FailAndLogFiles(currentPackage, progress, e);

                throw e.InnerException;
            }
            finally
            {
                // Runs the per-file failure count only when the catch block has not already
                // counted failures.
                if (failCount == 0)
                {
                    failCount = FailAndLogFiles(currentPackage, progress, null);
                }

                if (failCount > 0)
                {
                    var summary = new StringBuilder();

                    summary.AppendFormat("{0} / {1} files failed to upload, you may try backing up the failed files again.", failCount, currentPackage.BackupsetFiles.Count());

                    progress.Notify(summary.ToString(), MessageType.Warning);
                }
            }

            return uploadedFiles;
        }

        /// <summary>
        /// On an exception or controller failure, every package file fails with one message: the
        /// exception's inner message, else the last failed file's message, else AbortError.
        /// Otherwise only the files in FailedFiles are recorded, each with its own exception
        /// message and a progress notice.
        /// </summary>
        private int FailAndLogFiles(CloudPackage cloudPackage, IProgressSubscriber progress, CloudPackageException e)
        {
            string message;

            if (e != null || Failed)
            {
                message = e == null ? cloudPackage.FailedFiles.Count > 0 ?
                    cloudPackage.FailedFiles.Last().Value.Message : Messages.AbortError : e.InnerException.Message;

                return FailAndLogFiles(cloudPackage.BackupsetFiles, message);
            }

            var failedPaths = new List<string>();

            foreach (CloudFile key in cloudPackage.FailedFiles.Keys)
            {
                DataUnit failedFile = key.Baseline;
                Exception exception = cloudPackage.FailedFiles[key];

                failedPaths.Add(failedFile.Path);

                ResultsAccumulator.AddError(failedFile.Path, exception.Message);
                ResultsAccumulator.AddToResult(BackupResultType.ErrorFileSize, failedFile.Size);

                progress.Progress(failedFile, Messages.BackupFileUploadFailed, -1, -1);
            }

            return cloudPackage.FailedFiles.Count;
        }

        private int FailAndLogFiles(IEnumerable<BackupsetFile> files, string message)
        {
            Log.Debug("Log and fail some files");
            int failFiles = 0;

            foreach (BackupsetFile file in files)
            {
                var deltaFile = file as DeltaFile;

                // A delta is reported under its Baseline's path and size, so the error names the
                // source file rather than the delta.
                DataUnit originalFile = deltaFile == null ? file : deltaFile.Baseline;

                ResultsAccumulator.AddError(originalFile.Path, message);
                ResultsAccumulator.AddToResult(BackupResultType.ErrorFileSize, originalFile.Size);
                failFiles++;
            }

            return failFiles;
        }

        /// <summary>
        /// The order of checks matters: a matching timestamp returns first and still adds the
        /// file's size to the quota total, IgnoreQuota then skips the quota check, and otherwise
        /// the file must fit in the space left.
        /// </summary>
        protected virtual string GetStatus(BackupsetFile file, DateTime modifyTimeInDb)
        {
            if (file.Time == modifyTimeInDb)
            {
                currentSizeOfUploadedFiles += file.Size;
                return Messages.BackupFileSame;
            }

            if (file.BackupOption.Has(BackupOption.IgnoreQuota))
            {
                return string.Empty; //Skip Checking
            }

            // Example: with 100 bytes of account space and 60 already counted, a 50-byte file
            // fails because 50 > 40 and is reported as over the limit.
            if (file.Size <= account.AccountSpaceInBytes - currentSizeOfUploadedFiles)
            {
                return string.Empty;
            }

            return Messages.BackupFileSizeOverLimit;
        }

        protected override void BuildPath(StringBuilder builder)
        {
            using (WebService<IParamlist> service = WS.Init<IParamlist>())
            {
                // The service is given the login and the current local time as yyMMddHHmmss; a
                // trailing directory separator is trimmed before the path is cached and appended.
                path = service.Channel.GetPhyPath(Account.Login, DateTime.Now.ToString("yyMMddHHmmss")).TrimEnd(System.IO.Path.DirectorySeparatorChar);
            }

            builder.Append(path);
        }

        /// <summary>
        /// A Cloud accepts no children through Add; it ignores the child and returns null.
        /// </summary>
        public override DataUnit Add(DataUnit child, IProgressSubscriber progress = null)
        {
            return null;
        }

        /// <summary>
        /// Existence cannot be checked for a Cloud, so any call throws.
        /// </summary>
        public override bool Exists()
        {
            throw new NotSupportedException();
        }

        protected override DataUnit Clone(IProgressSubscriber progress)
        {
            // The clone shares the account, the accumulator and ignoreUnchanged, but it has a new
            // cache repository.
            return new Cloud(Account, ResultsAccumulator, ignoreUnchanged);
        }
    }
}
