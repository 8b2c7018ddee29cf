namespace Undying
{
    /// <summary>
    /// How a medicine use ended. The attribute system answers GetResult or NoTarget for what the
    /// medicine interaction reads as Healed or NoEffect.
    /// </summary>
    public enum HealResultType
    {
        PlayerCancel,
        NoTarget,
        GetResult,
        NoEffect = NoTarget,
        Healed = GetResult
    }
}
