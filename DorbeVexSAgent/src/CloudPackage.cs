/*
 * Uploads a set of backup files to the cloud as one unit. With several files, they are streamed
 * through an uncompressed zip into one package on the server; a single file goes straight through
 * a CloudStream. Upload feeds each file's CloudFile.WriteTo into that stream, and CommitAll then
 * finalizes a package (commit, protection request, delete) and registers each written file with
 * the server. The upload thread and the Pause, Resume and Cancel callers share the canceled and
 * paused flags and pauseEvent, which the upload checks before each file and each commit. When the
 * stream reports a changed upload location, Upload starts over with a new name, fresh metadata and
 * a cleared path.
 */
namespace DorbeVex.SAgent
{
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.IO;
  using System.Net;
  using System.Threading;

  using Ionic.Zip;
  using Ionic.Zlib;

  using VALSAFEN.Contracts.BackupServer.FMS.ProtectService;
  using VALSAFEN.Contracts.BackupServer.RDSS;
  using VALSAFEN.Contracts.Shared;

  using DorbeVex.Client.Library;
  using DorbeVex.Client.Library.Core;
  using DorbeVex.Client.Library.Tools;
  using DorbeVex.Client.Library.Core.User;
  using DorbeVex.Client.Library.Tools.Internet;
  using DorbeVex.Client.Library.Core.Backup;
  using DorbeVex.Client.Library.Exceptions;

  using DorbeVex.Common;

  using DorbeVex.Common.Logging;

  using DorbeVex.SAgent.Contracts;

  public class CloudPackage : ContainerDataUnit, IResumable, IPing
  {
    /// <summary>
    /// Files given to the constructor. Their count chooses zip packaging or direct upload, and an
    /// empty list makes Upload return null.
    /// </summary>
    private readonly List<BackupsetFile> backupsetFilesAssignedToThisPackage;
    protected Account account;

    /// <summary>
    /// Filled by DoCommit from the server's response header; empty when the server reports no
    /// previous file.
    /// </summary>
    private string crc32;
    protected CloudFile currentCloudFile;
    private bool isDeleted;
    private bool isProtectRequested;
    private bool isUploadCompleted;
    private CloudUnitMetadata meta;
    private bool canceled;
    private bool paused;
    private BatcherController batcherController;

    /// <summary>
    /// Per-file errors collected by Upload and CommitAll. Dictionary.Add throws if the same
    /// CloudFile is added twice.
    /// </summary>
    private readonly Dictionary<CloudFile, Exception> failedFiles = new Dictionary<CloudFile, Exception>();
    /// <summary>
    /// Starts signaled, so uploads run until Pause resets it; each WaitOne blocks the upload thread
    /// while it is reset.
    /// </summary>
    private readonly ManualResetEvent pauseEvent = new ManualResetEvent(true);

    /// <summary>
    /// The name given here is replaced on every Upload, which builds a new one from the login,
    /// BackupPackage.Extension and a fresh GUID.
    /// </summary>
    public CloudPackage(Cloud cloud, List<BackupsetFile> backupsetFiles)
      : base(cloud.Account.Login + BackupPackage.Extension + Guid.NewGuid().ToString("N"))
    {
      Guard.AgainstNull<Cloud>(cloud, "cloud");
      Guard.AgainstNull<List<BackupsetFile>>(backupsetFiles, "backupsetFiles");

      this.parent = cloud;
      this.account = cloud.Account;
      this.backupsetFilesAssignedToThisPackage = backupsetFiles;
    }

    private static readonly ILog log = LogManager.GetLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    private CloudUnitMetadata CloudPackageMeta
    {
      get
      {
        // Built lazily from the package's current name and parent, then cached. Upload and
        // RestartUpload clear it so that the next attempt's new name is encoded.
        return this.meta ?? (this.meta = new CloudUnitMetadata(this.account, this));
      }
    }

