using Undying.Service;

namespace SF
{
    /// <summary>
    /// The framework's event entry, raising its events on the game's event bus.
    /// </summary>
    public class SEventManager
    {
        public static SEventManager Instance => PureSingleton<SEventManager>.Instance;

        public void TriggerEvent(string eventId, params object[] args)
        {
            EventService.Trigger(eventId, args);
        }
    }
}
