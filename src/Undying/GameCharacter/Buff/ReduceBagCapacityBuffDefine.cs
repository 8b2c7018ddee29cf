/*
 * Asset creating ReduceBagCapacityBuff instances timed by the asset's duration. It leaves
 * GetBuffId to the inherited implementation.
 */
namespace Undying.GameCharacter.Buff
{
    using UnityEngine;
    using Undying;

    [CreateAssetMenu(menuName = "Undying/Character/Buff/ReduceBagCapacityBuffDefine")]
    public class ReduceBagCapacityBuffDefine: CharacterBuffDefine<ReduceBagCapacityBuff>
    {
        public override CharacterBuffBase GetBuff()
        {
            return new ReduceBagCapacityBuff()
            {
                remainTime = this.duration
            };
        }
    }
}
