/*
 * Contract for a file cache: create entries from a resumable job and a baseline file, confirm them
 * per cloud file, look up a cached path and cloudPk by baseline path, remove entries and clean up.
 */
using System;
using System.Collections.Concurrent;
using DorbeVex.Client.Library.Core.Backup;
using DorbeVex.Common;
using DorbeVex.Common.DB;
using DorbeVex.SysUtil;

namespace DorbeVex.SAgent
{
  public interface ICacheRepository
  {
    bool ConfirmCache(CloudFile cloudFile);
    void CreateCache(IResumable resumable, BackupsetFile baseline);
    void Remove(String originalFilepath);
    Boolean TryLoadCachedPath(String baselinePath, out String cachedPath, out String cloudPk);
    void Cleanup();
  }
}
