namespace Undying
{
    /// <summary>
    /// A character that fights and locks on to targets.
    /// </summary>
    public interface IFightable
    {
        IAimTarget GetLockOnTarget();
    }
}
