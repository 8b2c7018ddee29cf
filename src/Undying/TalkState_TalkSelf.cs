namespace Undying
{
    /// <summary>
    /// The moods of an NPC's self talk, as the int relation values the auto talk priorities use.
    /// </summary>
    public static class TalkState_TalkSelf
    {
        public const int Friendly = 0;
        public const int Warning = 1;
        public const int Hostility = 2;
    }
}