    public BatcherController BatcherController
    {
      get
      {
        return this.batcherController;
      }
      set
      {
        this.batcherController = value;
      }
    }

    public bool Failed
    {
      get
      {
        // False when no controller has been assigned; otherwise the controller's own state, which
        // Upload also hands to the CloudStream.
        return this.BatcherController != null && this.BatcherController.Failed;
      }
    }

    public Cloud Parent
    {
      get
      {
        // Yields null when the base parent is not a Cloud.
        return base.Parent as Cloud;
      }
    }

    public IEnumerable<BackupsetFile> BackupsetFiles
    {
      get
      {
        return this.backupsetFilesAssignedToThisPackage;
      }
    }

    public Dictionary<CloudFile, Exception> FailedFiles
    {
      get
      {
        return this.failedFiles;
      }
    }

    protected internal virtual bool HasMoreThanOneFile
    {
      [System.Diagnostics.DebuggerStepThrough]
      get
      {
        // Decides three things: zip or direct writing in Upload, which metadata the upload
        // requests carry, and whether CommitAll commits, protects and deletes a package.
        return this.backupsetFilesAssignedToThisPackage.Count > 1;
      }
    }

    /// <summary>
    /// Set by UploadPathHasChanged, which CloudStream calls on an IO error, and cleared by
    /// RestartUpload before the new attempt.
    /// </summary>
    bool isUploadLocationChanged;
    internal bool IsUploadLocationChanged()
    {
      return this.isUploadLocationChanged;
    }

    private void SetIsUploadLocationChanged(bool value)
    {
      this.isUploadLocationChanged = value;
    }

    /// <summary>
    /// True once the stream has found the upload location changed and drops what is written,
    /// so writing the current file is pointless until the upload restarts.
    /// </summary>
    internal bool HandledError()
    {
      return this.IsUploadLocationChanged();
    }

    WebRequest IPing.PingRequest()
    {
      // CommitAll and CloudStream build their PingConnection from this package, and the request
      // handed out here targets the upload URL.
      return CreateWebRequest();
    }

    /// <summary>
    /// canceled is set only by Cancel.
    /// </summary>
    public bool IsCanceled
    {
      [System.Diagnostics.DebuggerStepThrough]
      get
      {
        return this.canceled;
      }
    }

    public bool IsPaused
    {
      [System.Diagnostics.DebuggerStepThrough]
      get
      {
        return this.paused;
      }
    }

    public void Resume()
    {
      // Cancel is final: neither Resume nor Pause is allowed after it.
      if (this.canceled)
      {
        throw new InvalidOperationException("The container has been canceled and can not be resumed.");
      }

      this.paused = false;
      this.pauseEvent.Set();
    }

    public void Pause()
    {
      if (this.canceled)
      {
        throw new InvalidOperationException("The container has been canceled and can not be paused.");
      }

      // Resetting the event makes the next WaitOne in Upload or CommitAll block until Resume or
      // Cancel sets it again.
      this.paused = true;
      this.pauseEvent.Reset();
    }

    public void Cancel()
    {
      this.canceled = true;
      this.paused = false;
      // Setting the event wakes a thread blocked in WaitOne, so it sees canceled and stops.
      this.pauseEvent.Set();
    }

    protected internal virtual bool UploadPathHasChanged()
    {
      // Compares the parent's path before and after ResetPath, ignoring case. For example,
      // "Backup\Box" and "backup\box" count as unchanged.
      string path = this.Parent.Path;
      this.Parent.ResetPath();
      this.SetIsUploadLocationChanged(!path.Equals(this.Parent.Path, StringComparison.InvariantCultureIgnoreCase));

      return this.IsUploadLocationChanged();
    }

