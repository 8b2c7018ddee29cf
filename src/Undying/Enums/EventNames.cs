namespace Undying.Enums
{
    /// <summary>
    /// Ids of the events raised and listened to through EventService.
    /// </summary>
    public static class EventNames
    {
        public const string BeAttack = "BeAttack";
        public const string CodyCallAnling = "CodyCallAnling";
    }
}
