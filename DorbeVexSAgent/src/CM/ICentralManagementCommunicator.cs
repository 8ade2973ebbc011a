/*
 * Contract for starting, stopping and sending typed events to central management.
 */
using VALSAFEN.Contracts.CentralManagement.DataContracts;

namespace DorbeVex.SAgent.CM
{
  public interface ICentralManagementCommunicator
  {
    void Start();
    void Stop();
    void SendEvent(EventType type);
  }
}
