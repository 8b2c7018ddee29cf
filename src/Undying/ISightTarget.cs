namespace Undying
{
    /// <summary>
    /// Told by the sight system when it comes into the player's sight, while it stays there, when
    /// it leaves, and how far away it is.
    /// </summary>
    public interface ISightTarget
    {
        bool InSight { get; }

        void EnterSight();

        void SightUpdate();

        void ExitSight();

        void OnDistanceChanged(int distance);
    }
}
