/*
 * Turns a leveled navigation effect into an IncreaseWorldMoveSpeedBuff whose rate is looked up by
 * Level in navigationConfig. The text comes from translated config terms. The buff's lifetime
 * depends on a blackboard flag named by Key: while the flag is unset the first duration applies,
 * and once it is set the normal one does. This class only reads that flag.
 */
using Undying.GameCharacter.Buff;
using Undying.Service;

namespace Undying.GameCharacter
{
    public class NavigationEffect : CodyEffectBase
    {
        public int Level { get; private set; }
        
        public override string EffectId => $"{CodyEffectType.Navigation}_{Level}";
        
        /// <summary>
        /// Names the blackboard flag read in GetDuration. It embeds EffectId, so each level has its
        /// own flag.
        /// </summary>
        public string Key => $"HasGot{EffectId}";
        
        public override string Description
        {
            get
            {
                var term = SingletonData.SofaPlayEffectConfig.navigationConfig.term;
                var translation = LanguageService.GetTranslation(term);

                return GetDescription(translation);
            }
        }

        public override string Name
        {
            get
            {
                var term = SingletonData.SofaPlayEffectConfig.navigationConfig.nameTerm;
                var translation = LanguageService.GetTranslation(term);

                return string.Format(translation, Level);
            }
        }

        public NavigationEffect(int level)
        {
            Level = level;
        }

        public override string IconName => SingletonData.SofaPlayEffectConfig.navigationConfig.iconName;

        private string GetDescription(string baseText)
        {
            // Level indexes increasedWorldMoveSpeedRate directly, so it must lie within that
            // array's bounds. {1} and {2} receive the raw firstDuration and normalDuration, not
            // the 3600-scaled values that GetDuration returns.
            return string.Format(baseText, ConvertToPercent(SingletonData.SofaPlayEffectConfig.navigationConfig.increasedWorldMoveSpeedRate[Level]), SingletonData.SofaPlayEffectConfig.navigationConfig.firstDuration, SingletonData.SofaPlayEffectConfig.navigationConfig.normalDuration);
        }

        protected override string GetBuffDescription(ICharacterBuff buff)
        {
            var term = LanguageService.GetTranslation(SingletonData.SofaPlayEffectConfig.navigationConfig.buffTerm);
            if (buff is IncreaseWorldMoveSpeedBuff increaseWorldMoveSpeedBuff)
            {
                return string.Format(term, ConvertToPercent(increaseWorldMoveSpeedBuff.Rate));
            }

            // A buff of any other type gets the translated term back without formatting.
            return term;
        }

        public override ICharacterBuff GetBuff()
        {
            var buff = BuffService.GetBuffInstance(nameof(IncreaseWorldMoveSpeedBuff));
            if (buff is IncreaseWorldMoveSpeedBuff increaseWorldMoveSpeedBuff)
            {
                increaseWorldMoveSpeedBuff.remainTime = GetDuration();
                increaseWorldMoveSpeedBuff.BuffSource = EffectId;
                increaseWorldMoveSpeedBuff.BuffSourceType = BuffSourceType.CodySofaPlayEffect;
                var config = SingletonData.SofaPlayEffectConfig;
                // Uses the same Level lookup as the description, so the text and the buff agree on
                // the rate.
                increaseWorldMoveSpeedBuff.Rate = config.navigationConfig.increasedWorldMoveSpeedRate[Level];
                
            }

            return buff;
        }

        private int GetDuration()
        {
            var config = SingletonData.SofaPlayEffectConfig;
            
            // An absent flag reads as false and selects the first duration; for example,
            // firstDuration 2 gives 3600 * 2 = 7200.
            if (!BlackboardService.GetBool(Key, false))
            {
                return 3600 * config.navigationConfig.firstDuration;
            }

            return 3600 * config.navigationConfig.normalDuration;
        }
    }
}
