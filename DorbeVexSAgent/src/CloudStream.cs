/*
 * Write-only, non-seekable stream that uploads whatever is written in fixed-size packets, each
 * POSTed at the offset of bytes already confirmed. Bytes collect in a Batcher: Write sends each
 * complete packet, and Dispose sends the remaining tail. After each packet, the server's reported
 * length and CRC32 are checked against a local byte count and running CRC. When a send fails, the
 * stream waits for connectivity, asks the package for the server's committed size and CRC, and
 * then either retries the packet or accepts it as already delivered. An IO error caused by a
 * changed upload location stops sending and flags the package, whose Upload then restarts.
 */
namespace DorbeVex.SAgent
{
  using System;
  using System.IO;
  using System.Net;

  using DorbeVex.Common;
  using DorbeVex.Common.Logging;
  using DorbeVex.Client.Library;
  using DorbeVex.Client.Library.Tools;
  using DorbeVex.Client.Library.Tools.Internet;

  public class CloudStream : Stream
  {
    private readonly Batcher batcher;
    private readonly CloudPackage cloudPackage;
    /// <summary>
    /// CloudPackage.Upload replaces this. The default is a no-op shared by all instances, so
    /// WaitForConnection can call it unconditionally.
    /// </summary>
    public Action<string> ProgressMessage;
    private BatcherController batcherController;
    private DorbeVex.Client.Library.CRC32 crc32 = null;
    /// <summary>
    /// Last error from a packet exchange; a non-warning error makes later Write calls throw.
    /// </summary>
    CloudException lastError;
    protected InternetConnection internetConnection;
    /// <summary>
    /// Bytes the server has confirmed, which is also the offset for the next packet.
    /// </summary>
    private long length;
    /// <summary>
    /// Set once the upload location changes; from then on, writes and the final send are dropped.
    /// </summary>
    private bool needExitSendingLoop = false;
    private long position;
    private static Action<string> noMessage;

    public CloudStream(CloudPackage cloudPackage)
    {
      if (noMessage == null)
      {
        noMessage = new Action<string>(CloudStream.MessageStub);
      }
      this.ProgressMessage = noMessage;
      Guard.AgainstNull<CloudPackage>(cloudPackage, "cloudPackage");
      this.cloudPackage = cloudPackage;
      // Packets are 524288 bytes, and a shorter remainder is sent as the tail at Dispose.
      this.batcher = new Batcher(524288);
      internetConnection = new PingConnection(cloudPackage);
      // A default controller linked to this batcher, which Upload may replace with the package's
      // controller.
      SetBatcherController(new BatcherController(524288, 8388608, 524288));
    }

    private DorbeVex.Client.Library.CRC32 Crc32
    {
      [System.Diagnostics.DebuggerStepThrough]
      get
      {
        if (this.crc32 == null)
        {
          this.crc32 = new DorbeVex.Client.Library.CRC32();
          // Started on first use and extended only by CheckSumResponseFor, together with length,
          // so it covers exactly the confirmed bytes.
          this.crc32.BeginCrc(null, 0);
        }

        return this.crc32;
      }
    }

    private static readonly ILog log = LogManager.GetLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    public override bool CanRead
    {
      [System.Diagnostics.DebuggerStepThrough]
      get
      {
        return false;
      }
    }

    public override bool CanSeek
    {
      [System.Diagnostics.DebuggerStepThrough]
      get
      {
        return false;
      }
    }

    public override bool CanWrite
    {
      [System.Diagnostics.DebuggerStepThrough]
      get
      {
        return true;
      }
    }

    public override long Length
    {
      [System.Diagnostics.DebuggerStepThrough]
      get
      {
        // Confirmed bytes plus the bytes still buffered.
        return this.length + this.batcher.Size;
      }
    }

    public override long Position
    {
      [System.Diagnostics.DebuggerStepThrough]
      get
      {
        return this.position;
      }
      [System.Diagnostics.DebuggerStepThrough]
      set
      {
        this.position = value;
      }
    }

    public void SetBatcherController(BatcherController controller)
    {
      if (controller == null)
      {
        return;
      }

      this.batcherController = controller;
      this.batcherController.Batcher = this.batcher;
    }

    /// <summary>
    /// Sends nothing; partial data leaves only at Dispose.
    /// </summary>
    public override void Flush()
    {
    }

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
      if (disposing)
      {
        if (!OkToSend())
        {
          return;
        }
        if (needExitSendingLoop || this.batcherController.Failed)
        {
          return;
        }
        // Tail holds the bytes that did not fill a whole packet.
        byte[] chunk = batcher.Tail;
        if (chunk != null)
        {
          lastError = null;
          // Loops until a send succeeds or batcher.Size reaches 0. Each failure waits for the
          // connection, reconnects network drives and reconciles with the server.
          while (this.batcher.Size > 0 && !SendPacket(chunk))
          {
            if (needExitSendingLoop || batcherController.Failed)
            {
              return;
            }
            WaitForConnection();
            new Net().ReConnectNetworkDrives();
            this.lastError = SendFailed(chunk);
            if (!CheckExceptionForOkToCommit(this.lastError))
            {
              return;
            }
          }
        }
      }
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
      // A prior non-warning error makes writing throw, unless a location change has already set
      // the exit flag.
      if (!OkToSend())
        throw new CloudException("Error found in write to stream. See inner exception for details.", lastError);
      if (needExitSendingLoop || this.batcherController.Failed)
        return;

