/*
 * A backupset file whose path points at a delta, paired with a required, non-null DataUnit that
 * the constructor sets once and Baseline exposes read-only.
 */
using DorbeVex.Common;
using DorbeVex.Client.Library.Core.Backup;
using DorbeVex.Client.Library.Core;

namespace DorbeVex.SAgent
{
    public class DeltaFile : BackupsetFile
    {
        private DataUnit baseline;
        public DeltaFile(string path, DataUnit baseline) : base(path)
        {
            Guard.AgainstNull(baseline, "baseline");
            SetBaseline(baseline);
        }

        public DataUnit Baseline
        {
            get { return baseline; }
        }

        private void SetBaseline(DataUnit value)
        {
            baseline = value;
        }
    }
}
