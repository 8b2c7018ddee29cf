namespace Undying
{
    /// <summary>
    /// Told when it comes into the player's sight and when it leaves it.
    /// </summary>
    public interface ISightTarget
    {
        void EnterSight();

        void ExitSight();
    }
}
