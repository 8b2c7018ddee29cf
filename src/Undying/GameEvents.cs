namespace Undying
{
    /// <summary>
    /// Names of the game events raised on the event bus.
    /// </summary>
    public static class GameEvents
    {
        public const string AttackSuccess = "AttackSuccess";
        public const string Reassure = "Reassure";
        public const string Sleep = "Sleep";
        public const string MadStart = "MadStart";
        public const string MadEnd = "MadEnd";
        public const string WeakStart = "WeakStart";
        public const string FirstEnterLevelNormal = "FirstEnterLevelNormal";
        public const string WakeUp = "WakeUp";
    }
}
