/*
 * Event bus message whose payload is an error text string.
 */
using DorbeVex.Client.Library.EventBus;

namespace DorbeVex.SAgent.Events
{
    public class Error : Event<string>
    {
    }
}
