/*
 * Event bus message whose payload is an informational text string.
 */
using DorbeVex.Client.Library.EventBus;

namespace DorbeVex.SAgent.Events
{
    public class Info : Event<string>
    {
    }
}
