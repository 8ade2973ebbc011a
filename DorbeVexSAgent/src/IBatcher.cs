/*
 * Contract exposing a settable packet size for batched work.
 */
using DorbeVex.Common;

namespace DorbeVex.SAgent
{
  public interface IBatcher
  {
    int PacketSize { get; set; }
  }
}