    public List<CloudFile> Upload(Cloud cloud, IProgressSubscriber progress)
    {
      if (cloud == null)
      {
        throw new ArgumentNullException("cloud");
      }

      if (progress == null)
      {
        throw new ArgumentNullException("progress");
      }

      // Resets per-attempt state so the instance can be uploaded again or restarted. This gives it
      // a new GUID name and fresh metadata, and clears the protect, commit and delete flags.
      this.parent = cloud;
      this.account = cloud.Account;
      this.name = cloud.Account.Login + BackupPackage.Extension + Guid.NewGuid().ToString("N");
      this.meta = null;
      this.isProtectRequested = false;
      this.isUploadCompleted = false;
      this.isDeleted = false;
      this.path = null;

      // An empty file list returns null. A failed or canceled upload returns an empty list
      // instead.
      if (this.backupsetFilesAssignedToThisPackage.Count == 0)
      {
        return null;
      }

      List<CloudFile> uploaded = new List<CloudFile>();
      DataUnit currentTarget = null;
      try
      {
        CloudStream cloudStreamPackage = this.GetCloudStream();
        // SetBatcherController ignores a null controller, which leaves the stream's default one in
        // place.
        cloudStreamPackage.SetBatcherController(this.BatcherController);
        // Stream messages, such as waiting for a connection, are reported against the current file
        // or the package, with -1 for unknown sizes.
        cloudStreamPackage.ProgressMessage = (message) => { progress.Progress(this.StrongToWeakDataUnit(), message, -1L, -1L); };
        // With more than one file, the stream is wrapped in a zip with no compression. leaveOpen
        // is false, so disposing the zip also disposes the CloudStream, whose Dispose sends the
        // last partial packet.
        Stream writeToCloudStream = this.HasMoreThanOneFile ? (Stream)new Ionic.Zip.ZipOutputStream(cloudStreamPackage, false) { CompressionLevel = CompressionLevel.None } : cloudStreamPackage;
        using (writeToCloudStream)
        {
          foreach (BackupsetFile backupsetFile in this.backupsetFilesAssignedToThisPackage)
          {
            // wait for resume from the current System.Threading thread
            this.pauseEvent.WaitOne();

            // Stops taking further files once the stream has seen the location change, the batcher
            // controller has failed, or the package is canceled. The checks after the loop decide
            // the result.
            if (this.IsUploadLocationChanged() || this.Failed || this.canceled)
            {
              break;
            }

            this.currentCloudFile = this.GetNewCloudFile(backupsetFile);
            // Records the file's baseline so an exception escaping the loop is reported against
            // this file.
            currentTarget = this.StrongToWeakDataUnit();

            try
            {
              // Only files whose WriteTo returns true are committed later. A file that throws is
              // recorded as failed, and the loop moves on.
              if (this.currentCloudFile.WriteTo(writeToCloudStream, progress))
              {
                uploaded.Add(this.currentCloudFile);
              }
            }
            catch (Exception e)
            {
              this.failedFiles.Add(this.currentCloudFile, e);
              log.Error(e, "Unable to backup {{{0}}}, file has been skipped. File = {{{1}}}", backupsetFile.WeakPath, this.currentCloudFile.Name);
              progress.Notify(string.Format("Unable to backup {0}. {1}: {2}", backupsetFile.WeakPath, e.GetType().Name, e.Message), MessageType.Error);
            }
          }

          // Cleared before the using block ends, so an error while disposing the stream, which
          // sends the final packet, is reported against the package itself.
          currentTarget = null;
        }

        if (this.Failed || this.canceled)
        {
          // Failure or cancel skips the commit and returns an empty list; files already written
          // stay uncommitted.
          return new List<CloudFile>();
        }

        if (this.IsUploadLocationChanged())
        {
          // The restart's result replaces this attempt's list, and files written to the old
          // location are not committed.
          return this.RestartUpload(progress);
        }

        // CommitAll removes files from uploaded when their commit fails, except delta files that
        // failed with a CloudException, so the returned list shrinks accordingly.
        this.CommitAll(uploaded, progress);
      }
      catch (Exception e)
      {
        // Any escaping exception marks every file in uploaded as failed, and the wrapper names the
        // file being written or the package.
        foreach (CloudFile cloudFile in uploaded)
        {
          this.failedFiles.Add(cloudFile, e);
        }

        throw new CloudPackageException(e, currentTarget ?? this);
      }

      return uploaded;
    }

