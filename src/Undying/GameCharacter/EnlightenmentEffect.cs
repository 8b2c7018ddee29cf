/*
 * Describes an enlightenment effect tied to one BasicAbilityType and turns it into an
 * AdditionalExpBuff. Name, Description and IconName each pick a per-ability entry from
 * SingletonData.SofaPlayEffectConfig.enlightenmentConfig, and the text entries are translated
 * through LanguageService before formatting. GetBuff gets a buff instance from BuffService by type
 * name and stamps it with this effect's id, ability and Count. GetBuffDescription later turns such
 * a buff back into text using the buff's own ability type.
 */
using System;
using Undying.GameCharacter.Buff;
using Undying.Service;

namespace Undying.GameCharacter
{
    public class EnlightenmentEffect : CodyEffectBase
    {
        /// <summary>
        /// Set only by the constructor. It feeds EffectId and the Name text but plays no part in
        /// the buff that GetBuff builds.
        /// </summary>
        public int Level { get; private set; }   

        /// <summary>
        /// Combines effect type, ability and level, so enlightenments that differ in either ability
        /// or level get distinct ids. GetBuff stores this id as the buff's BuffSource.
        /// </summary>
        public override string EffectId => $"{CodyEffectType.Enlightenment}_{AbilityType}_{Level}";
        public override string Name
        {
            get
            {
                var nameTerm = string.Empty;
                // An ability type other than Crafting, Survival or Combat throws
                // ArgumentOutOfRangeException instead of producing a name.
                switch (AbilityType)
                {
                    case BasicAbilityType.Crafting:
                        nameTerm = SingletonData.SofaPlayEffectConfig.enlightenmentConfig.craftNameTerm;
                        break;
                    case BasicAbilityType.Survival:
                        nameTerm = SingletonData.SofaPlayEffectConfig.enlightenmentConfig.survivalNameTerm;
                        break;
                    case BasicAbilityType.Combat:
                        nameTerm = SingletonData.SofaPlayEffectConfig.enlightenmentConfig.combatNameTerm;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                
                var translation = LanguageService.GetTranslation(nameTerm);
                // The translated term is a format string whose {0} receives Level.
                return string.Format(translation, Level);
            }
        }

        public override string IconName
        {
            get
            {
                var icon = "";
                // When no case matches, the property returns the empty icon name it started with.
                switch (AbilityType)
                {
                    case BasicAbilityType.Combat:
                        icon = SingletonData.SofaPlayEffectConfig.enlightenmentConfig.combatIconName;
                        break;
                    case BasicAbilityType.Crafting:
                        icon = SingletonData.SofaPlayEffectConfig.enlightenmentConfig.craftIconName;
                        break;
                    case BasicAbilityType.Survival:
                        icon = SingletonData.SofaPlayEffectConfig.enlightenmentConfig.survivalIconName;
                        break;
                }

                return icon;
            }
        }

        public override string Description
        {
            get
            {
                var descriptionTerm = string.Empty;
                switch (AbilityType)
                {
                    case BasicAbilityType.Crafting:
                        descriptionTerm = SingletonData.SofaPlayEffectConfig.enlightenmentConfig.craftTerm;
                        break;
                    case BasicAbilityType.Survival:
                        descriptionTerm = SingletonData.SofaPlayEffectConfig.enlightenmentConfig.survivalTerm;
                        break;
                    case BasicAbilityType.Combat:
                        descriptionTerm = SingletonData.SofaPlayEffectConfig.enlightenmentConfig.combatTerm;
                        break;
                }

                return GetDescription(LanguageService.GetTranslation(descriptionTerm));
            }
        }
        



        public BasicAbilityType AbilityType { get; set; }
        /// <summary>
        /// GetBuff copies this into AdditionalExp. It defaults to 1 and, unlike Level, changes how
        /// much extra exp the buff carries.
        /// </summary>
        public int Count { get; set; } = 1;

        
        public EnlightenmentEffect(int level, BasicAbilityType abilityType)
        {
            Level = level;
            AbilityType = abilityType;
        }
        
        
        /// <summary>
        /// Fills {0} with enlightenmentConfig.duration and {1} with enlightenmentConfig.exp. Both
        /// come from config, not from this instance.
        /// </summary>
        private string GetDescription(string baseText)
        {
            return string.Format(baseText, SingletonData.SofaPlayEffectConfig.enlightenmentConfig.duration, SingletonData.SofaPlayEffectConfig.enlightenmentConfig.exp);
        }
        
        protected override string GetBuffDescription(ICharacterBuff buff)
        {
            var desc = string.Empty;
            var term = string.Empty; 
            
            // Only an AdditionalExpBuff is described, and any other buff yields an empty string.
            if (buff is AdditionalExpBuff expBuff)
            {
                // Switches on the buff's own AbilityType, so the text follows the buff passed in,
                // not this effect's AbilityType.
                switch (expBuff.AbilityType)
                {
                    case BasicAbilityType.Crafting:
                        term = SingletonData.SofaPlayEffectConfig.enlightenmentConfig.craftBuffTerm;
                        break;
                    case BasicAbilityType.Survival:
                        term = SingletonData.SofaPlayEffectConfig.enlightenmentConfig.survivalBuffTerm;
                        break;
                    case BasicAbilityType.Combat:
                        term = SingletonData.SofaPlayEffectConfig.enlightenmentConfig.combatBuffTerm;
                        break;
                }
                
                var translation = LanguageService.GetTranslation(term);
                desc = string.Format(translation, expBuff.AdditionalExp);
            }

            return desc;
        }

        public override ICharacterBuff GetBuff()
        {
            // If the instance from BuffService is not an AdditionalExpBuff, it is returned without
            // any of the fields below being set.
            var buff = BuffService.GetBuffInstance(nameof(AdditionalExpBuff));
            if (buff is AdditionalExpBuff expBuff)
            {
                // The lifetime is a fixed 86400 whatever the Level or config. BuffSource and
                // BuffSourceType record which effect produced the buff.
                expBuff.remainTime = 86400;
                expBuff.BuffSource = EffectId;
                expBuff.BuffSourceType = BuffSourceType.CodySofaPlayEffect;
                expBuff.AbilityType = AbilityType;
                expBuff.AdditionalExp = Count;

            }

            return buff;
        }
    }
}
