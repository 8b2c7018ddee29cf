/*
 * Serializable auto-removing buff with no data and the fixed id AntiVirusBuff.
 */
namespace Undying.GameCharacter.Buff
{
    [System.Serializable]
    public class AntiVirusBuff : CharacterBuffBase, IAutoRemoveBuff
    {
        public override string GetBuffId() => "AntiVirusBuff";
    }
}
