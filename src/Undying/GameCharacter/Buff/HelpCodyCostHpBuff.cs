/*
 * Serializable buff holding an HP cost, 25 unless changed, under the id HelpCodyCostHp.
 */
namespace Undying.GameCharacter.Buff
{
    using System;
    using Undying;

    [Serializable]
    public class HelpCodyCostHpBuff: CharacterBuffBase
    {
        public int hpCost = 25;
        public override string GetBuffId()
        {
            return "HelpCodyCostHp";
        }
    }
}
