using DorbeVex.Client.Library.EventBus;

namespace DorbeVex.SAgent.Events
{
    /// <summary>
    /// This Exception resolves to this class itself, not System.Exception, so the payload is of
    /// this event type.
    /// </summary>
    public class Exception : Event<Exception>
    { }
}
