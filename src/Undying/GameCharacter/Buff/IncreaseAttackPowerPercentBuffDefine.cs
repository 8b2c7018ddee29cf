/*
 * Declares the percent attack-power buff and its asset. The buff implements IAutoRemoveBuff and
 * stores a float value. The asset supplies a matching id and inherits GetBuff from
 * CharacterBuffDefine.
 */
namespace Undying.GameCharacter.Buff
{
    using System;
    using UnityEngine;
    using Undying;

    [Serializable]
    public class IncreaseAttackPowerPercentBuff: CharacterBuffBase, IAutoRemoveBuff
    {
        public float value;

        /// <summary>
        /// Needed because declaring the float constructor removes the implicit parameterless one.
        /// </summary>
        public IncreaseAttackPowerPercentBuff()
        {
        }
        
        public IncreaseAttackPowerPercentBuff(float v)
        {
            value = v;
        }

        public override string GetBuffId()
        {
            return "IncreaseAttackPowerPercent";
        }
    }
    
    [CreateAssetMenu(menuName = "Undying/Character/Buff/IncreaseAttackPowerPercentBuff")]
    public class IncreaseAttackPowerPercentBuffDefine: CharacterBuffDefine<IncreaseAttackPowerPercentBuff>
    {
        public override string GetBuffId()
        {
            return "IncreaseAttackPowerPercent";
        }
    }
}
