/*
 * Ties the data-unit tree to the local disk. BackupsetFile and BackupsetFolder read size, time,
 * content and children from the file system each time they are asked, so a file deleted after its
 * unit was made reads as size 0 and Exists false. A folder's children inherit its BackupOption and
 * take it as parent. BatchSizeOrderedEnumerable cuts any sequence of units into batches of a fixed
 * count, each batch ordered by size.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DorbeVex.Client.Library.Core.Backup
{
    /// <summary>
    /// A local file of the backup set.
    /// </summary>
    public class BackupsetFile : TerminalDataUnit
    {
        public BackupsetFile(string path)
            : base(System.IO.Path.GetFileName(path))
        {
            // Storing the full path means DataUnit.Path returns it as given instead of building it
            // from the parent chain.
            this.path = path;
        }

        /// <summary>
        /// The time the file had when it was last protected; its one parameter is the weak path.
        /// </summary>
        public static string GetTimeStampQuery
        {
            get { return "SELECT dat_time FROM data_unit WHERE str_weak_path = ?"; }
        }

        public string DotExtension
        {
            get { return System.IO.Path.GetExtension(path); }
        }

        /// <summary>
        /// The cached copy of this file that a later delta is built from.
        /// </summary>
        public string CachePath { get; set; }

        public override long Size
        {
            // A missing file counts 0 bytes instead of throwing, so a sum over a set with vanished
            // files still completes.
            get { return System.IO.File.Exists(path) ? new FileInfo(path).Length : 0; }
        }

        public override DateTime Time
        {
            get { return System.IO.File.GetLastWriteTime(path); }
        }

        public override Stream OpenStream()
        {
            // FileShare.ReadWrite lets the file be read while another program has it open for
            // writing.
            return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }

        public override bool Exists()
        {
            return System.IO.File.Exists(path);
        }

        public override bool CanAccess()
        {
            try
            {
                // Opening and closing the stream at once is the test. A lock, a missing file
                // (FileNotFoundException is an IOException) or missing rights give false; other
                // exceptions reach the caller.
                using (OpenStream())
                    return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        protected override DataUnit Clone(IProgressSubscriber progress)
        {
            // The clone keeps the path and BackupOption, but not the parent, ID or CachePath.
            return new BackupsetFile(path) { BackupOption = BackupOption };
        }
    }

    /// <summary>
    /// A local folder of the backup set: its files and folders are read from the disk.
    /// </summary>
    public class BackupsetFolder : ContainerDataUnit
    {
        /// <summary>
        /// The trailing separator is trimmed first so that "C:\data\" is named "data".
        /// </summary>
        public BackupsetFolder(string path)
            : base(System.IO.Path.GetFileName(path.TrimEnd(System.IO.Path.DirectorySeparatorChar)))
        {
            this.path = path;
        }

        public override IEnumerable<DataUnit> Children(bool recursive)
        {
            // A missing folder yields no children instead of letting GetDirectories throw.
            if (!Exists())
                return new DataUnit[0];
            // Children are made anew on every call, so two calls return different objects for the
            // same entries.
            IEnumerable<DataUnit> folders = Directory.GetDirectories(path).Select(folder => new BackupsetFolder(folder) { BackupOption = BackupOption, parent = this });
            IEnumerable<DataUnit> files = Directory.GetFiles(path).Select(file => new BackupsetFile(file) { BackupOption = BackupOption, parent = this });
            // Recursive order is each subfolder followed by everything below it, then this
            // folder's own files: for a folder holding subfolder S (with file f) and file g, that
            // is S, S\f, g.
            return recursive ? folders.SelectMany(folder => new[] { folder }.Concat(folder.Children(true))).Concat(files) : folders.Concat(files);
        }

        public override bool Exists()
        {
            return Directory.Exists(path);
        }

        protected override DataUnit Clone(IProgressSubscriber progress)
        {
            return new BackupsetFolder(path) { BackupOption = BackupOption };
        }
    }

    public static class BackupPackage
    {
        public static string Extension
        {
            get { return ".pkg."; }
        }
    }

    /// <summary>
    /// Takes the units in batches of a given count, each batch ordered by size, smallest first.
    /// </summary>
    public class BatchSizeOrderedEnumerable
    {
        private readonly IEnumerator<DataUnit> units;
        private readonly int batchSize;

        public BatchSizeOrderedEnumerable(IEnumerable<DataUnit> units, int batchSize)
        {
            this.units = units.GetEnumerator();
            this.batchSize = batchSize;
            // The first MoveNext happens here, so HasMoreItems already tells whether there is a
            // first unit before GetNext is called.
            HasMoreItems = this.units.MoveNext();
        }

        public bool HasMoreItems { get; private set; }

        public IEnumerable<DataUnit> GetNext()
        {
            var batch = new List<DataUnit>();
            while (HasMoreItems && batch.Count < batchSize)
            {
                // Current is taken before MoveNext, so HasMoreItems always tells whether Current
                // holds a unit not yet returned.
                batch.Add(units.Current);
                HasMoreItems = units.MoveNext();
            }
            // Sorting happens only within a batch: with batchSize 3 and sizes 5, 1, 9, 2, the
            // first call returns 1, 5, 9 and the second returns 2. A batchSize of zero or less
            // returns an empty batch and leaves HasMoreItems unchanged.
            return batch.OrderBy(unit => unit.Size).ToList();
        }
    }
}
