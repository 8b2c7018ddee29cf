/*
 * Turns a leveled socialization effect into a TradingDiscountBuff whose DiscountRate is taken from
 * socializationConfig.discountRate at index Level. The Name, Description and buff text are
 * translated config terms with the level, the percentage and the durations filled in. GetBuff sets
 * the lifetime through GetDuration, which picks the first or normal duration depending on whether
 * the blackboard flag named by Key is set.
 */
using Undying.GameCharacter.Buff;
using Undying.Service;

namespace Undying.GameCharacter
{
    public class SocializationEffect : CodyEffectBase
    {
        public int Level { get; private set; }

        public override string EffectId => $"{CodyEffectType.Socialization}_{Level}";
        
        /// <summary>
        /// Built from EffectId, so each level tracks its own flag; GetDuration only reads it.
        /// </summary>
        public string Key => "HasGot" + EffectId;
        
        public override string Name
        {
            get
            {
                var nameTerm = SingletonData.SofaPlayEffectConfig.socializationConfig.nameTerm;
                var translation = LanguageService.GetTranslation(nameTerm);

                return string.Format(translation, Level);
            }
        }

        public override string Description
        {
            get
            {
                var term = SingletonData.SofaPlayEffectConfig.socializationConfig.term;
                var translation = LanguageService.GetTranslation(term);

                return GetDescription(translation);
            }
        }

        public SocializationEffect(int level)
        {
            Level = level;
        }

        public override string IconName => SingletonData.SofaPlayEffectConfig.socializationConfig.iconName;

        private string GetDescription(string baseText)
        {
            // {0} is the Level-indexed discountRate through ConvertToPercent, and {1} and {2} are
            // firstDuration and normalDuration as configured, not multiplied by 3600.
            return string.Format(baseText, ConvertToPercent(SingletonData.SofaPlayEffectConfig.socializationConfig.discountRate[Level]), SingletonData.SofaPlayEffectConfig.socializationConfig.firstDuration, SingletonData.SofaPlayEffectConfig.socializationConfig.normalDuration);
        }

        protected override string GetBuffDescription(ICharacterBuff buff)
        {
            var term = LanguageService.GetTranslation(SingletonData.SofaPlayEffectConfig.socializationConfig.buffTerm);

            // For any other buff type, the translated term is returned without formatting.
            if (buff is TradingDiscountBuff tradingDiscountBuff)
            {
                return string.Format(term, ConvertToPercent(tradingDiscountBuff.DiscountRate));
            }

            return term;
        }

        public override ICharacterBuff GetBuff()
        {
            var buff = BuffService.GetBuffInstance(nameof(TradingDiscountBuff));
            
            if (buff is TradingDiscountBuff tradingDiscountBuff)
            {
                tradingDiscountBuff.remainTime = GetDuration();
                tradingDiscountBuff.BuffSource = EffectId;
                tradingDiscountBuff.BuffSourceType = BuffSourceType.CodySofaPlayEffect;

                var config = SingletonData.SofaPlayEffectConfig;
                // Same Level index as the description, so Level must lie within discountRate's
                // bounds.
                tradingDiscountBuff.DiscountRate = config.socializationConfig.discountRate[Level];
                
            }

            return buff;
        }

        private int GetDuration()
        {
            var config = SingletonData.SofaPlayEffectConfig;
            
            // A missing flag counts as false and gives 3600 * firstDuration; once the flag is set,
            // normalDuration is used instead.
            if (!BlackboardService.GetBool(Key, false))
            {
                return 3600 * config.socializationConfig.firstDuration;
            }

            return 3600 * config.socializationConfig.normalDuration;
        }
    }
}
