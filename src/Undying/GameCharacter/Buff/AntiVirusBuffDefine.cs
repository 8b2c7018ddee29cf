/*
 * Asset defining the AntiVirus buff. Its id is set per asset in the Inspector, not fixed in code.
 */
namespace Undying.GameCharacter.Buff
{
	using UnityEngine;
	using Undying;

    [CreateAssetMenuAttribute(menuName = "Undying/Character/Buff/AntiVirusBuffDefine")]
	public class AntiVirusBuffDefine : CharacterBuffDefine<AntiVirusBuff>
	{
		[SerializeField]
		private string buffId;
		
		public override CharacterBuffBase GetBuff()
		{
			// Only the duration is copied onto the new buff.
			return new AntiVirusBuff(){ remainTime = this.duration };
		}

		public override string GetBuffId()
		{
			return buffId;
		}
	}
}
