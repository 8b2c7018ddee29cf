namespace Undying.Item
{
    /// <summary>
    /// Key of the mutable property set on a weapon coated with lethal poison.
    /// </summary>
    public static class PoisonEffectID
    {
        public const string PoisonDamage = "PoisonDamage";
    }
}
