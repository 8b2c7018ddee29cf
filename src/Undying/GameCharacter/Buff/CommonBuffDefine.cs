/*
 * Reusable asset for simple buffs. The id is chosen per asset in the Inspector, and GetBuff stamps
 * that id and the duration onto each new CommonBuff.
 */
namespace Undying.GameCharacter.Buff
{
	using UnityEngine;
	using Undying;

    [CreateAssetMenuAttribute(menuName = "Undying/Character/Buff/CommonBuffDefine")]
	public class CommonBuffDefine : CharacterBuffDefine<CommonBuff>
	{
        [SerializeField]
        private string buffId;
        public override string GetBuffId()
        {
           return buffId;
        }
        
        public override CharacterBuffBase GetBuff()
        {
            return new CommonBuff()
            {
                buffId = this.buffId,
                remainTime = this.duration
            };
        }
	}
}
