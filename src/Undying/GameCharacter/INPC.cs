namespace Undying.GameCharacter
{
    /// <summary>
    /// A non-player character: whether it is friendly to the player and whether it has attacked
    /// the player's side.
    /// </summary>
    public interface INPC
    {
        bool IsFriendly { get; }

        bool HasAttackUs { get; }
    }
}
