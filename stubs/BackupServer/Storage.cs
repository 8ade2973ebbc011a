// Stand-in for the backup server's storage side: the HTTP upload address and the services that
// place, protect, unpack and delete what is uploaded. Uploads are kept below storage/<login>/ in
// the data folder, protected versions in versions.txt, and the files that the server asks for
// again in reupload.txt (login|id|path). It is not the product's server.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Text;
using DorbeVex.Client.Library;
using DorbeVex.Client.Library.Tools.Internet;
using Ionic.Zip;
using VALSAFEN.Contracts.BackupServer.FMS.BackupDataService;
using VALSAFEN.Contracts.BackupServer.FMS.ProtectService;
using VALSAFEN.Contracts.BackupServer.RDSS;
using VALSAFEN.Contracts.Shared;

namespace DorbeVex.Stubs
{
    /// <summary>
    /// A protected version of a file (a line of versions.txt).
    /// </summary>
    public sealed class StoredVersion
    {
        public long Id;
        public string Login;
        public string System;
        public string Folder;
        public string Name;
        public string StoredPath;
        public long Size;
        public long BaselineId;
        public DateTime Time;

        public override string ToString()
        {
            return string.Join("|", Id, Login, System, Folder, Name, StoredPath, Size, BaselineId, Time.Ticks);
        }

        public static StoredVersion Parse(string line)
        {
            string[] f = line.Split('|');
            return new StoredVersion
            {
                Id = long.Parse(f[0], CultureInfo.InvariantCulture), Login = f[1], System = f[2], Folder = f[3], Name = f[4],
                StoredPath = f[5], Size = long.Parse(f[6], CultureInfo.InvariantCulture), BaselineId = long.Parse(f[7], CultureInfo.InvariantCulture),
                Time = new DateTime(long.Parse(f[8], CultureInfo.InvariantCulture))
            };
        }
    }

    /// <summary>
    /// The storage of the store's folder.
    /// </summary>
    public static class StorageExtensions
    {
        public static string StorageOf(this Store store, string login)
        {
            return Path.Combine(store.Folder, "storage", login);
        }

        /// <summary>
        /// The full path when it lies in the account's storage, else null.
        /// </summary>
        public static string InStorage(this Store store, string login, string path)
        {
            string full = Path.GetFullPath(path);
            return full.StartsWith(store.StorageOf(login) + Path.DirectorySeparatorChar, StringComparison.Ordinal) ? full : null;
        }

        public static IEnumerable<StoredVersion> Versions(this Store store)
        {
            string path = Path.Combine(store.Folder, "versions.txt");
            return File.Exists(path) ? File.ReadAllLines(path).Select(StoredVersion.Parse).ToList() : new List<StoredVersion>();
        }

        public static string Crc32Of(string path)
        {
            var crc = new CRC32();
            crc.BeginCrc(File.ReadAllBytes(path), (int)new FileInfo(path).Length);
            return crc.CurrentCrc;
        }
    }

    /// <summary>
    /// The upload address: request type 2 stores a packet at its offset, type 1 tells whether the
    /// file is there; both answer the stored length and CRC-32. Status 0 with the error headers
    /// reports a failure.
    /// </summary>
    public sealed class UploadService : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Store store;

        public UploadService(Store store, string url)
        {
            this.store = store;
            // Mono's WCF listens on every address of the port, so this listener has to as well to share it.
            listener.Prefixes.Add(url.Replace("://" + new Uri(url).Host + ":", "://*:") + "/");
            listener.Start();
            listener.BeginGetContext(OnRequest, null);
        }

