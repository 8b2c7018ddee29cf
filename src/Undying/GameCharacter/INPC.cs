namespace Undying.GameCharacter
{
    /// <summary>
    /// A non-player character; it remembers whether it has attacked the player's family.
    /// </summary>
    public interface INPC
    {
        bool HasAttackUs { get; }
    }
}
