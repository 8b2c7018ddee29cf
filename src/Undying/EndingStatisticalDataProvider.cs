/*
 * Statistic provider that returns its translated term together with the ending record dictionary
 * from StatisticsService, with string keys and int values, passed on as returned.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine;
using Undying.Service;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Statistics/EndingStatisticalDataProvider")]
    public class EndingStatisticalDataProvider : StatisticalDatasProvider
    {
        [SerializeField]
        private string term;


        public override (string, Dictionary<string, int>) GetDataString()
        {
            var endingCounter =Service.StatisticsService.GetEndingKeyInfoRecord();
            return (LanguageService.GetTranslation(term), endingCounter);
        }
    }
}