        private void OnRequest(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                listener.BeginGetContext(OnRequest, null);
            }
            catch (Exception)
            {
                return;
            }
            try
            {
                Answer(context.Request, context.Response);
            }
            catch (Exception ex)
            {
                Fail(context.Response, ex.Message, "io_error");
            }
            finally
            {
                context.Response.Close();
            }
        }

        private void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            string type = request.Headers[UploadServiceHeader.RequestType];
            if (type != "1" && type != "2")
            {
                Fail(response, "Unknown request type.", "error");
                return;
            }
            string login = Decode(request.Headers[UploadServiceHeader.Login64]);
            string file = store.InStorage(login, Path.Combine(Decode(request.Headers[UploadServiceHeader.ParentPath64]), Decode(request.Headers[UploadServiceHeader.FileName64])));
            if (file == null)
            {
                Fail(response, "The path is outside the account's storage.", "error");
                return;
            }
            if (type == "2")
            {
                long offset = long.Parse(request.Headers[UploadServiceHeader.Offset], CultureInfo.InvariantCulture);
                long count = long.Parse(request.Headers[UploadServiceHeader.ContentLength], CultureInfo.InvariantCulture);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                using (var stored = new FileStream(file, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    // A packet past the end of what is stored is not kept; the answered length shows it.
                    if (offset <= stored.Length)
                    {
                        stored.SetLength(offset);
                        stored.Position = offset;
                        Copy(request.InputStream, stored, count);
                    }
                }
            }
            response.Headers["Status"] = "1";
            bool exists = File.Exists(file);
            response.Headers[UploadServiceHeader.PreviousFileExists] = exists ? "1" : "0";
            if (exists)
            {
                response.Headers[UploadServiceHeader.Length] = new FileInfo(file).Length.ToString(CultureInfo.InvariantCulture);
                response.Headers[UploadServiceHeader.Crc32] = StorageExtensions.Crc32Of(file);
            }
        }

        /// <summary>
        /// Copies the first count bytes of the body and reads the rest to its end.
        /// </summary>
        private static void Copy(Stream body, Stream target, long count)
        {
            var buffer = new byte[65536];
            int read;
            while ((read = body.Read(buffer, 0, buffer.Length)) > 0)
            {
                int kept = (int)Math.Min(read, count);
                target.Write(buffer, 0, kept);
                count -= kept;
            }
        }

        private static void Fail(HttpListenerResponse response, string message, string errorType)
        {
            response.Headers["Status"] = "0";
            response.Headers["X-VALSAFEN-Error-Message"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(message));
            response.Headers["X-VALSAFEN-Error-Type"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(errorType));
        }

        private static string Decode(string value)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(value ?? string.Empty));
        }

        public void Dispose()
        {
            listener.Close();
        }
    }

    /// <summary>
    /// Gives each backup run a folder of its own in the account's storage.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class ParamlistService : IParamlist
    {
        private readonly Store store;

        public ParamlistService(Store store)
        {
            this.store = store;
        }

        public string GetPhyPath(string login, string timestamp)
        {
            string path = store.InStorage(login, Path.Combine(store.StorageOf(login), timestamp));
            Directory.CreateDirectory(path);
            return path;
        }
    }

    /// <summary>
    /// Unpacks an uploaded package into its files, beside it.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class ProtectService : IProtectService
    {
        private readonly Store store;

        public ProtectService(Store store)
        {
            this.store = store;
        }

        public ResultCode PreparePackagedFilesForProtection(string login, string password, string path, long length)
        {
            string error;
            if (store.Check(login, password, out error) == null)
                return ResultCode.AuthenticationFailed;
            string package = store.InStorage(login, path);
            if (package == null || !File.Exists(package))
                return ResultCode.FileNotFound;
            if (new FileInfo(package).Length != length)
                return ResultCode.SizeMismatch;
            using (ZipFile zip = ZipFile.Read(package))
                zip.ExtractAll(Path.GetDirectoryName(package), ExtractExistingFileAction.OverwriteSilently);
            return ResultCode.Success;
        }
    }

    /// <summary>
    /// Deletes an uploaded package.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class BulkWebMethods : IBulkWebMethods
    {
        private readonly Store store;

        public BulkWebMethods(Store store)
        {
            this.store = store;
        }

        public void deletePackageFile(string login, string password, string path, out string answer)
        {
            string file = store.InStorage(login, path);
            if (store.Check(login, password, out answer) == null)
                return;
            if (file == null || !File.Exists(file))
            {
                answer = "No such package.";
                return;
            }
            File.Delete(file);
            answer = "OK";
        }
    }

    /// <summary>
    /// Records an uploaded file as a protected version; a delta is recorded under the file of the
    /// version it was built from, and refused when that version is unknown.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class ProtectSvc : IProtectSvc
    {
        private readonly Store store;

        public ProtectSvc(Store store)
        {
            this.store = store;
        }

        public protect2Response protect2(protect2Request request)
        {
            protect2RequestBody body = request.Body;
            string error;
            StoredAccount account = store.Check(body.argStrLogin, body.argStrPassword, out error);
            if (account == null)
                return Answer(ReturnCode.AuthenticationFailed, error, 0);
            string stored = store.InStorage(account.Login, Path.Combine(body.argStrClientPath, body.argStrTempFileName));
            if (stored == null || !File.Exists(stored) || new FileInfo(stored).Length != body.argLngFileSize)
                return Answer(ReturnCode.FileNotFound, "The uploaded file is missing or incomplete.", 0);
            lock (store)
            {
                List<StoredVersion> versions = store.Versions().ToList();
                if (versions.Where(v => v.Login == account.Login).Sum(v => v.Size) + body.argLngFileSize > account.SpaceInBytes)
                    return Answer(ReturnCode.StorageQuotaLimited, "The account's space is used up.", 0);
                StoredVersion baseline = versions.FirstOrDefault(v => body.argIntIsDelta == 1 && v.Id == body.argLngPkRef && v.Login == account.Login);
                if (body.argIntIsDelta == 1 && baseline == null)
                    return Answer(ReturnCode.FileNotFound, "The version that the delta was built from is unknown.", 0);
                var version = new StoredVersion
                {
                    Id = versions.Count == 0 ? 1 : versions.Max(v => v.Id) + 1, Login = account.Login, System = body.argStrSystemName,
                    Folder = baseline == null ? body.argStrFilePath : baseline.Folder, Name = baseline == null ? body.argStrFileName : baseline.Name,
                    StoredPath = stored, Size = body.argLngFileSize, BaselineId = baseline == null ? -1 : baseline.Id,
                    Time = DateTime.Parse(body.argStrLastModified, CultureInfo.InvariantCulture)
                };
                File.AppendAllText(Path.Combine(store.Folder, "versions.txt"), version + Environment.NewLine);
                BackupDataService.Remove(store, account.Login, Path.Combine(version.Folder, version.Name));
                return Answer(ReturnCode.Success, string.Empty, version.Id);
            }
        }

        private static protect2Response Answer(ReturnCode code, string error, long id)
        {
            return new protect2Response { Body = new protect2ResponseBody { protect2Result = code, argStrOutErrorDesc = error, argLngBaselinePkInserted = id } };
        }
    }

    /// <summary>
    /// Lists the files that the server asks the account to upload again (reupload.txt); a file
    /// leaves the list once a version of it is protected.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class BackupDataService : IBackupDataService
    {
        private readonly Store store;

        public BackupDataService(Store store)
        {
            this.store = store;
        }

        public GetReuploadFilesResult GetReuploadFiles(GetReuploadFilesRequest request)
        {
            string error;
            if (store.Check(request.UserName, request.Password, out error) == null)
                return new GetReuploadFilesResult { Result = GetReuploadFilesResultEnum.AuthenticationFailed, Files = new ReuploadFileInfo[0] };
            lock (store)
            {
                return new GetReuploadFilesResult
                {
                    Files = Entries(store).Where(e => e.Item1.Equals(request.UserName, StringComparison.OrdinalIgnoreCase) && e.Item2.Id > request.FileId)
                        .Select(e => e.Item2).OrderBy(f => f.Id).Take(request.FilesCount).ToArray()
                };
            }
        }

        internal static void Remove(Store store, string login, string path)
        {
            string list = Path.Combine(store.Folder, "reupload.txt");
            if (File.Exists(list))
                File.WriteAllLines(list, File.ReadAllLines(list).Select(line => line.Split(new[] { '|' }, 3))
                    .Where(f => f.Length < 3 || !f[0].Equals(login, StringComparison.OrdinalIgnoreCase) || f[2] != path).Select(f => string.Join("|", f)));
        }

        private static IEnumerable<Tuple<string, ReuploadFileInfo>> Entries(Store store)
        {
            string list = Path.Combine(store.Folder, "reupload.txt");
            if (!File.Exists(list))
                return new Tuple<string, ReuploadFileInfo>[0];
            return File.ReadAllLines(list).Select(line => line.Split(new[] { '|' }, 3)).Where(f => f.Length == 3)
                .Select(f => Tuple.Create(f[0], new ReuploadFileInfo { Id = long.Parse(f[1], CultureInfo.InvariantCulture), FileName = f[2] }));
        }
    }
}
