/*
 * Statistic provider that turns the world's night-outside time into whole hours and appends the
 * translated hour unit.
 */
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Statistics/NightOutsideStatisticalDataProvider")]
    public class NightOutsideStatisticalDataProvider : StatisticalDataProvider
    {
        [SerializeField]
        private string term;
        public override (string, string) GetDataString()
        {
            // Integer division drops the remainder; e.g. 7199 shows as 1 hour.
            uint hour = Undying.World.GameWorldBase.Instance.nightOutsideTime / 3600;
            return (LanguageService.GetTranslation(term), $"{hour}{LanguageService.GetTranslation("UI_Hour")}");
        }
    }
}
