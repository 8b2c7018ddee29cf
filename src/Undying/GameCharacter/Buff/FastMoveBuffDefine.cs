/*
 * Asset that creates FastMoveBuff instances carrying the asset's duration. GetBuffId is left to
 * the base class.
 */
namespace Undying.GameCharacter.Buff
{
    using UnityEngine;
    using Undying;

    [CreateAssetMenu(menuName = "Undying/Character/Buff/FastMoveBuffDefine")]
    public class FastMoveBuffDefine: CharacterBuffDefine<FastMoveBuff>
    {
        public override CharacterBuffBase GetBuff()
        {
            return new FastMoveBuff()
            {
                remainTime = this.duration,
            };
        }
    }
}
