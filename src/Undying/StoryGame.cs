/*
 * A story game is built from plot collection data. It maps the plot's effect type name and level
 * to an effect and exposes that effect's name, icon and description for display. On game end it
 * adds the buff and sets a blackboard flag.
 */
using System.Diagnostics.CodeAnalysis;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class StoryGame : SofaGameBase
    {
        private readonly CodyEffectBase _effect;
        public override string Description => _effect.Description;
        public string BuffName => _effect.Name;
        public string IconName => _effect.IconName;

        public PlotCollectionData PlotCollectionData { get; private set; }
        public string BuffLevelText => string.Format("Lv.{0}", buffLevel);

        private CodyEffectType EffectType { get; }
        private int buffLevel;
        
        public StoryGame(PlotCollectionData plotCollectionData)
        {
            PlotCollectionData = plotCollectionData;

            string effectTypeString = plotCollectionData.effectType;
            // Names other than the three listed keep EffectType at its default enum value.
            EffectType = effectTypeString switch
            {
                "Socialization"=> CodyEffectType.Socialization,
                "Navigation" => CodyEffectType.Navigation,
                "OneHeart" => CodyEffectType.OneHeart,
                _ => EffectType
            };
            
            int level = PlotCollectionData.level;
            // Navigation with level 2 yields effect id Navigation_2.
            string effectId = string.Format("{0}_{1}", EffectType, level);
            buffLevel =level;
            _effect = CodyService.ConvertFullEffectIdToEffectInstance(effectId);
        }

        public override void OnGameEnd()
        {
            base.OnGameEnd();
            AddBuff();
        }

        public override SofaGameType GameType => SofaGameType.Story;
        
        /// <summary>
        /// The flag name always uses level 1, whatever the plot's level, so a OneHeart plot sets
        /// HasGotOneHeart_1; the flag is set after the buff is added.
        /// </summary>
        public void AddBuff()
        {
            int level = 1;
            string effectId = string.Format("{0}_{1}", EffectType, level);
            string flagName = "HasGot"+ effectId;
            var buff = _effect.GetBuff();
            CodyService.AddEffectBuff(_effect, buff);
            BlackboardService.SetBool(flagName,true);
        }
    }
}
