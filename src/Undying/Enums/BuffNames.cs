namespace Undying.Enums
{
    /// <summary>
    /// Ids of the buffs looked up in the buff database.
    /// </summary>
    public static class BuffNames
    {
        public const string CantSofaPlayBuff = "CantSofaPlayBuff";
    }
}
