namespace Undying.EventBus
{
    /// <summary>
    /// A listener of typed events, kept by the event bus under its event type; IEventListener&lt;T&gt;
    /// is the form that handles an event body.
    /// </summary>
    public interface IEventListener
    {
    }
}
