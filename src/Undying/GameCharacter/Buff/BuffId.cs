namespace Undying.GameCharacter.Buff
{
    /// <summary>
    /// Ids of buffs that code checks for by name.
    /// </summary>
    public static class BuffId
    {
        public const string Stun = "Stun";
        public const string ReduceHpUpperLimitWhenMad = "ReduceHpUpperLimitWhenMad";
    }
}
