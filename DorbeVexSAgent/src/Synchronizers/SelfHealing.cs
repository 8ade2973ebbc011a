/*
 * Runs a one-time repair per account, guarded by a marker file named after the login in the common
 * application data folder. Heal counts backupset rows whose ptr_backupset points to a backupset
 * that no longer exists. If there are any, it refreshes recovery data and rewrites those rows'
 * dat_time in pages. The marker is created only after healing returns, so an exception leaves it
 * absent and the next Heal call tries again.
 */
using System;
using System.IO;
using System.Reflection;
using DorbeVex.Client.Library.Core.Recovery;
using DorbeVex.Client.Library.Core.User;
using DorbeVex.Client.Library.Repositories.Infrastructure;
using DorbeVex.Common;
using DorbeVex.Common.DB;
using DorbeVex.Common.Logging;

namespace DorbeVex.SAgent.Synchronizers
{
  public class SelfHealing
  {
    private IDatabase backupsetDB;
    private IDatabase recoveryDB;

    private readonly Account userAccount;
    private readonly String markerPath;

    public SelfHealing(Account account)
    {
      if (account == null)
        throw new ArgumentNullException("account");

      userAccount = account;
      markerPath = Path.Combine(ApplicationSettings.CommonApplicationDataFolder, account.Login + "_Last_Self_Healing");
    }

    private static readonly ILog Log = LogManager.GetLog(MethodBase.GetCurrentMethod().DeclaringType);

    public bool IsHealed
    {
      get { return File.Exists(markerPath); }
    }

    public void Heal()
    {
      if (IsHealed)
        return;

      backupsetDB = ProtectTables.Ensure(DB.Protect());
      recoveryDB = DB.Recover();

      // Rows pointing to a backupset id absent from the backupset table are the ones that need
      // repair; null pointers are excluded.
      var vssMissingCount = backupsetDB.ExecuteScalar<long>("select count(*) from data_unit where ptr_backupset is not null and ptr_backupset NOT IN (select id_backupset from backupset)");
      Log.Info("Self-healing {0}: found {1} file backups that require self-healing", userAccount.Login, vssMissingCount);

      if (vssMissingCount > 0)
      {
        RecoveryService.Refresh(userAccount, TimeSpan.FromSeconds(10), true);
        HealOutOfVssEntries();
      }

      // Written even when nothing needed healing, so the count query runs only once per account.
      File.Create(markerPath).Dispose();
    }

    private void HealOutOfVssEntries()
    {
      const int pageSize = 5000;
      // Starts at -1 so the first pass uses offset 0; later passes use 5000, 10000 and so on,
      // until a page returns no rows.
      long page = -1;

      while (true)
      {
        if (page < 0)
          page = 0;
        else
          page += pageSize;

        // The LIMIT clause is offset, count, so each query reads at most 5000 rows from the
        // current offset.
        var outOfVssEntries = backupsetDB.ExecuteQuery(String.Format("select id_data_unit, str_abs_path from data_unit where ptr_backupset is not null and ptr_backupset NOT IN (select id_backupset from backupset) limit {0}, 5000", page));

        if (outOfVssEntries.Count == 0)
          break;

        using (var recoveryConn = recoveryDB.GetNewConnection())
        using (var recoveryStat = recoveryConn.CreateCommand())
        {
          recoveryStat.CommandText = "SELECT dat_time FROM data_unit WHERE str_name = @name AND str_path = @path";

          recoveryConn.Open();
          recoveryStat.Prepare();

          using (var backupsetConn = backupsetDB.GetNewConnection())
          using (backupsetDB.ExecuteInBulk(backupsetConn))
          using (var backupsetStat = backupsetConn.CreateCommand())
          {
            backupsetStat.CommandText = "UPDATE data_unit SET dat_time = @time WHERE str_abs_path = @path";
            backupsetStat.Prepare();

            var healed = 0;
            var matchedUnchanged = 0;

            foreach (var row in outOfVssEntries)
            {
              var file = row["str_abs_path"].ToString();

              // Files no longer on disk have no write time to compare, so they are skipped.
              if (!File.Exists(file))
                continue;

              // The path is split at the last separator into a directory and a name, matching
              // recovery's str_path and str_name columns; a path with no separator is skipped.
              var separatorIndex = file.LastIndexOf(Path.DirectorySeparatorChar);

              if (separatorIndex < 0)
                continue;

              var name = file.Substring(separatorIndex + 1);
              var path = file.Substring(0, separatorIndex);

              var recoveryTime = recoveryDB.ExecuteScalar<DateTime>(recoveryStat, name, path);
              var fileTime = new FileInfo(file).LastWriteTime;
              // One minute of slack: a file last written at 10:00:00 gives 09:59:00, so a recovery
              // time of 09:59:30 heals the row, while 09:58:00 counts as unchanged.
              var deltaTime = fileTime.AddMinutes(-1);

              if (recoveryTime > deltaTime)
              {
                healed++;
                // Sets the backupset row's dat_time to the file's current write time.
                backupsetDB.ExecuteNonQuery(backupsetStat, fileTime, file);
              }
              else
                matchedUnchanged++;
            }

            Log.Info("Self-healing: healed {0} entries, matched+unchanged {1} entries", healed, matchedUnchanged);
          }
        }
      }
    }
  }
}
