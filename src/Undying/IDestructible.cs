namespace Undying
{
    /// <summary>
    /// A target that is destroyed when its durability runs out, giving experience to whoever
    /// destroys it.
    /// </summary>
    public interface IDestructible
    {
        bool Destructed { get; }

        bool CanBeAttackWhenDestructed { get; }

        float DestroyExp { get; }
    }
}
