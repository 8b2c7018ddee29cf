/*
 * Statistic provider that returns its translated term and the current day from TimeService,
 * formatted as text.
 */
using Undying.Service;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Statistics/LivingDaysStatisticalDataProvider")]
    public class LivingDaysStatisticalDataProvider : StatisticalDataProvider
    {
        [SerializeField]
        private string term;
        public override (string, string) GetDataString()
        {
            var day = TimeService.GetCurrentDay();
            return (LanguageService.GetTranslation(term), $"{day}");
        }
    }
}
