using System;
using DorbeVex.Client.Library.Core;
using DorbeVex.Common;

namespace DorbeVex.Common.Shared.Filters
{
    /// <summary>
    /// Chooses what of a backup set is uploaded. The unit is null when it is a single file.
    /// </summary>
    public interface ISelectionPredicate
    {
        bool IsSelected(ContainerDataUnit unit);
        bool IsSupportedFileForBackup(string dotExtension);
    }

    /// <summary>
    /// The files that the server asks for again: all of them.
    /// </summary>
    public class ReuploadFilter : ISelectionPredicate
    {
        public bool IsSelected(ContainerDataUnit unit)
        {
            return true;
        }

        public bool IsSupportedFileForBackup(string dotExtension)
        {
            return true;
        }
    }

    /// <summary>
    /// The system-state backup: only the units saved for it.
    /// </summary>
    public class SystemStateFilter : ISelectionPredicate
    {
        public bool IsSelected(ContainerDataUnit unit)
        {
            return unit == null || unit.BackupOption.Has(BackupOption.StateOfSystem);
        }

        public bool IsSupportedFileForBackup(string dotExtension)
        {
            return true;
        }
    }

    /// <summary>
    /// The backup set and the smart scanner's files, less the folders the program itself writes
    /// while it backs up (its data folder and the account's temporary folder) and temporary files.
    /// </summary>
    public class SmartScannerFilter : ISelectionPredicate
    {
        private readonly string[] ownFolders;

        public SmartScannerFilter(string login)
        {
            ownFolders = new[] { ApplicationSettings.CommonApplicationDataFolder, UserSettings.Load(login).FolderTemp };
        }

        public bool IsSelected(ContainerDataUnit unit)
        {
            return unit == null || Array.TrueForAll(ownFolders, folder => !unit.WeakPath.StartsWith(folder, StringComparison.OrdinalIgnoreCase));
        }

        public bool IsSupportedFileForBackup(string dotExtension)
        {
            return !".tmp".Equals(dotExtension, StringComparison.OrdinalIgnoreCase);
        }
    }
}
