namespace Undying.GameCharacter.Buff
{
    /// <summary>
    /// Marks a buff whose remaining time counts down and which is removed when it reaches zero.
    /// </summary>
    public interface IAutoRemoveBuff
    {
    }
}
