namespace DorbeVex.Client.Library.EventBus
{
    /// <summary>
    /// The base of the messages of the event bus; T is what a message carries.
    /// </summary>
    public class Event<T>
    {
    }
}
