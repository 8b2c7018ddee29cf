/*
 * Serializable buff that holds an integer level and has the fixed id CantUseFoodBuff.
 */
namespace Undying.GameCharacter.Buff
{
    [System.Serializable]
    public class CantUseFoodBuff : CharacterBuffBase
    {
        public int level;
        public override string GetBuffId() => "CantUseFoodBuff";
    }
}
