using DorbeVex.Client.Library.EventBus;

namespace DorbeVex.SAgent.Events
{
    /// <summary>
    /// Event bus message carrying an exception.
    /// </summary>
    public class Exception : Event<System.Exception>
    { }
}
