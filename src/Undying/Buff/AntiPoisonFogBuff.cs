/*
 * Defines the anti-poison-fog character buff and the asset that creates it. Each GetBuff call
 * returns a new buff whose remaining time starts at the asset's duration, and both classes report
 * the same buff id.
 */
using System;
using Undying.GameCharacter.Buff;
using UnityEngine;

namespace Undying.Buff
{
    [Serializable]
    public class AntiPoisonFogBuff : CharacterBuffBase, IAutoRemoveBuff
    {
        public override string GetBuffId()
        {
            return "AntiPoisonFog";
        }
    }

    [CreateAssetMenu(menuName = "Undying/Character/Buff/AntiPoisonFogBuffDefine")]
    public class AntiPoisonFogBuffDefine : CharacterBuffDefine<AntiPoisonFogBuff>
    {
        public override string GetBuffId()
        {
            return "AntiPoisonFog";
        }

        public override CharacterBuffBase GetBuff()
        {
            return new AntiPoisonFogBuff
            {
                remainTime = duration
            };
        }
    }
}
