/*
 * Declares the hourly HP recovery buff and its asset. The buff implements IIntervalBuff on game
 * time with a fixed interval of 3600. It holds an integer amount and keeps a counter that only its
 * increment and clear methods change. The asset declares nothing and relies on
 * CharacterBuffDefine.
 */
namespace Undying.GameCharacter.Buff
{
    using System;
    using UnityEngine;
    using Undying;

    [Serializable]
    public class RecoverHpPerHourBuff: CharacterBuffBase, IIntervalBuff
    {
        public int value;

        public TimeUpdateModeType TimeUpdateMode => TimeUpdateModeType.GameTime;
        public int UpdateInterval => 3600;
        public int AccumulatedCount { get; private set; }
        public void AddOneAccumulatedCount()
        {
            AccumulatedCount += 1;
        }

        public void ClearAccumulatedCount()
        {
            AccumulatedCount = 0;
        }

        
        /// <summary>
        /// Declared so the buff can still be created without a value, since the int constructor
        /// removes the implicit one.
        /// </summary>
        public RecoverHpPerHourBuff()
        {
        }
        
        public RecoverHpPerHourBuff(int v)
        {
            value = v;
        }

        public override string GetBuffId()
        {
            return "RecoverHpPerHourBuff";
        }
    }
    
    [CreateAssetMenu(menuName = "Undying/Character/Buff/RecoverHpPerHourBuff")]
    public class RecoverHpPerHourBuffDefine: CharacterBuffDefine<RecoverHpPerHourBuff>
    {
        
    }
}
