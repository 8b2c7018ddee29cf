namespace Undying
{
    public enum HealResultType
    {
        PlayerCancel,
        NoTarget,
        GetResult,
        NoEffect,
        Healed
    }
}
