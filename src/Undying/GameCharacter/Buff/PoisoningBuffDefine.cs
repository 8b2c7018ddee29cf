/*
 * Asset that configures a PoisoningBuff from Inspector fields. The id, interval, damage mode, flat
 * damage and percent are copied into each new buff along with the duration.
 */
namespace Undying.GameCharacter.Buff
{
	using System;
	using UnityEngine;
	using Undying;
	using Undying.GameCharacter.Buff;

    [CreateAssetMenu(menuName = "Undying/Character/Buff/PoisoningBuffDefine")]
    public class PoisoningBuffDefine : CharacterBuffDefine<PoisoningBuff>
    {
	    [SerializeField]
	    private string buffId;
	    /// <summary>
	    /// Unsigned, so it cannot hold a negative interval. It is cast to int when the buff is
	    /// built.
	    /// </summary>
	    [SerializeField]
	    private uint updateInterval = 3600;
	    [SerializeField]
	    private PoisoningBuff.DamageModeType damageMode;
	    [SerializeField]
	    private float damage = 10;
	    /// <summary>
	    /// Slider range is 0–1, so the default 0.1 means ten percent.
	    /// </summary>
	    [SerializeField]
	    [Range(0, 1)]
	    private float percent = 0.1f;
	    
	    public override string GetBuffId()
	    {
		    return buffId;
	    }

	    public override CharacterBuffBase GetBuff()
	    {
		    return new PoisoningBuff(){buffId = this.buffId, remainTime = this.duration, updateInterval = (int)updateInterval, damageMode = this.damageMode, damage = this.damage, percent = this.percent};
	    }
    }
}
