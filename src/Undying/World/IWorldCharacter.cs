using Undying.GameCharacter.Buff;

namespace Undying.World
{
    /// <summary>
    /// A character kept in the world's save (Anling, Cody): it carries buffs between levels.
    /// </summary>
    public interface IWorldCharacter : ICharacterBuffOwner
    {
    }
}
