/*
 * Uploads one backup-set file, either a full baseline or a delta against one, as an entry of a
 * cloud package, then registers it with the protect service. WriteTo reads the target, packs it
 * into an inner zip, encrypts that with the account key and sends the result through a nested
 * SynchronizationStream. The wrapper counts the encrypted bytes and, on close, stores their length
 * and CRC-32 in Size and writtenCrc. AddCloudFileToServer builds its request from that Size, so it
 * has to run after WriteTo. If a network drive drops during reading, RestoreStream reopens the
 * source and seeks back to where reading stopped. Delete releases every reference, after which
 * WriteTo returns false.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using Ionic.Zip;
using Ionic.Zlib;
using VALSAFEN.Contracts.BackupServer.RDSS;
using VALSAFEN.Contracts.Shared;
using DorbeVex.Client.Library;
using DorbeVex.Client.Library.AppServices;
using DorbeVex.Client.Library.Core;
using DorbeVex.Client.Library.Core.Backup;
using DorbeVex.Client.Library.Core.User;
using DorbeVex.Client.Library.Exceptions;
using DorbeVex.Client.Library.Repositories;
using DorbeVex.Client.Library.Tools;
using DorbeVex.Client.Library.Tools.Internet;
using DorbeVex.Common;
using DorbeVex.Common.Logging;
using DorbeVex.SAgent.Contracts;
namespace DorbeVex.SAgent
{
    /// <summary>
    /// Cloud file data unit
    /// </summary>
    public class CloudFile : TerminalDataUnit, IPing
    {
        /// <summary>
        /// Logger
        /// </summary>
        static readonly ILog log = LogManager.GetLog(typeof(CloudFile));

        /// <summary>
        /// Length of file
        /// </summary>
        long file_length;
        /// <summary>
        /// Is this file baseline
        /// </summary>
        readonly bool isBaseline;
        /// <summary>
        /// <see cref="Account"/>
        /// </summary>
        Account account;

        /// <summary>
        /// <see cref="Size"/>
        /// </summary>
        public override long Size
        {
            // Holds whatever was last assigned; once WriteTo's wrapper closes, it is the count of
            // encrypted bytes written, not the source length.
            get { return file_length; }
            set { file_length = value; }
        }

        /// <summary>
        /// <see cref="Baseline"/>
        /// </summary>
        DataUnit baseline;
        /// <summary>
        /// Crc-32 sum of written data
        /// </summary>
        string writtenCrc;
        /// <summary>
        /// <see cref="IsCommitted"/>
        /// </summary>
        public bool IsCommitted
        {
            get { return isCommitted; }
        }
        /// <summary>
        /// <see cref="IsCommitted"/>
        /// </summary>
        bool isCommitted;
        /// <summary>
        /// Set only by Delete; IsValid reads it, and Delete returns early when it is already set,
        /// so a second Delete does nothing.
        /// </summary>
        bool isDisposed;
        /// <summary>
        /// Built on the first GetCloudUnitMetadata call and reused afterwards.
        /// </summary>
        CloudUnitMetadata cloudUnitMetadata;

        /// <summary>
        /// -
        /// </summary>
        public override int VersionsCount
        {
            get
            {
                // Always zero, and Version and Versions throw, so a cloud file never exposes
                // versions.
                return 0;
            }
        }
        /// <summary>
        /// -
        /// </summary>
        public override DataUnitVersion Version
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// -
        /// </summary>
        public override DataUnitVersion[] Versions
        {
            get
            {
                throw new NotSupportedException();
            }
        }
        /// <summary>
        /// Name of file without compression type
        /// </summary>
        public string NameWithoutExtension
        {
            get
            {
                // Replace removes every occurrence of CompressType, not only a trailing one; for a
                // name built by the constructor this leaves CloneName followed by the 32 hex
                // digits of the guid.
                return name.Replace(CompressType, string.Empty);
            }

        }

        /// <summary>
        /// Is this file baseline
        /// </summary>
        public bool IsBaseline
        {
            get
            {
                return isBaseline;
            }
        }

        /// <summary>
        /// Baseline equivalent
        /// </summary>
        public DataUnit Baseline
        {
            get
            {
                return baseline;
            }
        }
        /// <summary>
        /// Parent package
        /// </summary>
        protected CloudPackage parentPackage;
        /// <summary>
        /// Current target file or delta
        /// </summary>
        protected DataUnit target;

        /// <summary>
        /// Creates cloud file
        /// </summary>
        /// <param name="parentPackage"></param>
        /// <param name="account"><see cref="Account"/></param>
        /// <param name="target"><see cref="DataUnit"/></param>
        public CloudFile(CloudPackage parentPackage, Account account, BackupsetFile target)
            : base(CloneName + Guid.NewGuid().ToString("N") + CompressType)
        {
            // The base name is CloneName, then a guid in "N" format (32 hex digits, no hyphens),
            // then CompressType, so every instance gets a distinct entry name.
            Guard.AgainstNull(parentPackage, "parentPackage");
            Guard.AgainstNull(account, "account");
            Guard.AgainstNull(target, "target");

            // Taken from the package; GetProtect2RequestBody later reads parent.Path for the
            // client path.
            parent = parentPackage.Parent;
            this.parentPackage = parentPackage;
            this.account = account;

            this.target = target;
            // A DeltaFile marks a non-baseline upload whose baseline is the delta's own Baseline;
            // any other file is its own baseline.
            var asDelta = target as DeltaFile;
            isBaseline = null == asDelta;
            baseline = null == asDelta ? target : asDelta.Baseline;
        }

        internal CloudUnitMetadata GetCloudUnitMetadata()
        {
            // Creates the metadata on the first call only; later calls return the cached instance.
            return cloudUnitMetadata ??
                (cloudUnitMetadata = new CloudUnitMetadata(account, this));
        }

        /// <summary><see cref="IPing.PingRequest"/></summary>
        WebRequest IPing.PingRequest()
        {
            // Delegates to the package; RestoreStream passes this object to PingConnection, which
            // reaches the package's ping request through here.
            return ((IPing)parentPackage).PingRequest();
        }
        /// <summary>Logger of this type</summary>
        protected ILog Log
        {
            get
            {
                return LogManager.GetLog<CloudFile>();
            }
        }

        /// <summary>
        /// Calculates CRC32 of file
        /// </summary>
        /// <returns>CRC32 file</returns>
        public override string Crc32()
        {
            // Returns the package's CRC, not writtenCrc, which covers only this file's encrypted
            // bytes.
            return parentPackage.Crc32();
        }

        /// <summary><see cref="DataUnit.OpenStream"/></summary>
        public override Stream OpenStream()
        {
            throw new NotSupportedException();
        }
        /// <summary><see cref="DataUnit.Delete(bool)"/></summary>
        public override void Delete(bool recursive)
        {
            // The recursive argument is not consulted; references are cleared first, then target
            // and baseline are deleted.
            if (isDisposed)
                return;

            parent = null;
            account = null;
            parentPackage = null;
            if (target != null)
                target.Delete();
            target = null;
            if (baseline != null)
                baseline.Delete();
            baseline = null;

            isDisposed = true;
        }

        /// <summary>
        /// -
        /// </summary>
        /// <param name="progress">Progress of cloning</param>
        /// <returns></returns>
        /// <exception cref="NotImplementedException"/>
        protected override DataUnit Clone(IProgressSubscriber progress = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returnes true if current cloud file exists
        /// </summary>
        /// <returns></returns>
        public override bool Exists()
        {
            // Becomes false after Delete, because Delete nulls parentPackage.
            return null != parentPackage && parentPackage.Exists();
        }

        /// <summary>
        /// Writes compressed and encrypted file data to package
        /// and reports the progress of written data.
        /// </summary>
        /// <param name="packageStream">Stream to write data</param>
        /// <param name="progress">IProgressSubscriber progress</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"/>
        public virtual bool WriteTo(System.IO.Stream packageStream, IProgressSubscriber progress)
        {
            // A deleted file returns false before the arguments are checked, so null arguments
            // throw only for a live file.
            if (!IsValid())
                return false;

            if (null == packageStream)
                throw new ArgumentNullException("packageStream");

            if (null == progress)
                throw new ArgumentNullException("progress");

            Stream sourceStream = null;
            try
            {
                sourceStream = target.OpenStream();
                // When the package is itself a zip, an outer entry named Name is started without
                // compression, since its content arrives already compressed and encrypted.
                var zipPackage = packageStream as ZipOutputStream;
                if (null != zipPackage)
                    zipPackage.PutNextEntry(Name).CompressionLevel = CompressionLevel.None;

                // A reported size of zero falls back to the stream length; dataSize serves both as
                // the progress total and as the Zip64 threshold input.
                var dataSize = target.Size;
                if (dataSize == 0)
                    dataSize = sourceStream.Length;

                var encKey = account.EncKey();
                // 0x100000000 is 4 GiB: a 5,000,000,000-byte source allows Zip64 records as
                // necessary, while a 3 GB one never uses them.
                var zip64 = (dataSize >= 0x100000000) ?
                    Zip64Option.AsNecessary :
                    Zip64Option.Never;

                // The streams are layered as zip, then encryption, then this counting wrapper,
                // then the package. The wrapper therefore sees only encrypted output, so the Size
                // and writtenCrc it reports describe the encrypted bytes, not the source file.
                using (var uploader = new SynchronizationStream(packageStream))
                {
                    // When the wrapper closes it passes the total length and CRC-32 of everything
                    // written, which become Size (sent in the protect request) and writtenCrc.
                    uploader.OnClose = UserStreamClosing;
                    // The encryptor comes from the account key and writes into the counting
                    // wrapper, so only ciphertext is counted.
                    using (var cryptoStream = new CryptoStream(uploader,
                        new CryptoService(encKey).CreateEncryptor(), CryptoStreamMode.Write)
                        )
                    {
                        // The true argument leaves cryptoStream open when the zip stream closes,
                        // so FlushFinalBlock can still be called afterwards.
                        using (var zipStream = new ZipOutputStream(cryptoStream, true))
                        {
                            zipStream.EnableZip64 = zip64;

                            // Inside the encrypted archive the entry drops the compression
                            // extension; its timestamp comes from the baseline file on disk, even
                            // when the target is a delta.
                            var entry = zipStream.PutNextEntry(NameWithoutExtension);
                            entry.CompressionLevel = CompressionLevel.Default;
                            entry.ModifiedTime = System.IO.File.GetLastWriteTime(Baseline.WeakPath);

                            const int BUFFER_SIZE = 8192;
                            byte[] buffer = new byte[BUFFER_SIZE];

                            long fileoffset = 0;
                            int read;
                            bool networkWasLost = false;
                            bool readSuccessfully = false;
                            // The outer loop retries after a recoverable IOException; the inner
                            // loop reads until Read returns zero.
                            while (!readSuccessfully)
                            {
                                try
                                {
                                    while ((read = sourceStream.Read(buffer, 0, buffer.Length)) > 0)
                                    {
                                        // Checked before every chunk; returning false unwinds the
                                        // using blocks and closes the current source stream in
                                        // finally.
                                        if (parentPackage.HandledError() || parentPackage.Failed ||
                                            parentPackage.IsCanceled || parentPackage.IsPaused)
                                        {
                                            return false;
                                        }

                                        // Cleared after each successful read, so a later drop can
                                        // be recovered again; two failures with no successful read
                                        // between them rethrow.
                                        networkWasLost = false;
                                        zipStream.Write(buffer, 0, read);
                                        fileoffset += read;
                                        // Reports cumulative source bytes: after three full reads
                                        // this is 24,576 of dataSize.
                                        progress.Progress(Baseline, null, fileoffset, dataSize);
                                    }
                                    readSuccessfully = true;
                                }
                                catch (IOException ioe)
                                {
                                    bool canRecover = ioe.NetworkDriveNotAvailable() || ioe.NetworkPathNotFound();
                                    if (!networkWasLost && canRecover)
                                    {
                                        log.Warn(ioe.Message);
                                        // The position is captured before closing so that the
                                        // reopened stream resumes at the same offset and no bytes
                                        // reach the zip twice.
                                        long previous = sourceStream.Position;
                                        sourceStream.Close();
                                        sourceStream = RestoreStream(previous, progress);
                                        networkWasLost = true;
                                    }
                                    else
                                    {
                                        throw;
                                    }
                                }
                            }
                        }
                        // Writes the final padded cipher block before cryptoStream is disposed;
                        // disposing the uploader then closes it, which calls UserStreamClosing.
                        cryptoStream.FlushFinalBlock();
                    }
                }
            }
            finally
            {
                // Closes whichever stream is current, including one reopened by RestoreStream.
                if (sourceStream != null)
                    sourceStream.Close();
            }

            return true;
        }
        protected virtual bool IsValid()
        {
            return !isDisposed;
        }
        /// <summary>
        /// Called when <see cref="SynchronizationStream"/> is closed
        /// </summary>
        /// <param name="length">The size of written data</param>
        /// <param name="crc">The crc-32 sum of written data</param>
        void UserStreamClosing(long length, string crc)
        {
            // Replaces Size with the encrypted length, which GetProtect2RequestBody sends as the
            // file size.
            Size = length;
            writtenCrc = crc;
        }

        System.IO.Stream RestoreStream(long position, IProgressSubscriber progress)
        {
            Stream result = Stream.Null;
            // Makes up to ten attempts, sleeping 25, 50, 100 and so on up to 12,800 ms after each
            // failure, about 25.6 seconds of waiting in all.
            int idle = 25;
            var webConnection = new PingConnection(this);
            for (int loop = 0; loop < 10; ++loop)
            {
                try
                {
                    result = target.OpenStream();
                }
                catch (Exception ex)
                {
                    log.Warn(ex.Message);
                }
                // Compared by reference; result stays Stream.Null when OpenStream throws.
                if (Stream.Null != result)
                    break;

                System.Threading.Thread.Sleep(idle);
                idle *= 2;

                // When the ping fails, the user is told that the client is waiting for internet,
                // the connection is re-established and network drives are reconnected before the
                // next attempt.
                if (!webConnection.IsEstablished())
                {
                    progress.Progress(Baseline, Resources.WaitingForInternetConnection, -1, -1);
                    progress.Notify(Resources.WaitingForInternetConnection, MessageType.Info);
                    webConnection.Establish();
                    new Net().ReConnectNetworkDrives();
                }
                progress.Progress(Baseline, "Waiting for network drive", -1, -1);
            }
            if (Stream.Null == result)
                throw new ConnectionException("Unable to initiate network stream");

            // Requires the reopened stream to support seeking, so reading resumes where the failed
            // stream stopped.
            result.Seek(position, SeekOrigin.Begin);
            return result;
        }

        /// <summary>
        /// Writes all peces of information to C-Client server
        /// </summary>
        /// <param name="progress"></param>
        internal void AddCloudFileToServer(IProgressSubscriber progress)
        {
            // Uses Size, so it depends on WriteTo having completed and closed the wrapper.
            var request = GetProtect2RequestBody();

            using (var proxy = WS.Init<IProtectSvc>())
            {
                var response = proxy.Channel.protect2(new protect2Request(request));
                if (ReturnCode.Success != response.Body.protect2Result)
                {
                    progress.Progress(Baseline,
                        response.Body.protect2Result.ToString(), -1, -1);

                    // A storage quota result returns quietly after the progress report, leaving
                    // isCommitted false, ID unchanged and no history row.
                    if (ReturnCode.StorageQuotaLimited == response.Body.protect2Result)
                        return;

                    throw new CloudException(String.Format(
                        "Error '{0}', VALSAFENError '{1}'.",
                        response.Body.protect2Result.ToString(),
                        response.Body.argStrOutErrorDesc));
                }
                // The server's inserted baseline key becomes this unit's ID.
                ID = response.Body.argLngBaselinePkInserted;
            }
            isCommitted = true;
            // Records the protection in history under the baseline's path and time, only after a
            // successful response.
            ProtectHistoryRepository.Insert(Baseline.WeakPath, Baseline.Time);
            progress.Progress(Baseline, Resources.ProtectionCommittedForFile, -1, -1);
        }

        protected protect2RequestBody GetProtect2RequestBody()
        {
            var fileName = System.IO.Path.GetFileName(target.Name);
            string filePath = GetActualFilePath();
            if (!string.IsNullOrEmpty(filePath))
                filePath = filePath.TrimEnd(System.IO.Path.DirectorySeparatorChar);

            // Integer division to kilobytes truncates: 10,000 bytes gives 9.
            int blockSize = (int)(Baseline.Size / 1024);
            string tempFileName = name;
            long fileSize = Size;
            // Computed from the encrypted Size, so it describes the uploaded package bytes, not
            // the source file.
            int packSize = (int)(fileSize / 1024);
            // A baseline sends -1 as the reference; a delta sends its target's ID.
            long pkRef = isBaseline ? -1 : target.ID;
            // The current local time, formatted with the invariant culture, not the file's own
            // modification time.
            string lastModified = DateTime.Now.ToString(CultureInfo.InvariantCulture);
            string versionId = Guid.NewGuid().ToString("N");
            // The client path always ends with a slash, unlike filePath, which has its trailing
            // separator trimmed.
            string clientPath = parent.Path + "/";
            return new protect2RequestBody(
                account.Login,
                account.Password,
                fileName,
                filePath,
                blockSize, tempFileName, packSize, clientPath,
                lastModified,
                isBaseline ? 0 : 1,
                Environment.MachineName,
                blockSize,
                versionId, 1,
                fileSize,
                pkRef);
        }

        /// <summary>
        /// Gets actual file path
        /// </summary>
        /// <returns></returns>
        protected virtual string GetActualFilePath()
        {
            // Virtual, so subclasses can report a different directory than the target's WeakPath.
            return System.IO.Path.GetDirectoryName(target.WeakPath);
        }

        /// <summary>
        /// Forwards writes to the package stream, counting the bytes and their CRC-32 and reporting
        /// both through OnClose when closed.
        /// </summary>
        sealed class SynchronizationStream : Stream
        {
            /// <summary>
            /// Underlying stream
            /// </summary>
            readonly System.IO.Stream clientStream;

            /// <summary>
            /// User's method
            /// </summary>
            public Action<long, string> OnClose;
            /// <summary>
            /// <see cref="Length"/>
            /// </summary>
            long length;

            /// <summary>
            /// <see cref="Crc32"/>
            /// </summary>
            CRC32 crc32 = null;

            /// <summary>
            /// The CRC object is created and started on first use, so Close on a stream that was
            /// never written still yields a value.
            /// </summary>
            CRC32 Crc32()
            {
                if (null == crc32)
                {
                    crc32 = new CRC32();
                    crc32.BeginCrc(null, 0);
                }
                return crc32;
            }

            /// <summary>
            /// Creates stream wrapper
            /// </summary>
            /// <param name="stream">Underlying stream</param>
            public SynchronizationStream(System.IO.Stream stream)
            {
                // Defaults to a no-op so that Close works when no caller replaces OnClose.
                OnClose = OnClientStreamClose;
                this.clientStream = stream;
            }

            static void OnClientStreamClose(long length, string crc)
            { }

            /// <summary>
            /// -
            /// </summary>
            public override bool CanRead
            {
                get { return true; }
            }
            /// <summary>
            /// -
            /// </summary>
            public override bool CanSeek
            {
                // Seeking is not supported; the Position setter only stores the value and never
                // moves the underlying stream.
                get { return false; }
            }
            /// <summary>
            /// -
            /// </summary>
            public override bool CanWrite
            {
                get { return true; }
            }
            /// <summary>
            /// -
            /// </summary>
            public override long Length
            {
                get { return length; }
            }
            /// <summary>
            /// -
            /// </summary>
            long position = 0;
            /// <summary>
            /// -
            /// </summary>
            public override long Position
            {
                get
                {
                    return position;
                }
                set
                {
                    position = value;
                }
            }

            /// <summary>
            /// Raises OnClose event with length of written data and written data hash-sum
            /// </summary>
            public override void Close()
            {
                // Disposing the stream through a using block reaches this Close, which passes the
                // byte count and the current CRC to OnClose.
                base.Close();
                OnClose(Length, Crc32().CurrentCrc);
            }

            /// <summary>
            /// -
            /// </summary>
            public override void Flush()
            {
                // Deliberately does not forward to the underlying stream.
                return;
            }

            /// <summary>
            /// -
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count)
            {
                // Basically uploader should have no need in reading
                // source data as it writes them and only it.
                return clientStream.Read(buffer, offset, count);
            }

            /// <summary>
            /// -
            /// </summary>
            public override void Write(byte[] buffer, int offset, int count)
            {
                // The length counts every byte handed in; the CRC is updated only after the
                // underlying write succeeds.
                length += count;
                clientStream.Write(buffer, offset, count);
                Crc32().ContinueCrc(buffer, count);
            }

            /// <summary>
            /// -
            /// </summary>
            public override long Seek(long offset, SeekOrigin origin)
            {
                // Throws because the wrapper is written only sequentially.
                throw new NotImplementedException();
            }
            /// <summary>
            /// -
            /// </summary>
            public override void SetLength(long value)
            {
                throw new NotImplementedException();
            }
        }
    }
}
