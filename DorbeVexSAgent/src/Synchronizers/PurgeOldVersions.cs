/*
 * Reconciles this machine's recovery store with the current backupsets by deleting recovery
 * entries. For refreshes recovery data and finds the recovery system named after the machine. It
 * then fills two case-insensitive path maps: recovery terminals under nodes that match backupset
 * units, and backupset terminals whose time still equals the stored dat_time. PurgeRecoveryTree
 * fully deletes recovery paths that are missing from the backupset map and deletes only old
 * versions of paths found in both. Every path helper reads recoverySystem, so they work only after
 * For has set it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using DorbeVex.Client.Library.Core;
using DorbeVex.Client.Library.Core.Delete;
using DorbeVex.Client.Library.Core.Recovery;
using DorbeVex.Client.Library.Core.User;
using DorbeVex.Common.DB;
using DorbeVex.Common.Logging;

namespace DorbeVex.SAgent.Synchronizers
{
  public class PurgeOldVersions
  {
    private readonly Account userAccount;
    /// <summary>
    /// Set in For before the trees load; FindInRecovery and both tree helpers resolve paths against
    /// it.
    /// </summary>
    private DataUnit recoverySystem;

    /// <summary>
    /// path is relative to it (i.e. it contains its name)
    /// </summary>
    protected Dictionary<String, DataUnit> backupsetTree;

    /// <summary>
    /// path is relative to it (i.e. it contains its name)
    /// </summary>
    protected Dictionary<String, DataUnit> recoveryTree;

    public PurgeOldVersions(Account account)
    {
      if (account == null)
        throw new ArgumentNullException("account");

      userAccount = account;
    }

    private static readonly ILog Log = LogManager.GetLog(MethodBase.GetCurrentMethod().DeclaringType);

    public bool For(List<DataUnit> backupset)
    {
      if (backupset == null)
        throw new ArgumentNullException("backupset");

      // An empty list returns false without refreshing recovery or touching either map.
      if (backupset.Count == 0)
        return false;

      Log.Info("Scanning {0} backupset dataunits to detect recovery changes", backupset.Count);

      RefreshRecoveryFor(userAccount);
      recoverySystem = GetRecoverySystem(Environment.MachineName);

      if (recoverySystem == null)
      {
        Log.Warn("Could not locate recovery system for machine '{0}'", Environment.MachineName);
        return false;
      }

      // Both maps are rebuilt on each call, so keys from an earlier run never reach this purge.
      backupsetTree = new Dictionary<String, DataUnit>(StringComparer.OrdinalIgnoreCase);
      recoveryTree = new Dictionary<String, DataUnit>(StringComparer.OrdinalIgnoreCase);

      LoadRecoveryAndBackupsetTrees(backupset);

      PurgeRecoveryTree();

      Log.Info("Completed");
      return true;
    }

    protected virtual void LoadRecoveryAndBackupsetTrees(IEnumerable<DataUnit> backupset)
    {
      // Holds recovery directories whose children were dropped because a terminal changed; a later
      // unit that matches such a directory, or whose parent is one, does not re-add its terminals.
      var lookedUp = new Dictionary<String, object>(StringComparer.OrdinalIgnoreCase);
      IDatabase backupsetDb = DB.Protect();

      using (var conn = backupsetDb.GetNewConnection())
      using (var stat = conn.CreateCommand())
      {
        // One prepared statement is reused for every terminal, fetching its stored dat_time by
        // weak path.
        stat.CommandText = "SELECT dat_time FROM data_unit WHERE str_weak_path = :path";

        conn.Open();
        stat.Prepare();

        foreach (var du in backupset)
        {
          var path = du.WeakPath;
          var match = FindInRecovery(path);

          if (match == null)
          {
            Log.Warn("Cannot locate '{0}'", path);
            continue;
          }

          if (!lookedUp.ContainsKey(match.WeakPath) && (match.Parent == null || !lookedUp.ContainsKey(match.Parent.WeakPath)))
            AddTerminalsToRecoveryTree(match);

          foreach (var terminal in du.WalkOnTerminals())
          {
            var terminalPath = terminal.WeakPath;

            // A time that differs from the stored dat_time means the file changed: children of its
            // recovery directory leave recoveryTree, so the purge skips all of them.
            if (terminal.Time != backupsetDb.ExecuteScalar<DateTime>(stat, terminalPath))
            {
              var directory = FindInRecovery(System.IO.Path.GetDirectoryName(terminalPath));

              if (directory != null)
              {
                if (RemoveChildrenFromRecoveryTree(directory))
                  Log.Warn("As {0} has changed, its 'parent directory' reference has been removed", terminalPath);

                var directoryPath = directory.WeakPath;

                if (!lookedUp.ContainsKey(directoryPath))
                  lookedUp.Add(directoryPath, null);
              }
            }
            else // ok it did not change
            {
              // Leading separators are trimmed so the key can be compared with recoveryTree keys,
              // e.g. \dir\a.txt becomes dir\a.txt.
              var relativePath = terminalPath.TrimStart(System.IO.Path.DirectorySeparatorChar);

              if (!backupsetTree.ContainsKey(relativePath))
                backupsetTree.Add(relativePath, terminal);
            }
          }
        }
      }
    }

    private void PurgeRecoveryTree()
    {
      String[] units;
      
      // Recovery paths with no unchanged backupset counterpart are deleted with oldVersionsOnly
      // false.
      units = recoveryTree.Keys.Except(backupsetTree.Keys, StringComparer.OrdinalIgnoreCase).ToArray();

      if (units.Length > 0)
      {
        Log.Info("{0} newly added files to configured backupsets", units.Length);
        Delete(units.Select(s => recoveryTree[s]).ToArray(), false);
      }

      // Paths present in both maps are passed with oldVersionsOnly true.
      units = recoveryTree.Keys.Intersect(backupsetTree.Keys, StringComparer.OrdinalIgnoreCase).ToArray();

      if (units.Length > 0)
      {
        Log.Info("{0} files found in both recovery/backupset", units.Length);
        Delete(units.Select(s => recoveryTree[s]).ToArray(), true);
      }
    }

    protected virtual void Delete(DataUnit[] units, bool oldVersionsOnly)
    {
      new DeleteProcessor(units).Delete(oldVersionsOnly);
    }

    private DataUnit FindInRecovery(String path)
    {
      // Builds a path under the system's name, e.g. name SRV and path data\a.txt give
      // \\SRV\data\a.txt; callers treat a null result as no match.
      return recoverySystem.FindRelativelyToMe(String.Format(@"\\{0}\{1}", recoverySystem.Name, path));
    }

    private bool RemoveChildrenFromRecoveryTree(DataUnit match)
    {
      var removed = false;

      // Returns true when at least one child was actually in recoveryTree and removed.
      foreach (var child in match.Children(false))
      {
        var relativeChild = child.RelativePathTo(recoverySystem);

        if (recoveryTree.ContainsKey(relativeChild))
        {
          recoveryTree.Remove(relativeChild);
          removed = true;
        }
      }

      return removed;
    }

    private void AddTerminalsToRecoveryTree(DataUnit match)
    {
      foreach (var terminal in match.WalkOnTerminals())
      {
        var relativePath = terminal.RelativePathTo(recoverySystem);

        // Duplicate relative paths are skipped, so the first terminal seen for a path is kept.
        if (!recoveryTree.ContainsKey(relativePath))
          recoveryTree.Add(relativePath, terminal);
      }
    }

    protected virtual DataUnit GetRecoverySystem(String machineName)
    {
      // The == comparison is case-sensitive, so the name must equal Environment.MachineName
      // exactly; null when no system matches.
      return
        new RecoveryStore(null).Systems().FirstOrDefault(s => s.Name == machineName);
    }

    protected virtual void RefreshRecoveryFor(Account acc)
    {
      RecoveryService.Refresh(acc, TimeSpan.FromSeconds(10), false);
    }
  }
}
