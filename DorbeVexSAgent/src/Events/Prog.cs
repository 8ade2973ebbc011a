/*
 * Holds a progress pair: the amount reached so far out of a total.
 */
using DorbeVex.Client.Library.Core.File;
using DorbeVex.Client.Library.Core.User;
using DorbeVex.Common;
using DorbeVex.Common.Command;

namespace DorbeVex.SAgent.Events
{
  public struct Prog
  {
    public long current;
    public long total;
  
  }
}
