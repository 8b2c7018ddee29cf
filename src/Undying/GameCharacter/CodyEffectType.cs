/*
 * CodyEffectBase describes one effect: an id, a localized name and description, an icon, and a
 * GetBuff factory that builds the matching ICharacterBuff. The live instance is kept in Buff, and
 * GetBuffDescription() formats text from it. TakeOnEffect and InspirationEffect read their numbers
 * from SingletonData.SofaPlayEffectConfig and get buff instances from BuffService by type name.
 * They then fill in the remaining time, the source and the rate, and InspirationEffect scales its
 * rate by both Level and Count.
 */
using System;
using Sirenix.OdinInspector;
using Undying.GameCharacter.Buff;
using Undying.Service;
using Undying.UI;

namespace Undying.GameCharacter
{
    public abstract class CodyEffectBase
    {
        protected const bool Debug = false;
        public abstract string EffectId { get; }

        public abstract string Description { get; }

        public abstract string Name { get; }

        public abstract string IconName { get; }
        
        /// <summary>
        /// Turns a fraction into a whole-number percent string, rounding up only when the
        /// fractional part exceeds one half. For example, 0.126 gives 12.6 and then "13%", while
        /// 0.125 gives exactly 12.5 and is floored to "12%".
        /// </summary>
        protected string ConvertToPercent(float value)
        {
            float percent = value * 100;

            if (percent % 1 > 0.5f)
            {
                return string.Format("{0}%", Math.Ceiling(percent));
            }
            return string.Format("{0}%", Math.Floor(percent));
        }

        protected abstract string GetBuffDescription(ICharacterBuff buff);

        /// <summary>
        /// Formats text from the stored Buff. While Buff is unset, no case in the subclasses'
        /// switch matches, and they return their buff term text unformatted.
        /// </summary>
        public string GetBuffDescription()
        {
            return GetBuffDescription(this.Buff);
        }

        /// <summary>
        /// 实际的buff实例
        /// </summary>
        public ICharacterBuff Buff { get; set; }

        /// <summary>
        /// Gives 0 when Buff is null or is not a CharacterBuffBase.
        /// </summary>
        public int RemainTime => this.Buff is CharacterBuffBase buffBase ? buffBase.remainTime : 0;

        public abstract ICharacterBuff GetBuff();
    }
    
    public class TakeOnEffect : CodyEffectBase
    {
        /// <summary>
        /// Uses the enum member's name with no level suffix, unlike InspirationEffect.
        /// </summary>
        public override string EffectId => $"{CodyEffectType.TakeOn}";

        public override string Name => LanguageService.GetTranslation(SingletonData.SofaPlayEffectConfig.takeOnConfig.nameTerm);

        public override string Description => GetDescription(LanguageService.GetTranslation(SingletonData.SofaPlayEffectConfig.takeOnConfig.term));

        public override string IconName => SingletonData.SofaPlayEffectConfig.takeOnConfig.iconName;
        
        public string GetDescription(string baseText)
        {
            // Placeholder {0} receives the hunger/thirst reduce rate as a percent, and {1}
            // receives the configured duration.
            return string.Format(baseText, ConvertToPercent(SingletonData.SofaPlayEffectConfig.takeOnConfig.hungerThirstyReduceRate), SingletonData.SofaPlayEffectConfig.takeOnConfig.duration);
        }

        /// <summary>
        /// A ReduceHungerThirstyDropBuff is described from the config values through Description,
        /// not from the buff's own ReduceRate; any other buff gets the buff term text with no
        /// formatting.
        /// </summary>
        protected override string GetBuffDescription(ICharacterBuff buff)
        {
            var baseText = LanguageService.GetTranslation(SingletonData.SofaPlayEffectConfig.takeOnConfig.buffTerm);
            switch (buff)
            {
                case ReduceHungerThirstyDropBuff b:
                    return Description;
            }

            return baseText;
        }

