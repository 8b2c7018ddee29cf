/*
 * Serializable hunger HP-drop buff state: a float hourly amount, a fixed interval of 60, and a
 * counter that only AddOneAccumulatedCount can raise.
 */
namespace Undying.GameCharacter.Buff
{
    using System;

    [Serializable]
    public class DropHpWhenHungryBuff : CharacterBuffBase
    {
        public float dropHpPerHour;
        
        public override string GetBuffId()
        {
            return "DropHpWhenHungry";
        }

        public int UpdateInterval => 60;
        public int AccumulatedCount { get; private set; }

        public void AddOneAccumulatedCount()
        {
            AccumulatedCount += 1;
        }

    }
}
