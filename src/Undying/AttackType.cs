namespace Undying
{
    public enum AttackType
    {
        Range
    }
}
