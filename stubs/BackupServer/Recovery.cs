// Stand-in for the backup server's recovery side: lists the systems and files of the versions that
// the account protected (versions.txt) and deletes versions, all of a file's or all but its newest.
// It is not the product's server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using VALSAFEN.Contracts.BackupServer.FMS.RecoveryDataService;

namespace DorbeVex.Stubs
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class RecoveryDataService : IRecoveryDataService
    {
        private readonly Store store;

        public RecoveryDataService(Store store)
        {
            this.store = store;
        }

        public string[] GetSystems(string login, string password)
        {
            return VersionsOf(login, password).Select(v => v.System).Distinct().ToArray();
        }

        public ServerFileInfo[] GetFiles(string login, string password, string systemName)
        {
            return VersionsOf(login, password).Where(v => v.System == systemName).GroupBy(v => Tuple.Create(v.Folder, v.Name))
                .Select(file => file.OrderBy(v => v.Id).ToList())
                .Select(file => new ServerFileInfo { Folder = file[0].Folder, Name = file[0].Name, Time = file.Last().Time, Size = file.Last().Size, Versions = file.Count })
                .ToArray();
        }

        /// <summary>
        /// Without its old versions a file keeps its newest one and the versions that it is built from.
        /// </summary>
        public string DeleteVersions(string login, string password, string systemName, ServerFileInfo[] files, bool oldVersionsOnly)
        {
            string error;
            StoredAccount account = store.Check(login, password, out error);
            if (account == null)
                return error;
            lock (store)
            {
                List<StoredVersion> versions = store.Versions().ToList();
                var deleted = new List<StoredVersion>();
                foreach (ServerFileInfo file in files)
                {
                    List<StoredVersion> ofFile = versions.Where(v => v.Login == account.Login && v.System == systemName && v.Folder == file.Folder && v.Name == file.Name)
                        .OrderBy(v => v.Id).ToList();
                    for (StoredVersion kept = oldVersionsOnly ? ofFile.LastOrDefault() : null; kept != null; kept = ofFile.FirstOrDefault(v => v.Id == kept.BaselineId))
                        ofFile.Remove(kept);
                    deleted.AddRange(ofFile);
                }
                List<StoredVersion> remaining = versions.Except(deleted).ToList();
                File.WriteAllLines(Path.Combine(store.Folder, "versions.txt"), remaining.Select(v => v.ToString()));
                foreach (string stored in deleted.Select(v => v.StoredPath).Except(remaining.Select(v => v.StoredPath)))
                    File.Delete(stored);
            }
            return "OK";
        }

        private List<StoredVersion> VersionsOf(string login, string password)
        {
            string error;
            StoredAccount account = store.Check(login, password, out error);
            if (account == null)
                throw new FaultException(error);
            lock (store)
                return store.Versions().Where(v => v.Login == account.Login).ToList();
        }
    }
}