    protected virtual void CommitAll(List<CloudFile> cloudFiles, IProgressSubscriber progress)
    {
      // Only a zipped package is committed and protected as a whole before its files are
      // registered.
      if (this.HasMoreThanOneFile)
      {
        this.pauseEvent.WaitOne();

        // if was canceled than return from method
        if (this.canceled)
        {
          return;
        }

        // DoCommit sets Size from the server's reported length, which RequestBackendProtect then
        // passes as the length to protect.
        this.DoCommit();
        this.RequestBackendProtect(this.Size);
        // Reached only when protection succeeded, since RequestBackendProtect throws otherwise.
        this.Delete();
      }

      log.Info("Uploaded all files for current cloudPackage, source files will be updated");

      // Iterates a copy because failures remove entries from cloudFiles, which is Upload's result
      // list, while the loop runs.
      foreach (CloudFile current in cloudFiles.ToArray())
      {
        // Kept current so that StrongToWeakDataUnit reports against the file being committed.
        this.currentCloudFile = current;

        // wait for resume from the current System.Threading thread
        this.pauseEvent.WaitOne();

        if (this.canceled)
        {
          break;
        }

        try
        {
          current.AddCloudFileToServer(progress);
        }
        catch (CloudException cloudException)
        {
          log.Error("CloudException in CommitAll: {0}", cloudException.Message);
          // A delta stays in the result uncommitted, so that its baseline is uploaded again.
          if (current.IsBaseline)
          {
            this.failedFiles.Add(current, cloudException);
            cloudFiles.Remove(current);
          }
        }
        catch (Exception e)
        {
          log.Error("Exception in CommitAll for CloudFile: {0}, exception text: {1}", current.Path, e.Message);
          var cloudConnection = new PingConnection(this);
          // When the connection is up, the failed file is recorded as failed and dropped from the
          // result. When it is down, this waits for the connection and retries once, and a second
          // failure propagates to Upload.
          if (cloudConnection.IsEstablished())
          {
            this.failedFiles.Add(current, e);
            cloudFiles.Remove(current);
          }
          else
          {
            progress.Notify(Resources.WaitingForInternetConnection, MessageType.Error);
            cloudConnection.Establish();
            progress.Notify(Resources.InternetConnectionEstablished, MessageType.Info);
            current.AddCloudFileToServer(progress);
          }
        }
      }
    }

    protected virtual List<CloudFile> RestartUpload(IProgressSubscriber progress)
    {
      // Clears the cached metadata, path and change flag, then calls Upload again, which also
      // gives the package a new name. This repeats as long as each attempt sees another location
      // change.
      this.meta = null;
      this.path = null;
      this.SetIsUploadLocationChanged(false);
      return this.Upload((Cloud)this.parent, progress);
    }

    protected virtual CloudStream GetCloudStream()
    {
      // Overridable factory for the stream that each upload writes to.
      return new CloudStream(this);
    }

    private DataUnit StrongToWeakDataUnit()
    {
      // Before any file is chosen, the package itself is the reported unit; after that, it is the
      // current file's Baseline.
      return this.currentCloudFile == null ? this : this.currentCloudFile.Baseline;
    }

    private string CurrentName
    {
      get
      {
        // For a single file, the server-side name is that file's name, or null before any file is
        // chosen; for a package, it is the package name.
        if (!this.HasMoreThanOneFile)
        {
          return this.currentCloudFile == null ? null : this.currentCloudFile.Name;
        }

        return this.name;
      }
    }

