namespace Undying
{
    /// <summary>
    /// How a weapon strikes: in reach (a hit box at the attacker) or from range (a projectile).
    /// </summary>
    public enum AttackType
    {
        Melee,
        Range
    }
}
