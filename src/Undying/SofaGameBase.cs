/*
 * Sofa mini-games expose a description and game type, and may act when their game ends.
 */
using Undying.GameCharacter;
using UnityEngine;

namespace Undying
{
    public abstract class SofaGameBase
    {
        public abstract string Description { get; }
        public abstract SofaGameType GameType { get; }

        public virtual void OnGameEnd()
        {
        }
    }
}
