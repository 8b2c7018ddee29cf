/*
 * Defines a paralysis buff that carries a total time, and a handler asset that advances
 * attribute-change buffs on player characters. The handler adds the elapsed ticks to the buff's
 * accumulated time and looks up the buff's definition in the database. For each full update
 * interval consumed, it lowers the remaining time and adds the per-step attribute value through
 * the service matching the character's member type.
 */
using System;
using Undying.Service;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using UnityEngine;

namespace Undying.Buff
{
    [Serializable]
    public class ParalyzedBuff : CharacterBuffBase, IAutoRemoveBuff
    {
        public int totalTime;

        public override string GetBuffId() => "Paralyzed";
    }

    [Serializable]
    [CreateAssetMenu(menuName = "Undying/Character/Buff/Handler/AttributeChangeBuffHandler")]
    public class AttributeChangeBuffHandler : BuffHandlerBase
    {
        [SerializeField]
        private CharacterBuffDatabase database;

        public override void BuffUpdate(IBuffOwner buffOwner, CharacterBuffBase buff, uint ticks)
        {
            // Owners that are not player characters are left unchanged.
            if (buffOwner is PlayerCharacter character)
            {
                var memberType = character.MemberType;
                if (buff is AttributeChangeBuff attributeChangeBuff)
                {
                    attributeChangeBuff.AccumulatedTime += (int) ticks;
                    if (database.GetBuffDefine(attributeChangeBuff.buffId) is AttributeChangeBuffDefine buffDefine)
                    {
                        // The comparison is strict, so with interval 10 an accumulation of 25 runs
                        // two steps and keeps 5, while exactly 10 waits for a later update.
                        while (attributeChangeBuff.AccumulatedTime > buffDefine.updateInterval)
                        {
                            attributeChangeBuff.AccumulatedTime -= buffDefine.updateInterval;
                            attributeChangeBuff.remainTime      -= buffDefine.updateInterval;
                            var value = buffDefine.valueOfAttributeAtEachStep;
                            // Anling routes to its own service; every other member type goes to
                            // CodyService.
                            if (memberType == MemberType.Anling)
                            {
                                AnlingService.AddAttributeValue(buffDefine.attributeId, value);
                            }
                            else
                            {
                                CodyService.AddAttributeValue(buffDefine.attributeId, value);
                            }
                        }
                    }
                }
            }
        }
    }
}
