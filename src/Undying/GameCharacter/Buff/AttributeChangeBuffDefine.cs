/*
 * Asset for an attribute-changing buff whose public fields are edited in the Inspector. GetBuff
 * passes buffId and duration to the new AttributeChangeBuff.
 */
namespace Undying.GameCharacter.Buff
{
	using UnityEngine;
	using Undying;

    [System.Serializable]
    [CreateAssetMenuAttribute(menuName = "Undying/Character/AttributeChangeBuffDefine")]
	public class AttributeChangeBuffDefine : CharacterBuffDefine<AttributeChangeBuff>
	{
        public string buffId;
        public string attributeId;
        public float valueOfAttributeAtEachStep = 1;
        public int updateInterval = 60;
        /// <summary>
        /// Each call builds a separate buff, so buffs made from one asset share no state.
        /// </summary>
        public override CharacterBuffBase GetBuff()
        {
            return new AttributeChangeBuff(){buffId = this.buffId, remainTime = this.duration};
        }

        public override string GetBuffId()
        {
            return buffId;
        }
	}
}