      this.batcher.PutBytes(buffer, offset, count);
      // A packet is dequeued only after the server confirms it, so a failed packet stays at the
      // head for retry.
      while (this.batcher.PacketsCount > 0)
      {
        byte[] packet = this.batcher.PeekPacket();
        if (this.SendPacket(packet))
        {
          this.batcher.GetPacket();
          this.batcherController.Success();
          continue;
        }
        if (needExitSendingLoop)
          return;
        this.WaitForConnection();
        new Net().ReConnectNetworkDrives();
        // Reconciliation may find that the server already has the packet and dequeue it;
        // otherwise, the same packet is sent again on the next pass.
        this.lastError = this.SendFailed(packet);
        if (!this.CheckExceptionForOkToCommit(this.lastError))
          return;
        // Each failed attempt is reported to the controller.
        this.batcherController.Fail();
      }
    }

    private bool OkToSend()
    {
      return (this.lastError == null || this.lastError.IsWarning) || this.needExitSendingLoop;
    }

    private bool SendPacket(byte[] packet)
    {
      try
      {
        // The offset is the confirmed length, so a resent packet lands at the same server
        // position.
        HttpWebRequest request = this.cloudPackage.BuildUploadRequest(packet.Length, this.length);
        using (var stream = request.GetRequestStream())
        { stream.Write(packet, 0, packet.Length); }

        using (var response = request.GetResponse())
        {
          if (!response.IsSuccessful())
          {
            this.lastError = CloudException.FromWebResponse(response);
          }
          else
          {
            long length;
            long.TryParse(response.Headers[UploadServiceHeader.Length], out length);
            this.lastError = this.CheckSumResponseFor(packet, response.Headers[UploadServiceHeader.Crc32], length);
          }
        }
      }
      catch (Exception e)
      {
        log.Warn("Error on packets sending {{message:{0}}}", e.Message);
        // Transport exceptions are logged and reported as a failed send rather than thrown.
        return false;
      }

      // This check sits outside the try, so a fatal error it throws propagates to the caller.
      return this.CheckExceptionForOkToCommit(this.lastError);
    }

    private bool CheckExceptionForOkToCommit(CloudException ex)
    {
      // Returns true for no error or a warning, and false when an IO error comes from a changed
      // upload location. It throws any other error, including an IO error while the path is
      // unchanged.
      if (ex == null)
      {
        return true;
      }
      if (ex.IsWarning)
      {
        log.Warn("Warning on packet write in cloudStream: {0}", ex.Message);
        return true;
      }
      if (ex.IsIOError)
      {
        log.Warn("IOError on packet write in cloudStream: {0}", ex.Message);
        if (this.cloudPackage.UploadPathHasChanged())
        {
          this.needExitSendingLoop = true;
          if (log.IsInfoEnabled)
          {
            log.Info("Upload location has been changed. Restarting upload.");
          }
          return false;
        }
      }
      throw ex;
    }

    private CloudException SendFailed(byte[] packet)
    {
      string crc32 = string.Empty;
      bool retry = true;
      // Keeps asking until the commit query succeeds, waiting for a connection between attempts.
      while (retry)
      {
        try
        {
          // CloudPackage.Crc32 commits, which also refreshes cloudPackage.Size.
          crc32 = this.cloudPackage.Crc32();
          retry = false;
          continue;
        }
        catch (Exception e)
        {
          log.Warn("Exception in cloudstream::send_faled(): {0}", e.Message);
          this.WaitForConnection();
          continue;
        }
      }
      long containerLength = this.cloudPackage.Size;
      // Equal sizes mean the server holds none of this packet, so it is sent again.
      if (this.length == containerLength)
      {
        log.Info("File sent to cloud OK");
        return null;
      }
      // A larger server size means the packet arrived but its response was lost. For example, with
      // 1048576 confirmed and a 524288-byte packet, a server size of 1572864 passes the size
      // check, leaving only the CRC to compare.
      if (containerLength > this.length)
      {
        log.Warn("File sent but notification wasn't delivered by any reason. Setting all parameters OK.");
        CloudException res = this.CheckSumResponseFor(packet, crc32, containerLength);
        if (res == null)
        {
          this.batcher.GetPacket();
        }
        return res;
      }
      // A server size smaller than the confirmed length is returned as a size mismatch.
      return CloudException.SizeMismatch(this.length, containerLength, this.cloudPackage.Path, packet.Length);
    }

    private void WaitForConnection()
    {
      if (internetConnection.IsEstablished())
        return;

      if (log.IsDebugEnabled)
        log.Debug("Lost internet connection in cloudStream");
      this.ProgressMessage(Resources.WaitingForInternetConnection);
      internetConnection.Establish();
      if (log.IsDebugEnabled)
        log.Debug("Connection established in cloudStream");
      this.ProgressMessage(Resources.InternetConnectionEstablished);
    }

    private CloudException CheckSumResponseFor(byte[] packet, string crc32, long serverLength)
    {
      // Adds the packet to the CRC and the confirmed length before comparing, so it must run
      // exactly once per packet.
      this.Crc32.ContinueCrc(packet, packet.Length);
      this.length += packet.Length;
      if (this.length != serverLength)
      {
        return CloudException.SizeMismatch(this.length, serverLength, this.cloudPackage.Path, packet.Length);
      }
      // The CRC is compared as a string against the server's header value.
      if (this.Crc32.CurrentCrc != crc32)
      {
        return CloudException.CheckSumMismatch(this.Crc32.CurrentCrc, crc32, this.length, this.cloudPackage.Path, packet.Length);
      }
      return null;
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
      throw new NotSupportedException("CloudStream.Read");
    }

    public override void SetLength(long value)
    {
      throw new NotSupportedException("CloudStream.SetLength");
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
      throw new NotSupportedException("CloudStream.Seek");
    }

    private static void MessageStub(string s)
    {
    }
  }
}
