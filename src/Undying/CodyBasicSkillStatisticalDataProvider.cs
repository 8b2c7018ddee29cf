/*
 * Counts Cody's learned skills whose maximum level is 1 and returns that count as text, paired
 * with a translated label.
 */
using Undying.GameCharacter;
using Undying.World;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Statistics/CodyBasicSkillStatisticalDataProvider")]
    public class CodyBasicSkillStatisticalDataProvider : StatisticalDataProvider
    {
        [SerializeField] private string term;
        public override (string, string) GetDataString()
        {
            var count = 0;
            foreach (var (id,skillData) in GameWorldBase.Instance.cody.skillDatabase.skillDataDic)
            {
                var skill = CodyService.GetSkill(id);
                // A skill counts only when its id resolves to a skill, that skill caps at level 1,
                // and the saved data shows a level above 0.
                if (skill != null && skill.MaxLevel == 1 && skillData.level > 0)
                {
                    count++;
                }
            }

            return (LanguageService.GetTranslation(term), $"{count}");
        }
    }
}
