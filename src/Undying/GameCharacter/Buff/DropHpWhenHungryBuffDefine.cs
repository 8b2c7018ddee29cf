/*
 * Asset defining the DropHpWhenHungry buff with the same fixed id as the buff. It creates each
 * buff with the asset's duration.
 */
namespace Undying.GameCharacter.Buff
{
    using UnityEngine;
    using Undying;

    [CreateAssetMenu(menuName = "Undying/Character/Buff/DropHpWhenHungryBuffDefine")]
    public class DropHpWhenHungryBuffDefine : CharacterBuffDefine<DropHpWhenHungryBuff>
    {
        public override string GetBuffId()
        {
            return "DropHpWhenHungry";
        }

        public override CharacterBuffBase GetBuff()
        {
            // A new instance is made per call.
            return new DropHpWhenHungryBuff()
            {
                remainTime = this.duration
            };
        }
    }
}