    protected virtual CloudFile GetNewCloudFile(BackupsetFile file)
    {
      return new CloudFile(this, this.account, file);
    }

    /// <summary>
    /// Runs once per upload. isProtectRequested is cleared by Upload and set only after the server reports
    /// success.
    /// </summary>
    private void RequestBackendProtect(long lengthToProtect)
    {
      if (this.isProtectRequested)
      {
        return;
      }

      log.Info("Calling FMS.ProtectService's PreparePackagedFilesForProtection");
      using (var fms = DorbeVex.Client.Library.WS.Init<IProtectService>())
      {
        // Sends the package Path and the committed length. A failing result throws and leaves the
        // flag unset, so a later call asks again.
        ResultCode res = fms.Channel.PreparePackagedFilesForProtection(this.account.Login, this.account.Password, this.Path, lengthToProtect);
        if (!res.IsSuccess())
        {
          throw new CloudPackageException("Protection request failed. Result code: " + res.Description());
        }
      }

      this.isProtectRequested = true;
    }

    private HttpWebRequest CreateUploadAsPackageRequest()
    {
      // A package is described by its own metadata, and a single file by the current file's
      // metadata.
      CloudUnitMetadata meta = this.HasMoreThanOneFile ? this.CloudPackageMeta : this.currentCloudFile.GetCloudUnitMetadata();

      HttpWebRequest request = this.CreateWebRequest();
      request.Proxy = InternetSettings.Instance.WebProxy();
      // Request type 1 is sent by DoCommit with no body. Its response reports whether the file
      // exists, along with its length and CRC.
      request.Headers[UploadServiceHeader.RequestType] = "1";
      request.Headers[UploadServiceHeader.FileName64] = meta.Name64;
      request.Headers[UploadServiceHeader.Login64] = meta.Login64;
      request.Headers[UploadServiceHeader.ParentPath64] = meta.ParentPath64;
      request.Headers[UploadServiceHeader.ContentLength] = "1";
      request.UserAgent = ApplicationSettings.VersionStringForHttp;
      // Timeout is in milliseconds, so 3600000 allows one hour. HTTP/1.0 without keep-alive uses a
      // new connection for each request.
      request.Timeout = 3600000;
      request.KeepAlive = false;
      request.ProtocolVersion = HttpVersion.Version10;
      return request;
    }

    protected internal virtual HttpWebRequest BuildUploadRequest(int length, long offset)
    {
      if (length < 0)
      {
        throw new ArgumentException("Stream write can not occur from negative length");
      }

      CloudUnitMetadata meta = this.HasMoreThanOneFile ? this.CloudPackageMeta : this.currentCloudFile.GetCloudUnitMetadata();

      HttpWebRequest request = this.CreateWebRequest();
      request.Method = "POST";
      // Without a proxy, write buffering is off so the body streams directly; that requires
      // ContentLength to be set first, as it is here.
      request.ContentLength = length;
      request.AllowWriteStreamBuffering = false;

      request.Proxy = InternetSettings.Instance.WebProxy();

      if (request.Proxy != null)
      {
        request.Credentials = request.Proxy.Credentials;
        // With a proxy, the proxy's credentials are reused and the body is buffered.
        request.AllowWriteStreamBuffering = true;
      }

      request.Headers[UploadServiceHeader.RequestType] = "2";
      request.Headers[UploadServiceHeader.FileName64] = meta.Name64;
      request.Headers[UploadServiceHeader.Login64] = meta.Login64;
      request.Headers[UploadServiceHeader.ParentPath64] = meta.ParentPath64;
      request.Headers[UploadServiceHeader.ContentLength] = length.ToString(CultureInfo.InvariantCulture);
      // Offset is the number of bytes the server has already confirmed. For example, the third
      // 524288-byte packet goes out with Offset 1048576 and ContentLength 524288.
      request.Headers[UploadServiceHeader.Offset] = offset.ToString(CultureInfo.InvariantCulture);
      request.UserAgent = ApplicationSettings.VersionStringForHttp;
      request.Timeout = 3600000;
      request.KeepAlive = false;
      request.ProtocolVersion = HttpVersion.Version10;
      return request;
    }

