/*
 * Asset that configures an area-damage buff. Its serialized Inspector fields are copied one for
 * one into each new AreaDamageBuff, with updateInterval converted from uint to int.
 */
namespace Undying.GameCharacter.Buff
{
	using UnityEngine;
	using Undying;

    [CreateAssetMenuAttribute(menuName = "Undying/Character/Buff/AreaDamageDefine")]
	public class AreaDamageBuffDefine : CharacterBuffDefine<AreaDamageBuff>
	{
		[SerializeField]
		private string buffId;

		/// <summary>
		/// Unsigned, so a negative interval cannot be stored. Defaults to 3600.
		/// </summary>
		[SerializeField]
		private uint updateInterval = 3600;
		[SerializeField]
		private PoisoningBuff.DamageModeType damageMode;
		[SerializeField]
		private float damage = 10;
		/// <summary>
		/// The Inspector slider is limited to 0–1. The default of 0.1 is ten percent.
		/// </summary>
		[SerializeField]
		[Range(0, 1)]
		private float percent = 0.1f;
		[SerializeField]
		private int stickTime = 0;
		
		public override string GetBuffId()
		{
			return buffId;
		}

		public override CharacterBuffBase GetBuff()
		{
			return new AreaDamageBuff(){buffId = this.buffId, remainTime = this.duration, updateInterval = (int)updateInterval, damageMode = this.damageMode, damage = this.damage, percent = this.percent, stickTime = this.stickTime};
		}
	}
}
