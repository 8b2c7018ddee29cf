/*
 * Statistic provider that returns its translated term paired with an empty value string, without
 * gathering any event data.
 */
using Undying.Service;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Statistics/ImportantEventsStatisticalDataProvider")]
    public class ImportantEventsStatisticalDataProvider : StatisticalDataProvider
    {
        [SerializeField]
        private string term;
        public override (string, string) GetDataString()
        {
            
            return (LanguageService.GetTranslation(term), $"");
        }
    }
}
