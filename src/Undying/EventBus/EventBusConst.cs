namespace Undying.EventBus
{
    /// <summary>
    /// Names of the events raised on the event bus.
    /// </summary>
    public static class EventBusConst
    {
        public const string MainCharacterZombieKill = "MainCharacterZombieKill";
        public const string MainCharacterGodGuyKill = "MainCharacterGodGuyKill";
        public const string MainCharacterBadGuyKill = "MainCharacterBadGuyKill";
    }
}
