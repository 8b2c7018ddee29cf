/*
 * Statistic provider that splits the world's separation time into whole days and the remaining
 * whole hours, each followed by its translated unit.
 */
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Statistics/SeparationTimeStatisticalDataProvider")]
    public class SeparationTimeStatisticalDataProvider : StatisticalDataProvider
    {
        [SerializeField]
        private string term;
        public override (string, string) GetDataString()
        {
            uint day = Undying.World.GameWorldBase.Instance.separationTime / Service.TimeService.SecondsPerDay;
            // e.g. if SecondsPerDay is 86400, 97200 gives day 1 and hour (97200 % 86400) / 3600 =
            // 3.
            uint hour = (Undying.World.GameWorldBase.Instance.separationTime % Service.TimeService.SecondsPerDay) / 3600;
            return (LanguageService.GetTranslation(term), $"{day}{LanguageService.GetTranslation("UI_CraftUI_Day")}{hour}{LanguageService.GetTranslation("UI_Hour")}");
        }
    }
}
