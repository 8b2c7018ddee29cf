using UnityEngine;

namespace Undying.GameCharacter
{
    /// <summary>
    /// Anything alive that walks the world: players, partners, enemies and NPCs.
    /// </summary>
    public interface ICharacter
    {
        Transform GetTransform();
        CharacterType CharacterType { get; }
        bool Dead { get; }
        Vector3 Position { get; }
        int Hp { get; }
        bool IsTrapped { get; }
    }
}
