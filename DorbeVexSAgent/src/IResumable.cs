/*
 * Contract for work that can be paused, resumed or cancelled, and that reports its state.
 */
namespace DorbeVex.SAgent
{
  public interface IResumable
  {
    bool IsCanceled { get; }
    bool IsPaused { get; }
    void Resume();
    void Pause();
    void Cancel();
  }
}
