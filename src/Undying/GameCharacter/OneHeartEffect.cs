/*
 * Turns a leveled one-heart effect into a ShareHpRecoverBuff whose rate comes from
 * onHeartConfig.shareHpRecoverRate at index Level. Name and Description are translated config
 * terms formatted with the level, the rate and the configured durations. The buff's lifetime is
 * the first duration until the blackboard flag named by Key is set, and the normal duration after
 * that. This class reads the flag but never writes it.
 */
using Undying.GameCharacter.Buff;
using Undying.Service;

namespace Undying.GameCharacter
{
    public class OneHeartEffect : CodyEffectBase
    {
        public int Level { get; private set; }
        
        public override string EffectId => $"{CodyEffectType.OneHeart}_{Level}";
        
        /// <summary>
        /// Per-level blackboard key, since it includes EffectId, which GetDuration checks to choose
        /// between the two durations.
        /// </summary>
        public string Key => "HasGot" + EffectId;

        public override string Description
        {
            get
            {
                var term = SingletonData.SofaPlayEffectConfig.onHeartConfig.oneHeartTerm;
                var translation = LanguageService.GetTranslation(term);

                return GetDescription(translation);
            }
        }

        public override string Name
        {
            get
            {
                var term = SingletonData.SofaPlayEffectConfig.onHeartConfig.nameTerm;
                var translation = LanguageService.GetTranslation(term);

                return string.Format(translation, Level);
            }
        }

        public OneHeartEffect(int level)
        {
            Level = level;
        }

        public override string IconName => SingletonData.SofaPlayEffectConfig.onHeartConfig.iconName;
        
        /// <summary>
        /// This method is public, so callers can format any base text with it. {0} gets the
        /// Level-indexed shareHpRecoverRate passed through ConvertToPercent, and {1} and {2} get
        /// the unscaled durations.
        /// </summary>
        public string GetDescription(string baseText)
        {
            return string.Format(baseText, ConvertToPercent(SingletonData.SofaPlayEffectConfig.onHeartConfig.shareHpRecoverRate[Level]), SingletonData.SofaPlayEffectConfig.onHeartConfig.firstDuration, SingletonData.SofaPlayEffectConfig.onHeartConfig.normalDuration);
        }

        protected override string GetBuffDescription(ICharacterBuff buff)
        {
            var term = LanguageService.GetTranslation(SingletonData.SofaPlayEffectConfig.onHeartConfig.oneHeartBuffTerm);
            if (buff is ShareHpRecoverBuff shareHpRecoverBuff)
            {
                return string.Format(term, ConvertToPercent(shareHpRecoverBuff.Rate));
            }

            // Input that is not a ShareHpRecoverBuff returns the translated term unformatted.
            return term;
        }

        public override ICharacterBuff GetBuff()
        {
            var buff = BuffService.GetBuffInstance(nameof(ShareHpRecoverBuff));
            if (buff is ShareHpRecoverBuff shareHpRecoverBuff)
            {
                shareHpRecoverBuff.remainTime = GetDuration();
                shareHpRecoverBuff.BuffSource = EffectId;
                shareHpRecoverBuff.BuffSourceType = BuffSourceType.CodySofaPlayEffect;
                var config = SingletonData.SofaPlayEffectConfig;
                // Level must lie within shareHpRecoverRate's bounds for this lookup to succeed.
                shareHpRecoverBuff.Rate = config.onHeartConfig.shareHpRecoverRate[Level];
                
            }

            return buff;
        }
        
        private int GetDuration()
        {
            var config = SingletonData.SofaPlayEffectConfig;
            
            // The flag defaults to false when missing; for example, once it is set, a
            // normalDuration of 1 gives 3600.
            if (!BlackboardService.GetBool(Key, false))
            {
                return 3600 * config.onHeartConfig.firstDuration;
            }

            return 3600 * config.onHeartConfig.normalDuration;
        }
    }
}
