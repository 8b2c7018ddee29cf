namespace Undying
{
    /// <summary>
    /// The height an attack hits at.
    /// </summary>
    public enum AtkTargetHeight
    {
        NormalHit,
        AttackDown,
        Ground,
    }
}
