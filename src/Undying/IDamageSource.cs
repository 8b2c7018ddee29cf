namespace Undying
{
    /// <summary>
    /// What a damage came from (a weapon, a poison or an area buff), carried by the damage.
    /// </summary>
    public interface IDamageSource
    {
    }
}
