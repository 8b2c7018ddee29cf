/*
 * Statistic provider that sums the current levels of every skill in Cody's skill database whose
 * definition has a MaxLevel above 1, and returns the translated term with that sum as text.
 */
using Undying.GameCharacter;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Statistics/CodyLearnAdvancedSkillTimesStatisticalDataProvider")]
    public class CodyLearnAdvancedSkillTimesStatisticalDataProvider : StatisticalDataProvider
    {
        [SerializeField]
        private string term;

        public override (string, string) GetDataString()
        {
            int skillRuntimeLevel = 0;
            foreach (var kv in Undying.World.GameWorldBase.Instance.cody.skillDatabase.skillDataDic)
            {
                var skill = CodyService.GetSkill(kv.Key);
                // Skills with no definition or a max level of 1 are skipped; e.g. upgradable
                // skills at levels 2 and 3 give 5.
                if (skill != null && skill.MaxLevel > 1)
                {
                    skillRuntimeLevel += kv.Value.level;
                }
                
            }
            
            return (LanguageService.GetTranslation(term), $"{skillRuntimeLevel}");
        }
    }
}
