/*
 * Event bus message whose payload is a Prog value.
 */
using DorbeVex.Client.Library.EventBus;

namespace DorbeVex.SAgent.Events
{
    public class Progress : Event<Prog>
    {
    }
}
