/*
 * Serializable buff with no data and the fixed id CantSofaPlayBuff.
 */
namespace Undying.GameCharacter.Buff
{
    [System.Serializable]
    public class CantSofaPlayBuff : CharacterBuffBase
    {
        public override string GetBuffId() => "CantSofaPlayBuff";
    }
}
