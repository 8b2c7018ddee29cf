/*
 * Serializable state for the rain HP-drop buff. It holds an hourly amount (default 3), a fixed
 * interval of 60, and a counter that only AddOneAccumulatedCount raises.
 */
namespace Undying.GameCharacter.Buff
{
    using System;
    using Undying;

    [Serializable]
    public class DropHpInRainBuff: CharacterBuffBase
    {
        public int hpDropPerHour = 3;
        
        public override string GetBuffId()
        {
            return "DropHpInRainBuff";
        }

        public int UpdateInterval => 60;
        public int AccumulatedCount { get; private set; }

        public void AddOneAccumulatedCount()
        {
            AccumulatedCount += 1;
        }
    }
}
