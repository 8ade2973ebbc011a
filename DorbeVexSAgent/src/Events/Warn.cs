/*
 * Event bus message whose payload is a warning text string.
 */
using DorbeVex.Client.Library.EventBus;

namespace DorbeVex.SAgent.Events
{
    public class Warn : Event<string>
    {
    }
}
