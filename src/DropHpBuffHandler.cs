/*
 * Applies periodic HP loss from several buff types to player characters. Each buff type decides
 * whether its condition holds and how much HP to take. AccumulatedTime counts ticks while the
 * condition holds and resets when it lapses, and each full updateInterval consumed removes that HP
 * once, shortens the buff's remaining time and shows a notice.
 */
using Undying;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.Service;
using UnityEngine;

/// <summary>
/// 掉血Buff处理, 持续作用于角色指定属性
/// </summary>
[CreateAssetMenu(menuName = "Undying/Character/Buff/Handler/DropHpBuffHandler")]
public class DropHpBuffHandler : BuffHandlerBase
{
	/// <summary>
	/// Ticks per HP drop; zero or negative disables the handler.
	/// </summary>
	[SerializeField]
	private int updateInterval = 3600;
	
	public override void BuffUpdate(IBuffOwner buffOwner, CharacterBuffBase buff, uint ticks)
	{
		if (updateInterval <= 0)
		{
			return;
		}
		
		// Only PlayerCharacter owners are affected.
		if (buffOwner is PlayerCharacter ai)
		{
			var memberType = ai.MemberType;
			bool canBeUpdate = false;
			bool needToTakeEffect = false;
			float takeEffectValue = 0;
			switch (buff)
			{
				case DropHpInRainBuff dropHpInRainBuff:
					canBeUpdate = true;
					needToTakeEffect = CheckIsRaining();
					takeEffectValue = dropHpInRainBuff.hpDropPerHour;
					break;
				case DropHpWhenHungryBuff dropHpWhenHungryBuff:
					canBeUpdate = true;
					needToTakeEffect = CheckIsHungry(memberType);
					takeEffectValue = dropHpWhenHungryBuff.dropHpPerHour;
					break;
				case DropHpWhenThirstyBuff dropHpWhenThirstyBuff:
					canBeUpdate = true;
					needToTakeEffect = CheckIsThirsty(memberType);
					takeEffectValue = dropHpWhenThirstyBuff.dropHpPerHour;
					break;
				case DropHpPerHourBuff dropHpPerHourBuff:
					canBeUpdate = true;
					needToTakeEffect = true;
					takeEffectValue = dropHpPerHourBuff.value;//每小时掉落Hp
					break;
				// Buffs of any other type run only when their id matches this night id, with the
				// HP amount read from the symptom config.
				default:
					if (buff.GetBuffId() == "DropHpAtNight")//兼容代码，把夜间掉血处理为每小时扣减Hp
					{
						canBeUpdate = true;
						needToTakeEffect = WorldService.IsNight;
						takeEffectValue = AnlingService.GetSymptomConfigFloat(buff.BuffSource, "夜间每小时掉落生命值");
					}
					else
					{
						canBeUpdate = false;
						needToTakeEffect = false;
					}
					break;
			}

			if (!canBeUpdate)
			{
				return;
			}

			if (needToTakeEffect)
			{
				//buff属性时间增加, 当增加到配置的掉落周期, 掉落配置的数值
				buff.AccumulatedTime += (int)ticks;
			}
			else
			{
				// Resetting means the condition must hold for more than one uninterrupted interval
				// before any HP is lost.
				buff.AccumulatedTime = 0;
			}
			
			// Strictly greater: with interval 3600, an AccumulatedTime of 3600 drops nothing,
			// while 7300 drops twice and leaves 100.
			while (buff.AccumulatedTime > updateInterval)
			{
				//buff属性时间减去掉落周期
				buff.AccumulatedTime -= updateInterval;

				if (buff.remainTime > 0)
				{
					// Clamps so remainTime never drops below zero.
					if (buff.remainTime < updateInterval)
					{
						buff.remainTime = 0;
					}
					else
					{
						buff.remainTime -= updateInterval;
					}
				}

				//都需要对Hp属性的数值进行减法
				string symptomId = buff.BuffSource;
				var currentBuffSourceLevel = AnlingService.GetBuffSourceLevel(buff);
				var plainText = AnlingService.GetSymptomPlainTitle(symptomId, currentBuffSourceLevel);
				
				// If no character has this member type, the HP change is skipped but the notice
				// below still shows.
				CharacterService.GetByMemberType(memberType)?.AddAttributeValue("Hp", -takeEffectValue, AttributeChangeType.SymptomReduceHp, plainText);
				AnlingService.ShowReduceHpInform(symptomId, currentBuffSourceLevel, takeEffectValue);
			}
		}
	}

	private bool CheckIsRaining()
	{
		return WeatherService.CheckCurrentLevelIsRaining() && !LevelService.CurrentLevelIsInDoorLevel; //下雨中
	}
	
	private bool CheckIsHungry(MemberType memberType)
	{
		float value = 0;
		// Member types other than Anling and Cody keep value 0 and so always count as hungry;
		// thirst below uses the same rule.
		switch (memberType)
		{
			case MemberType.Anling:
				value = AnlingService.GetAttributeValue("Hunger");
				break;
			case MemberType.Cody:
				value = CodyService.GetAttributeValue("Hunger");
				break;
		}
		return value < 10;//在原游戏里10意味着0饱食度
	}
	
	private bool CheckIsThirsty(MemberType memberType)
	{
		float value = 0;
		switch (memberType)
		{
			case MemberType.Anling:
				value = AnlingService.GetAttributeValue("Thirsty");
				break;
			case MemberType.Cody:
				value = CodyService.GetAttributeValue("Thirsty");
				break;
		}
		return value < 10;
	}
}
