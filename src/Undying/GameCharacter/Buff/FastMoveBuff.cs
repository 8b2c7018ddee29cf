/*
 * Serializable buff with no data of its own, identified as FastMoveBuff.
 */
namespace Undying.GameCharacter.Buff
{
    using System;
    using Undying;

    [Serializable]
    public class FastMoveBuff: CharacterBuffBase
    {
        public override string GetBuffId()
        {
            return "FastMoveBuff";
        }
    }
}
