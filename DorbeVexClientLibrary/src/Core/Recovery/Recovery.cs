// The recovery side (the recovery cache, the recovery store and deletions on the server) is not
// part of this build yet: these types hold what the agent calls, and each call says so.
using System;
using System.Collections.Generic;
using DorbeVex.Client.Library.Core.User;

namespace DorbeVex.Client.Library.Core.Recovery
{
    public class RecoveryService
    {
        public static void Refresh(Account account, TimeSpan timeout, bool force)
        {
            throw new NotSupportedException("The recovery cache is not available yet.");
        }
    }

    public class RecoveryStore
    {
        public RecoveryStore(Account account)
        {
        }

        public IEnumerable<DataUnit> Systems()
        {
            throw new NotSupportedException("The recovery store is not available yet.");
        }
    }
}

namespace DorbeVex.Client.Library.Core.Delete
{
    public class DeleteProcessor
    {
        public DeleteProcessor(DataUnit[] units)
        {
        }

        public void Delete(bool oldVersionsOnly)
        {
            throw new NotSupportedException("Deleting on the server is not available yet.");
        }

        public static void DeleteFolder(Account account, string systemName, string logicalPath)
        {
            throw new NotSupportedException("Deleting on the server is not available yet.");
        }
    }

    public class DeleteException : Exception
    {
        public DeleteException(string message)
            : base(message)
        {
        }
    }
}
