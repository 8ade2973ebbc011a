/*
 * Defines the tree that backup and recovery both walk. DataUnit nodes build their path lazily,
 * ContainerDataUnit nodes hold an in-memory child list, and TerminalDataUnit nodes are leaves;
 * BackupOption flags are copied onto units. Subclasses supply Exists and Clone and may override
 * Children, Size, Time and OpenStream, and Crc32 and WalkOnTerminals work over whatever they
 * supply. Parent links are set by Add or by subclasses and cleared by Delete. Temporary folders
 * live under TempFolders.Root, one per login, and a single shared TempFolders deletes the whole
 * root on Cleanup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DorbeVex.Common;
using DorbeVex.SAgent.Contracts;

namespace DorbeVex.Client.Library.Core
{
    /// <summary>
    /// What a unit of the backup set is backed up for, and how.
    /// </summary>
    [Flags]
    public enum BackupOption
    {
        None = 0,
        AllDrive = 1,
        StateOfSystem = 2,
        SmartScanner = 4,
        PurgeOldVersions = 8,
        ReuploadQueueJob = 16,
        Rehash = 32,
        NoCache = 64,
        IgnoreQuota = 128,
        /// <summary>
        /// Everything combines only the first three flags; the others must be added on their own.
        /// </summary>
        Everything = AllDrive | StateOfSystem | SmartScanner
    }

    public static class BackupOptionExtensions
    {
        public static bool Has(this BackupOption option, BackupOption value)
        {
            // Every bit of value must be set, so AllDrive.Has(Everything) is false, and Has(None)
            // is always true because x & 0 equals 0.
            return (option & value) == value;
        }
    }

    public interface IProgressSubscriber
    {
        bool IsEnabled();
        void Enable(bool isEnabled);
        void Progress(DataUnit unit, string action, long progress, long total);
        void Notify(string message, MessageType type);
    }

    /// <summary>
    /// Temporary resources that a run leaves behind.
    /// </summary>
    public interface IResourceProvider
    {
        void Cleanup();
    }

    public class DataUnitVersion
    {
    }

    /// <summary>
    /// The temporary folders of the accounts (<see cref="UserSettings.FolderTemp"/>); cleaning up
    /// deletes what is left in them.
    /// </summary>
    public class TempFolders : IResourceProvider
    {
        public static readonly string Root = System.IO.Path.Combine(ApplicationSettings.TempFolderDefault, ApplicationSettings.ApplicationName);

        public void Cleanup()
        {
            // The existence check means a run that made no temporary files does not throw;
            // deleting Root removes the temporary folders of every account at once.
            if (Directory.Exists(Root))
                Directory.Delete(Root, true);
        }
    }

    public class UserSettings
    {
        public static UserSettings Load(string login)
        {
            // The folder is only named here, as Root\login, not created.
            return new UserSettings { FolderTemp = System.IO.Path.Combine(TempFolders.Root, login) };
        }

        public string FolderTemp { get; private set; }
    }

    /// <summary>
    /// A node of a tree of files and folders: local ones, or the ones built on the server.
    /// Delete releases the unit from its tree; it never deletes a local file.
    /// </summary>
    public abstract class DataUnit
    {
        protected const string CloneName = "clone_";
        protected const string CompressType = ".zip";
        /// <summary>
        /// One instance is shared by every unit, so each unit's ResourceProvider cleans the same
        /// root.
        /// </summary>
        private static readonly IResourceProvider resources = new TempFolders();

        protected string name;
        protected string path;
        protected internal DataUnit parent;
        /// <summary>
        /// This backs the default Size only; BackupsetFile overrides Size and never uses it.
        /// </summary>
        private long size;

        protected DataUnit(string name)
        {
            this.name = name;
        }

        public virtual string Name
        {
            get { return name; }
        }

        public virtual string Path
        {
            get
            {
                // The path is built once and then stored, so a later change of parent or a Delete
                // does not change it. Because BuildPath reads parent.Path, each ancestor stores
                // its own path too.
                if (string.IsNullOrEmpty(path))
                {
                    var builder = new StringBuilder();
                    BuildPath(builder);
                    path = builder.ToString();
                }
                return path;
            }
        }

        public virtual string WeakPath
        {
            get { return Path; }
        }

        public virtual DataUnit Parent
        {
            get { return parent; }
        }

        public virtual long Size
        {
            get { return size; }
            set { size = value; }
        }

        /// <summary>
        /// The last write time; a unit that is not a file has none.
        /// </summary>
        public virtual DateTime Time
        {
            get { return DateTime.MinValue; }
        }

        public long ID { get; set; }

        public BackupOption BackupOption { get; set; }

        public IResourceProvider ResourceProvider
        {
            get { return resources; }
        }

        public virtual int VersionsCount
        {
            // With the default Versions, the count is only ever 0 or 1.
            get { return Versions.Length; }
        }

        public virtual DataUnitVersion Version { get; set; }

        public virtual DataUnitVersion[] Versions
        {
            get { return Version == null ? new DataUnitVersion[0] : new[] { Version }; }
        }

        public virtual string Crc32()
        {
            var crc = new CRC32();
            // Passing a null buffer only resets the running state.
            crc.BeginCrc(null, 0);
            // The default OpenStream throws NotSupportedException, so Crc32 works only on units
            // that override it, such as BackupsetFile. The file is read in 81920-byte chunks and
            // the stream is closed before the result is read.
            using (Stream stream = OpenStream())
            {
                var buffer = new byte[81920];
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    crc.ContinueCrc(buffer, read);
            }
            return crc.CurrentCrc;
        }

        public virtual Stream OpenStream()
        {
            throw new NotSupportedException(Name + " has no content of its own.");
        }

        public void Delete()
        {
            Delete(false);
        }

        public virtual void Delete(bool recursive)
        {
            if (recursive)
            {
                // ToList reads the children once, before any of them is released, and each child
                // releases its own children first.
                foreach (DataUnit child in Children(false).ToList())
                    child.Delete(true);
            }
            // Only the parent link is cleared; nothing is touched on disk or on the server.
            parent = null;
        }

        protected abstract DataUnit Clone(IProgressSubscriber progress);

        public abstract bool Exists();

        /// <summary>
        /// By default, access means existence; BackupsetFile overrides this to actually open the
        /// file.
        /// </summary>
        public virtual bool CanAccess()
        {
            return Exists();
        }

        protected virtual void BuildPath(StringBuilder builder)
        {
            // A unit without a parent yields just its name; each ancestor adds its path and a
            // separator, so "C:" with child "a" gives "C:\a".
            if (parent != null)
                builder.Append(parent.Path).Append(System.IO.Path.DirectorySeparatorChar);
            builder.Append(name);
        }

        public virtual IEnumerable<DataUnit> Children(bool recursive)
        {
            return new DataUnit[0];
        }

        public IEnumerable<DataUnit> WalkOnTerminals()
        {
            if (this is TerminalDataUnit)
                return new[] { this };
            // A leaf yields itself; a container yields only the leaves among all its descendants,
            // so an empty folder yields nothing.
            return Children(true).Where(unit => unit is TerminalDataUnit);
        }

        /// <summary>
        /// The path below the root, without leading separators; the whole path when the unit is not below it.
        /// </summary>
        public string RelativePathTo(DataUnit root)
        {
            // The prefix is compared ignoring case: with root "C:\data", the unit
            // "C:\data\docs\f.txt" gives "docs\f.txt" once the leading separator is trimmed.
            string relative = Path.StartsWith(root.Path, StringComparison.OrdinalIgnoreCase) ? Path.Substring(root.Path.Length) : Path;
            return relative.TrimStart('\\', '/');
        }

        /// <summary>
        /// Finds the unit at "\\name\path" below this unit, name by name; null when there is none.
        /// </summary>
        public DataUnit FindRelativelyToMe(string path)
        {
            string[] names = path.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            // The first segment must be this unit's own name: on a unit named "data",
            // "\data\docs\f.txt" looks for docs, then f.txt. An empty path gives null.
            if (names.Length == 0 || !names[0].Equals(Name, StringComparison.OrdinalIgnoreCase))
                return null;
            DataUnit unit = this;
            foreach (string childName in names.Skip(1))
            {
                // Each step calls Children(false), which for a BackupsetFolder lists the disk
                // again; when names repeat, the first match wins.
                unit = unit.Children(false).FirstOrDefault(child => child.Name.Equals(childName, StringComparison.OrdinalIgnoreCase));
                if (unit == null)
                    return null;
            }
            return unit;
        }
    }

    public abstract class ContainerDataUnit : DataUnit
    {
        private readonly List<DataUnit> children = new List<DataUnit>();

        protected ContainerDataUnit(string name)
            : base(name)
        {
        }

        public virtual DataUnit Add(DataUnit child, IProgressSubscriber progress = null)
        {
            // Add sets the parent link and appends, with no check for a child of the same name.
            child.parent = this;
            children.Add(child);
            return child;
        }

        public override IEnumerable<DataUnit> Children(bool recursive)
        {
            // Recursive order is depth-first, each child followed by its descendants. The
            // non-recursive call returns a copy, so a caller can add children while iterating over
            // it.
            return recursive ? children.SelectMany(child => new[] { child }.Concat(child.Children(true))) : children.ToArray();
        }
    }

    public abstract class TerminalDataUnit : DataUnit
    {
        protected TerminalDataUnit(string name)
            : base(name)
        {
        }
    }
}
