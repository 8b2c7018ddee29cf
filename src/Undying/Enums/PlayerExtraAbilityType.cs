namespace Undying.Enums
{
    /// <summary>
    /// Extra abilities a player can pick from an option button; the member name is the button string.
    /// </summary>
    public enum PlayerExtraAbilityType
    {
        Shoot
    }
}
