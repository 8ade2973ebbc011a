/*
 * Keeps per-account copies of files together with their server keys. CreateCache copies a file to
 * a uniquely named file in the account's cache folder and records it as pending under the file's
 * path. ConfirmCache then moves that copy into the cache table with the server key, replacing any
 * earlier confirmed copy. TryLoadCachedPath reads that table, Remove drops a path's copies of both
 * kinds, and Cleanup deletes whatever is still pending.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using DorbeVex.Client.Library.Core.Backup;
using DorbeVex.Client.Library.Core.User;
using DorbeVex.Common;
using DorbeVex.Common.DB;

namespace DorbeVex.SAgent
{
    /// <summary>
    /// Copies of uploaded files that later deltas are built from, in the account's cache folder.
    /// A copy is made before its file is uploaded and kept, with the key the server gave the file,
    /// once the upload is committed; copies that are never confirmed are dropped.
    /// </summary>
    public class CacheRepository : ICacheRepository
    {
        private readonly ConcurrentDictionary<string, string> pending = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly string folder;

        public CacheRepository(Account account)
        {
            folder = Path.Combine(ApplicationSettings.CacheFolderDefault, account.Login);
            // str_path is the primary key, so each path has at most one confirmed copy;
            // ConfirmCache deletes the old row before inserting the new one.
            Database.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS cache (str_path TEXT PRIMARY KEY COLLATE NOCASE, str_cache_path TEXT, int_pk INTEGER)");
        }

        private static IDatabase Database
        {
            get { return DB.Protect(); }
        }

        public void CreateCache(IResumable resumable, BackupsetFile baseline)
        {
            if (resumable.IsCanceled)
                return;
            Directory.CreateDirectory(folder);
            // The N format gives 32 hex digits without hyphens, so copies of files that share a
            // name do not collide.
            string cachePath = Path.Combine(folder, Guid.NewGuid().ToString("N"));
            using (Stream source = baseline.OpenStream())
            using (Stream copy = File.Create(cachePath))
                source.CopyTo(copy);
            string old;
            // A copy made earlier for the same path and not yet confirmed is deleted, so only the
            // newest one can be confirmed.
            if (pending.TryGetValue(baseline.WeakPath, out old))
                DeleteFile(old);
            pending[baseline.WeakPath] = cachePath;
            baseline.CachePath = cachePath;
        }

        /// <summary>
        /// Keeps the copy of the committed file with the server's key, in place of an older one.
        /// </summary>
        public bool ConfirmCache(CloudFile cloudFile)
        {
            var baseline = (BackupsetFile)cloudFile.Baseline;
            string cachePath;
            pending.TryRemove(baseline.WeakPath, out cachePath);
            // No match means a later CreateCache replaced the copy or none was made; a null path
            // fails File.Exists, so the confirmed row is left as it was.
            if (cachePath != baseline.CachePath || !File.Exists(cachePath))
                return false;
            RemoveConfirmed(baseline.WeakPath);
            Database.ExecuteNonQuery("INSERT INTO cache (str_path, str_cache_path, int_pk) VALUES (?, ?, ?)", baseline.WeakPath, cachePath, cloudFile.ID);
            return true;
        }

        public void Remove(string originalFilepath)
        {
            string cachePath;
            if (pending.TryRemove(originalFilepath, out cachePath))
                DeleteFile(cachePath);
            RemoveConfirmed(originalFilepath);
        }

        public bool TryLoadCachedPath(string baselinePath, out string cachedPath, out string cloudPk)
        {
            DatabaseRow row = Database.ExecuteQueryOne("SELECT str_cache_path, int_pk FROM cache WHERE str_path = ?", baselinePath);
            cachedPath = row == null ? null : row.As<string>("str_cache_path");
            // A row whose file is gone still fills both outs: with int_pk 42 the call returns
            // false, with cachedPath set and cloudPk "42".
            cloudPk = row == null ? null : row.As<long>("int_pk").ToString();
            return row != null && File.Exists(cachedPath);
        }

        /// <summary>
        /// Drops the copies that were never confirmed.
        /// </summary>
        public void Cleanup()
        {
            // Keys is a snapshot, and TryRemove skips any path that ConfirmCache or Remove took
            // out in the meantime.
            foreach (string path in pending.Keys)
            {
                string cachePath;
                if (pending.TryRemove(path, out cachePath))
                    DeleteFile(cachePath);
            }
        }

        private void RemoveConfirmed(string path)
        {
            DatabaseRow row = Database.ExecuteQueryOne("SELECT str_cache_path FROM cache WHERE str_path = ?", path);
            if (row == null)
                return;
            DeleteFile(row.As<string>("str_cache_path"));
            Database.ExecuteNonQuery("DELETE FROM cache WHERE str_path = ?", path);
        }

        private static void DeleteFile(string path)
        {
            if (path != null && File.Exists(path))
                File.Delete(path);
        }
    }
}
