using System.Collections.Generic;

namespace Undying.GameCharacter.Buff
{
    /// <summary>
    /// A buff owner that keeps its buffs in a list the buff system walks and prunes.
    /// </summary>
    public interface ICharacterBuffOwner : IBuffOwner
    {
        List<ICharacterBuff> Buffs { get; }
    }
}
