namespace Undying
{
    /// <summary>
    /// The attack target a hurt box belongs to; a hit on the box counts only while it is active.
    /// </summary>
    public interface IHurtBoxOwner : IAttackTarget
    {
        bool IsActive { get; }
    }
}