    protected virtual HttpWebRequest CreateWebRequest()
    {
      return (HttpWebRequest)WebRequest.Create(DorbeVex.Client.Library.WS.UploadUrl);
    }

    private void DoCommit()
    {
      var fileNamesForLog = this.HasMoreThanOneFile ? "package" : "single files";
      if (log.IsDebugEnabled)
        log.Debug("Committing {0}", fileNamesForLog);

      using (var response = this.CreateUploadAsPackageRequest().GetResponse())
      {
        if (!response.IsSuccessful())
        {
          throw CloudException.FromWebResponse(response);
        }

        int exists;
        // A missing or unparsable header leaves 0, so exists counts as false.
        int.TryParse(response.Headers[UploadServiceHeader.PreviousFileExists], out exists);
        this.isUploadCompleted = exists > 0;

        if (this.isUploadCompleted)
        {
          long length;
          long.TryParse(response.Headers[UploadServiceHeader.Length], out length);
          this.Size = length;

          this.crc32 = response.Headers[UploadServiceHeader.Crc32];
        }
        else
        {
          // When the server reports no previous file, Size and crc32 are cleared, so
          // CloudStream.SendFailed compares against 0.
          this.Size = 0L;
          this.crc32 = string.Empty;
        }
      }

      if (log.IsDebugEnabled)
        log.Debug("Committing {0} is done. Result is: IsUploadCompleted={1}, CRC={2}, Size={3}.", fileNamesForLog, this.isUploadCompleted, this.crc32, this.Size);
    }

    /// <summary>
    /// Each call makes a full commit round trip; nothing is cached.
    /// </summary>
    public override bool Exists()
    {
      this.DoCommit();
      return this.isUploadCompleted;
    }

    /// <summary>
    /// CloudStream.SendFailed calls this to refresh both crc32 and Size from the server before
    /// reconciling.
    /// </summary>
    public override string Crc32()
    {
      this.DoCommit();
      return this.crc32;
    }

    public override void Delete(bool recursive)
    {
      // Repeated calls do nothing, and Upload clears isDeleted so the next upload can delete
      // again.
      if (this.isDeleted)
      {
        return;
      }

      if (this.HasMoreThanOneFile)
      {
        // Prefers the parent path combined with CurrentName, and falls back to this.Path when
        // either part is empty.
        string target = (!string.IsNullOrEmpty(this.parent.Path) && !string.IsNullOrEmpty(this.CurrentName)) ? System.IO.Path.Combine(this.parent.Path, this.CurrentName) : this.Path;
        this.DeleteFromServer(target);
      }

      // After this, the package has no parent or account until Upload assigns them again.
      this.parent = null;
      this.account = null;
      this.path = null;
      this.isDeleted = true;
    }

    protected virtual void DeleteFromServer(string deletePath)
    {
      if (log.IsInfoEnabled)
      { log.Info("cleaning up package in cloud: {0}", deletePath); }
      // DeleteFromServer should not throw as it is a cleanup method
      try
      {
        using (var service = DorbeVex.Client.Library.WS.Init<IBulkWebMethods>())
        {
          string deleteAnswer;
          // The server's answer is not examined, and any exception is logged as a warning and
          // swallowed.
          service.Channel.deletePackageFile(this.account.Login, this.account.Password, deletePath, out deleteAnswer);
        }
      }
      catch (Exception e)
      {
        log.Warn("Unable to cleanup package: {{{0}}}, volume might not provide cloudFiles\r\n{1}", deletePath, e.Message);
      }
    }

    protected override DataUnit Clone(IProgressSubscriber progress = null)
    {
      throw new NotSupportedException();
    }
  }
}