        /// <summary>
        /// If BuffService returns something other than a ReduceHungerThirstyDropBuff, it is passed
        /// back without any of these fields set. Otherwise remainTime becomes 86400, the source
        /// becomes this effect's id and the rate comes from config.
        /// </summary>
        public override ICharacterBuff GetBuff()
        {
            var effectId = this.EffectId;
            var config = SingletonData.SofaPlayEffectConfig;
            var ret =
                BuffService.GetBuffInstance("ReduceHungerThirstyDropBuff");
            if (ret is ReduceHungerThirstyDropBuff b)
            {
                b.remainTime                    = 86400;
                b.BuffSource                    = effectId;
                b.BuffSourceType                = BuffSourceType.SocialHealing;
                b.ReduceRate                    = config.takeOnConfig.hungerThirstyReduceRate;
            }
            return ret;
        }

    }
    
    public class InspirationEffect : CodyEffectBase
    {
        public int Level { get; private set; }

        public int Count { get; set; }

        /// <summary>
        /// Level is part of the id, so level 2 gives "Inspiration_2" and effects of different
        /// levels stay distinct.
        /// </summary>
        public override string EffectId => string.Format("{0}_{1}", CodyEffectType.Inspiration, this.Level);

        public override string Description => GetDescription(LanguageService.GetTranslation(SingletonData.SofaPlayEffectConfig.inspirationConfig.term));

        public override string Name => string.Format(LanguageService.GetTranslation(SingletonData.SofaPlayEffectConfig.inspirationConfig.nameTerm), this.Level);

        public override string IconName => SingletonData.SofaPlayEffectConfig.inspirationConfig.iconName;

        public InspirationEffect(int level)
        {
            this.Level = level;
        }

        /// <summary>
        /// Shows the single per-level rate, not multiplied by Count; {0} is the duration and {1}
        /// the percent, the reverse of TakeOnEffect's order. Levels other than 1 to 3 show 0%.
        /// </summary>
        private string GetDescription(string baseText)
        {
            var pressure = this.Level switch
            {
                1 => SingletonData.SofaPlayEffectConfig.inspirationConfig.pressureLimitRate1,
                2 => SingletonData.SofaPlayEffectConfig.inspirationConfig.pressureLimitRate2,
                3 => SingletonData.SofaPlayEffectConfig.inspirationConfig.pressureLimitRate3,
                _ => 0
            };
            return string.Format(baseText, SingletonData.SofaPlayEffectConfig.inspirationConfig.duration, ConvertToPercent(pressure));
        }

        /// <summary>
        /// Here the percent comes from the live buff's IncreaseRate, so it reflects Count: with
        /// Count 3 and a level rate of 0.05, the text shows 15%.
        /// </summary>
        protected override string GetBuffDescription(ICharacterBuff buff)
        {
            var baseText = LanguageService.GetTranslation(SingletonData.SofaPlayEffectConfig.inspirationConfig.buffTerm);
            switch (buff)
            {
                case IncreasePressureUpperLimitBuff b:
                    return string.Format(baseText, ConvertToPercent(b.IncreaseRate));
            }

            return baseText;
        }
        
        /// <summary>
        /// IncreaseRate is Count times the rate for the current level, and 0 for levels outside 1
        /// to 3; while Count is still 0 the rate is also 0.
        /// </summary>
        public override ICharacterBuff GetBuff()
        {
            var ret = BuffService.GetBuffInstance("IncreasePressureUpperLimitBuff");
            if (ret is IncreasePressureUpperLimitBuff b)
            {
                b.remainTime                 = 86400;
                b.BuffSource                 = EffectId;
                b.BuffSourceType = BuffSourceType.SocialHealing;
                var config = SingletonData.SofaPlayEffectConfig;
                var pressure = this.Level switch
                {
                    1 => this.Count * config.inspirationConfig.pressureLimitRate1,
                    2 => this.Count * config.inspirationConfig.pressureLimitRate2,
                    3 => this.Count * config.inspirationConfig.pressureLimitRate3,
                    _ => 0
                };
                b.IncreaseRate   = pressure;
            }
            return ret;
        }
    }
}
